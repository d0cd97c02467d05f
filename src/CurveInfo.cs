/// <summary>
/// Holds a curve's radius, start angle, spacing and flip flag, defaulting to radius 200, start
/// angle -90, no spacing and unflipped.
/// </summary>
public class CurveInfo
{
    public float radius;
    public float startAngle;
    public float spacing;
    public bool flip;

    public CurveInfo(float radius = 200f, float startAngle = -90f, float spacing = 0f, bool flip = false)
    {
        this.radius = radius;
        this.startAngle = startAngle;
        this.spacing = spacing;
        this.flip = flip;
    }
}
