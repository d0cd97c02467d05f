/// <summary>
/// Bundles one candidate action: skill, source, target and simulation results.
/// </summary>
class AvailOption
{
	public SimOverall overall;
	public MergedSimStatus status;
	public SimStep step;
	public Skill skill;
	public CombatPosition target;
	public CombatPosition from;

	public AvailOption()
	{
	}
}
