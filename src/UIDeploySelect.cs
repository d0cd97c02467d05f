using System.Collections.Generic;
using TMPro;

/// <summary>
/// The deployment sheets of the hero combat screen: the player's characters to place (left) with
/// the scroll arrows and the saved formations, and the enemies (right).
/// </summary>
public class UIDeploySelect
{
    public TextMeshProUGUI deployable;
    public TextMeshProUGUI undeployables;
    public ButtonUI leftArrowBtn;
    public ButtonUI rightArrowBtn;
    public ButtonUI formation1Btn;
    public ButtonUI formation2Btn;
    public ButtonUI formation3Btn;
    public ButtonUI formationClearBtn;
    public ButtonUI formationRevertBtn;
    public ButtonUI formationSaveBtn;
    public List<CompanionCircle> characters = new List<CompanionCircle>();
    public List<CompanionCircle> enemyCharacters = new List<CompanionCircle>();
}
