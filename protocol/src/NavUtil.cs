using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Navigation over the loaded map's triangle mesh, in the battle's fixed-point units (1/10000 of a
/// world unit, x then world z), and a few screen helpers the Lua UI calls. navList holds the
/// triangles of the current map, each at the index equal to its ID; meshPolys holds the polygons
/// of every mesh loaded since the last Clear.
/// </summary>
public class NavUtil
{
	public static List<NavTriangle> navList = new List<NavTriangle>();
	public static List<List<NavPolygon>> meshPolys = new List<List<NavPolygon>>();
	static int session;

	public static void Clear()
	{
		navList = new List<NavTriangle>();
		meshPolys = new List<List<NavPolygon>>();
		BattleGrid.clear();
	}

	/// <summary>
	/// The walkable triangles of a map, one polygon each, corners in the stored order.
	/// </summary>
	public static List<NavPolygon> LoadNav(navMeshInfo navMesh)
	{
		var polys = new List<NavPolygon>();
		if (navMesh == null || navMesh.vertices == null || navMesh.triangles == null) return polys;
		int count = navMesh.vertices.Length / 2;
		for (int i = 0; i + 2 < navMesh.triangles.Length; i += 3) {
			var poly = new NavPolygon { ID = polys.Count };
			for (int k = 0; k < 3; k++) {
				int v = navMesh.triangles[i + k];
				if (v < 0 || v >= count) throw new ArgumentException("navigation mesh " + navMesh.name + " names missing vertex " + v);
				poly.Points.Add(new Vector2i(navMesh.vertices[v * 2], navMesh.vertices[v * 2 + 1]));
			}
			polys.Add(poly);
		}
		return polys;
	}

	/// <summary>
	/// Makes the map current: its polygons join meshPolys, its triangles become navList, and the
	/// battle grid takes its walkable, projectile and bush areas.
	/// </summary>
	public static void InitNavTriInfoFromNavMesh(navMeshInfo navMesh)
	{
		List<NavPolygon> polys = LoadNav(navMesh);
		meshPolys.Add(polys);
		navList = GetNavTriangleBaseInfo(polys, navMesh);
		BattleGrid.init(navMesh);
	}

	/// <summary>
	/// Fans each polygon into triangles numbered from 0 and links triangles that share a side.
	/// </summary>
	public static List<NavTriangle> GetNavTriangleBaseInfo(List<NavPolygon> navPolygons, navMeshInfo navMesh)
	{
		var tris = new List<NavTriangle>();
		if (navPolygons == null) return tris;
		foreach (NavPolygon poly in navPolygons) {
			if (poly == null || poly.Points.Count < 3) continue;
			for (int i = 1; i + 1 < poly.Points.Count; i++)
				tris.Add(new NavTriangle(tris.Count, poly.Points[0], poly.Points[i], poly.Points[i + 1]));
		}
		// A side is keyed by its two ends in either order; the second triangle to claim it is the
		// first one's neighbour.
		var sides = new Dictionary<string, int>();
		foreach (NavTriangle tri in tris) {
			for (int side = 0; side < 3; side++) {
				Line2D line = tri.GetSide(side);
				string key = SideKey(line.startPoint, line.endPoint);
				int other;
				if (sides.TryGetValue(key, out other)) {
					NavTriangle first = tris[other / 3];
					first.SetNeighbor(other % 3, tri.ID);
					tri.SetNeighbor(side, first.ID);
				} else sides[key] = tri.ID * 3 + side;
			}
		}
		return tris;
	}

	static string SideKey(Vector2i a, Vector2i b)
	{
		bool ordered = a.x < b.x || (a.x == b.x && a.y <= b.y);
		Vector2i lo = ordered ? a : b, hi = ordered ? b : a;
		return lo.x + "," + lo.y + "," + hi.x + "," + hi.y;
	}

	/// <summary>
	/// Waypoints from (posX, posZ) to the target as x, z pairs, the start left out. Empty when
	/// either end is off the mesh or no corridor joins them.
	/// </summary>
	public static List<int> GetPathFromNavMesh(int posX, int posZ, int targetPosX, int targetPosZ)
	{
		var result = new List<int>();
		var start = new Vector2i(posX, posZ);
		var target = new Vector2i(targetPosX, targetPosZ);
		NavTriangle startTri = GetClosestTriangle(navList, start);
		NavTriangle endTri = GetClosestTriangle(navList, target);
		if (startTri == null || endTri == null) return result;
		List<NavTriangle> corridor = BuildPath(startTri, endTri);
		if (corridor.Count == 0) return result;
		foreach (Vector2i p in GetTargetWayPoints(corridor, start, target)) {
			result.Add(p.x);
			result.Add(p.y);
		}
		return result;
	}

	public static long CrossProduct(Vector2i vec1, Vector2i vec2)
	{
		return (long)vec1.x * vec2.y - (long)vec1.y * vec2.x;
	}

	/// <summary>
	/// Cross product of (p1 - o) and (p2 - o): positive when p2 lies anticlockwise of p1 seen from o.
	/// </summary>
	public static long CrossProduct(Vector2i o, Vector2i p1, Vector2i p2)
	{
		return ((long)p1.x - o.x) * ((long)p2.y - o.y) - ((long)p1.y - o.y) * ((long)p2.x - o.x);
	}

	public static bool IsEqualZero(Vector2i data)
	{
		return data == null || (data.x == 0 && data.y == 0);
	}

	public static bool IsEqualZero(long data)
	{
		return data == 0;
	}

	/// <summary>
	/// True when the point P, given as AP from corner A, lies inside or on triangle ABC, given by
	/// its sides AB and AC from A and BC from B.
	/// </summary>
	public static bool CheckCross(Vector2i AP, Vector2i AB, Vector2i AC, Vector2i BC)
	{
		long c1 = CrossProduct(AB, AP);
		long c2 = CrossProduct(BC, new Vector2i(AP.x - AB.x, AP.y - AB.y));
		long c3 = CrossProduct(new Vector2i(-AC.x, -AC.y), new Vector2i(AP.x - AC.x, AP.y - AC.y));
		return (c1 >= 0 && c2 >= 0 && c3 >= 0) || (c1 <= 0 && c2 <= 0 && c3 <= 0);
	}

	/// <summary>
	/// The open triangle with the lowest F value (the lower ID on a tie), or null when none is open.
	/// </summary>
	public static NavTriangle GetHashMinValue(Dictionary<int, NavTriangle> hash)
	{
		NavTriangle best = null;
		foreach (NavTriangle tri in hash.Values)
			if (best == null || tri.FValue < best.FValue || (tri.FValue == best.FValue && tri.ID < best.ID)) best = tri;
		return best;
	}

	/// <summary>
	/// A* over navList from startTri to endTri, stepping between neighbours by the distance of
	/// their centres. Returns the corridor from start to end, or an empty list when unreachable.
	/// </summary>
	public static List<NavTriangle> BuildPath(NavTriangle startTri, NavTriangle endTri)
	{
		var corridor = new List<NavTriangle>();
		if (startTri == null || endTri == null || navList == null) return corridor;
		int id = ++session;
		var open = new Dictionary<int, NavTriangle>();
		startTri.SessionID = id;
		startTri.ParentID = -1;
		startTri.GValue = 0;
		startTri.HValue = Distance(startTri.Center, endTri.Center);
		startTri.IsOpen = true;
		open[startTri.ID] = startTri;
		bool found = false;
		while (open.Count > 0) {
			NavTriangle current = GetHashMinValue(open);
			open.Remove(current.ID);
			current.IsOpen = false;
			if (current == endTri) { found = true; break; }
			for (int side = 0; side < 3; side++) {
				int next = current.GetNeighbor(side);
				if (next < 0 || next >= navList.Count) continue;
				NavTriangle tri = navList[next];
				double g = current.GValue + Distance(current.Center, tri.Center);
				if (tri.SessionID == id && (!tri.IsOpen || g >= tri.GValue)) continue;
				tri.SessionID = id;
				tri.ParentID = current.ID;
				tri.GValue = g;
				tri.HValue = Distance(tri.Center, endTri.Center);
				tri.IsOpen = true;
				open[tri.ID] = tri;
			}
		}
		if (!found) return corridor;
		for (NavTriangle tri = endTri; tri != null; tri = tri.ParentID >= 0 ? navList[tri.ParentID] : null) corridor.Add(tri);
		corridor.Reverse();
		return corridor;
	}

	static double Distance(Vector2i a, Vector2i b)
	{
		double dx = (double)a.x - b.x, dy = (double)a.y - b.y;
		return Math.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>
	/// Pulls the string through the corridor: the corners from startPos to targetPos, the start
	/// left out and the target last (alone when both are the same point).
	/// </summary>
	public static List<Vector2i> GetTargetWayPoints(List<NavTriangle> triList, Vector2i startPos, Vector2i targetPos)
	{
		var points = new List<Vector2i>();
		if (triList == null || triList.Count == 0 || startPos == null || targetPos == null) return points;
		var way = new WayPoint(startPos, triList[0]);
		// Each corner comes from a later portal than the one before, so the corridor length bounds
		// the number of corners.
		for (int guard = 0; guard <= triList.Count + 1; guard++) {
			way = GetFurthestWayPoint(way, triList, targetPos);
			// A corner that is also the next portal's end comes back once more; it is kept once.
			if (points.Count == 0 || !Same(points[points.Count - 1], way.Position)) points.Add(way.Position);
			if (Same(way.Position, targetPos)) break;
		}
		return points;
	}

	/// <summary>
	/// One step of the funnel: from the current corner, the furthest point that can be reached in
	/// a straight line inside the corridor, either a corner of a portal or the end of the path
	/// (targetPos). Portal k is the side through which triList[k] is entered.
	/// </summary>
	public static WayPoint GetFurthestWayPoint(WayPoint current, List<NavTriangle> triList, Vector2i targetPos)
	{
		int n = triList.Count;
		int start = Math.Max(0, triList.IndexOf(current.Triangle));
		Vector2i apex = current.Position, left = apex, right = apex;
		int leftIndex = start, rightIndex = start;
		for (int i = start + 1; i <= n; i++) {
			Vector2i portalLeft, portalRight;
			if (i == n || !Portal(triList[i - 1], triList[i], out portalLeft, out portalRight)) portalLeft = portalRight = targetPos;
			// Narrow the right side; crossing the left side makes the left corner the next point.
			if (CrossProduct(apex, right, portalRight) >= 0) {
				if (Same(apex, right) || CrossProduct(apex, left, portalRight) < 0) {
					right = portalRight;
					rightIndex = i;
				} else return new WayPoint(left, triList[Math.Min(leftIndex, n - 1)]);
			}
			if (CrossProduct(apex, left, portalLeft) <= 0) {
				if (Same(apex, left) || CrossProduct(apex, right, portalLeft) > 0) {
					left = portalLeft;
					leftIndex = i;
				} else return new WayPoint(right, triList[Math.Min(rightIndex, n - 1)]);
			}
			if (i == n || Same(portalLeft, targetPos) && Same(portalRight, targetPos)) break;
		}
		return new WayPoint(targetPos, triList[n - 1]);
	}

	/// <summary>
	/// The side shared by from and to, its ends named as seen travelling from from's centre.
	/// </summary>
	static bool Portal(NavTriangle from, NavTriangle to, out Vector2i left, out Vector2i right)
	{
		left = right = null;
		int side = from.GetWallIndex(to.ID);
		if (side < 0) return false;
		Line2D line = from.GetSide(side);
		bool anticlockwise = CrossProduct(from.Center, line.startPoint, line.endPoint) > 0;
		left = anticlockwise ? line.endPoint : line.startPoint;
		right = anticlockwise ? line.startPoint : line.endPoint;
		return true;
	}

	static bool Same(Vector2i a, Vector2i b)
	{
		return a.x == b.x && a.y == b.y;
	}

	/// <summary>
	/// The triangle containing pos, or else the one with the nearest border; null for an empty list.
	/// </summary>
	public static NavTriangle GetClosestTriangle(List<NavTriangle> tris, Vector2i pos)
	{
		if (tris == null || pos == null) return null;
		NavTriangle best = null;
		double bestDistance = double.MaxValue;
		foreach (NavTriangle tri in tris) {
			if (tri == null) continue;
			if (tri.IsPointIn(pos)) return tri;
			for (int side = 0; side < 3; side++) {
				Line2D line = tri.GetSide(side);
				double d = SegmentDistance(pos, line.startPoint, line.endPoint);
				if (d < bestDistance) { bestDistance = d; best = tri; }
			}
		}
		return best;
	}

	static double SegmentDistance(Vector2i p, Vector2i a, Vector2i b)
	{
		double abx = (double)b.x - a.x, aby = (double)b.y - a.y;
		double length = abx * abx + aby * aby;
		double t = length > 0 ? Math.Max(0, Math.Min(1, (((double)p.x - a.x) * abx + ((double)p.y - a.y) * aby) / length)) : 0;
		double dx = a.x + abx * t - p.x, dy = a.y + aby * t - p.y;
		return dx * dx + dy * dy;
	}

	/// <summary>
	/// Integer square root, rounded down; 0 for negative values.
	/// </summary>
	public static long Sqrt(long val)
	{
		if (val <= 0) return 0;
		long root = (long)Math.Sqrt(val);
		while (root * root > val) root--;
		while ((root + 1) * (root + 1) <= val) root++;
		return root;
	}

	public static Vector3 WorldToScreenPoint(Vector3 pos)
	{
		Camera camera = Camera.main;
		return camera == null ? Vector3.zero : camera.WorldToScreenPoint(pos);
	}

	/// <summary>
	/// The position under the NGUI root that shows over the given world point: world camera to
	/// screen, then the UI camera below the root back into the root's local space.
	/// </summary>
	public static Vector3 worldpos_to_nguipos(Vector3 worldPos, GameObject NGUIRoot)
	{
		if (NGUIRoot == null) return Vector3.zero;
		Vector3 screen = WorldToScreenPoint(worldPos);
		Camera ui = NGUIRoot.GetComponentInChildren<Camera>();
		Vector3 point = ui != null ? ui.ScreenToWorldPoint(screen) : screen;
		Vector3 local = NGUIRoot.transform.InverseTransformPoint(point);
		local.z = 0f;
		return local;
	}

	public static Vector3 worldpos_to_localpos(Vector3 worldPos, GameObject ParentRoot)
	{
		return ParentRoot == null ? worldPos : ParentRoot.transform.InverseTransformPoint(worldPos);
	}

	/// <summary>
	/// Plays the clip at Resources/path on the source; a missing clip plays nothing.
	/// </summary>
	public static AudioSource PlaySound(AudioSource audioSource, string path)
	{
		if (audioSource == null) return null;
		AudioClip clip = Resources.Load<AudioClip>(path);
		if (clip == null) return audioSource;
		audioSource.clip = clip;
		audioSource.Play();
		return audioSource;
	}

	/// <summary>
	/// After a list of itemCount rows of ItemHeight changes, shows its end when it is taller than
	/// the view and its start otherwise.
	/// </summary>
	public static void AdjustScrollview(GameObject scrollView, float viewHeight, float viewWidth, float ItemHeight, int ItemCount)
	{
		UIScrollView view = scrollView == null ? null : scrollView.GetComponent<UIScrollView>();
		if (view == null) return;
		view.InvalidateBounds();
		view.SetDragAmount(0f, ItemHeight * ItemCount > viewHeight ? 1f : 0f, false);
	}

	/// <summary>
	/// True when the bottom of the content is inside the view's clip area.
	/// </summary>
	public static bool IsScrollviewEnd(GameObject scrollView)
	{
		UIScrollView view = scrollView == null ? null : scrollView.GetComponent<UIScrollView>();
		if (view == null || view.panel == null || !view.shouldMoveVertically) return true;
		Vector4 clip = view.panel.finalClipRegion;
		return view.bounds.min.y >= clip.y - clip.w * 0.5f - 1f;
	}
}
