/// <summary>
/// Exposes the DFA class to Lua through ToLua, so that Lua scripts can construct it, call its init,
/// search and fei_fa methods, and reach its static m_instance and _instance fields. Register has to
/// run on a LuaState before Lua code can use the class, and it binds each Lua-facing name to one of
/// the static callbacks below. Each callback reads its arguments from the Lua stack, calls DFA,
/// pushes any result, and returns how many values it pushed. Every callback routes exceptions
/// through toluaL_exception.
/// </summary>
public class DFAWrap {

	public static void Register(LuaInterface.LuaState L) {
		L.BeginClass(typeof(DFA), typeof(object), null);
		L.RegFunction("init", new LuaInterface.LuaCSFunction(init));
		L.RegFunction("search", new LuaInterface.LuaCSFunction(search));
		L.RegFunction("fei_fa", new LuaInterface.LuaCSFunction(fei_fa));
		L.RegFunction("New", new LuaInterface.LuaCSFunction(_CreateDFA));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		L.RegVar("m_instance", new LuaInterface.LuaCSFunction(get_m_instance), new LuaInterface.LuaCSFunction(set_m_instance));
		// _instance is registered with a null setter, so Lua gets only a getter for it, unlike
		// m_instance.
		L.RegVar("_instance", new LuaInterface.LuaCSFunction(get__instance), null);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateDFA(System.IntPtr L) {
		try {
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// The constructor takes only an empty argument list; any argument at all raises a Lua
			// error and no object is built.
			if (count == 0) {
				DFA obj = new DFA();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			} else {
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: DFA.New");
			}
		} catch (System.Exception e) {
			// The exception goes to toluaL_exception, and its return value becomes this callback's
			// return.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int init(System.IntPtr L) {
		try {
			// The single slot holds the DFA receiver, so Lua calls it as obj:init(); the integer
			// result is pushed back.
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			int o = ((DFA)LuaInterface.ToLua.CheckObject<DFA>(L, 1)).init();
			LuaInterface.LuaDLL.lua_pushinteger(L, o);
			return 1;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int search(System.IntPtr L) {
		try {
			// Slot 1 is the receiver and slot 2 the string, so obj:search("abc") puts obj at 1 and
			// "abc" at 2.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			DFA obj = (DFA)LuaInterface.ToLua.CheckObject<DFA>(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			string o = obj.search(arg0);
			LuaInterface.LuaDLL.lua_pushstring(L, o);
			return 1;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int fei_fa(System.IntPtr L) {
		try {
			// Same stack layout as search, but the result goes back to Lua as a boolean.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			DFA obj = (DFA)LuaInterface.ToLua.CheckObject<DFA>(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			bool o = obj.fei_fa(arg0);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_m_instance(System.IntPtr L) {
		try {
			LuaInterface.ToLua.PushObject(L, DFA.m_instance);
			return 1;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get__instance(System.IntPtr L) {
		try {
			LuaInterface.ToLua.PushObject(L, DFA._instance);
			return 1;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_m_instance(System.IntPtr L) {
		try {
			// The new value is read from slot 2, and 0 is returned because nothing is pushed.
			DFA.m_instance = (DFA)LuaInterface.ToLua.CheckObject<DFA>(L, 2);
			return 0;
		} catch (System.Exception e) {
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
