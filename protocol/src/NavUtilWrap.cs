/// <summary>
/// Exposes the static NavUtil helpers, its parameterless constructor and its two static list fields
/// to Lua through tolua. Register must be called with a LuaState; it attaches every name to the
/// NavUtil class table between BeginClass and EndClass, and each name maps to one callback below.
/// Each callback reads its arguments off the Lua stack by position and converts them to C# types.
/// It then calls the matching NavUtil member, pushes any result and returns how many values it left
/// for Lua. Any C# exception is caught and turned into a Lua error, so none unwinds through the
/// native Lua call.
/// </summary>
public class NavUtilWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// Opens the Lua class table for NavUtil with object as its base; every registration until
		// EndClass attaches to that table.
		L.BeginClass(typeof(NavUtil), typeof(object));
		L.RegFunction("Clear", new LuaInterface.LuaCSFunction(Clear));
		L.RegFunction("LoadNav", new LuaInterface.LuaCSFunction(LoadNav));
		L.RegFunction("InitNavTriInfoFromNavMesh", new LuaInterface.LuaCSFunction(InitNavTriInfoFromNavMesh));
		L.RegFunction("GetPathFromNavMesh", new LuaInterface.LuaCSFunction(GetPathFromNavMesh));
		L.RegFunction("CrossProduct", new LuaInterface.LuaCSFunction(CrossProduct));
		L.RegFunction("IsEqualZero", new LuaInterface.LuaCSFunction(IsEqualZero));
		L.RegFunction("CheckCross", new LuaInterface.LuaCSFunction(CheckCross));
		L.RegFunction("GetNavTriangleBaseInfo", new LuaInterface.LuaCSFunction(GetNavTriangleBaseInfo));
		L.RegFunction("GetHashMinValue", new LuaInterface.LuaCSFunction(GetHashMinValue));
		L.RegFunction("BuildPath", new LuaInterface.LuaCSFunction(BuildPath));
		L.RegFunction("GetTargetWayPoints", new LuaInterface.LuaCSFunction(GetTargetWayPoints));
		L.RegFunction("GetFurthestWayPoint", new LuaInterface.LuaCSFunction(GetFurthestWayPoint));
		L.RegFunction("GetClosestTriangle", new LuaInterface.LuaCSFunction(GetClosestTriangle));
		L.RegFunction("Sqrt", new LuaInterface.LuaCSFunction(Sqrt));
		L.RegFunction("WorldToScreenPoint", new LuaInterface.LuaCSFunction(WorldToScreenPoint));
		L.RegFunction("worldpos_to_nguipos", new LuaInterface.LuaCSFunction(worldpos_to_nguipos));
		L.RegFunction("worldpos_to_localpos", new LuaInterface.LuaCSFunction(worldpos_to_localpos));
		L.RegFunction("PlaySound", new LuaInterface.LuaCSFunction(PlaySound));
		L.RegFunction("AdjustScrollview", new LuaInterface.LuaCSFunction(AdjustScrollview));
		L.RegFunction("IsScrollviewEnd", new LuaInterface.LuaCSFunction(IsScrollviewEnd));
		// New is bound to the constructor callback, so Lua creates instances with NavUtil.New().
		L.RegFunction("New", _CreateNavUtil);
		// __tostring uses the shared tolua helper rather than a callback defined in this class.
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		// navList and meshPolys are registered as variables, so Lua reads and assigns them like
		// fields, and each access runs through the matching get_ or set_ callback below.
		L.RegVar("navList", get_navList, set_navList);
		L.RegVar("meshPolys", get_meshPolys, set_meshPolys);
		L.EndClass();
	}

	/// <summary>
	/// Marks the static method as a native callback, which Mono needs on ahead-of-time platforms
	/// before a managed method can be handed to native Lua code.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateNavUtil(System.IntPtr L)
	{
		try
		{
			// Only a call with zero arguments constructs an object; any other count raises a Lua
			// error.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				NavUtil obj = new NavUtil();
				LuaInterface.ToLua.PushObject(L, obj);
				// Returning 1 tells Lua that one value, the new object, was left on the stack.
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: NavUtil.New");
			}
		}
		catch (System.Exception e)
		{
			// Converts the exception into a Lua error instead of letting it unwind through the
			// native caller; every callback here ends the same way.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Clear(System.IntPtr L)
	{
		try
		{
			// Raises a Lua error if Lua passes any argument; returns 0 because nothing is pushed.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			NavUtil.Clear();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int LoadNav(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			// CheckObject raises a Lua error if slot 1 is not a navMeshInfo; the polygon list
			// NavUtil builds from it is pushed back as one value.
			navMeshInfo navMesh = (navMeshInfo)LuaInterface.ToLua.CheckObject<navMeshInfo>(L, 1);
			System.Collections.Generic.List<NavPolygon> o = NavUtil.LoadNav(navMesh);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int InitNavTriInfoFromNavMesh(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			navMeshInfo navMesh = (navMeshInfo)LuaInterface.ToLua.CheckObject<navMeshInfo>(L, 1);
			// Called only for its effect on NavUtil; nothing is pushed, so Lua receives no return
			// value.
			NavUtil.InitNavTriInfoFromNavMesh(navMesh);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetPathFromNavMesh(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			int posX;
			// Each coordinate is a Lua number cast to int, which truncates toward zero: 12.9
			// becomes 12 and -3.7 becomes -3, so callers wanting rounding must round before
			// calling.
			posX = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 1);
			int posZ;
			posZ = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			int targetPosX;
			targetPosX = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			int targetPosZ;
			targetPosZ = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
			// Arguments are taken in stack order: start X, start Z, target X, target Z; the
			// resulting int list is returned to Lua as a single value.
			System.Collections.Generic.List<int> o = NavUtil.GetPathFromNavMesh(posX, posZ, targetPosX, targetPosZ);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int CrossProduct(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// The overload is picked by argument count alone: two vectors call the two-operand
			// form, and three call the form that takes an origin followed by two points. Any other
			// count raises a Lua error.
			if (count == 2)
			{
				Vector2i vec1 = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 1);
				Vector2i vec2 = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 2);
				long o = NavUtil.CrossProduct(vec1, vec2);
				// The long result goes through tolua's int64 push rather than being pushed as a
				// plain Lua number.
				LuaInterface.LuaDLL.tolua_pushint64(L, o);
				return 1;
			}
			else if (count == 3)
			{
				Vector2i o = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 1);
				Vector2i p1 = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 2);
				Vector2i p2 = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 3);
				long o2 = NavUtil.CrossProduct(o, p1, p2);
				LuaInterface.LuaDLL.tolua_pushint64(L, o2);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: NavUtil.CrossProduct");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IsEqualZero(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// The overload is chosen from the type in slot 1, with Vector2i tried before Int64. A
			// single argument of any other type, or any other argument count, raises a Lua error.
			if (count == 1 && LuaInterface.TypeChecker.CheckTypes<Vector2i>(L, 1))
			{
				bool o = NavUtil.IsEqualZero((Vector2i)LuaInterface.ToLua.ToObject(L, 1));
				LuaInterface.LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			else if (count == 1 && LuaInterface.TypeChecker.CheckTypes<System.Int64>(L, 1))
			{
				bool o = NavUtil.IsEqualZero(LuaInterface.LuaDLL.tolua_toint64(L, 1));
				LuaInterface.LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: NavUtil.IsEqualZero");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int CheckCross(System.IntPtr L)
	{
		try
		{
			// Four Vector2i arguments are read in the order AP, AB, AC, BC and forwarded
			// unchanged; the bool result is the only value pushed.
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			Vector2i AP;
			AP = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 1);
			Vector2i AB;
			AB = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 2);
			Vector2i AC;
			AC = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 3);
			Vector2i BC;
			BC = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 4);
			bool o = NavUtil.CheckCross(AP, AB, AC, BC);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetNavTriangleBaseInfo(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<NavPolygon> navPolygons;
			// Generic collection arguments use the typeof overload of CheckObject. Slot 1 must be
			// a List of NavPolygon, the type LoadNav returns, and slot 2 the navMeshInfo.
			navPolygons = (System.Collections.Generic.List<NavPolygon>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<NavPolygon>));
			navMeshInfo navMesh;
			navMesh = (navMeshInfo)LuaInterface.ToLua.CheckObject<navMeshInfo>(L, 2);
			System.Collections.Generic.List<NavTriangle> o = NavUtil.GetNavTriangleBaseInfo(navPolygons, navMesh);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetHashMinValue(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.Dictionary<int, NavTriangle> hash;
			hash = (System.Collections.Generic.Dictionary<int, NavTriangle>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.Dictionary<int, NavTriangle>));
			// Takes one dictionary keyed by int and pushes the single NavTriangle that
			// NavUtil.GetHashMinValue selects from it.
			NavTriangle o = NavUtil.GetHashMinValue(hash);
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int BuildPath(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			NavTriangle startTri;
			startTri = (NavTriangle)LuaInterface.ToLua.CheckObject<NavTriangle>(L, 1);
			NavTriangle endTri;
			endTri = (NavTriangle)LuaInterface.ToLua.CheckObject<NavTriangle>(L, 2);
			// Start and end triangles are forwarded in that order. The returned triangle list has
			// the type that GetTargetWayPoints, GetFurthestWayPoint and GetClosestTriangle accept,
			// so Lua can pass it straight on.
			System.Collections.Generic.List<NavTriangle> o = NavUtil.BuildPath(startTri, endTri);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetTargetWayPoints(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<NavTriangle> triList;
			triList = (System.Collections.Generic.List<NavTriangle>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<NavTriangle>));
			Vector2i startPos;
			startPos = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 2);
			Vector2i targetPos;
			targetPos = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 3);
			// Takes the triangle list first, then the start and target positions; the waypoint
			// list comes back as one value.
			System.Collections.Generic.List<Vector2i> o = NavUtil.GetTargetWayPoints(triList, startPos, targetPos);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetFurthestWayPoint(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			WayPoint current;
			// The argument order differs from GetTargetWayPoints: the current WayPoint comes
			// first, then the triangle list, then the start position.
			current = (WayPoint)LuaInterface.ToLua.CheckObject<WayPoint>(L, 1);
			System.Collections.Generic.List<NavTriangle> triList;
			triList = (System.Collections.Generic.List<NavTriangle>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<NavTriangle>));
			Vector2i startPos;
			startPos = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 3);
			WayPoint o = NavUtil.GetFurthestWayPoint(current, triList, startPos);
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetClosestTriangle(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<NavTriangle> tris;
			tris = (System.Collections.Generic.List<NavTriangle>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<NavTriangle>));
			Vector2i pos;
			pos = (Vector2i)LuaInterface.ToLua.CheckObject<Vector2i>(L, 2);
			// Pushes the single NavTriangle that NavUtil picks from the list for the given
			// position.
			NavTriangle o = NavUtil.GetClosestTriangle(tris, pos);
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Sqrt(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Int64 val;
			// tolua_checkint64 reads slot 1 as a 64-bit integer and raises a Lua error for other
			// types; the integer result is pushed back through the int64 path.
			val = (System.Int64)LuaInterface.LuaDLL.tolua_checkint64(L, 1);
			System.Int64 o = NavUtil.Sqrt(val);
			LuaInterface.LuaDLL.tolua_pushint64(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int WorldToScreenPoint(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			// ToVector3 turns the Lua Vector3 in slot 1 into a UnityEngine.Vector3, and the
			// Vector3 NavUtil returns is pushed back as a Lua Vector3.
			UnityEngine.Vector3 pos = LuaInterface.ToLua.ToVector3(L, 1);
			UnityEngine.Vector3 o = NavUtil.WorldToScreenPoint(pos);
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int worldpos_to_nguipos(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityEngine.Vector3 worldPos;
			worldPos = LuaInterface.ToLua.ToVector3(L, 1);
			UnityEngine.GameObject NGUIRoot;
			// Slot 2 must be a GameObject. The world position and that root object are forwarded,
			// and the converted Vector3 is pushed.
			NGUIRoot = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.GameObject));
			UnityEngine.Vector3 o = NavUtil.worldpos_to_nguipos(worldPos, NGUIRoot);
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int worldpos_to_localpos(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityEngine.Vector3 worldPos;
			worldPos = LuaInterface.ToLua.ToVector3(L, 1);
			UnityEngine.GameObject ParentRoot;
			// Same layout as worldpos_to_nguipos: a world position, then a GameObject parent, with
			// the converted Vector3 pushed back.
			ParentRoot = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 2, typeof(UnityEngine.GameObject));
			UnityEngine.Vector3 o = NavUtil.worldpos_to_localpos(worldPos, ParentRoot);
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int PlaySound(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityEngine.AudioSource audioSource;
			audioSource = (UnityEngine.AudioSource)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityEngine.AudioSource));
			string path;
			path = LuaInterface.ToLua.CheckString(L, 2);
			UnityEngine.AudioSource o = NavUtil.PlaySound(audioSource, path);
			// The AudioSource that NavUtil.PlaySound returns is pushed back, so Lua gets a
			// reference it can keep using after the call.
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AdjustScrollview(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 5);
			UnityEngine.GameObject scrollView;
			scrollView = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityEngine.GameObject));
			float viewHeight;
			viewHeight = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			float viewWidth;
			viewWidth = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			float ItemHeight;
			ItemHeight = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
			int ItemCount;
			// Height, width and item height stay fractional as floats, while the item count in
			// slot 5 is truncated to int, so 4.9 becomes 4.
			ItemCount = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 5);
			NavUtil.AdjustScrollview(scrollView, viewHeight, viewWidth, ItemHeight, ItemCount);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IsScrollviewEnd(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			UnityEngine.GameObject scrollView;
			scrollView = (UnityEngine.GameObject)LuaInterface.ToLua.CheckObject(L, 1, typeof(UnityEngine.GameObject));
			// Slot 1 must be a GameObject; the bool answer is the only value pushed.
			bool o = NavUtil.IsScrollviewEnd(scrollView);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_navList(System.IntPtr L)
	{
		try
		{
			// Pushes whatever NavUtil.navList holds at the moment of the read; no stack slot is
			// read.
			LuaInterface.ToLua.PushSealed(L, NavUtil.navList);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_meshPolys(System.IntPtr L)
	{
		try
		{
			// Pushes the current NavUtil.meshPolys value in the same way as get_navList.
			LuaInterface.ToLua.PushSealed(L, NavUtil.meshPolys);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_navList(System.IntPtr L)
	{
		try
		{
			// The new value is read from slot 2, not slot 1, and replaces NavUtil.navList as a
			// whole. A value of the wrong type raises a Lua error before the assignment, which
			// leaves the field unchanged.
			NavUtil.navList = (System.Collections.Generic.List<NavTriangle>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<NavTriangle>));
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_meshPolys(System.IntPtr L)
	{
		try
		{
			// Same rule as set_navList: slot 2 must be a List of NavPolygon lists. It replaces
			// NavUtil.meshPolys only when the type check passes.
			NavUtil.meshPolys = (System.Collections.Generic.List<System.Collections.Generic.List<NavPolygon>>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<System.Collections.Generic.List<NavPolygon>>));
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
