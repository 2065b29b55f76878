using System;
using UnityEngine;

/// <summary>
/// The v13 loading check (--ice-loading-checks-v13): a room's ready report is held for three
/// seconds after its members are spawned, so the loading state stays observable; without the flag
/// nothing is held.
/// </summary>
public static class IceLoadingChecksV13
{
    static readonly bool enabled = Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-loading-checks-v13") >= 0;
    static string heldRoom = "";
    static float releaseAt;

    public static bool HoldReady(string roomId)
    {
        if (!enabled || string.IsNullOrEmpty(roomId)) return false;
        if (heldRoom != roomId)
        {
            heldRoom = roomId; releaseAt = Time.realtimeSinceStartup + 3f;
            Debug.Log("ICE_LOADING_V13_HOLD " + roomId);
        }
        if (Time.realtimeSinceStartup < releaseAt) return true;
        if (releaseAt > 0f) { releaseAt = 0f; Debug.Log("ICE_LOADING_V13_RELEASE " + roomId); }
        return false;
    }
}
