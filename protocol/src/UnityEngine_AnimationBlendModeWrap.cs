/// <summary>
/// Exposes the UnityEngine.AnimationBlendMode enum to Lua. Each member becomes a read-only
/// variable, and IntToEnum builds a value from a number. Register also installs check and push
/// hooks so that generic tolua code can accept and return this enum.
/// </summary>
public class UnityEngine_AnimationBlendModeWrap {
	public static void Register(LuaInterface.LuaState L) {
		L.BeginEnum(typeof(UnityEngine.AnimationBlendMode));
		L.RegVar("Blend", get_Blend, null);
		L.RegVar("Additive", get_Additive, null);
		L.RegFunction("IntToEnum", IntToEnum);
		L.EndEnum();
		LuaInterface.TypeTraits<UnityEngine.AnimationBlendMode>.Check = CheckType;
		LuaInterface.StackTraits<UnityEngine.AnimationBlendMode>.Push = Push;
	}

	static void Push(System.IntPtr L, UnityEngine.AnimationBlendMode arg) {
		LuaInterface.ToLua.Push(L, arg);
	}

	static bool CheckType(System.IntPtr L, int pos) {
		return LuaInterface.TypeChecker.CheckEnumType(typeof(UnityEngine.AnimationBlendMode), L, pos);
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Blend(System.IntPtr L) {
		LuaInterface.ToLua.Push(L, UnityEngine.AnimationBlendMode.Blend);
		return 1;
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Additive(System.IntPtr L) {
		LuaInterface.ToLua.Push(L, UnityEngine.AnimationBlendMode.Additive);
		return 1;
	}
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IntToEnum(System.IntPtr L) {
		// lua_tonumber yields a double, and the cast truncates it toward zero, so 1.9 becomes 1.
		// No range check is made, so a number outside the declared members still yields an enum
		// value.
		UnityEngine.AnimationBlendMode arg0 = (UnityEngine.AnimationBlendMode)LuaInterface.LuaDLL.lua_tonumber(L, 1);
		LuaInterface.ToLua.Push(L, arg0);
		return 1;
	}
}
