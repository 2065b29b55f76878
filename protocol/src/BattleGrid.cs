using System.Collections.Generic;

/// <summary>
/// The battle map's ground in the battle's fixed-point units (1/10000 of a world unit, x then world
/// z): where units may walk, where projectiles may fly, which bush ("cao") covers a point, and a
/// coarse grid of cells cell_size units wide recording where each player, effect and item is.
/// width_ and height_ count those cells; the grid covers the map from (0, 0) to its far border.
/// </summary>
public static class BattleGrid
{
	public const int cell_size = 20000;
	public static int width_, height_;

	static List<NavTriangle> walk = new List<NavTriangle>(), effect = new List<NavTriangle>();
	static List<NavTriangle>[] walkCells = new List<NavTriangle>[0], effectCells = new List<NavTriangle>[0];
	static int[] cao = new int[0];
	static readonly Dictionary<grid_type, Dictionary<object, int>> where = new Dictionary<grid_type, Dictionary<object, int>>();
	static readonly Dictionary<grid_type, Dictionary<int, HashSet<object>>> cells = new Dictionary<grid_type, Dictionary<int, HashSet<object>>>();

	/// <summary>
	/// Takes the map's walkable and projectile triangles and bushes, and empties the unit grid.
	/// </summary>
	public static void init(navMeshInfo info)
	{
		clear();
		if (info == null || info.vertices == null || info.triangles == null) return;
		int width = info.width, height = info.height;
		for (int i = 0; i + 1 < info.vertices.Length; i += 2) {
			if (info.width <= 0 && info.vertices[i] > width) width = info.vertices[i];
			if (info.height <= 0 && info.vertices[i + 1] > height) height = info.vertices[i + 1];
		}
		width_ = width / cell_size + 1;
		height_ = height / cell_size + 1;
		walk = Triangles(info.vertices, info.triangles);
		effect = info.effectTriangles != null && info.effectTriangles.Length > 0 ? Triangles(info.vertices, info.effectTriangles) : walk;
		walkCells = Index(walk);
		effectCells = effect == walk ? walkCells : Index(effect);
		cao = info.cao ?? new int[0];
	}

	public static void clear()
	{
		width_ = height_ = 0;
		walk = effect = new List<NavTriangle>();
		walkCells = effectCells = new List<NavTriangle>[0];
		cao = new int[0];
		where.Clear();
		cells.Clear();
	}

	static List<NavTriangle> Triangles(int[] vertices, int[] indices)
	{
		var list = new List<NavTriangle>();
		for (int i = 0; i + 2 < indices.Length; i += 3) {
			int a = indices[i], b = indices[i + 1], c = indices[i + 2];
			list.Add(new NavTriangle(list.Count, new Vector2i(vertices[a * 2], vertices[a * 2 + 1]),
				new Vector2i(vertices[b * 2], vertices[b * 2 + 1]), new Vector2i(vertices[c * 2], vertices[c * 2 + 1])));
		}
		return list;
	}

	/// <summary>
	/// For every cell, the triangles whose bounding box touches it, so a point test looks at a few.
	/// </summary>
	static List<NavTriangle>[] Index(List<NavTriangle> tris)
	{
		var index = new List<NavTriangle>[width_ * height_];
		foreach (NavTriangle tri in tris) {
			int minX = Cell(System.Math.Min(tri.PointA.x, System.Math.Min(tri.PointB.x, tri.PointC.x)), width_);
			int maxX = Cell(System.Math.Max(tri.PointA.x, System.Math.Max(tri.PointB.x, tri.PointC.x)), width_);
			int minY = Cell(System.Math.Min(tri.PointA.y, System.Math.Min(tri.PointB.y, tri.PointC.y)), height_);
			int maxY = Cell(System.Math.Max(tri.PointA.y, System.Math.Max(tri.PointB.y, tri.PointC.y)), height_);
			for (int x = minX; x <= maxX; x++)
				for (int y = minY; y <= maxY; y++) {
					int key = y * width_ + x;
					if (index[key] == null) index[key] = new List<NavTriangle>();
					index[key].Add(tri);
				}
		}
		return index;
	}

	static int Cell(long value, int count)
	{
		long cell = value < 0 ? 0 : value / cell_size;
		return (int)System.Math.Min(count - 1, cell);
	}

	static bool Inside(List<NavTriangle>[] index, long x, long y)
	{
		if (x < 0 || y < 0 || x / cell_size >= width_ || y / cell_size >= height_) return false;
		List<NavTriangle> tris = index[(int)(y / cell_size) * width_ + (int)(x / cell_size)];
		if (tris == null) return false;
		var p = new Vector2i((int)x, (int)y);
		foreach (NavTriangle tri in tris)
			if (tri.IsPointIn(p)) return true;
		return false;
	}

	/// <summary>
	/// True when a unit may stand at (x, y): the point is on the walkable mesh (borders included).
	/// </summary>
	public static bool can_move(long x, long y)
	{
		return Inside(walkCells, x, y);
	}

	/// <summary>
	/// True when a projectile or ground effect may be at (x, y).
	/// </summary>
	public static bool can_effect_move(long x, long y)
	{
		return Inside(effectCells, x, y);
	}

	/// <summary>
	/// The bush covering (x, y), numbered from 1, or 0 in the open.
	/// </summary>
	public static int get_cao(long x, long y)
	{
		for (int i = 0; i + 3 < cao.Length; i += 4)
			if (x >= cao[i] && y >= cao[i + 1] && x <= cao[i + 2] && y <= cao[i + 3]) return i / 4 + 1;
		return 0;
	}

	/// <summary>
	/// Records (or moves) a player by guid, or an effect or item by tid, at (x, y). Points off the
	/// map are kept in the nearest border cell.
	/// </summary>
	public static void add(grid_type type, object id, int x, int y)
	{
		if (id == null || width_ <= 0) return;
		del(type, id);
		int key = Cell(y, height_) * width_ + Cell(x, width_);
		Dictionary<int, HashSet<object>> map;
		if (!cells.TryGetValue(type, out map)) cells[type] = map = new Dictionary<int, HashSet<object>>();
		HashSet<object> set;
		if (!map.TryGetValue(key, out set)) map[key] = set = new HashSet<object>();
		set.Add(id);
		Dictionary<object, int> placed;
		if (!where.TryGetValue(type, out placed)) where[type] = placed = new Dictionary<object, int>();
		placed[id] = key;
	}

	public static void del(grid_type type, object id)
	{
		Dictionary<object, int> placed;
		int key;
		if (id == null || !where.TryGetValue(type, out placed) || !placed.TryGetValue(id, out key)) return;
		placed.Remove(id);
		HashSet<object> set;
		if (cells[type].TryGetValue(key, out set)) set.Remove(id);
	}
}
