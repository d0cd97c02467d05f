using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skill button of a closed combat sheet: the skill's icon, dimmed when it cannot be used, and
/// its selected, active (target chosen), boosted and usable-on-the-selected-target marks.
/// </summary>
public class UIButtonSkill
{
    public Skill skill;
    public Image icon;

    Button button;
    GameObject selected;
    GameObject active;
    GameObject boost;
    GameObject highlight;
    Tooltip tooltip;
    string linkid;

    /// <summary>
    /// A click calls clickfunc with the button's index; a null clickfunc leaves it inert.
    /// </summary>
    public UIButtonSkill(Button button, Action<int> clickfunc, int idx, Tooltip tooltip, GameObject instance)
    {
        this.button = button;
        this.tooltip = tooltip;
        icon = button.transform.Find("Icon").GetComponent<Image>();
        selected = button.transform.Find("Selected").gameObject;
        active = button.transform.Find("Active").gameObject;
        boost = button.transform.Find("Boost").gameObject;
        highlight = button.transform.Find("Highlight").gameObject;
        if (clickfunc != null) button.onClick.AddListener(() => clickfunc(idx));
        linkid = "SkillButton" + button.GetInstanceID();
        tooltip.AddLink("combat", linkid, "", instance, button.gameObject, true);
        SetSkill(null, SkillAvail.NullReference, null, false);
    }

    /// <summary>
    /// Shows the skill (hides the button without one); only an available skill can be clicked.
    /// </summary>
    public void SetSkill(Skill skill, SkillAvail avail, CombatCharacter cchar, bool highlight)
    {
        this.skill = skill;
        button.gameObject.SetActive(skill);
        button.interactable = avail == SkillAvail.Avail;
        Game.UpdateSprite(icon, skill ? skill.icon : null, false, false, avail == SkillAvail.Avail ? 1f : 0.4f);
        this.highlight.SetActive(skill && highlight);
        tooltip.UpdateLink(linkid, skill && cchar != null ? skill.GetTooltip(cchar.character) : "");
        if (!skill) Select(false);
    }

    public void Select(bool on)
    {
        selected.SetActive(on);
        if (!on) Active(false);
    }

    public void Active(bool on)
    {
        active.SetActive(on);
    }

    public void Boost(bool on)
    {
        boost.SetActive(on);
    }
}
