/// <summary>
/// Caravan tuning.
/// </summary>
public class CaravanTweak
{
	/// <summary>
	/// Movement points that exploring a point of interest takes.
	/// </summary>
	public static int ExploreMovementPoints = 2;
}
