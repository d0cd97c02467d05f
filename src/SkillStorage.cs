using System.Collections.Generic;

public class SkillStorage { //use this to make sure that the the click-targeting and the skill executing use the same data skillstep, position targets, etc
    public CombatCharacter attacker;
    public Skill skill;
    public List<CombatPosition> targets;
    public float beginTime;

    /// <summary>
    /// Copies the target list, so later changes to the caller's list do not change what the skill
    /// executes against. targets must not be null.
    /// </summary>
    public SkillStorage(CombatCharacter attacker, Skill skill, List<CombatPosition> targets, float beginTime=0f) {
        this.attacker = attacker;
        this.skill = skill;
        this.targets = new List<CombatPosition>();
        foreach (CombatPosition cPos in targets)
            this.targets.Add(cPos);
        this.beginTime = beginTime;
    }
}
