// Stand-in for ToLua's LuaInterface.ToLua (reading and pushing C# values on the Lua stack), handing on
// to KeraLua. Class objects and enums are userdata with their class's metatable; a type check that
// fails throws a LuaException, which the wrap's catch turns into a Lua error.
using System;
using System.Collections.Generic;
using System.Globalization;
using KeraLua;

namespace LuaInterface
{
	public static partial class ToLua
	{
		internal static LuaException ArgError(IntPtr L, int pos, string expected)
		{
			return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", pos, expected, TypeName(L, pos)));
		}

		static string TypeName(IntPtr L, int pos)
		{
			Lua l = LuaState.LuaOf(L);
			object o;
			if (l.Type(pos) == LuaType.UserData && LuaState.Get(L).TryGetObject(l, pos, out o)) return o.GetType().Name;
			return l.TypeName(l.Type(pos));
		}

		public static void CheckArgsCount(IntPtr L, int count)
		{
			int c = LuaState.LuaOf(L).GetTop();
			if (c != count) throw new LuaException(string.Format("no overload for method takes '{0}' arguments", c));
		}

		public static object ToObject(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			object o;
			if (l.Type(stackPos) != LuaType.UserData) return null;
			LuaState.Get(L).TryGetObject(l, stackPos, out o);
			return o;
		}

		public static object CheckObject(IntPtr L, int stackPos, Type type)
		{
			Lua l = LuaState.LuaOf(L);
			LuaType t = l.Type(stackPos);
			if (t == LuaType.Nil && !type.IsValueType) return null;
			object o;
			if (t == LuaType.UserData && LuaState.Get(L).TryGetObject(l, stackPos, out o) && type.IsInstanceOfType(o)) return o;
			throw ArgError(L, stackPos, type.Name);
		}

		public static object CheckObject<T>(IntPtr L, int stackPos)
		{
			return CheckObject(L, stackPos, typeof(T));
		}

		public static string CheckString(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			switch (l.Type(stackPos))
			{
				case LuaType.String: return l.ToString(stackPos, false);
				case LuaType.Nil: return null;
				case LuaType.UserData:
					string s = ToObject(L, stackPos) as string;
					if (s != null) return s;
					break;
			}
			throw ArgError(L, stackPos, "string");
		}

		public static byte[] CheckByteBuffer(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			switch (l.Type(stackPos))
			{
				case LuaType.String: return l.ToBuffer(stackPos, false);
				case LuaType.Nil: return null;
				case LuaType.UserData:
					byte[] b = ToObject(L, stackPos) as byte[];
					if (b != null) return b;
					break;
			}
			throw ArgError(L, stackPos, "byte[]");
		}

		public static LuaFunction CheckLuaFunction(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			LuaType t = l.Type(stackPos);
			if (t == LuaType.Nil) return null;
			if (t != LuaType.Function) throw ArgError(L, stackPos, "function");
			l.PushCopy(stackPos);
			return new LuaFunction(l.Ref(LuaRegistry.Index), LuaState.Get(L));
		}

		public static LuaTable CheckLuaTable(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			LuaType t = l.Type(stackPos);
			if (t == LuaType.Nil) return null;
			if (t != LuaType.Table) throw ArgError(L, stackPos, "table");
			l.PushCopy(stackPos);
			return new LuaTable(l.Ref(LuaRegistry.Index), LuaState.Get(L));
		}

		public static Delegate CheckDelegate<T>(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			switch (l.Type(stackPos))
			{
				case LuaType.Nil: return null;
				case LuaType.Function: return DelegateFactory.Create(typeof(T), CheckLuaFunction(L, stackPos));
				case LuaType.UserData:
					Delegate d = ToObject(L, stackPos) as Delegate;
					if (d is T) return d;
					break;
			}
			throw ArgError(L, stackPos, typeof(T).Name);
		}

		// A Lua array table (1..n) or a pushed T[].
		public static T[] CheckObjectArray<T>(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			switch (l.Type(stackPos))
			{
				case LuaType.Nil: return null;
				case LuaType.UserData:
					T[] arr = ToObject(L, stackPos) as T[];
					if (arr != null) return arr;
					break;
				case LuaType.Table:
					int n = l.RawLen(stackPos);
					var r = new T[n];
					int pos = l.AbsIndex(stackPos);
					for (int i = 0; i < n; i++)
					{
						l.RawGetInteger(pos, i + 1);
						try { r[i] = (T)CheckObject(L, -1, typeof(T)); }
						finally { l.Pop(1); }
					}
					return r;
			}
			throw ArgError(L, stackPos, typeof(T).Name + "[]");
		}

		// Any Lua value as a C# value: numbers as double, tables as LuaTable, functions as LuaFunction.
		public static object ToVarObject(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			switch (l.Type(stackPos))
			{
				case LuaType.Number: return l.ToNumber(stackPos);
				case LuaType.String: return l.ToString(stackPos, false);
				case LuaType.Boolean: return l.ToBoolean(stackPos);
				case LuaType.UserData: return ToObject(L, stackPos);
				case LuaType.LightUserData: return l.ToUserData(stackPos);
				// Every table becomes a LuaTable here. ToLua's version first looks for a
				// value-type marker on the table's metatable and, for such tables, returns a
				// struct such as Vector3 or Quaternion.
				case LuaType.Table: return CheckLuaTable(L, stackPos);
				case LuaType.Function: return CheckLuaFunction(L, stackPos);
				default: return null;
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int op_ToString(IntPtr L)
		{
			object o = ToObject(L, 1);
			LuaDLL.lua_pushstring(L, o != null ? o.ToString() : "null");
			return 1;
		}

		public static void Push(IntPtr L, Enum e)
		{
			if (e == null) LuaState.LuaOf(L).PushNil();
			else LuaState.Get(L).PushUserObject(LuaState.LuaOf(L), e);
		}

		// Pushes any C# value: primitives as Lua values, Lua references as themselves, the rest as objects.
		public static void Push(IntPtr L, object obj)
		{
			Lua l = LuaState.LuaOf(L);
			if (obj == null) { l.PushNil(); return; }
			switch (Type.GetTypeCode(obj.GetType()))
			{
				case TypeCode.String: l.PushString((string)obj); return;
				case TypeCode.Boolean: l.PushBoolean((bool)obj); return;
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.Char:
					// Integer types go out as plain Lua integers here, and KeraLua's Lua keeps
					// them exact up to 64 bits. ToLua pushes long and ulong as its own int64 and
					// uint64 userdata instead. A ulong above long.MaxValue wraps, so 2^63 arrives
					// in Lua as -2^63.
					if (!(obj is Enum)) { l.PushInteger(Convert.ToInt64(obj, CultureInfo.InvariantCulture)); return; }
					break;
				case TypeCode.UInt64:
					if (!(obj is Enum)) { l.PushInteger(unchecked((long)(ulong)obj)); return; }
					break;
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					l.PushNumber(Convert.ToDouble(obj, CultureInfo.InvariantCulture)); return;
			}
			LuaBaseRef r = obj as LuaBaseRef;
			if (r != null) { r.PushSelf(l); return; }
			if (PushValue(L, obj)) return;
			PushObject(L, obj);
		}

		// Class objects: nil for null (and for a destroyed Unity object, which equals null).
		public static void PushObject(IntPtr L, object o)
		{
			Lua l = LuaState.LuaOf(L);
			if (o == null || o.Equals(null)) l.PushNil();
			else LuaState.Get(L).PushUserObject(l, o);
		}

		public static void PushSealed<T>(IntPtr L, T o)
		{
			PushObject(L, o);
		}

		internal static object ChangeType(object o, Type t)
		{
			if (o == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(o)) return o;
			Type u = Nullable.GetUnderlyingType(t) ?? t;
			if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(o, CultureInfo.InvariantCulture));
			if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return Convert.ChangeType(o, u, CultureInfo.InvariantCulture);
			throw new InvalidCastException("cannot convert " + o.GetType().Name + " to " + t.Name);
		}
	}
}
