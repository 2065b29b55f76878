using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Loads the battle's attack effects before the battle is playable: each fighter's unit XML names
/// the effects its attack actions play; every effect found under Resources/effect is pooled once
/// in the ResourceManager, one resource per frame, so the first shots do not hitch.
/// </summary>
public static class IceBattlePrewarm
{
    public static bool Complete { get; private set; }
    public static int ObjectCount { get; private set; }
    public static int ResourceCount { get; private set; }

    /// <summary>
    /// Adds the effect names that the unit XML's attack actions use: on any element whose tag or
    /// name/action attribute mentions "attack", the "effect" attribute of it and its children.
    /// </summary>
    public static void CollectAttackEffects(string xml, HashSet<string> effects)
    {
        if (string.IsNullOrEmpty(xml) || effects == null) return;
        var document = new XmlDocument();
        document.LoadXml(xml);
        foreach (XmlElement element in document.GetElementsByTagName("*"))
        {
            if (!IsAttack(element)) continue;
            Add(element, effects);
            foreach (XmlElement child in element.GetElementsByTagName("*")) Add(child, effects);
        }
    }

    static bool IsAttack(XmlElement element)
    {
        return element.Name.IndexOf("attack", StringComparison.OrdinalIgnoreCase) >= 0 ||
               element.GetAttribute("name").IndexOf("attack", StringComparison.OrdinalIgnoreCase) >= 0 ||
               element.GetAttribute("action").IndexOf("attack", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    static void Add(XmlElement element, HashSet<string> effects)
    {
        string name = element.GetAttribute("effect");
        if (!string.IsNullOrEmpty(name)) effects.Add(name);
    }

    /// <summary>Pools the attack effects of the given units (Resources paths unit/NAME/NAME).</summary>
    public static IEnumerator Prewarm(IEnumerable<string> units)
    {
        Complete = false; ObjectCount = 0; ResourceCount = 0;
        var effects = new HashSet<string>();
        foreach (string unit in units)
        {
            var text = Resources.Load<TextAsset>("unit/" + unit + "/" + unit);
            if (text == null) continue;
            try { CollectAttackEffects(text.text, effects); }
            catch (XmlException error) { Debug.LogWarning("ICE_PREWARM_UNIT " + unit + " " + error.Message); }
        }
        foreach (string name in effects)
        {
            var prefab = Resources.Load<GameObject>("effect/" + name);
            if (prefab == null || AppFacade._instance == null) continue;
            AppFacade._instance.ResourceManager.PrewarmEffect(name, prefab, true);
            ResourceCount++;
            ObjectCount += prefab.GetComponentsInChildren<Transform>(true).Length;
            yield return null;
        }
        Complete = true;
        Debug.Log("ICE_BATTLE_PREWARM resources=" + ResourceCount + " objects=" + ObjectCount);
    }
}
