// Stand-in for ToLua's LuaInterface.LuaDLL: thin forwards to KeraLua's native Lua 5.4 API, with the
// tolua_* helpers the wraps call. 64-bit integers are native Lua 5.4 integers (a uint64 keeps all 64
// bits as the same bit pattern). The luaL_check* helpers throw a LuaException instead of raising a Lua
// error, and toluaL_exception/luaL_throw hand the message to the Lua wrapper of the callback, which
// raises it: no Lua error ever unwinds through managed frames.
using System;
using KeraLua;

namespace LuaInterface
{
	public static class LuaDLL
	{
		public static int lua_gettop(IntPtr L) { return LuaState.LuaOf(L).GetTop(); }
		public static void lua_pushvalue(IntPtr L, int idx) { LuaState.LuaOf(L).PushCopy(idx); }
		public static void lua_pushboolean(IntPtr L, bool value) { LuaState.LuaOf(L).PushBoolean(value); }
		public static void lua_pushinteger(IntPtr L, long n) { LuaState.LuaOf(L).PushInteger(n); }
		public static void lua_pushnumber(IntPtr L, double number) { LuaState.LuaOf(L).PushNumber(number); }

		public static void lua_pushstring(IntPtr L, string str)
		{
			Lua l = LuaState.LuaOf(L);
			if (str == null) l.PushNil(); else l.PushString(str);
		}

		public static double lua_tonumber(IntPtr L, int idx) { return LuaState.LuaOf(L).ToNumber(idx); }

		public static double luaL_checknumber(IntPtr L, int stackPos)
		{
			double? d = LuaState.LuaOf(L).ToNumberX(stackPos);
			if (d == null) throw ToLua.ArgError(L, stackPos, "number");
			return d.Value;
		}

		public static bool luaL_checkboolean(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			if (l.Type(stackPos) != LuaType.Boolean) throw ToLua.ArgError(L, stackPos, "boolean");
			return l.ToBoolean(stackPos);
		}

		public static void tolua_pushint64(IntPtr L, long n) { LuaState.LuaOf(L).PushInteger(n); }
		public static void tolua_pushuint64(IntPtr L, ulong n) { LuaState.LuaOf(L).PushInteger(unchecked((long)n)); }
		public static long tolua_toint64(IntPtr L, int stackPos) { return ToInt64(LuaState.LuaOf(L), stackPos) ?? 0; }

		public static long tolua_checkint64(IntPtr L, int stackPos)
		{
			long? v = ToInt64(LuaState.LuaOf(L), stackPos);
			if (v == null) throw ToLua.ArgError(L, stackPos, "long");
			return v.Value;
		}

		public static ulong tolua_checkuint64(IntPtr L, int stackPos)
		{
			long? v = ToInt64(LuaState.LuaOf(L), stackPos);
			if (v == null) throw ToLua.ArgError(L, stackPos, "ulong");
			return unchecked((ulong)v.Value);
		}

		static long? ToInt64(Lua l, int pos)
		{
			long? i = l.ToIntegerX(pos);
			if (i != null) return i;
			double? d = l.ToNumberX(pos);
			return d == null ? (long?)null : (long)d.Value;
		}

		// Replaces the object at the top of the stack with an indexer object: this[k] calls get(obj, k),
		// this[k] = v calls set(obj, k, v).
		public static void tolua_bindthis(IntPtr L, LuaCSFunction get, LuaCSFunction set)
		{
			LuaState state = LuaState.Get(L);
			Lua l = LuaState.LuaOf(L);
			int obj = l.GetTop();
			l.RawGetInteger(LuaRegistry.Index, state.bindRef);
			l.PushCopy(obj);
			if (get != null) state.PushFunction(l, get); else l.PushNil();
			if (set != null) state.PushFunction(l, set); else l.PushNil();
			state.PCallTop(l, 3, 1);
			l.Replace(obj);
		}

		// The callback's result when it fails: the wrapper around every callback raises msg as a Lua
		// error at the Lua caller's line.
		public static int luaL_throw(IntPtr L, string msg)
		{
			LuaState state = LuaState.Get(L);
			Lua l = LuaState.LuaOf(L);
			l.RawGetInteger(LuaRegistry.Index, state.errRef);
			l.PushString(msg ?? "error");
			return 2;
		}

		public static int toluaL_exception(IntPtr L, Exception e, string msg = null)
		{
			LuaState state = LuaState.Get(L);
			if (state != null) state.pendingException = e;
			return luaL_throw(L, msg ?? e.Message);
		}

		// A nil or destroyed receiver gives msg ("attempt to index ... on a nil value"), otherwise the
		// exception's own message.
		public static int toluaL_exception(IntPtr L, Exception e, object o, string msg)
		{
			if (o != null && !o.Equals(null)) msg = null;
			return toluaL_exception(L, e, msg);
		}
	}
}
