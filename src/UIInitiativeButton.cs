/*
 * Wraps one initiative-bar button. The constructor caches images from fixed child paths, forwards
 * clicks to the callback with this wrapper and registers a tooltip link, and Update fills the
 * tooltip template with the character's name and initiative figures.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInitiativeButton
{
    public GameObject iniHolder;
    public GameObject buttonHolder;

    public Button button;
    public Image border;
    public Image back;
    public Image icon;
    
    private Tooltip tooltip;
    private string linkid;
    private string tooltipDescription;

    public CombatCharacter cchar;
    public int characterCurrentAction;

    public InitiativeIconElementHolder iniIconElements;

    public UIInitiativeButton(GameObject initiativeHolder, int idx, GameObject buttonHolder, CombatCharacter cchar, int currentAction, System.Action<UIInitiativeButton> clickfunc, Tooltip tooltip)
    {
        // Transform.Find returns null for a missing child, so a hierarchy without Holder, Border,
        // Mask, Mask/Back or Mask/Icon throws during construction.
        this.iniHolder = initiativeHolder.transform.Find("Holder").gameObject;

        this.buttonHolder = buttonHolder;
        this.cchar = cchar;
        characterCurrentAction = currentAction;

        button = buttonHolder.GetComponent<Button>();
        button.onClick.AddListener(() => clickfunc(this));
        border = buttonHolder.transform.Find("Border").GetComponent<Image>();
        back = buttonHolder.transform.Find("Mask/Back").GetComponent<Image>();
        icon = buttonHolder.transform.Find("Mask/Icon").GetComponent<Image>();

        this.tooltip = tooltip;
        // Link ids come from the index, such as TopInitiative3, so each index needs its own
        // button.
        linkid = "TopInitiative" + idx.ToString();
        tooltipDescription = Tooltip.GetDescription("TopInitiativeButton");

        tooltip.AddLink("combat", linkid, "", initiativeHolder, buttonHolder.transform.Find("Mask").gameObject, true);
    }

    public void Update()
    {
        string descr = tooltipDescription;
        String.Replace(ref descr, "%CharacterName%", cchar.GameName());
        String.Replace(ref descr, "%INI%", cchar.GetInitiative(true));
        // The random part is the rolled initiative minus the base: an inirandom of 14 and an
        // initiative of 10 show 4.
        String.Replace(ref descr, "%RandomINI%", cchar.inirandom-cchar.GetInitiative(true));

        tooltip.UpdateLink(linkid, descr);
    }
}
