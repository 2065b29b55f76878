/// <summary>
/// A segment between two navigation points, such as one side of a NavTriangle.
/// </summary>
public class Line2D
{
	public Vector2i startPoint;
	public Vector2i endPoint;

	public Line2D(Vector2i startPoint, Vector2i endPoint)
	{
		this.startPoint = startPoint;
		this.endPoint = endPoint;
	}
}
