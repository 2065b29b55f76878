/// <summary>
/// Exposes PanelManager to Lua by registering a class table whose base type is MonoBehaviour and
/// binding static callbacks for its GUI methods, size getters and equality. Each callback reads its
/// arguments from the Lua stack, with the PanelManager instance at index 1. It then calls the
/// matching C# method, pushes any result and returns how many values it pushed. Overloads are
/// chosen by stack size, and C# exceptions are turned into Lua errors instead of crossing the
/// native boundary.
/// </summary>
public class PanelManagerWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// Every RegFunction call between BeginClass and EndClass attaches to this class table, so
		// the order of these calls matters.
		L.BeginClass(typeof(PanelManager), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("CreateGUI", new LuaInterface.LuaCSFunction(CreateGUI));
		L.RegFunction("CloseGUI", new LuaInterface.LuaCSFunction(CloseGUI));
		L.RegFunction("RemoveAllChild", new LuaInterface.LuaCSFunction(RemoveAllChild));
		L.RegFunction("get_wh", new LuaInterface.LuaCSFunction(get_wh));
		L.RegFunction("get_w", new LuaInterface.LuaCSFunction(get_w));
		L.RegFunction("get_h", new LuaInterface.LuaCSFunction(get_h));
		L.RegFunction("get_whscale", new LuaInterface.LuaCSFunction(get_whscale));
		// Lua calls __eq when == compares two userdata values, and calls __tostring from
		// tostring().
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		L.EndClass();
	}

	/// <summary>
	/// This attribute marks the method as a native callback, which ahead-of-time compiled platforms
	/// need before Lua's native code can call a static C# method.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int CreateGUI(System.IntPtr L)
	{
		try
		{
			// The stack count includes self, so 2 means (self, name) and 3 means (self, name,
			// callback).
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				// The two-argument form passes a null callback, so obj:CreateGUI("Name") and
				// obj:CreateGUI("Name", fn) both reach the same C# method.
				UnityEngine.GameObject o = obj.CreateGUI(arg0, null);
				// Returning 1 tells Lua that exactly one value, the created GameObject, was left
				// on the stack.
				LuaInterface.ToLua.PushSealed(L, o);
				return 1;
			}
			else if (count == 3)
			{
				PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				LuaInterface.LuaFunction arg1 = LuaInterface.ToLua.CheckLuaFunction(L, 3);
				UnityEngine.GameObject o = obj.CreateGUI(arg0, arg1);
				LuaInterface.ToLua.PushSealed(L, o);
				return 1;
			}
			else
			{
				// Any other count, for example 1 or 4, raises a Lua error with this message.
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: PanelManager.CreateGUI");
			}
		}
		catch (System.Exception e)
		{
			// Failed Check* conversions throw, and they end up here as Lua errors as well.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int CloseGUI(System.IntPtr L)
	{
		try
		{
			// This throws unless exactly self and a name are passed, and the method returns 0
			// because it pushes nothing.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.CloseGUI(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveAllChild(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// As with CreateGUI, the overload is picked by count: 2 calls the one-argument
			// RemoveAllChild and 3 adds the string.
			if (count == 2)
			{
				PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
				UnityEngine.GameObject arg0 = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.GameObject));
				obj.RemoveAllChild(arg0);
				return 0;
			}
			else if (count == 3)
			{
				PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
				UnityEngine.GameObject arg0 = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.GameObject));
				string arg1 = LuaInterface.ToLua.CheckString(L, 3);
				obj.RemoveAllChild(arg0, arg1);
				return 0;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: PanelManager.RemoveAllChild");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_wh(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
			float o = obj.get_wh();
			// The float is widened to a Lua number, so Lua reads it as a double.
			LuaInterface.LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_w(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
			float o = obj.get_w();
			LuaInterface.LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_h(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
			float o = obj.get_h();
			LuaInterface.LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_whscale(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			PanelManager obj = (PanelManager)LuaInterface.ToLua.CheckObject<PanelManager>(L, 1);
			float o = obj.get_whscale();
			LuaInterface.LuaDLL.lua_pushnumber(L, o);
			return 1;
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
			// Unlike CheckObject, ToObject does no type check here, so a value that is not a
			// UnityEngine.Object fails at the cast and is caught below.
			UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			// This uses Unity's overloaded == operator, so a destroyed object compares equal to
			// null even though its reference still exists.
			bool o = arg0 == arg1;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
