using System;
using UnityEngine;

/// <summary>
/// Fits the lobby header's trophy count (TopPanel cup label) to the text the Lua header passes:
/// {"text":"12345"}. Long counts shrink so they stay inside the trophy frame.
/// </summary>
public static class IceHeaderTrophy
{
    [Serializable] sealed class Request { public string text; public string path; }

    public static void Fit(string json)
    {
        Request request;
        try { request = JsonUtility.FromJson<Request>(json); }
        catch (Exception) { return; }
        if (request == null || AppFacade._instance == null || AppFacade._instance.ResourceManager == null) return;
        Transform label = AppFacade._instance.ResourceManager.UIRoot.Find(string.IsNullOrEmpty(request.path) ? "TopPanel/Anchor_top/cup/cup_num" : request.path);
        UILabel text = label == null ? null : label.GetComponent<UILabel>();
        if (text == null) return;
        if (request.text != null) text.text = request.text;
        text.overflowMethod = UILabel.Overflow.ShrinkContent;
        text.maxLineCount = 1;
        text.ProcessText();
    }
}
