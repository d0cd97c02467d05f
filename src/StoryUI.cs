/*
 * Builds a panel that describes a map node and lists its stories as numbered, clickable rows. Init
 * fills the title, type, description and location image from the node, then calls
 * UpdateAvailableStories. That method rebuilds the rows, stacks them downward and wires each one
 * to start its event. A full-screen location view can open over the panel and closes through its
 * own button, escape or KillUI. Update lets scrolling and number-key shortcuts act only while
 * OnTop holds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class StoryUI : BaseUI {

    public WarningUIContainer warningContainer;

    TextMeshProUGUI titleText;
    TextMeshProUGUI typeText;
    TextMeshProUGUI descriptionText;
    GameObject locationGO;
    GameObject storiesMask;
    GameObject storiesHolder;
    GameObject storyElemPrefab;
    public GameObject storyBackFull;

    Node storyNode;
    Scroller scroller;

    /// <summary>
    /// Frame on which the full view was last closed. ShowLocation(true) ignores requests on that
    /// same frame, so a close and a reopen in one frame leave the view closed.
    /// </summary>
    int hideFrame;

    private void Awake() {
        LoadResources();
        instance = gameObject;
        instance.GetComponent<CanvasGroup>().alpha = 0f;
        canvas = instance.GetComponent<Canvas>();
        tooltip = gameObject.AddComponent<Tooltip>();
        FindBaseComponents();
        FindComponents();
    }

    void LoadResources() {
        prefab = Resources.Load("Settlement/Prefab/StoryUI") as GameObject;
        storyElemPrefab = Resources.Load("Settlement/Prefab/StoryElem2") as GameObject;
    }

    protected override void FindComponents() {
        GameObject back = holder.transform.Find("Back").gameObject;
        titleText = back.transform.Find("Title").gameObject.GetComponent<TextMeshProUGUI>();
        typeText = back.transform.Find("Type").gameObject.GetComponent<TextMeshProUGUI>();
        descriptionText = back.transform.Find("Description").gameObject.GetComponent<TextMeshProUGUI>();
        locationGO = back.transform.Find("LocationMask/Location").gameObject;
        storiesMask = back.transform.Find("StoriesMask").gameObject;
        storiesHolder = storiesMask.transform.Find("Content").gameObject;

        back.transform.Find("LocationMask/Button").GetComponent<Button>().onClick.AddListener(() => ShowLocation(true));

        scroller = new Scroller(canvas, storiesMask, -1, 150f, 0.04f, null);
        scroller.Initialize();
    }

    /// <summary>
    /// The full view counts as open while storyBackFull holds an object, and ShowLocation(false)
    /// sets it back to null.
    /// </summary>
    public bool IsFullLocation() {
        return storyBackFull != null;
    }

    public override void SelectTab() {
        base.SelectTab();
        game.sound.StoryUISFx();
    }

    public List<GameObject> storyRows = new List<GameObject>();

    void OnDisable() {
        game.sound.StopMarketUISFx();
    }

    public void ShowLocation(bool show) {

        if (!show) {
            hideFrame = Time.frameCount;
            // DecreaseOrder runs only when an overlay exists, so each GetIncrementOrder made on
            // opening is undone once.
            if (storyBackFull) { 
                Destroy(storyBackFull);
                DecreaseOrder();
            }
            storyBackFull = null;
            return;
        }

        if (hideFrame == Time.frameCount)
            return;

        storyBackFull = Instantiate(Resources.Load("Event/Prefab/BackFullFrame")) as GameObject;
        // Places the overlay above the current UI. The matching DecreaseOrder call happens when
        // the overlay is closed.
        storyBackFull.GetComponent<Canvas>().sortingOrder = GetIncrementOrder();
        storyBackFull.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => ShowLocation(false));
        storyBackFull.transform.Find("Image").gameObject.GetComponent<Image>().sprite = GetBackground();
    }


    public Sprite GetBackground() {
        // With no node set, this returns null and the image gets no sprite.
        if (!storyNode)
            return null;

        return storyNode.LoadRegionImageAsset(true);
    }

    public void Init(Node node, List<GameEvent> stories) {
        storyNode = node;

        titleText.text = node.GetName();
        typeText.text = node.FormatPOIType();

        string desc = node.GetDescription();
        // Descriptions under 600 characters get a leading newline. A 120-character text starts one
        // line lower, while a 700-character text is used as is.
        if (desc.Length < 600)
            desc = "\n" + desc;
        descriptionText.text = Game.FormatText(desc);
        locationGO.GetComponent<Image>().sprite = GetBackground();

        UpdateAvailableStories(stories);
    }

    void DestroyStories() {
        // The check skips rows that are already destroyed, since Unity treats destroyed objects as
        // false.
        foreach (GameObject storyRow in storyRows)
            if (storyRow)
                Destroy(storyRow);
        storyRows.Clear();
    }

    public void UpdateAvailableStories(List<GameEvent> stories) {
        DestroyStories();


        // pos is the local y of the next row's top and moves down by each row's height plus a
        // 36-unit gap. For example, rows 100 and 80 high sit at 0 and -136, leave pos at -252, and
        // give the scroller a height of 302.
        float pos = 0;
        int count = 0;
        foreach (GameEvent story in stories) {
            GameObject row = (GameObject)Object.Instantiate(storyElemPrefab);
            storyRows.Add(row);
            GameObject holder = row.transform.Find("Holder").gameObject;

            row.transform.SetParent(storiesHolder.transform);
            row.transform.localPosition = new Vector3(0, pos, 0);
            row.transform.localScale = Vector3.one;

            TextMeshProUGUI title = holder.transform.Find("Title").gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI desc = holder.transform.Find("Desc").gameObject.GetComponent<TextMeshProUGUI>();

            title.text = story.GetTitle();
            desc.text = Game.FormatText(story.GetDescription());

            Button action = null;

            // Layout is rebuilt now so that rect.height reflects the new text before it feeds pos.
            LayoutRebuilder.ForceRebuildLayoutImmediate(holder.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(row.GetComponent<RectTransform>());

            action = row.GetComponent<Button>();
            // Labels are 1-based roman numerals, so the first row reads I.
            row.transform.Find("FixedElements/ButtonChoice").GetComponentInChildren<TextMeshProUGUI>().text = String.ToRoman(count + 1);

            pos -= row.GetComponent<RectTransform>().rect.height + 36;

            RegisterStoryButton(action, story);
            count++;
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(storiesHolder.GetComponent<RectTransform>());

        scroller.UpdateHeight(-pos + 50);
    }

    void RegisterStoryButton(Button btn, GameEvent gameEvent) {
        // Each closure captures its own gameEvent, so every row starts its own story.
        btn.onClick.AddListener(delegate { ButtonBeginStory(gameEvent); });
    }

    void ButtonBeginStory(GameEvent gameEvent) {
        // Clicks are ignored during the prologue tutorial while the MansioActive step is active.
        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("MansioActive"))
            return;

        if (!OnTop())
            return;
        Console.ClickLog("story.BeginStory");

        game.sound.ClickSfx();
        GameEvent.TriggerNewEvent(gameEvent, game.caravan.curNode);
    }

    void EventCallBack() {
    }

    /// <summary>
    /// Clears the rows and closes the full view, which restores the sort order, then removes only
    /// this component.
    /// </summary>
    public void KillUI() {
        if (tooltip)
            tooltip.ClearSourceTextList();
        DestroyStories();
        ShowLocation(false);
        Destroy(this);
    }

    public bool IsTop() {
        return BaseUIEx.IsTop() && !Console.open && !BugReport.open;
    }

    private void Update() {
        // Awake hid the panel with alpha 0, and it becomes visible once updates run.
        instance.GetComponent<CanvasGroup>().alpha = 1f;
        Tooltip.ActivatePage("story", OnTop());

        if (!OnTop())
            return;

        UpdateTab();

        if (!IsFullLocation())
            scroller.Update();

        // Escape closes the full view while it is open.
        if (IsFullLocation() && Game.IsEscapeSafe())
            ShowLocation(false);

        // Only the first ten rows get key shortcuts, using Alpha1 + i or the keypad key i + 1. Row
        // 0 also waits until Game.TimeSinceKeyOne reaches 1. At most one row fires per frame.
        for (int i = 0; i < Mathf.Min(storyRows.Count, 10); i++)
            if (i != 0 || Game.TimeSinceKeyOne >= 1)
                if (Input.GetKeyDown(KeyCode.Alpha1 + i) || Input.GetKeyDown(Game.GetKeypadKeyCode(i + 1))) {
                    // GetComponentInChildren checks the row itself first, so this fires the
                    // listener added by RegisterStoryButton.
                    storyRows[i].GetComponentInChildren<Button>().onClick.Invoke();
                    return;
                }
    }

    /// <summary>
    /// OnTop is true only when no console or bug report is open, the base check passes and the
    /// ontop flag is set.
    /// </summary>
    public bool OnTop() {
        if (!IsTop())
            return false;

        return ontop;
    }

}
