using System;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Rewarded video ads. Unity Ads does not run on PC, so here the helper is never supported or
/// ready, shows no ad, and reports each request as failed (so the caller goes on without the reward).
/// </summary>
public class UnityAdsHelper : MonoBehaviour
{
	public string iosGameID;
	public string androidGameID;
	public bool enableTestMode;
	public bool showInfoLogs;
	public bool showDebugLogs;
	public bool showWarningLogs = true;
	public bool showErrorLogs = true;

	/// <summary>The Lua callbacks of a finished and of a skipped ad.</summary>
	public static LuaFunction Donefunc;
	public static LuaFunction Skipfunc;

	public static bool isShowing { get { return false; } }
	public static bool isSupported { get { return false; } }
	public static bool isInitialized { get { return false; } }

	public void init()
	{
		if (showWarningLogs)
			Debug.LogWarning("UnityAdsHelper: ads are not supported on this platform.");
	}

	public static bool IsReady()
	{
		return IsReady(null);
	}

	public static bool IsReady(string zone)
	{
		return isSupported && isInitialized;
	}

	public static void ShowAd()
	{
		ShowAd(null, null, null, null, null);
	}

	public static void ShowAd(string zone)
	{
		ShowAd(zone, null, null, null, null);
	}

	public static void ShowAd(string zone, Action handleFinished)
	{
		ShowAd(zone, handleFinished, null, null, null);
	}

	public static void ShowAd(string zone, Action handleFinished, Action handleSkipped)
	{
		ShowAd(zone, handleFinished, handleSkipped, null, null);
	}

	public static void ShowAd(string zone, Action handleFinished, Action handleSkipped, Action handleFailed)
	{
		ShowAd(zone, handleFinished, handleSkipped, handleFailed, null);
	}

	/// <summary>Shows nothing: the ad is not ready, so handleFailed and then onContinue run.</summary>
	public static void ShowAd(string zone, Action handleFinished, Action handleSkipped, Action handleFailed, Action onContinue)
	{
		Debug.LogWarning("UnityAdsHelper: unable to show ad " + (zone ?? "(default)") + "; ads are not supported on this platform.");
		if (handleFailed != null)
			handleFailed();
		if (onContinue != null)
			onContinue();
	}

	/// <summary>Tells Lua an ad finished (the reward is due).</summary>
	public static void handleFinished_c()
	{
		if (Donefunc != null)
			Donefunc.Call();
	}

	public static void handleSkipped_c()
	{
		if (Skipfunc != null)
			Skipfunc.Call();
	}
}
