/*
 * Exposes MapManager's scene-loading, camera and navigation-query methods to Lua through ToLua.
 * Register creates the Lua class table with MonoBehaviour as its base. Every callback follows one
 * pattern: check the exact argument count, fetch the MapManager from stack slot 1, convert the
 * remaining Lua values to C# types, call the instance method and push zero or one result. Lua
 * numbers arrive as doubles and are narrowed to float or truncated to int before the call.
 * Exceptions from argument checks or from MapManager itself are caught in each callback and
 * reported to Lua as errors.
 */
using System;
using LuaInterface;
using UnityEngine;

public class MapManagerWrap
{
	/// <summary>
	/// Run once per LuaState before scripts use MapManager. Except for __eq and __tostring, the Lua
	/// names match the C# method names exactly, lowercase ones included, so scripts call them as
	/// spelled here.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(MapManager), typeof(MonoBehaviour), null);
		L.RegFunction("fini", new LuaCSFunction(MapManagerWrap.fini));
		L.RegFunction("LoadScene", new LuaCSFunction(MapManagerWrap.LoadScene));
		L.RegFunction("IsLoading", new LuaCSFunction(MapManagerWrap.IsLoading));
		L.RegFunction("LoadProgress", new LuaCSFunction(MapManagerWrap.LoadProgress));
		L.RegFunction("SetScene", new LuaCSFunction(MapManagerWrap.SetScene));
		L.RegFunction("SaveCam", new LuaCSFunction(MapManagerWrap.SaveCam));
		L.RegFunction("LoadCam", new LuaCSFunction(MapManagerWrap.LoadCam));
		L.RegFunction("SetInitCam", new LuaCSFunction(MapManagerWrap.SetInitCam));
		L.RegFunction("SetCurCam", new LuaCSFunction(MapManagerWrap.SetCurCam));
		L.RegFunction("SetVCam", new LuaCSFunction(MapManagerWrap.SetVCam));
		L.RegFunction("SetTargetCam", new LuaCSFunction(MapManagerWrap.SetTargetCam));
		L.RegFunction("WorldToScreenPoint", new LuaCSFunction(MapManagerWrap.WorldToScreenPoint));
		L.RegFunction("UnloadScene", new LuaCSFunction(MapManagerWrap.UnloadScene));
		L.RegFunction("shake_cam", new LuaCSFunction(MapManagerWrap.shake_cam));
		L.RegFunction("in_view", new LuaCSFunction(MapManagerWrap.in_view));
		L.RegFunction("load_nmi", new LuaCSFunction(MapManagerWrap.load_nmi));
		L.RegFunction("clear_nmi", new LuaCSFunction(MapManagerWrap.clear_nmi));
		L.RegFunction("can_move", new LuaCSFunction(MapManagerWrap.can_move));
		L.RegFunction("can_move1", new LuaCSFunction(MapManagerWrap.can_move1));
		// With __eq registered, Lua's == on two MapManager userdata goes through Unity object
		// equality rather than Lua's default identity test.
		L.RegFunction("__eq", new LuaCSFunction(MapManagerWrap.op_Equality));
		L.RegFunction("__tostring", new LuaCSFunction(ToLua.op_ToString));
		L.EndClass();
	}

	/// <summary>
	/// Returns 0 because fini produces no value. The attribute lets native Lua call this static
	/// method in AOT builds.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int fini(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			mapManager.fini();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int LoadScene(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 3);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			string scene = ToLua.CheckString(L, 2);
			// The function is handed to LoadScene as a LuaFunction object, which can be held after
			// this callback returns.
			LuaFunction callback = ToLua.CheckLuaFunction(L, 3);
			mapManager.LoadScene(scene, callback);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int IsLoading(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			// IsLoading and LoadProgress each push exactly one value, so Lua can poll them.
			bool b = mapManager.IsLoading();
			LuaDLL.lua_pushboolean(L, b);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int LoadProgress(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float d = mapManager.LoadProgress();
			// Widening float to double for Lua's number type loses nothing; for example, 0.75f
			// arrives in Lua as 0.75.
			LuaDLL.lua_pushnumber(L, (double)d);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetScene(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 3);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			GameObject mapRoot = (GameObject)ToLua.CheckObject(L, 2, typeof(GameObject));
			Camera camera = (Camera)ToLua.CheckObject(L, 3, typeof(Camera));
			mapManager.SetScene(mapRoot, camera);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SaveCam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			mapManager.SaveCam();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int LoadCam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			mapManager.LoadCam();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetInitCam(IntPtr L)
	{
		int result;
		try
		{
			// Takes eight values: the instance, position x/y/z, rotation x/y/z and a field of
			// view. Passing fewer raises an error, because there are no defaults on this side.
			ToLua.CheckArgsCount(L, 8);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float posX = (float)LuaDLL.luaL_checknumber(L, 2);
			float posY = (float)LuaDLL.luaL_checknumber(L, 3);
			float posZ = (float)LuaDLL.luaL_checknumber(L, 4);
			float rotX = (float)LuaDLL.luaL_checknumber(L, 5);
			float rotY = (float)LuaDLL.luaL_checknumber(L, 6);
			float rotZ = (float)LuaDLL.luaL_checknumber(L, 7);
			// The field of view is truncated toward zero, not rounded: 59.9 from Lua becomes 59,
			// and -0.5 becomes 0.
			int fov = (int)LuaDLL.luaL_checknumber(L, 8);
			mapManager.SetInitCam(posX, posY, posZ, rotX, rotY, rotZ, fov);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetCurCam(IntPtr L)
	{
		int result;
		try
		{
			// SetCurCam, SetVCam and SetTargetCam share this shape: the instance plus three
			// coordinates narrowed from double to float, so 0.1 arrives as the nearest float
			// rather than exactly.
			ToLua.CheckArgsCount(L, 4);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float posX = (float)LuaDLL.luaL_checknumber(L, 2);
			float posY = (float)LuaDLL.luaL_checknumber(L, 3);
			float posZ = (float)LuaDLL.luaL_checknumber(L, 4);
			mapManager.SetCurCam(posX, posY, posZ);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetVCam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 4);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float posX = (float)LuaDLL.luaL_checknumber(L, 2);
			float posY = (float)LuaDLL.luaL_checknumber(L, 3);
			float posZ = (float)LuaDLL.luaL_checknumber(L, 4);
			mapManager.SetVCam(posX, posY, posZ);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int SetTargetCam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 4);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float posX = (float)LuaDLL.luaL_checknumber(L, 2);
			float posY = (float)LuaDLL.luaL_checknumber(L, 3);
			float posZ = (float)LuaDLL.luaL_checknumber(L, 4);
			mapManager.SetTargetCam(posX, posY, posZ);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int WorldToScreenPoint(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			// The point is read from slot 2 as a Vector3. The converted point is pushed back
			// through ToLua.Push as a Vector3, giving Lua one return value.
			Vector3 v = ToLua.ToVector3(L, 2);
			Vector3 o = mapManager.WorldToScreenPoint(v);
			ToLua.Push(L, o);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int UnloadScene(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			mapManager.UnloadScene();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int shake_cam(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			// The delay is narrowed to float with no range check here, so zero or negative values
			// pass straight to shake_cam.
			float delay = (float)LuaDLL.luaL_checknumber(L, 2);
			mapManager.shake_cam(delay);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int in_view(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 4);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			float x = (float)LuaDLL.luaL_checknumber(L, 2);
			float y = (float)LuaDLL.luaL_checknumber(L, 3);
			float z = (float)LuaDLL.luaL_checknumber(L, 4);
			// in_view yields an int, not a bool, and lua_pushinteger hands it to Lua as a number.
			// Because 0 is truthy in Lua, scripts must compare the value instead of testing it in
			// an if.
			int n = mapManager.in_view(x, y, z);
			LuaDLL.lua_pushinteger(L, n);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int load_nmi(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 2);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			string nmi_name = ToLua.CheckString(L, 2);
			mapManager.load_nmi(nmi_name);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int clear_nmi(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 1);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			mapManager.clear_nmi();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int can_move(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 3);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			// The coordinates are truncated toward zero rather than floored: (3.7, -2.2) from Lua
			// becomes (3, -2), not (3, -3).
			int x = (int)LuaDLL.luaL_checknumber(L, 2);
			int y = (int)LuaDLL.luaL_checknumber(L, 3);
			bool b = mapManager.can_move(x, y);
			LuaDLL.lua_pushboolean(L, b);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaDLL.toluaL_exception(L, e);
		}
		return result;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int can_move1(IntPtr L)
	{
		int result;
		try
		{
			ToLua.CheckArgsCount(L, 3);
			MapManager mapManager = (MapManager)ToLua.CheckObject<MapManager>(L, 1);
			// can_move1 uses the same argument shape and truncation as can_move; only the
			// MapManager method that is called differs.
			int x = (int)LuaDLL.luaL_checknumber(L, 2);
			int y = (int)LuaDLL.luaL_checknumber(L, 3);
			bool b = mapManager.can_move1(x, y);
			LuaDLL.lua_pushboolean(L, b);
			result = 1;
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
			// Both operands are read without type checks and cast to UnityEngine.Object. A
			// non-Unity value throws an InvalidCastException, which the catch reports as a Lua
			// error.
			UnityEngine.Object obj = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			// Unity's == treats a destroyed object as null, so a MapManager whose GameObject was
			// destroyed compares equal to another destroyed object.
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
