/*
 * Bundles two int amounts and a critical flag into one value type, copied on assignment.
 */
#nullable disable
public struct SkillResult
{
	public int damage;

	public int healing;

	public bool critical;
}
