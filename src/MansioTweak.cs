/// <summary>
/// Mansio tuning.
/// </summary>
public class MansioTweak
{
	/// <summary>
	/// Whether the mansio offers to swap the caravan's mounts and beasts for another kind.
	/// </summary>
	public static bool BeastChangeEnabled = true;
}
