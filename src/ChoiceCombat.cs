/*
 * Serializable holder for combat template and background lists and two integer bounds.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChoiceCombat
{
    public List<CombatTemplate> templates;
    public List<CombatBack> backgrounds;
    public int MAX_MIN;
    public int MAX_MAX;

    public ChoiceCombat() => Reset();

    /// <summary>
    /// Swaps in empty lists; leaves MAX_MIN and MAX_MAX unchanged.
    /// </summary>
    public void Reset()
    {
        templates = new List<CombatTemplate>();
        backgrounds = new List<CombatBack>();
    }
}
