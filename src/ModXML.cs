/*
 * Two small records: a resistance roll with its outcome, and a modifier paired with an effect.
 */
using UnityEngine;

public class ResistTest
{
    public bool success;
    public EffectResistType type;
    public int value, random;

    public ResistTest(EffectResistType type, int value, int random)
    {
        this.type = type;
        this.value = value;
        this.random = random;

        // Succeeds when the roll does not exceed the value: with value 40, a roll of 40 passes and
        // 41 fails.
        success = (random <= value);
    }
}

public class ModStat
{
    public ModValue mod;
    public EffectProp effect;
    public ModStat(ModStat modStat)
    {
        // Builds a new ModValue from the source's, while the effect is assigned as it stands.
        mod = new ModValue(modStat.mod);
        effect = modStat.effect;
    }

    public ModStat(ModValue mod, EffectProp effect)
    {
        this.mod = mod;
        this.effect = effect;
    }
}
