/// <summary>
/// A map's navigation data, the asset Resources/nmi/&lt;name&gt; that MapManager.load_nmi loads. All
/// coordinates are in the battle's fixed-point units (1/10000 of a world unit) on the ground
/// plane, x then world z.
/// </summary>
public class navMeshInfo : UnityEngine.ScriptableObject
{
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
}
