using System;

/// <summary>
/// A map's navigation data as stored in Resources/nav/&lt;name&gt; (JSON). All coordinates are in the
/// battle's fixed-point units (1/10000 of a world unit) on the ground plane, x then z.
/// </summary>
[Serializable]
public class navMeshInfo
{
	public string name;
	/// <summary>Extent of the map from (0, 0); the battle grid covers it.</summary>
	public int width, height;
	/// <summary>Vertex coordinates as x, z pairs.</summary>
	public int[] vertices;
	/// <summary>Walkable triangles as vertex index triples.</summary>
	public int[] triangles;
	/// <summary>Triangles projectiles may cross; empty means the same as the walkable ones.</summary>
	public int[] effectTriangles;
	/// <summary>Bushes ("cao") as minX, minZ, maxX, maxZ rectangles; the first one is bush 1.</summary>
	public int[] cao;

	/// <summary>
	/// Reads the named map from Resources/nav. Returns null when the map is absent or unreadable.
	/// </summary>
	public static navMeshInfo Load(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("nav/" + name);
		if (asset == null) return null;
		navMeshInfo info = UnityEngine.JsonUtility.FromJson<navMeshInfo>(asset.text);
		if (info == null || info.vertices == null || info.triangles == null) return null;
		if (string.IsNullOrEmpty(info.name)) info.name = name;
		return info;
	}
}
