/// <summary>
/// Pairs a combat position with its simulated attack, merged result and score.
/// </summary>
class SimOverall
{
	public CombatPosition cpos;
	public SimAttack sima;
	public MergedSimStatus status;
	public float damageScore;
	public bool instant;

	public SimOverall()
	{
	}
}
