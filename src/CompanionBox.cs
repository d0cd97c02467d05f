/*
 * Groups the circles, buttons and heal chance meter of one companion panel; the constructor only
 * creates an empty circle list, leaving every other reference null.
 */
using System.Collections.Generic;

public class CompanionBox
{
    public List<CompanionCircle> circles;
    public ButtonUI              buttonPrev;
    public ButtonUI              buttonNext;
    public ButtonUI              buttonAssign;
    public ButtonUI              buttonHealBoost;
    public ButtonUI              buttonSilentHeal;
    public ChanceMeter           healChanceMeter;
    public int                   scrollidx;

    public CompanionBox()
    {
        circles = new List<CompanionCircle>();
    }
}
