/*
 * Exposes LuaUIBehaviour methods to Lua scripts through ToLua. Register builds a Lua class table
 * whose entries are static callbacks. Each callback reads its arguments from the Lua stack, calls
 * the matching instance method and pushes any result back. Every callback treats stack slot 1 as
 * the target instance, so Lua calls these with method syntax (ui:PlaySound(path)) or passes the
 * object first. Exceptions from argument checks or from the called method are caught and turned
 * into Lua errors instead of crossing the native boundary.
 */
using System;
using LuaInterface;
using UnityEngine;

public class LuaUIBehaviourWrap
{
	/// <summary>
	/// Must run against a LuaState before scripts use LuaUIBehaviour. The RegFunction calls sit
	/// between BeginClass and EndClass, which open and close this class's table.
	/// </summary>
	public static void Register(LuaState L)
	{
		// Naming MonoBehaviour as the base lets Lua reach members inherited from MonoBehaviour
		// through that base class's registration.
		L.BeginClass(typeof(LuaUIBehaviour), typeof(UnityEngine.MonoBehaviour), null);
		L.RegFunction("OnInit", new LuaCSFunction(LuaUIBehaviourWrap.OnInit));
		L.RegFunction("OnParam", new LuaCSFunction(LuaUIBehaviourWrap.OnParam));
		L.RegFunction("PlaySound", new LuaCSFunction(LuaUIBehaviourWrap.PlaySound));
		L.RegFunction("PlaySoundEX", new LuaCSFunction(LuaUIBehaviourWrap.PlaySoundEX));
		L.RegFunction("AddButtonSoundEvent", new LuaCSFunction(LuaUIBehaviourWrap.AddButtonSoundEvent));
		L.RegFunction("Cancel_UI_Click_Response", new LuaCSFunction(LuaUIBehaviourWrap.Cancel_UI_Click_Response));
		L.RegFunction("Enable_UI_Click_Response", new LuaCSFunction(LuaUIBehaviourWrap.Enable_UI_Click_Response));
		L.RegFunction("EnableButtonClickLimit", new LuaCSFunction(LuaUIBehaviourWrap.EnableButtonClickLimit));
		L.RegFunction("DisableButtonClickLimit", new LuaCSFunction(LuaUIBehaviourWrap.DisableButtonClickLimit));
		L.RegFunction("current_click_name", new LuaCSFunction(LuaUIBehaviourWrap.current_click_name));
		L.RegFunction("ResetCurrentClick", new LuaCSFunction(LuaUIBehaviourWrap.ResetCurrentClick));
		L.RegFunction("AddButtonEvent", new LuaCSFunction(LuaUIBehaviourWrap.AddButtonEvent));
		L.RegFunction("AddEvent", new LuaCSFunction(LuaUIBehaviourWrap.AddEvent));
		// Lua invokes __eq for == between two userdata, and __tostring for tostring and print.
		L.RegFunction("__eq", new LuaCSFunction(LuaUIBehaviourWrap.op_Equality));
		L.RegFunction("__tostring", new LuaCSFunction(ToLua.op_ToString));
		L.EndClass();
	}

	/// <summary>
	/// The attribute keeps this static method callable from native Lua in AOT builds such as
	/// IL2CPP. The int returned is the number of values pushed onto the Lua stack, which is 0 here
	/// because OnInit returns nothing.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int OnInit(IntPtr L)
	{
		int result;
		try
		{
			// Exactly three stack values are required: the instance, a file name and an
			// AssetBundle. Any other count raises a Lua error before anything is read.
			ToLua.CheckArgsCount(L, 3);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			string filename = ToLua.CheckString(L, 2);
			// CheckObject<T> rejects a value of the wrong type, so a non-AssetBundle argument ends
			// in the catch block and OnInit never runs.
			AssetBundle assets = (AssetBundle)ToLua.CheckObject<AssetBundle>(L, 3);
			luaUIBehaviour.OnInit(filename, assets);
			result = 0;
		}
		catch (Exception e)
		{
			// toluaL_exception turns the .NET exception into a Lua error, so the Lua caller sees a
			// script error; its return value is only passed through.
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int OnParam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			// The table reaches OnParam as a LuaTable reference rather than being converted into
			// C# values.
			LuaTable onParamTable = ToLua.CheckLuaTable(L, 2);
			luaUIBehaviour.OnParam(onParamTable);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int PlaySound(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			string path = ToLua.CheckString(L, 2);
			luaUIBehaviour.PlaySound(path);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int PlaySoundEX(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			string path = ToLua.CheckString(L, 2);
			luaUIBehaviour.PlaySoundEX(path);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int AddButtonSoundEvent(IntPtr L)
	{
		int result;
		try
		{
			// Takes five values: the instance, a GameObject, a component name, a Lua function and
			// a sound string. AddButtonEvent below takes the same first four.
			ToLua.CheckArgsCount(L, 5);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			// The non-generic CheckObject returns object, hence the cast; a value of the wrong
			// type raises an error before the cast is reached.
			GameObject go = (GameObject)ToLua.CheckObject(L, 2, typeof(GameObject));
			string compName = ToLua.CheckString(L, 3);
			// The Lua function is wrapped as a LuaFunction object that the instance can hold after
			// this callback returns.
			LuaFunction func = ToLua.CheckLuaFunction(L, 4);
			string sound = ToLua.CheckString(L, 5);
			luaUIBehaviour.AddButtonSoundEvent(go, compName, func, sound);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int Cancel_UI_Click_Response(IntPtr L)
	{
		int result;
		try
		{
			// Only the instance is accepted, so any extra argument from Lua makes the call fail
			// rather than being ignored.
			ToLua.CheckArgsCount(L, 1);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			luaUIBehaviour.Cancel_UI_Click_Response();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int Enable_UI_Click_Response(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			luaUIBehaviour.Enable_UI_Click_Response();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int EnableButtonClickLimit(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			string btn_name = ToLua.CheckString(L, 2);
			luaUIBehaviour.EnableButtonClickLimit(btn_name);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int DisableButtonClickLimit(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			luaUIBehaviour.DisableButtonClickLimit();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int current_click_name(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			// The name is pushed as the single return value, so result is 1 and Lua gets it as the
			// call's result.
			string s = luaUIBehaviour.current_click_name();
			LuaDLL.lua_pushstring(L, s);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int ResetCurrentClick(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			luaUIBehaviour.ResetCurrentClick();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int AddButtonEvent(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 4);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			GameObject go = (GameObject)ToLua.CheckObject(L, 2, typeof(GameObject));
			string compName = ToLua.CheckString(L, 3);
			LuaFunction func = ToLua.CheckLuaFunction(L, 4);
			luaUIBehaviour.AddButtonEvent(go, compName, func);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int AddEvent(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaUIBehaviour luaUIBehaviour = (LuaUIBehaviour)ToLua.CheckObject<LuaUIBehaviour>(L, 1);
			string eventName = ToLua.CheckString(L, 2);
			luaUIBehaviour.AddEvent(eventName);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int op_Equality(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			// ToObject does no type check, so a value that is not a UnityEngine.Object makes the
			// cast throw, and the catch reports this as a Lua error.
			UnityEngine.Object obj = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			// Unity's overloaded == applies here, so two destroyed objects compare equal even when
			// they are different references.
			bool b = obj == obj2;
			LuaDLL.lua_pushboolean(L, b);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}
}
