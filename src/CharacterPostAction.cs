/*
 * Holds, for one combat character, a move target, a damage value and three flags, which the
 * constructor clears to null, zero and false.
 */
using UnityEngine;

public class CharacterPostAction
{
    public CombatCharacter cchar;
    public CombatPosition moveTo;
    public int damage;
    public bool showDamage;
    public bool holdClashAnim;
    public bool ignoreDowned;

    public CharacterPostAction(CombatCharacter cchar)
    {
        this.cchar = cchar;

        moveTo = null;
        damage = 0;
        showDamage = false;
        holdClashAnim = false;
        ignoreDowned = false;
    }
}
