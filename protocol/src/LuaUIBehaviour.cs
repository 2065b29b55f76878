using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Binds a panel to its Lua module (named as the panel): Awake, Start, OnParam and OnDestroy go
/// to the module's functions, and clicks on the buttons it wires go to the Lua handlers. Clicks
/// can be shut off, or limited to one button (the tutorial's guided click).
/// </summary>
public class LuaUIBehaviour : MonoBehaviour, IHandle
{
	private string module;
	private bool clickEnabled = true;
	private string onlyButton;
	private string currentClick = string.Empty;
	private readonly HashSet<string> events = new HashSet<string>();

	void Awake()
	{
		module = name;
		Util.CallMethod(module, "Awake", gameObject);
	}

	void Start()
	{
		Util.CallMethod(module, "Start");
	}

	void OnDestroy()
	{
		if (events.Count > 0 && AppFacade._instance != null && AppFacade._instance.MessageManager != null)
			AppFacade._instance.MessageManager.RemoveHandle(this);
		Util.CallMethod(module, "OnDestroy");
	}

	/// <summary>Binds the panel to the Lua module filename (its assets come with it).</summary>
	public void OnInit(string filename, AssetBundle assets)
	{
		module = filename;
		Util.CallMethod(module, "OnInit", gameObject, assets);
	}

	public void OnParam(LuaTable param)
	{
		Util.CallMethod(module, "OnParam", param);
	}

	/// <summary>Plays the sound Resources/&lt;path&gt; once (sounds are content: an absent one plays nothing).</summary>
	public void PlaySound(string path)
	{
		AudioClip clip = Resources.Load<AudioClip>(path);
		if (clip != null)
			AudioSource.PlayClipAtPoint(clip, Vector3.zero);
	}

	public void PlaySoundEX(string path)
	{
		PlaySound(path);
	}

	public void AddButtonEvent(GameObject go, string compName, LuaFunction func)
	{
		AddButtonSoundEvent(go, compName, func, null);
	}

	/// <summary>Clicks on go call func(go) and play sound (when given).</summary>
	public void AddButtonSoundEvent(GameObject go, string compName, LuaFunction func, string sound)
	{
		if (go == null || func == null)
			return;
		UIEventListener.Get(go).onClick = delegate (GameObject clicked)
		{
			if (!clickEnabled || (onlyButton != null && clicked.name != onlyButton))
				return;
			currentClick = clicked.name;
			if (!string.IsNullOrEmpty(sound))
				PlaySound(sound);
			func.Call(clicked);
		};
	}

	public void Cancel_UI_Click_Response()
	{
		clickEnabled = false;
	}

	public void Enable_UI_Click_Response()
	{
		clickEnabled = true;
	}

	public void EnableButtonClickLimit(string btn_name)
	{
		onlyButton = btn_name;
	}

	public void DisableButtonClickLimit()
	{
		onlyButton = null;
	}

	public string current_click_name()
	{
		return currentClick;
	}

	public void ResetCurrentClick()
	{
		currentClick = string.Empty;
	}

	/// <summary>Client messages of type eventName go to the module's function of that name.</summary>
	public void AddEvent(string eventName)
	{
		if (events.Add(eventName) && events.Count == 1)
			AppFacade._instance.MessageManager.RegisterHandle(this);
	}

	public void message(s_message msg)
	{
		if (events.Contains(msg.m_type))
			Util.CallMethod(module, msg.m_type, msg);
	}

	public void net_message(s_net_message msg)
	{
	}
}
