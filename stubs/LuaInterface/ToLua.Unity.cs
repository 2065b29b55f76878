// Stand-in for ToLua's LuaInterface.ToLua members for Unity types, handing on to KeraLua: Unity's value
// types travel as plain Lua tables with their fields (x, y, z, w / r, g, b, a), Unity objects as
// userdata (nil once destroyed).
using System;
using KeraLua;
using UnityEngine;

namespace LuaInterface
{
	public static partial class ToLua
	{
		/// <summary>
		/// PushFields writes the first names.Length values under one-letter keys, so "xy" stores
		/// only a and b, and Field reads 0 for a non-table argument or a missing or non-number
		/// field; the tables carry no metatable here, unlike ToLua, whose Vector3 and similar
		/// tables get its Lua-side class metatables.
		/// </summary>
		static void PushFields(IntPtr L, string names, float a, float b, float c = 0, float d = 0)
		{
			Lua l = LuaState.LuaOf(L);
			l.CreateTable(0, names.Length);
			float[] v = { a, b, c, d };
			for (int i = 0; i < names.Length; i++)
			{
				l.PushNumber(v[i]);
				l.SetFieldRaw(-2, names[i].ToString());
			}
		}

		static float Field(Lua l, int pos, string name)
		{
			if (l.Type(pos) != LuaType.Table) return 0;
			l.RawGetByName(pos, name);
			float f = (float)l.ToNumber(-1);
			l.Pop(1);
			return f;
		}

		public static void Push(IntPtr L, Vector2 v) { PushFields(L, "xy", v.x, v.y); }
		public static void Push(IntPtr L, Vector3 v) { PushFields(L, "xyz", v.x, v.y, v.z); }
		public static void Push(IntPtr L, Vector4 v) { PushFields(L, "xyzw", v.x, v.y, v.z, v.w); }
		public static void Push(IntPtr L, Quaternion q) { PushFields(L, "xyzw", q.x, q.y, q.z, q.w); }
		public static void Push(IntPtr L, Color c) { PushFields(L, "rgba", c.r, c.g, c.b, c.a); }
		public static void Push(IntPtr L, UnityEngine.Object obj) { PushObject(L, obj); }

		public static Vector2 ToVector2(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			int p = l.AbsIndex(stackPos);
			return new Vector2(Field(l, p, "x"), Field(l, p, "y"));
		}

		public static Vector3 ToVector3(IntPtr L, int stackPos)
		{
			Lua l = LuaState.LuaOf(L);
			int p = l.AbsIndex(stackPos);
			return new Vector3(Field(l, p, "x"), Field(l, p, "y"), Field(l, p, "z"));
		}

		static bool PushValue(IntPtr L, object o)
		{
			if (o is Vector3) Push(L, (Vector3)o);
			else if (o is Vector2) Push(L, (Vector2)o);
			else if (o is Color) Push(L, (Color)o);
			else if (o is Quaternion) Push(L, (Quaternion)o);
			else if (o is Vector4) Push(L, (Vector4)o);
			else return false;
			return true;
		}
	}

	public static partial class TypeChecker
	{
		static bool IsValueTable(Type t)
		{
			return t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color) || t == typeof(Quaternion) || t == typeof(Vector4);
		}
	}
}
