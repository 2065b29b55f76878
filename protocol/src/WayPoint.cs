/// <summary>
/// One corner of a pulled path: the point itself and the triangle of the corridor it lies in, so
/// the next search can continue from that triangle.
/// </summary>
public class WayPoint
{
	public Vector2i Position;
	public NavTriangle Triangle;

	public WayPoint(Vector2i position, NavTriangle triangle)
	{
		Position = position;
		Triangle = triangle;
	}
}
