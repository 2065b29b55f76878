/// <summary>
/// An integer point or vector on the ground plane, in the battle's fixed-point units (1/10000 of a
/// world unit): x is world x and y is world z. A class, so a missing point is null.
/// </summary>
public class Vector2i
{
	public int x;
	public int y;

	public Vector2i(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
