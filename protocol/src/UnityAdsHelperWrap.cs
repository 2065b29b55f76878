/// <summary>
/// Exposes UnityAdsHelper to Lua through the tolua runtime. Register must run against a LuaState so
/// that each Lua-side name in the class table maps to one of the static callbacks below. Each
/// callback gets the raw Lua state and reads its arguments from the Lua stack. Most then forward to
/// UnityAdsHelper, push any result, and return how many values they pushed. Instance members (init
/// and the ID and logging fields) take the object from stack slot 1. IsReady, ShowAd, the handle
/// callbacks, Donefunc, Skipfunc and the three status flags are reached statically. Every callback
/// catches exceptions and turns them into Lua errors.
/// </summary>
public class UnityAdsHelperWrap
{
	/// <summary>
	/// BeginClass and EndClass must bracket all registrations, and BeginClass records MonoBehaviour
	/// as the base type of the class table. Each RegVar pairs a getter with a setter. A null
	/// setter, as for isShowing, isSupported and isInitialized, leaves the variable readable but
	/// not assignable from Lua.
	/// </summary>
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(UnityAdsHelper), typeof(UnityEngine.MonoBehaviour), null);
		L.RegFunction("init", init);
		L.RegFunction("IsReady", IsReady);
		L.RegFunction("ShowAd", ShowAd);
		L.RegFunction("handleFinished_c", handleFinished_c);
		L.RegFunction("handleSkipped_c", handleSkipped_c);
		// __eq is Lua's equality metamethod, so a == b between two wrapped objects goes through
		// op_Equality instead of comparing the userdata directly.
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.RegVar("iosGameID", get_iosGameID, set_iosGameID);
		L.RegVar("androidGameID", get_androidGameID, set_androidGameID);
		L.RegVar("enableTestMode", get_enableTestMode, set_enableTestMode);
		L.RegVar("showInfoLogs", get_showInfoLogs, set_showInfoLogs);
		L.RegVar("showDebugLogs", get_showDebugLogs, set_showDebugLogs);
		L.RegVar("showWarningLogs", get_showWarningLogs, set_showWarningLogs);
		L.RegVar("showErrorLogs", get_showErrorLogs, set_showErrorLogs);
		// Donefunc and Skipfunc hold Lua functions and are static on UnityAdsHelper, unlike the ID
		// and logging fields, which belong to an instance.
		L.RegVar("Donefunc", get_Donefunc, set_Donefunc);
		L.RegVar("Skipfunc", get_Skipfunc, set_Skipfunc);
		L.RegVar("isShowing", get_isShowing, null);
		L.RegVar("isSupported", get_isSupported, null);
		L.RegVar("isInitialized", get_isInitialized, null);
		L.EndClass();
	}

	/// <summary>
	/// MonoPInvokeCallback marks the method as a callback that native Lua code may invoke, which
	/// ahead-of-time compiled platforms need for static callbacks; every callback here carries it.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int init(System.IntPtr L)
	{
		try
		{
			// Exactly one argument, the instance, is allowed, which a colon call obj:init()
			// supplies. A wrong count, or a slot 1 that is not a UnityAdsHelper, raises a Lua
			// error.
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)LuaInterface.ToLua.CheckObject<UnityAdsHelper>(L, 1);
			obj.init();
			return 0;
		}
		catch (System.Exception e)
		{
			// Converts the managed exception into a Lua error so it does not unwind through the
			// native Lua call. The same catch ends every callback in this class.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IsReady(System.IntPtr L)
	{
		try
		{
			// The Lua argument count picks the C# overload. With no arguments IsReady() is called,
			// with one string IsReady(string) is called, and any other count falls through to the
			// throw.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				bool o = UnityAdsHelper.IsReady();
				LuaInterface.LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			else if (count == 1)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				bool o = UnityAdsHelper.IsReady(arg0);
				LuaInterface.LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: UnityAdsHelper.IsReady");
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int ShowAd(System.IntPtr L)
	{
		try
		{
			// ShowAd is dispatched only by argument count, from 0 to 5. Slot 1 is read as a string
			// and each later slot as a Lua function converted to System.Action. For example,
			// ShowAd("x", f, g) gives count 3 and calls ShowAd(string, Action, Action).
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				UnityAdsHelper.ShowAd();
				return 0;
			}
			else if (count == 1)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				UnityAdsHelper.ShowAd(arg0);
				return 0;
			}
			else if (count == 2)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				// CheckDelegate wraps the Lua function in a System.Action, so UnityAdsHelper
				// receives an ordinary delegate.
				System.Action arg1 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 2);
				UnityAdsHelper.ShowAd(arg0, arg1);
				return 0;
			}
			else if (count == 3)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				System.Action arg1 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 2);
				System.Action arg2 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 3);
				UnityAdsHelper.ShowAd(arg0, arg1, arg2);
				return 0;
			}
			else if (count == 4)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				System.Action arg1 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 2);
				System.Action arg2 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 3);
				System.Action arg3 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 4);
				UnityAdsHelper.ShowAd(arg0, arg1, arg2, arg3);
				return 0;
			}
			else if (count == 5)
			{
				System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
				System.Action arg1 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 2);
				System.Action arg2 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 3);
				System.Action arg3 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 4);
				System.Action arg4 = (System.Action)LuaInterface.ToLua.CheckDelegate<System.Action>(L, 5);
				UnityAdsHelper.ShowAd(arg0, arg1, arg2, arg3, arg4);
				return 0;
			}
			// Reached only when six or more arguments are passed, since every count from 0 to 5
			// returns earlier.
			return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: UnityAdsHelper.ShowAd");
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int handleFinished_c(System.IntPtr L)
	{
		try
		{
			// No arguments are accepted. Lua must call it with a dot, as
			// UnityAdsHelper.handleFinished_c(), because a colon call would pass an extra argument
			// and fail this check.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			UnityAdsHelper.handleFinished_c();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int handleSkipped_c(System.IntPtr L)
	{
		try
		{
			// Same zero-argument rule as handleFinished_c, so the call must also use a dot.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			UnityAdsHelper.handleSkipped_c();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int op_Equality(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			// ToObject does no type check, so the cast throws for a value that is not a
			// UnityEngine.Object. The comparison uses UnityEngine.Object's overloaded ==, which
			// treats a destroyed object as equal to null.
			UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			bool o = arg0 == arg1;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_iosGameID(System.IntPtr L)
	{
		// o is declared outside the try so the catch can pass it on. When slot 1 is nil, o stays
		// null and reading the field throws; toluaL_exception then receives o together with the
		// "attempt to index ... on a nil value" message.
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			string ret = obj.iosGameID;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index iosGameID on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_androidGameID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			string ret = obj.androidGameID;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index androidGameID on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_enableTestMode(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			// Boolean fields follow the same path as iosGameID but push a Lua boolean.
			bool ret = obj.enableTestMode;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index enableTestMode on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_showInfoLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool ret = obj.showInfoLogs;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showInfoLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_showDebugLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool ret = obj.showDebugLogs;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showDebugLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_showWarningLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool ret = obj.showWarningLogs;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showWarningLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_showErrorLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool ret = obj.showErrorLogs;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showErrorLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Donefunc(System.IntPtr L)
	{
		try
		{
			// Donefunc is static, so the getter ignores the stack arguments and pushes the stored
			// Lua function back to Lua.
			LuaInterface.ToLua.Push(L, UnityAdsHelper.Donefunc);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Skipfunc(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.Push(L, UnityAdsHelper.Skipfunc);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_isShowing(System.IntPtr L)
	{
		try
		{
			// A read-only status flag: Register gives it no setter, so Lua can read it but not
			// assign it.
			LuaInterface.LuaDLL.lua_pushboolean(L, UnityAdsHelper.isShowing);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_isSupported(System.IntPtr L)
	{
		try
		{
			LuaInterface.LuaDLL.lua_pushboolean(L, UnityAdsHelper.isSupported);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_isInitialized(System.IntPtr L)
	{
		try
		{
			LuaInterface.LuaDLL.lua_pushboolean(L, UnityAdsHelper.isInitialized);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_iosGameID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			// The new value comes from slot 2 because the assignment obj.iosGameID = v places the
			// object in slot 1 and the value in slot 2.
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.iosGameID = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index iosGameID on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_androidGameID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.androidGameID = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index androidGameID on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_enableTestMode(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			// luaL_checkboolean raises a Lua error unless slot 2 holds a boolean, so assigning a
			// number or nil to this flag fails.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.enableTestMode = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index enableTestMode on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_showInfoLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.showInfoLogs = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showInfoLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_showDebugLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.showDebugLogs = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showDebugLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_showWarningLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.showWarningLogs = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showWarningLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_showErrorLogs(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			UnityAdsHelper obj = (UnityAdsHelper)o;
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.showErrorLogs = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index showErrorLogs on a nil value");
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_Donefunc(System.IntPtr L)
	{
		try
		{
			// The field is static, yet the value is still read from slot 2, because slot 1 holds
			// the receiver of the assignment. CheckLuaFunction turns the argument into a
			// LuaFunction reference, and the assignment replaces any previously stored function.
			UnityAdsHelper.Donefunc = LuaInterface.ToLua.CheckLuaFunction(L, 2);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_Skipfunc(System.IntPtr L)
	{
		try
		{
			// Same pattern as set_Donefunc, for the skip callback.
			UnityAdsHelper.Skipfunc = LuaInterface.ToLua.CheckLuaFunction(L, 2);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
