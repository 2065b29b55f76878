using System.Collections.Generic;

/// <summary>
/// One convex polygon of a loaded navigation mesh, its corners in order, in the battle's fixed-point
/// units. NavUtil splits each polygon into NavTriangles.
/// </summary>
public class NavPolygon
{
	public int ID;
	public List<Vector2i> Points = new List<Vector2i>();
}
