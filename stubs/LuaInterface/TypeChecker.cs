// Stand-in for ToLua's LuaInterface.TypeChecker, TypeTraits<T> and StackTraits<T>, handing on to
// KeraLua: whether the Lua value at a stack position can be read as a given C# type (used to pick
// overloads), and the per-type check/push hooks that generated wraps install.
using System;
using KeraLua;

namespace LuaInterface
{
	public static class TypeTraits<T>
	{
		public static Func<IntPtr, int, bool> Check = (L, pos) => TypeChecker.CheckType(typeof(T), L, pos);
	}

	public static class StackTraits<T>
	{
		public static Action<IntPtr, T> Push = (L, o) => ToLua.Push(L, (object)o);
	}

	public static partial class TypeChecker
	{
		public static bool CheckTypes<T1>(IntPtr L, int begin)
		{
			return TypeTraits<T1>.Check(L, begin);
		}

		public static bool CheckTypes<T1, T2>(IntPtr L, int begin)
		{
			return TypeTraits<T1>.Check(L, begin) && TypeTraits<T2>.Check(L, begin + 1);
		}

		public static bool CheckEnumType(Type type, IntPtr L, int pos)
		{
			object o = ToLua.ToObject(L, pos);
			return o != null && o.GetType() == type;
		}

		internal static bool CheckType(Type t, IntPtr L, int pos)
		{
			if (t == typeof(object)) return true;
			Lua l = LuaState.LuaOf(L);
			Type u = Nullable.GetUnderlyingType(t);
			switch (l.Type(pos))
			{
				case LuaType.None:
				case LuaType.Nil: return !t.IsValueType || u != null;
				case LuaType.Number: t = u ?? t; return t.IsPrimitive && t != typeof(bool) && t != typeof(IntPtr) && t != typeof(UIntPtr);
				case LuaType.String: return t == typeof(string) || t == typeof(byte[]);
				case LuaType.Boolean: return (u ?? t) == typeof(bool);
				case LuaType.Function: return t == typeof(LuaFunction) || typeof(Delegate).IsAssignableFrom(t);
				case LuaType.Table: return t == typeof(LuaTable) || t.IsArray || IsValueTable(u ?? t);
				case LuaType.UserData:
					object o = ToLua.ToObject(L, pos);
					return o != null && t.IsInstanceOfType(o);
				case LuaType.LightUserData: return t == typeof(IntPtr);
				default: return false;
			}
		}
	}
}
