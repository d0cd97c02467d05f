/*
 * Pairs a Skill with an ActiveEffect list; the constructor leaves both null.
 */
using System.Collections.Generic;

public class EffectGroup {
	public Skill skill;
	public List<ActiveEffect> effects;
	public EffectGroup() {
	}
}
