using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A closed character sheet of the hero combat screen: the left one shows the acting player
/// character, the right one the other side. CombatUI.FindStatComponents finds its parts and wires
/// its buttons; the optional buttons are null when the sheet has none.
/// </summary>
public class UIClosedSide
{
    public string ui;
    // Prefix of the sheet's tooltip links
    public string side;
    public Action<int> skillClick;

    public GameObject holder;
    public Vector3 basePosition;
    public Vector3 targetPosition;

    public Button buttonPortrait;
    public TextMeshProUGUI name;
    public TextMeshProUGUI skillName;
    public Image icon;
    public Image iconBack;
    public Image iconShadow;
    public GameObject portraitLine;
    public GameObject newFrame;
    public GameObject newEnemyFrame;

    public GameObject buff;
    public GameObject debuff;
    public GameObject dot;
    public GameObject immob;
    public GameObject leader;
    public GameObject elite;

    public Button buttonSkip;
    public Button buttonBoost;
    public GameObject boostOffImage;
    public GameObject boostOnImage;
    public GameObject boostDisabledImage;
    public Button buttonForfeit;
    public float forfeitHideTime;
    public Button buttonInfo;
    public Button buttonDefend;
    public GameObject blockImage;
    public GameObject evadeImage;
    public List<UIButtonSkill> buttonSkills;

    public GameObject generalStatHolder;
    public GameObject skillStatHolder;
    public List<StatRow> statRows = new List<StatRow>();
    public List<ResRow> resRows = new List<ResRow>();
    public List<Image> effectIcons = new List<Image>();

    /// <summary>
    /// The click actions of the skip, sheet, defend, cancel and boost buttons are the ones CombatUI
    /// wires to them; the skill click is kept for the skill buttons.
    /// </summary>
    public UIClosedSide(string ui, string side, Action skipClick, Action toggleClick, Action defendClick, Action cancelClick, Action boostClick, Action<int> skillClick)
    {
        this.ui = ui;
        this.side = side;
        this.skillClick = skillClick;
    }

    /// <summary>
    /// Shows the sheet of a character, or hides its portrait, texts, stats and buttons when there
    /// is none.
    /// </summary>
    public void Show(bool show)
    {
        name.gameObject.SetActive(show);
        skillName.gameObject.SetActive(show);
        icon.gameObject.SetActive(show);
        iconBack.gameObject.SetActive(show);
        iconShadow.gameObject.SetActive(show);
        portraitLine.SetActive(show);
        if (buttonDefend) buttonDefend.gameObject.SetActive(show);
        if (show) return;
        generalStatHolder.SetActive(false);
        skillStatHolder.SetActive(false);
        if (buttonSkip) buttonSkip.gameObject.SetActive(false);
        if (buttonSkills != null)
            foreach (UIButtonSkill button in buttonSkills) button.SetSkill(null, SkillAvail.NullReference, null, false);
    }

    /// <summary>
    /// The forfeit button confirms a skip; shown, it hides again after a while.
    /// </summary>
    public void ShowForfeit(bool show)
    {
        if (!buttonForfeit) return;
        buttonForfeit.gameObject.SetActive(show);
        if (show) forfeitHideTime = Time.time + 2.5f;
    }

    public bool IsForfeitVisible()
    {
        return buttonForfeit && buttonForfeit.gameObject.activeSelf;
    }

    public void ShowInfo(bool show)
    {
        if (buttonInfo) buttonInfo.gameObject.SetActive(show);
    }

    public void ShowBoost(bool show)
    {
        if (buttonBoost) buttonBoost.gameObject.SetActive(show);
    }
}
