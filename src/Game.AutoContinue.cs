using UnityEngine;

public partial class Game : MonoBehaviour
{
    /// <summary>
    /// True while a hero combat goes on by itself, the AI fighting both sides: the player then
    /// does not page the enemy sheets.
    /// </summary>
    public bool GetAutoContinue() => IsActiveHeroCombat() && herocombat.autofight.fight == FightMode.BothAI;
}
