/*
 * A scrollable panel of the combat fight UI, set up for one side: the left side is tied to actions
 * and the right side holds a text log. The constructor finds the ButtonClose and Mask/Content
 * children under holder, runs the side's init, then builds a Scroller over the mask. Update syncs
 * visibility with the fight UI's activeActions or activeLog flag each call. On frames where the
 * caravan needs a refresh, it rebuilds the right side's text from rows. Rows added with AddLog
 * therefore appear only after such a refreshed Update.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CrewCombatScroll
{
  private GameObject holder;
  private GameObject mask;
  public GameObject content;
  private CrewCombatFightUI crewCombatFightUI;
  private ScrollSide side;
  private ButtonUI buttonClose;
  private bool visible;
  private TextMeshProUGUI logText;
  /// <summary>
  /// Log lines buffered for the right side; UpdateLog renders them one per line.
  /// </summary>
  private List<string> rows = new List<string>();
  private Scroller scroller;

  public CrewCombatScroll(
    CrewCombatFightUI crewCombatFightUI,
    GameObject holder,
    ScrollSide side)
  {
    this.holder = holder;
    this.crewCombatFightUI = crewCombatFightUI;
    this.side = side;
    this.buttonClose = holder.transform.Find("ButtonClose").GetComponent<ButtonUI>();
    this.buttonClose.SetClickMethod(new System.Action(this.ClickClose));
    this.mask = holder.transform.Find("Mask").gameObject;
    this.content = this.mask.transform.Find("Content").gameObject;
    if (side == ScrollSide.Left)
      this.LeftInit();
    else if (side == ScrollSide.Right)
      this.RightInit();
    // The Scroller is created after the side init, so on the right side logText is already found
    // when scrolling starts.
    this.scroller = new Scroller(crewCombatFightUI.crewCombatUI.canvas, this.mask, -1, 150f);
    this.scroller.Initialize();
  }

  private void LeftInit()
  {
  }

  private void RightInit()
  {
    this.logText = this.mask.transform.Find("Content/LogText").GetComponent<TextMeshProUGUI>();
    // This only empties the row buffer; the visible text changes at the next refreshed UpdateLog.
    this.ClearLog();
  }

  private void Show(bool show = true)
  {
    this.visible = show;
    this.holder.SetActive(show);
  }

  private bool IsVisible() => this.visible;

  /// <summary>
  /// The button does not hide the panel itself; it calls the fight UI, and Update then follows the
  /// fight UI's flags.
  /// </summary>
  private void ClickClose()
  {
    if (this.side == ScrollSide.Left)
      this.crewCombatFightUI.DestroyActions();
    else
    {
      if (this.side != ScrollSide.Right)
        return;
      this.crewCombatFightUI.CloseLog();
    }
  }

  public void Update()
  {
    if (this.side == ScrollSide.Left)
      this.Show(this.crewCombatFightUI.activeActions);
    else if (this.side == ScrollSide.Right)
      this.Show(this.crewCombatFightUI.activeLog);
    // A hidden panel neither scrolls nor rebuilds, but AddLog can keep filling rows meanwhile.
    if (!this.IsVisible())
      return;
    this.scroller.Update();
    if (!Game.game.caravan.IsNeedRefresh())
      return;
    if (this.side == ScrollSide.Left)
      this.LeftUpdate();
    else
    {
      if (this.side != ScrollSide.Right)
        return;
      this.RightUpdate();
    }
  }

  private void LeftUpdate()
  {
  }

  private void RightUpdate() => this.UpdateLog();

  public void ClearLog() => this.rows.Clear();

  public void AddLog(string row) => this.rows.Add(row);

  public int CountLogRows() => this.rows.Count;

  /// <summary>
  /// For rows "A" and "B", the text is "A\nB\n". Returning early on equal text keeps the user's
  /// scroll position. Otherwise the content height is set to the text's preferred height and the
  /// view jumps to the bottom.
  /// </summary>
  private void UpdateLog()
  {
    string text = string.Empty;
    foreach (string row in this.rows)
      text = text + row + "\n";
    if (this.logText.text == text)
      return;
    this.logText.text = text;
    this.scroller.UpdateHeight(this.logText.preferredHeight);
    this.scroller.ScrollToBottom(false);
  }

  public void SetHeight(float height) => this.scroller.UpdateHeight(height);

  public void ScrollToTop() => this.scroller.ScrollToTop();

  public void ScrollToBottom() => this.scroller.ScrollToBottom(false);
}
