/// <summary>
/// Records one effect applied by either a skill or a perk, with remaining turns and delay; each
/// constructor sets only one source and leaves the other null, so ToString prints "NO SKILL" for
/// perk effects.
/// </summary>
public class ActiveEffect
{
	public Skill				skill;
	public Perk					perk;
	public EffectProp			effect;
	public int					remainTurns;
	public int					remainDelay;

	public ActiveEffect(Skill skill, EffectProp effect, int remainTurns, int remainDelay)
	{
		this.skill = skill;
		this.effect = effect;
		this.remainTurns = remainTurns;
		this.remainDelay = remainDelay;
	}

	public ActiveEffect(Perk perk, EffectProp effect, int remainTurns, int remainDelay)
	{
		this.perk = perk;
		this.effect = effect;
		this.remainTurns = remainTurns;
		this.remainDelay = remainDelay;
	}
	
	public override string ToString()
	{
		return "ActiveEffect (" + (effect == null ? "NO EFFECT" : effect.GetName()) + " / " + (skill == null ? "NO SKILL" : skill.GetName()) + ")";
	}
}
