/// <summary>
/// One triangle of the navigation mesh. Side 0 runs A to B, side 1 B to C and side 2 C to A; the
/// neighbour across each side is a triangle ID, or -1 at the mesh border. In NavUtil.navList a
/// triangle's ID is its index. The search fields are scratch state for NavUtil.BuildPath.
/// </summary>
public class NavTriangle
{
	public int ID;
	public Vector2i PointA, PointB, PointC;
	public Vector2i Center;
	readonly int[] neighbors = { -1, -1, -1 };

	// A* state, valid only for the search whose number is SessionID.
	public int SessionID = -1;
	public int ParentID = -1;
	public bool IsOpen;
	public double GValue, HValue;
	public double FValue { get { return GValue + HValue; } }

	public NavTriangle(int id, Vector2i a, Vector2i b, Vector2i c)
	{
		ID = id;
		PointA = a;
		PointB = b;
		PointC = c;
		Center = new Vector2i((int)(((long)a.x + b.x + c.x) / 3), (int)(((long)a.y + b.y + c.y) / 3));
	}

	public Vector2i GetPoint(int index)
	{
		return index == 0 ? PointA : index == 1 ? PointB : PointC;
	}

	public Line2D GetSide(int side)
	{
		return new Line2D(GetPoint(side), GetPoint((side + 1) % 3));
	}

	public int GetNeighbor(int side)
	{
		return side >= 0 && side < 3 ? neighbors[side] : -1;
	}

	public void SetNeighbor(int side, int id)
	{
		neighbors[side] = id;
	}

	/// <summary>
	/// The side shared with the given neighbour, or -1 when the two do not touch.
	/// </summary>
	public int GetWallIndex(int neighborId)
	{
		for (int side = 0; side < 3; side++)
			if (neighbors[side] == neighborId && neighborId >= 0) return side;
		return -1;
	}

	/// <summary>
	/// True when p is inside or on the border of the triangle.
	/// </summary>
	public bool IsPointIn(Vector2i p)
	{
		long ab = NavUtil.CrossProduct(PointA, PointB, p);
		long bc = NavUtil.CrossProduct(PointB, PointC, p);
		long ca = NavUtil.CrossProduct(PointC, PointA, p);
		return (ab >= 0 && bc >= 0 && ca >= 0) || (ab <= 0 && bc <= 0 && ca <= 0);
	}
}
