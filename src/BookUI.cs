/*
 * Runs the in-game book window, used either as the codex or as the journal with objective,
 * quality, rumor, news, task and note tabs. Initialize loads the prefabs, instantiates the window
 * and finds its child objects. CreateEntries then rebuilds the left page as rows under collapsible
 * dividers, filtered by the search text and sorted. Clicking a row goes through ClickEntry, which
 * marks the item read, stores it in a static last-read field and rebuilds the right page, starting
 * from CreateRightHolder. Both pages are laid out by hand from running offsets, and static state
 * lets a reopened book return to the same item.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Vagrus.Data;
using Vagrus;

/// <summary>
/// One component per open book window. The instantiated prefab is held in instance, and Kill
/// destroys both that prefab and this component.
/// </summary>
public class BookUI : MonoBehaviour
{
    /// <summary>
    /// Shared game context used for sound, calendar, caravan and map calls. It is static and is not
    /// assigned in this class, so it must be set before Start or Initialize runs.
    /// </summary>
    public static Game game;

    /// <summary>
    /// Last journal tab shown. SetBookType never stores Codex here, so Initialize called with
    /// BookType.None reopens the journal on this tab. It falls back to Objective while the value is
    /// still None.
    /// </summary>
    public static BookType lastBookType = BookType.None;

    /// <summary>
    /// Categories that were expanded when an objective book was last closed. Kill fills this list,
    /// and CreateObjectiveDividers reads it once and then clears it. The rumor and task lists are
    /// read and cleared the same way by their own divider builders.
    /// </summary>
    static List<BookCategory> lastExpandedObjectiveCategories = new List<BookCategory>();
    static List<BookCategory> lastExpandedRumorCategories = new List<BookCategory>();
    static List<BookCategory> lastExpandedTaskCategories = new List<BookCategory>();

    /// <summary>
    /// Window prefab, which is CodexUI or JournalUI depending on bookType when LoadResources runs.
    /// instance is the clone of it that lives on screen.
    /// </summary>
    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;

    public GameObject holder;
    /// <summary>
    /// Applied to the CanvasGroup alpha every frame in UpdateVisibility. Awake sets it to true,
    /// while Initialize creates the window at alpha 0, which lasts only until the first Update.
    /// </summary>
    private bool visible;
    private GameObject back;
    private GameObject left;
    private GameObject right;
    private GameObject leftMask;
    private GameObject rightMask;
    private GameObject leftContent;
    private GameObject rightContent;
    /// <summary>
    /// Fresh container for each right page. Every right-side block is parented to it, so
    /// CreateRightHolder can clear the whole page with one Destroy.
    /// </summary>
    private GameObject rightHolderContent;
    /// <summary>
    /// Set only when the right Content object itself carries a TextMeshProUGUI. ClickEntry writes
    /// codex text into it and uses its preferred height for scrolling.
    /// </summary>
    private TextMeshProUGUI rightText;
    private TextMeshProUGUI insightProgress;
    private TextMeshProUGUI tagsRow;
    private TextMeshProUGUI codexTitle;

    /// <summary>
    /// Block prefabs loaded from Resources in LoadResources. The right-side builders instantiate
    /// them at the current offsets.
    /// </summary>
    private GameObject dividerPrefab;
    private GameObject cardPrefab;
    private GameObject deliverPrefab;
    private GameObject rewardPrefab;
    private GameObject flavorPrefab;
    private GameObject contractPrefab;
    private GameObject textPrefab;
    private GameObject separatorPrefab;
    private GameObject chapterPrefab;
    private GameObject passTopPrefab;
    private GameObject entryPrefab;
    private GameObject rumorBottomPrefab;
    private GameObject noteEditorPrefab;

    private Image rightImage;

    /// <summary>
    /// Sprites for the left-list row icons, looked up by asset name in FindEntryIcon.
    /// </summary>
    private List<EntryIcon> entryIcons = new List<EntryIcon>();
    /// <summary>
    /// Invoked by Kill before the window is destroyed.
    /// </summary>
    private System.Action callback;

    private Tooltip tooltip;

    /// <summary>
    /// Rows currently on the left page. DestroyEntries clears this list, and AddEntry refills it
    /// during each rebuild.
    /// </summary>
    private List<BookEntry> entries;
    /// <summary>
    /// Category headers. Each rebuild adds a new set to this list and DestroyEntries does not clear
    /// it, so it holds every set built since the window opened.
    /// </summary>
    private List<EntryDivider> dividers;

    /// <summary>
    /// Static last-clicked item for each tab, kept across window openings. SelectLastEntry clicks
    /// it again after every rebuild, and ScrollToLastReadEntry scrolls to it.
    /// </summary>
    public static CodexEntry lastReadCodex;
    public static Journal lastReadObjective;
    public static Journal lastReadQuality;
    public static News lastReadNews;
    public static Rumor lastReadRumor;
    public static TaskInstance lastReadTask;
    
    /// <summary>
    /// Running y distance down the left list. Each divider adds 95, each row adds entryHeight, and
    /// each listed group adds one extra entryHeight as a gap.
    /// </summary>
    private float entryVOffset;
    /// <summary>
    /// Running y distance down the right page, advanced by every right-side block. rightHOffset is
    /// the x position of the next task card in the current row.
    /// </summary>
    private float rightVOffset;
    private float rightHOffset;

    /// <summary>
    /// Main description block of the right page, whose links CheckDescriptionClick reads.
    /// rightTextBlock2 holds the objective chapter text that ShowLevel2 replaces.
    /// </summary>
    BookTextBlock rightTextBlock;
    BookTextBlock rightTextBlock2;

    /// <summary>
    /// Height of one left-list row in canvas units.
    /// </summary>
    const float entryHeight = 65;
    const float entryDividerHeight = 95;
    const float rightDividerHeight = 95;

    const float rightTextBlockMargin = 100;

    /// <summary>
    /// Matches three cards of the 333.33 width that UpdateCardOffset steps by.
    /// </summary>
    const float taskCardAreaWidth = 1000;
    const float taskCardHeight = 130;
    /// <summary>
    /// Search text shorter than this would hide every entry in the Create*Entries filters. At 1,
    /// any non-empty filter is applied normally, since an empty search becomes null.
    /// </summary>
    const int minimumSearchCharacters = 1;

    public BookType bookType;
    public TextInputUI textInput;
    /// <summary>
    /// Codex category filter. Unknown means no category filter is applied.
    /// </summary>
    CodexCategory codexFilter;
    /// <summary>
    /// Current search text, or null when the search box is empty (see GoSearch).
    /// </summary>
    string textFilter;

    /// <summary>
    /// Item the book was opened on through an Open overload. Initialize marks it read, scrolls to
    /// it and then clears all five of these fields. While any of them is set, ClickEntry draws the
    /// clicked row's icon as read.
    /// </summary>
    CodexEntry justOpenCodex;
    Journal justOpenJournal;
    News justOpenNews;
    Rumor justOpenRumor;
    TaskInstance justOpenTask;

    /// <summary>
    /// Either Time or Alpha, set by the journal sort button. The entry builders apply it, except
    /// the codex list, which always sorts by title.
    /// </summary>
    BookSorting bookSorting;

    /// <summary>
    /// Created lazily on the first CreateEntries call. Update advances both scrollers every frame
    /// while the book is on top.
    /// </summary>
    Scroller leftScroller;
    Scroller rightScroller;

    // buttons
    public Button btnClose;
    public Button btnOpenChart;

    /// <summary>
    /// Archive toggle on the current rumor page, kept so UpdateRumorArchiveButton can relabel it.
    /// </summary>
    ButtonUI buttonArchive;

    /// <summary>
    /// The lists must exist before any rebuild runs. visible starts true so that the first Update
    /// shows the window.
    /// </summary>
    void Awake()
    {
        visible = true;
        entries = new List<BookEntry>();
        dividers = new List<EntryDivider>();
    }

    void Start()
    {
        // Plays the paging sound once, when the component first runs.
        game.sound.PagingSfx();
    }

    /// <summary>
    /// Only stores the flag; UpdateVisibility applies it on the next Update.
    /// </summary>
    public void SetVisible(bool visible)
    {
        this.visible = visible;
    }

    /// <summary>
    /// Runs every frame from Update, so a SetVisible call takes effect on the following frame.
    /// </summary>
    void UpdateVisibility()
    {
        instance.GetComponent<CanvasGroup>().alpha = visible ? 1 : 0;
    }
        
    /// <summary>
    /// Must run after bookType is set, because it picks the window prefab from it. It also
    /// registers the row icon names that UpdateEntryIcon later builds.
    /// </summary>
    void LoadResources()
    {
        dividerPrefab = Resources.Load("UI/Book/Prefab/BookDivider") as GameObject;
        cardPrefab = Resources.Load("UI/Book/Prefab/TaskCard") as GameObject;
        deliverPrefab = Resources.Load("UI/Book/Prefab/DeliverRow") as GameObject;
        rewardPrefab = Resources.Load("UI/Book/Prefab/RewardBlock") as GameObject;
        flavorPrefab = Resources.Load("UI/Book/Prefab/FlavorBlock") as GameObject;
        contractPrefab = Resources.Load("UI/Book/Prefab/ContractDetails") as GameObject;
        textPrefab = Resources.Load("UI/Book/Prefab/BookTextBlock") as GameObject;
        separatorPrefab = Resources.Load("UI/Book/Prefab/SeparatorBlock") as GameObject;
        chapterPrefab = Resources.Load("UI/Book/Prefab/BookChapterBlock") as GameObject;
        passTopPrefab = Resources.Load("UI/Book/Prefab/PassengerTopBlock") as GameObject;
        entryPrefab = Resources.Load("UI/Book/Prefab/BookEntry") as GameObject;
        rumorBottomPrefab = Resources.Load("UI/Book/Prefab/RumorBottomBlock") as GameObject;
        noteEditorPrefab = Resources.Load("UI/Book/Prefab/JournalNoteEditor") as GameObject;

        // Codex and journal use different window prefabs with different children, which
        // FindComponents branches on.
        if (this.bookType == BookType.Codex)
            prefab = Resources.Load("UI/Book/Codex/Prefab/CodexUI") as GameObject;
        else
            prefab = Resources.Load("UI/Book/Journal/Prefab/JournalUI") as GameObject;

        // Each name here must match a name UpdateEntryIcon can build; a built name missing from
        // this list yields no icon.
        entryIcons.Add(new EntryIcon("new_entry"));
        entryIcons.Add(new EntryIcon("new_entry_completed"));
        entryIcons.Add(new EntryIcon("new_entry_failed"));
        entryIcons.Add(new EntryIcon("new_entry_history"));
        entryIcons.Add(new EntryIcon("new_entry_knowledge"));
        entryIcons.Add(new EntryIcon("new_entry_locations"));
        entryIcons.Add(new EntryIcon("new_entry_nature"));
        entryIcons.Add(new EntryIcon("new_entry_organisations"));
        entryIcons.Add(new EntryIcon("new_entry_people"));
        entryIcons.Add(new EntryIcon("new_entry_progress"));
        entryIcons.Add(new EntryIcon("new_entry_quality"));
        entryIcons.Add(new EntryIcon("new_entry_quest"));
        entryIcons.Add(new EntryIcon("read_entry"));
        entryIcons.Add(new EntryIcon("read_entry_completed"));
        entryIcons.Add(new EntryIcon("read_entry_failed"));
        entryIcons.Add(new EntryIcon("read_entry_history"));
        entryIcons.Add(new EntryIcon("read_entry_knowledge"));
        entryIcons.Add(new EntryIcon("read_entry_locations"));
        entryIcons.Add(new EntryIcon("read_entry_nature"));
        entryIcons.Add(new EntryIcon("read_entry_organisations"));
        entryIcons.Add(new EntryIcon("read_entry_people"));
        entryIcons.Add(new EntryIcon("read_entry_progress"));
        entryIcons.Add(new EntryIcon("read_entry_quality"));
    }

    /// <summary>
    /// Linear search by asset name. It returns null when no icon has that name, as happens for the
    /// empty name built for a note row.
    /// </summary>
    Sprite FindEntryIcon(string asset)
    {
        foreach (EntryIcon ei in entryIcons)
        {
            if (ei.asset == asset)
            {
                return ei.sprite;
            }
        }

        return null;
    }

    /// <summary>
    /// Codex-only setup. It clears the insight, tags and title texts and hides the title container
    /// until a codex entry is shown. It then wires one toggle button per CodexCategory value. Every
    /// enum value needs a child named CodexFilter plus that value's name, or Find returns null and
    /// the call fails. Unknown starts selected, which CreateCodexEntries treats as no filter.
    /// </summary>
    void FindComponentsCodex()
    {
        this.insightProgress = left.transform.Find("InsightProgress").GetComponent<TextMeshProUGUI>();
        this.insightProgress.text = "";

        this.tagsRow = right.transform.Find("Tags").GetComponent<TextMeshProUGUI>();
        this.tagsRow.text = "";
        
        this.codexTitle = right.transform.Find("TitleContainer/Title").GetComponent<TextMeshProUGUI>();
        this.codexTitle.text = "";
        this.codexTitle.transform.parent.gameObject.SetActive(false);

        foreach (CodexCategory cc in Enum.GetValues(typeof(CodexCategory)))
        {
            ButtonUI button = left.transform.Find("CodexFilter" + cc.ToString()).GetComponent<ButtonUI>();
            button.SetToggleMode(true, "CodexFilter");
            button.SetClickMethod(SetCodexFilter, ((int)cc));

            if (cc == CodexCategory.Unknown)
                button.Select(true);
        }
    }

    /// <summary>
    /// Makes the visual selection match a filter chosen from code, as CheckTagClick does. It needs
    /// the same CodexFilter children as FindComponentsCodex.
    /// </summary>
    void SelectButtonFilter(CodexCategory filterCategory)
    {
        foreach (CodexCategory cc in Enum.GetValues(typeof(CodexCategory)))
        {
            ButtonUI button = left.transform.Find("CodexFilter" + cc.ToString()).GetComponent<ButtonUI>();
            button.Select(cc == filterCategory ? true : false);
        }
    }

    /// <summary>
    /// Rebuilds without scrolling back to the top, so the list keeps its position after a sort
    /// change.
    /// </summary>
    void SetBookTimeSorting()
    {
        this.bookSorting = BookSorting.Time;
        CreateEntries(false);
    }

    void SetBookAlphaSorting()
    {
        this.bookSorting = BookSorting.Alpha;
        CreateEntries(false);
    }

    /// <summary>
    /// Integer overload for ButtonUI click callbacks, which pass the category as an int.
    /// </summary>
    void SetCodexFilter(int codexFilter)
    {
        SetCodexFilter((CodexCategory)codexFilter);
    }

    /// <summary>
    /// Rebuilds and scrolls to the top, since the filtered list may be much shorter than before.
    /// </summary>
    void SetCodexFilter(CodexCategory codexFilter)
    {
        this.codexFilter = codexFilter;
        CreateEntries();
    }

    /// <summary>
    /// Resolves the fixed child hierarchy Holder, Back, then Left or Right, then Mask and Content.
    /// Any missing child makes Find return null and the following call fail. This must run before
    /// SetBookType, whose rebuild parents rows to leftContent and pages to rightContent.
    /// </summary>
    void FindComponents()
    {
        this.holder = this.instance.transform.Find("Holder").gameObject;
        this.back = this.holder.transform.Find("Back").gameObject;

        this.left = this.back.transform.Find("Left").gameObject;
        this.right = this.back.transform.Find("Right").gameObject;

        // Clicks register only where these images are at least half opaque, so the transparent
        // margins around the book let clicks through.
        this.back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        this.left.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        this.right.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        this.leftMask = this.left.transform.Find("Mask").gameObject;
        this.rightMask = this.right.transform.Find("Mask").gameObject;

        this.leftContent = this.leftMask.transform.Find("Content").gameObject;
        this.rightContent = this.rightMask.transform.Find("Content").gameObject;

        // Null unless the right Content object carries a TextMeshProUGUI, so later code tests it
        // before use.
        this.rightText = this.rightContent.GetComponent<TextMeshProUGUI>();
        if (this.rightText != null)
            this.rightText.text = "";

        this.btnClose = this.back.transform.Find("ButtonClose").GetComponent<Button>();
        this.btnClose.onClick.AddListener(() => ButtonClose());

        // The chart button exists only on the codex window. Journal books keep it null, and only
        // UpdateCodexRightSide uses it.
        this.btnOpenChart = bookType == BookType.Codex ? this.right.transform.Find("ChartOpenButton").GetComponent<Button>() : null;
     
        textInput = left.transform.Find("TextInput").GetComponent<TextInputUI>();
        textInput.SetSubmitMethod(GoSearch);                

        this.rightImage = this.right.GetComponent<Image>();

        if (this.bookType == BookType.Codex)
        {
            this.FindComponentsCodex();
            return;
        }

        this.FindComponentsJournal();
    }

    /// <summary>
    /// Reports true when no text input was found, so callers treat a missing field as selected.
    /// </summary>
    public bool IsInputSelected()
    {
        return textInput ? textInput.IsSelected() : true;
    }

    public bool IsInputEmpty()
    {
        return textInput ? textInput.IsEmpty() : true;
    }
    
    /// <summary>
    /// Sets the text in the search box, then applies the filter explicitly through GoSearch.
    /// </summary>
    public void ExtSearch(string search)
    {
        textInput.UpdateText(search);
        GoSearch(search);
    }

    /// <summary>
    /// An empty string becomes a null filter, which the entry builders read as no search. The
    /// rebuild scrolls to the top and forces non-empty dividers open, so matches are not hidden in
    /// collapsed groups.
    /// </summary>
    void GoSearch(string search)
    {        
        textFilter = search.Length > 0 ? search : null;
        CreateEntries(true, true);
    }

    /// <summary>
    /// Journal-only setup. The sort button starts selected on time sorting; its click handler
    /// switches to alphabetical and its selected-click handler switches back to time. Each tab
    /// button calls SetBookType with its BookType as an int and joins the BookType toggle group.
    /// The button matching the current type starts selected. The rumor and news tabs stay disabled
    /// until the tutorial status enables them.
    /// </summary>
    void FindComponentsJournal()
    {
        var sort = left.transform.Find("ButtonFilterSort").GetComponent<ButtonUI>();
        sort.SetToggleMode(true);
        sort.SetClickMethod(SetBookAlphaSorting);
        sort.SetSelectedClickMethod(SetBookTimeSorting);
        sort.Select(true);

        this.bookSorting = BookSorting.Time;

        ButtonUI objectiveButton = left.transform.Find("ButtonObjective").GetComponent<ButtonUI>();
        objectiveButton.SetClickMethod(SetBookType, (int)BookType.Objective);
        objectiveButton.SetToggleMode(true, "BookType");
        if (this.bookType == BookType.Objective)
            objectiveButton.Select(true);

        ButtonUI qualityButton = left.transform.Find("ButtonQuality").GetComponent<ButtonUI>();
        qualityButton.SetClickMethod(SetBookType, (int)BookType.Quality);
        qualityButton.SetToggleMode(true, "BookType");
        if (this.bookType == BookType.Quality)
            qualityButton.Select(true);

        ButtonUI rumorButton = left.transform.Find("ButtonRumor").GetComponent<ButtonUI>();
        rumorButton.SetClickMethod(SetBookType, (int)BookType.Rumor);
        rumorButton.SetToggleMode(true, "BookType");
        rumorButton.Enable(Tutorial.status.rumorEnabled);
        if (this.bookType == BookType.Rumor)
            rumorButton.Select(true);

        ButtonUI newsButton = left.transform.Find("ButtonNews").GetComponent<ButtonUI>();
        newsButton.SetClickMethod(SetBookType, (int)BookType.News);
        newsButton.SetToggleMode(true, "BookType");
        newsButton.Enable(Tutorial.status.newsEnabled);
        if (this.bookType == BookType.News)
            newsButton.Select(true);

        ButtonUI taskButton = left.transform.Find("ButtonTask").GetComponent<ButtonUI>();
        taskButton.SetClickMethod(SetBookType, (int)BookType.Task);
        taskButton.SetToggleMode(true, "BookType");
        if (this.bookType == BookType.Task)
            taskButton.Select(true);

        ButtonUI noteButton = left.transform.Find("ButtonNotes").GetComponent<ButtonUI>();
        noteButton.SetClickMethod(SetBookType, (int)BookType.Notes);
        noteButton.SetToggleMode(true, "BookType");
        if (this.bookType == BookType.Notes)
            noteButton.Select(true);
    }

    /// <summary>
    /// Integer overload used by the tab buttons.
    /// </summary>
    void SetBookType(int type)
    {
        SetBookType((BookType)type);
    }

    /// <summary>
    /// Switches tab. It records the tab as lastBookType unless it is the codex, resets the right
    /// page art, rebuilds the list and scrolls to the tab's last-read item.
    /// </summary>
    public void SetBookType(BookType bookType)
    {
        this.bookType = bookType;

        if (bookType != BookType.Codex)
            lastBookType = bookType;

        UpdateRightImage(null);

        // These values are captured before the rebuild because CreateEntries ends in
        // SelectLastEntry, and the ClickEntry it calls writes these static fields.
        CodexEntry oldLastReadCodex = lastReadCodex;
        Journal oldLastReadObjective = lastReadObjective;
        Journal oldLastReadQuality = lastReadQuality;
        News oldLastReadNews = lastReadNews;
        Rumor oldLastReadRumor = lastReadRumor;
        TaskInstance oldLastReadTask = lastReadTask;

        CreateEntries(true, false);        
        ScrollToLastReadEntry(oldLastReadCodex, oldLastReadObjective, oldLastReadQuality, oldLastReadNews, oldLastReadRumor, oldLastReadTask);

        // During the prologue tutorial, opening the rumor or news tab shows that tab's tutorial
        // step.
        if (Game.IsPrologueTutorial())
        {
            if (bookType == BookType.Rumor)
            {                
                game.caravan.ShowTutorialRumorTab();
            }
            else if (bookType == BookType.News)
            {
                game.caravan.ShowTutorialNewsTab();
            }
        }
    }

    /// <summary>
    /// True only while this canvas's sorting order equals BaseUI.order - 1 and neither the console
    /// nor the bug report is open. Clicks, Escape, scrolling and per-frame row updates are ignored
    /// otherwise.
    /// </summary>
    public bool IsTop()
    {
        return canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open;
    }

    /// <summary>
    /// Visibility and the tooltip page are updated every frame. Input, scrolling and entry updates
    /// happen only while the book is on top.
    /// </summary>
    void Update()
    {
        UpdateVisibility();
        Tooltip.ActivatePage("book", IsTop());

        if (!IsTop())
            return;

        // Escape closes the book unless a tutorial is waiting for a held key. The return skips the
        // rest of the frame for the closing window.
        if (Game.IsEscapeSafe(true, true))
            if (!Game.IsAnyTutorial() || !Tutorial.IsWaitForHoldAnyKey())
            {
                Console.KeyLog("book.ESC");
                ButtonClose();
                return;
            }

        // A left click over the window checks the codex tag row first, then links in the main
        // description block.
        if (Input.GetMouseButtonDown(0) && game.IsMouseOverUI(instance))
        {
            if (bookType == BookType.Codex)
                CheckTagClick();

            CheckDescriptionClick();
        }

        if(this.leftScroller != null)
            this.leftScroller.Update();

        if(this.rightScroller != null)
            this.rightScroller.Update();

        foreach (BookEntry be in this.entries)
            be.Update();
    }

    /// <summary>
    /// Clicking a tag link clears the category filter and its button selection. It then writes tag:
    /// plus the tag title into the search box, so a tag titled Fauna gives tag:Fauna.
    /// </summary>
    void CheckTagClick()
    {
        string hoverLink = RichText.GetHoverLink(tagsRow);

        if (hoverLink.Length > 0)
        {
            game.sound.ClickSfx();

            this.codexFilter = CodexCategory.Unknown;
            this.SelectButtonFilter(this.codexFilter);

            textInput.UpdateText("tag:" + hoverLink);
        }
    }

    /// <summary>
    /// Same pattern for region links in the chapter text block. It returns early when no chapter
    /// text is shown.
    /// </summary>
    void CheckRegionClick()
    {
        if (this.rightTextBlock2 == null)
            return;

        string hoverLink = RichText.GetHoverLink(rightTextBlock2.tm);

        if (hoverLink.Length > 0)
        {
            game.sound.ClickSfx();            
            textInput.UpdateText("region:" + hoverLink);
        }
    }

    /// <summary>
    /// Uses the hovered link, or the extended hover link when there is none. A link of the form
    /// codex_UID opens that codex entry, and an unknown UID ends the click silently. Any other link
    /// on an objective or quality page is written whole into the search box as region: plus the
    /// link, so a link named Harbour gives region:Harbour.
    /// </summary>
    void CheckDescriptionClick()
    {
        if (this.rightTextBlock == null)
            return;

        string hoverLink = RichText.GetHoverLink(this.rightTextBlock.tm);

        string hoverLinkExtend = RichText.GetHoverLinkExtend(this.rightTextBlock.tm);

        string hover = hoverLink.Length > 0 ? hoverLink : hoverLinkExtend;

        if (hover.Length == 0)
            return;

        // Only the first two parts are used, so an id containing further underscores is cut at the
        // second underscore.
        string[] split = hover.Split('_');

        string hoverType = split.Length >= 1 ? split[0] : "";
        string hoverUID = split.Length >= 2 ? split[1] : "";

        if (hoverType == "codex")
        {
            CodexEntry link = AirTableItem<CodexEntry>.FindByUID(hoverUID);
            if (!link)
            {
                return;
            }

            this.ClickOnCodex(link);
        }
        else if (this.bookType == BookType.Objective || this.bookType == BookType.Quality)
        {
            game.sound.ClickSfx();
            textInput.UpdateText("region:" + hover);
        }
    }

    /// <summary>
    /// Logs the click and hands over to the caravan to open the codex on that entry.
    /// </summary>
    void ClickOnCodex(CodexEntry codex)
    {
        Console.ClickLog("book.OpenCodex " + codex.GetName());

        game.sound.ClickSfx();
        game.caravan.OpenCodex(codex);
    }

    void DestroyEntryDivider(EntryDivider entryDivider)
    {
        Destroy(entryDivider.instance);
    }

    /// <summary>
    /// Starts a blank right page. It resets both offsets, destroys the previous container and the
    /// two tracked text blocks, and creates a new empty container at the content origin. Every
    /// right-side builder calls this first, and all later blocks position themselves from the
    /// zeroed offsets.
    /// </summary>
    void CreateRightHolder()
    {
        rightVOffset = 0;
        rightHOffset = 0;

        if (this.rightHolderContent)
        {
            Destroy(rightHolderContent);
            rightHolderContent = null;
        }

        if (rightTextBlock != null)
        {
            Destroy(rightTextBlock.instance);
            rightTextBlock = null;
        }

        if (rightTextBlock2 != null)
        {
            Destroy(rightTextBlock2.instance);
            rightTextBlock2 = null;
        }

        rightHolderContent = new GameObject();
        // Parenting to rightContent keeps the page inside the masked, scrolled area.
        rightHolderContent.transform.SetParent(rightContent.transform);
        rightHolderContent.transform.localPosition = Vector3.zero;
        rightHolderContent.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Places a titled header at the current right offset and advances the offset by 95. With a
    /// task, it first adds 35 units of space and shows the task's faction on the left and the
    /// opposing faction on the right; a missing faction yields a null sprite. The plus, minus and
    /// edit buttons of the shared divider prefab are hidden.
    /// </summary>
    void CreateRightDivider(string title, TaskInstance taskInstance = null)
    {
        if (taskInstance != null)
            rightVOffset += 35;

        GameObject goDivider = Instantiate(dividerPrefab);
        goDivider.transform.SetParent(this.rightHolderContent.transform);
        goDivider.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goDivider.transform.localScale = Vector3.one;

        TextMeshProUGUI tmTitle = goDivider.transform.Find("Holder/Title").GetComponent<TextMeshProUGUI>();
        tmTitle.text = title;

        Image leftFactionImage = goDivider.transform.Find("Holder/FactionLeft").GetComponent<Image>();
        Image rightFactionImage = goDivider.transform.Find("Holder/FactionRight").GetComponent<Image>();

        if (taskInstance != null)
        {
            leftFactionImage.gameObject.SetActive(true);
            rightFactionImage.gameObject.SetActive(true);

            Faction leftFaction = taskInstance.GetFaction();
            Faction rightFaction = taskInstance.GetOpposingFaction();

            Game.UpdateSprite(leftFactionImage, leftFaction ? leftFaction.GetIcon() : null);
            Game.UpdateSprite(rightFactionImage, rightFaction ? rightFaction.GetIcon() : null);
        }
        else
        {
            leftFactionImage.gameObject.SetActive(false);
            rightFactionImage.gameObject.SetActive(false);
        }

        goDivider.transform.Find("Holder/ButtonPlus").gameObject.SetActive(false);
        goDivider.transform.Find("Holder/ButtonMinus").gameObject.SetActive(false);
        goDivider.transform.Find("Holder/ButtonEditNote").gameObject.SetActive(false);

        rightVOffset += rightDividerHeight;
    }

    /// <summary>
    /// Header variant for a note page, titled with the note title and showing edit and delete
    /// buttons. Edit clears the page and opens the editor on this note. Delete asks for
    /// confirmation, removes the note by uid, rebuilds the list and clears the right page.
    /// </summary>
    void CreateNoteRightDivider(BookEntry bookEntry)
    {
        GameObject goDivider = Instantiate(dividerPrefab);
        goDivider.transform.SetParent(this.rightHolderContent.transform);
        goDivider.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goDivider.transform.localScale = Vector3.one;

        TextMeshProUGUI tmTitle = goDivider.transform.Find("Holder/Title").GetComponent<TextMeshProUGUI>();
        tmTitle.text = bookEntry.note.title;

        Image leftFactionImage = goDivider.transform.Find("Holder/FactionLeft").GetComponent<Image>();
        Image rightFactionImage = goDivider.transform.Find("Holder/FactionRight").GetComponent<Image>();

        leftFactionImage.gameObject.SetActive(false);
        rightFactionImage.gameObject.SetActive(false);

        goDivider.transform.Find("Holder/ButtonPlus").gameObject.SetActive(false);
        goDivider.transform.Find("Holder/ButtonMinus").gameObject.SetActive(false);

        ButtonUI buttonEdit = goDivider.transform.Find("Holder/ButtonEditNote").GetComponent<ButtonUI>();
        buttonEdit.SetClickMethod(
            delegate () {
                CreateRightHolder();
                CreateNoteEditor(bookEntry);
            }
        );
        buttonEdit.gameObject.SetActive(true);

        ButtonUI buttonDelete = goDivider.transform.Find("Holder/ButtonDeleteNote").GetComponent<ButtonUI>();
        buttonDelete.SetClickMethod(
            delegate () {
                game.caravan.OpenMessageBoxUI("Are you sure you would like to delete this note?",
                () => {
                    NotesUI.DeleteEntry(bookEntry.note.uid);
                    CreateEntries();
                    CreateRightHolder();
                }
                );
            }
        );
        buttonDelete.gameObject.SetActive(true);

        rightVOffset += rightDividerHeight;
    }

    /// <summary>
    /// Builds the note editor on the right page, filled from bookEntry's note or left empty for a
    /// new note. Keyboard shortcuts are disabled while it is open so that typing does not trigger
    /// them, and the right scroller is hidden. The accept button stays interactive only while the
    /// title or the text has content.
    /// </summary>
    void CreateNoteEditor(BookEntry bookEntry = null)
    {
        GameObject noteEditor = Instantiate(noteEditorPrefab);
        noteEditor.transform.SetParent(this.rightHolderContent.transform);
        noteEditor.transform.localPosition = new Vector3(0, 0, 0);
        noteEditor.transform.localScale = Vector3.one;

        TMP_InputField titleInputField = noteEditor.transform.Find("TitleInput").GetComponent<TMP_InputField>();
        TMP_InputField textInputField = noteEditor.transform.Find("TextInput").GetComponent<TMP_InputField>();

        Note note = null;

        if (bookEntry != null)
        {
            titleInputField.text = bookEntry.note.title;
            textInputField.text = bookEntry.note.contentText;

            note = bookEntry.note;
        }

        Button buttonAccept = textInputField.transform.Find("ButtonAccept").GetComponent<Button>();
        Button buttonCancel = textInputField.transform.Find("ButtonCancel").GetComponent<Button>();

        Keybinding.EnableKeys(false);

        // Both fields re-check the accept button on every change; the direct call below sets its
        // initial state.
        titleInputField.onValueChanged.AddListener(delegate {
            OnNoteTextChanged(buttonAccept, titleInputField.text, textInputField.text);
        });

        textInputField.onValueChanged.AddListener(delegate {
            OnNoteTextChanged(buttonAccept, titleInputField.text, textInputField.text);
        });

        OnNoteTextChanged(buttonAccept, titleInputField.text, textInputField.text);

        // Accept either edits the existing note's fields in place or creates a note under the self
        // node uid. It then rebuilds the list and reselects the note by uid, which redraws its
        // page. Finally it shows the scroller again and re-enables shortcuts.
        buttonAccept.onClick.AddListener(delegate {
            if (note != null)
            {
                // User is trying to modify a note
                note.title = titleInputField.text;
                note.contentText = textInputField.text;

                CreateEntries();

                // FindBookEntry(Note) matches by uid, so it finds the rebuilt row for the same
                // note.
                var e = FindBookEntry(note);
                if (e != null)
                    ClickEntry(e);

                if (this.rightScroller != null)
                    this.rightScroller.Show(true);

                Keybinding.EnableKeys(true);
            }
            else
            {
                // User is trying to create a new note
                note = NotesUI.AddEntry("self", titleInputField.text, textInputField.text);

                CreateEntries();

                var e = FindBookEntry(note);
                if (e != null)
                    ClickEntry(e);

                if (this.rightScroller != null)
                    this.rightScroller.Show(true);

                Keybinding.EnableKeys(true);
            }
        });
        // Cancel asks for confirmation. For a new note, the page is destroyed and the list
        // deselected; for an existing note, the page is redrawn from its stored, unchanged fields.
        buttonCancel.onClick.AddListener(delegate {
            game.caravan.OpenMessageBoxUI("Any changes you have done will get lost.\n Are you sure?",
                () => {
                    if (bookEntry == null)
                    {
                        Destroy(rightHolderContent);
                        DeselectAllEntry();
                    }
                    else
                    {
                        UpdateNoteRightSide(bookEntry);
                    }

                    if (this.rightScroller != null)
                        this.rightScroller.Show(true);
                });
        });

        if (this.rightScroller != null)
            this.rightScroller.Show(false);
    }

    /// <summary>
    /// Enables btn when any string has a character other than a space. Both "" and "  " keep it
    /// disabled, while " a" enables it. Only spaces are stripped, so a tab or a newline counts as
    /// content.
    /// </summary>
    void OnNoteTextChanged(Button btn, params string[] text)
    {
        bool isEmpty = true;

        foreach (var item in text)
        {
            if (!string.IsNullOrEmpty(item) && item.Replace(" ", "") != string.Empty)
            {
                isEmpty = false;
                break;
            }
        }

        if (isEmpty)
        {
            btn.interactable = false;
            return;
        }

        btn.interactable = true;
    }

    /// <summary>
    /// Builds the rich-text body of one mercenary task card, or an empty string when that card does
    /// not apply, in which case CreateTaskCard skips it. A task without a mercenaryTask yields
    /// nothing.
    /// </summary>
    string GetMercenaryCardDescription(TaskInstance taskInstance, TaskCard card)
    {
        string description = "";

        if (taskInstance.mercenaryTask == null)
            return description;

        string deliverColor;
        int expireDaysLeft;
        var deliverTime = taskInstance.GetNextDeadline(out deliverColor, out expireDaysLeft);

        // Late or failed deadlines turn on the Late Completion card. A successful task shows its
        // deadline colour as black.
        bool isLate = deliverTime == DeliverTime.Late || deliverTime == DeliverTime.Failed;

        if (taskInstance.IsSuccess())
            deliverColor = VisualTweak.Black;

        // Negative reputation with the opposing faction swaps the Enemy Type card for the
        // Adversary card.
        bool isNegativeReputation = taskInstance.GetOpposingFactionReputation() < 0;

        int finishedDaystamp = taskInstance.GetFinishedDaysStamp();

        // For a finished task, the Time card shows the days that were left when it finished: an
        // expire stamp of 120 and a finish stamp of 110 give 10. For a task that is not finished,
        // or that finished after its expire stamp, the current GetExpireDays value is shown.
        int delayDays = finishedDaystamp > 0 ? taskInstance.GetExpireDaysStamp() - finishedDaystamp : 0;

        int expireDaysLeft2 = delayDays >= 0 && finishedDaystamp > 0 ? delayDays : taskInstance.GetExpireDays();

        int initialExpireDays = taskInstance.GetInitialExpireDays();

        int lateDeliveryDays = taskInstance.GetLateDeliveryDays();

        int lateDeliveryDaysLeft = taskInstance.GetLateDeliveryRemainDays();
        // Length of the late window beyond the initial deadline. For example, 15 late delivery
        // days and 10 initial days give 5, shown against the remaining late days.
        int lateDeliveryDaysRemain = lateDeliveryDays - initialExpireDays;

        // Colour of the battle counter. Target 3 with 3 encounters is green, target 4 with 3 is
        // orange because it is exactly one short, and target 5 with 3 is red.
        string battleTargetColor = taskInstance.encounterTarget <= taskInstance.numberOfEncounters ? VisualTweak.Green :
                                   taskInstance.encounterTarget == 1 + taskInstance.numberOfEncounters ? VisualTweak.Orange : VisualTweak.Red;

        MercenaryTaskType mercenaryTaskType = taskInstance.mercenaryTask.type;

        switch (card)
        {
            case TaskCard.Passengers:
                // Defend or Conquer tasks that have no passenger, are active and are not yet Ready
                // show reinforcements. The count is 0 while Assigned and the full target
                // otherwise, so it reads 0/4 in red and later 4/4 in green.
                if (taskInstance.passenger == null && taskInstance.IsActive() && taskInstance.GetStatus() != TaskStatus.Ready)
                {
                    if (mercenaryTaskType == MercenaryTaskType.Defend || mercenaryTaskType == MercenaryTaskType.Conquer)
                    {
                        int reinforcementTarget = taskInstance.mercenaryTask.GetReinforcementTarget(taskInstance.GetLevel());
                        int actualReinforcements = taskInstance.GetStatus() == TaskStatus.Assigned ? 0 : reinforcementTarget;

                        string reinforcementColor = reinforcementTarget <= actualReinforcements ? VisualTweak.Green : VisualTweak.Red;

                        description += "<color=" + VisualTweak.Gold + ">Reinforcements</color>\n";
                        description += "<b><color=" + reinforcementColor + ">" + actualReinforcements + "</color>/" + reinforcementTarget + "</b>\n";
                    }
                }
                else if (taskInstance.passenger != null && taskInstance.IsActive() && mercenaryTaskType == MercenaryTaskType.Capture)
                {
                    int captureTarget = taskInstance.passengersTarget;
                    int prisonersCaptured = taskInstance.passenger.GetPassengers();

                    string prisonerColor = captureTarget <= prisonersCaptured ? VisualTweak.Green : VisualTweak.Red;

                    description += "<color=" + VisualTweak.Gold + ">Capture</color>\n";
                    description += Game.IsTest() ? 
                        taskInstance.passenger.taskInstance != null ? taskInstance.passenger.taskInstance.GetUID() : "MISSING TI" :
                        "<b><color=" + prisonerColor + ">" + prisonersCaptured + "</color>/" + captureTarget + "</b>\n";
                }

                break;

            case TaskCard.Encounter:
                // Escort, Deliver and Defend with more than one encounter label the counter
                // Potential Battles. All other cases, including Defend with at most one encounter,
                // label it Required Battles.
                if (mercenaryTaskType == MercenaryTaskType.Escort || mercenaryTaskType == MercenaryTaskType.Deliver || (mercenaryTaskType == MercenaryTaskType.Defend && taskInstance.numberOfEncounters > 1))
                {
                    description += "<color=" + VisualTweak.Gold + ">Potential Battles</color>\n";
                    description += "<b><color=" + battleTargetColor + ">" + taskInstance.numberOfEncounters + "</color>/" + taskInstance.encounterTarget + "</b>\n";
                }
                else
                {
                    description += "<color=" + VisualTweak.Gold + ">Required Battles</color>\n";
                    description += "<b><color=" + battleTargetColor + ">" + taskInstance.numberOfEncounters + "</color>/" + taskInstance.encounterTarget + "</b>\n";
                }
                break;

            case TaskCard.Strength:

                // Shown only when a defence strength range exists. TaskTweak supplies the icon
                // index and colour, and the number is the range midpoint with a ~ prefix.
                if (taskInstance.csDefRange != null)
                {
                    string newDifficultyColor = "";

                    int iIndex = TaskTweak.GetFactionBottomIconIndex(taskInstance, out newDifficultyColor);

                    description += "<color=" + VisualTweak.Gold + ">Difficulty</color>\n";
                    description += "<b><color=" + newDifficultyColor + ">" + "<sprite=\"icon_collector\" index=" + iIndex + "> ~" + taskInstance.csDefRange.GetMiddleInt() + "</color></b>\n";
                }
                break;

            case TaskCard.EnemyType:

                if (!isNegativeReputation && taskInstance.GetOpposingFaction() != null)
                {
                    description += "<color=" + VisualTweak.Gold + ">Enemy Type</color>\n";
                    description += taskInstance.GetOpposingFaction().GetUnitType() + "\n";
                }
                break;

            case TaskCard.Opponent:

                if (isNegativeReputation)
                {
                    description += "<color=" + VisualTweak.Gold + ">Adversary</color>\n";
                    description += taskInstance.GetOpposingFactionForRep().GetName(false) + "\n";
                }
                break;

            case TaskCard.Penalty:

                // Penalties appear only on active tasks with a positive penalty, formatted as
                // money.
                if (taskInstance.IsActive())
                {
                    int actualPenalty = taskInstance.GetActualPenalty();
                    if (actualPenalty > 0)
                    {
                        description += "<color=" + VisualTweak.Gold + ">Penalties</color>\n";
                        description += game.caravan.FormatMoney(actualPenalty, false, false, 3) + "\n";
                    }
                }
                break;

            // The count is appended without a trailing newline, unlike most cards.
            case TaskCard.CargoSlots:
                
                int cargoSlotCount = taskInstance.GetStackCount();
                if (cargoSlotCount > 0)
                {
                    description += "<color=" + VisualTweak.Gold + ">Cargo slot</color>\n";
                    description += cargoSlotCount;
                }

                break;

            case TaskCard.Time:

                description += "<color=" + VisualTweak.Gold + ">Time left</color>\n";
                description += "<b><color=" + deliverColor + ">" + expireDaysLeft2 + "</color>/" + initialExpireDays + "</b> days\n";
                break;

            // An impervious opposing faction takes precedence over contraband. With neither, the
            // Risk card stays empty and is skipped.
            case TaskCard.Risk:

                bool isImpervious = taskInstance.GetOpposingFaction() != null && taskInstance.GetOpposingFaction().IsImpervious();

                if (isImpervious)
                {
                    description += "<color=" + VisualTweak.Gold + ">Risk</color>\n";
                    description += "Impervious Enemy\n";
                }
                else
                {
                    bool hasContraband = taskInstance.HasContraband();
                    if (hasContraband)
                    {
                        description += "<color=" + VisualTweak.Gold + ">Risk</color>\n";
                        description += "Contraband\n";
                    }                    
                }
                break;

            case TaskCard.LateDelivery:

                if (isLate)
                {
                    description += "<color=" + VisualTweak.Gold + ">Late Completion</color>\n";
                    description += "<b><color=" + deliverColor + ">" + lateDeliveryDaysLeft + "</color>/" + lateDeliveryDaysRemain + "</b> days\n";
                }
                break;
        }

        // Mercenary tasks that carry passengers fall back to the passenger card text for any card
        // the switch above left empty.
        if (description.Length == 0 && taskInstance.passenger != null && taskInstance.passenger.GetPassengers() > 0)
        {
            description = GetPassengerCardDescription(taskInstance, card);
        }

        return description;
    }

    string GetExplorationCardDescription(TaskInstance taskInstance, TaskCard card)
    {
        return "exploration card description";
    }

    /// <summary>
    /// Trade counterpart of the mercenary card builder. Passengers, Opponent and Strength return
    /// empty and therefore produce no card.
    /// </summary>
    string GetTradeCardDescription(TaskInstance taskInstance, TaskCard card)
    {
        string description = "";

        string deliverColor;
        int expireDaysLeft;
        var deliverTime = taskInstance.GetNextDeadline(out deliverColor, out expireDaysLeft);

        bool isLate = deliverTime == DeliverTime.Late || deliverTime == DeliverTime.Failed;

        if (taskInstance.IsSuccess())
            deliverColor = VisualTweak.Black;

        bool hasContraband = taskInstance.HasContraband();

        bool isRisk = hasContraband;
        
        int finishedDaystamp = taskInstance.GetFinishedDaysStamp();

        int delayDays = finishedDaystamp > 0 ? taskInstance.GetExpireDaysStamp() - finishedDaystamp : 0;

        int expireDaysLeft2 = delayDays >= 0 && finishedDaystamp > 0 ? delayDays : taskInstance.GetExpireDays();

        int initialExpireDays = taskInstance.GetInitialExpireDays();

        int lateDeliveryDays = taskInstance.GetLateDeliveryDays();

        int lateDeliveryDaysLeft = taskInstance.GetLateDeliveryRemainDays();
        int lateDeliveryDaysRemain = lateDeliveryDays - initialExpireDays;


        switch (card)
        {
            case TaskCard.CargoMissing:

                if (taskInstance.IsActive())
                {
                    int missingCargoUnits = taskInstance.GetMissingCargoUnits();
                    if (missingCargoUnits > 0)
                    {
                        description += "<color=" + VisualTweak.Gold + ">Missing cargo</color>\n";
                        description += missingCargoUnits + " units\n";
                    }
                }
                break;

            case TaskCard.Penalty:

                if (taskInstance.IsActive())
                {
                    int actualPenalty = taskInstance.GetActualPenalty();
                    if (actualPenalty > 0)
                    {
                        description += "<color=" + VisualTweak.Gold + ">Penalties</color>\n";
                        description += game.caravan.FormatMoney(actualPenalty, false, false, 3) + "\n";
                    }
                }
                break;

            case TaskCard.CargoSlots:

                int cargoSlotCount = taskInstance.GetStackCount();
                if (cargoSlotCount > 0)
                {
                    description += "<color=" + VisualTweak.Gold + ">Cargo slot</color>\n";
                    description += cargoSlotCount;
                }
                break;

            case TaskCard.Time:

                description += "<color=" + VisualTweak.Gold + ">Time left</color>\n";
                description += "<b><color=" + deliverColor + ">" + expireDaysLeft2 + "</color>/" + initialExpireDays + "</b> days\n";
                break;

            case TaskCard.Risk:

                if (isRisk)
                {
                    description += "<color=" + VisualTweak.Gold + ">Risk</color>\n";

                    if (hasContraband)
                        description += "Contraband\n";
                }
                break;

            case TaskCard.LateDelivery:

                if (isLate)
                {
                    description += "<color=" + VisualTweak.Gold + ">Late Delivery</color>\n";
                    description += "<b><color=" + deliverColor + ">" + lateDeliveryDaysLeft + "</color>/" + lateDeliveryDaysRemain + "</b> days\n";
                }
                break;

            case TaskCard.Passengers:
                break;

            case TaskCard.Opponent:
                break;

            case TaskCard.Strength:
                break;
        }

        return description;
    }

    /// <summary>
    /// Card bodies for a task's passenger group. taskInstance.passenger is read before the switch
    /// for every card, so callers must make sure it is set.
    /// </summary>
    string GetPassengerCardDescription(TaskInstance taskInstance, TaskCard card)
    {
        string description = "";

        float workforce = taskInstance.passenger.GetWorkforceFloat();
        float workforceNeed = taskInstance.passenger.GetWorkforceNeedFloat();

        switch (card)
        {
            case TaskCard.Passengers:

                int passengers = taskInstance.passenger.GetPassengers();
                description += "<color=" + VisualTweak.Gold + ">Passengers</color>\n";
                description += passengers;
                break;

            case TaskCard.Fighters:

                int fighters = taskInstance.passenger.GetFighters();
                description += "<color=" + VisualTweak.Gold + ">Fighters</color>\n";
                description += fighters;
                break;

            case TaskCard.Consumption:

                int consumption = taskInstance.passenger.GetConsumption(true);
                description += "<color=" + VisualTweak.Gold + ">Consumption</color>\n";
                description += consumption;
                break;

            case TaskCard.Workforce:

                // Workforce shows when it is positive or when it equals the need, so a workforce
                // of 0 with a need of 0 still shows 0.
                if (workforce > 0 || workforce == workforceNeed)
                {
                    description += "<color=" + VisualTweak.Gold + ">Workforce</color>\n";
                    description += workforce;
                }
                break;

            case TaskCard.WorkforceNeed:

                if (workforceNeed > 0)
                {
                    description += "<color=" + VisualTweak.Gold + ">Workforce need</color>\n";
                    description += workforceNeed;
                }
                break;

            case TaskCard.Time:

                if (taskInstance.IsActive())
                {
                    if (taskInstance.GetInitialExpireDays() > 0)
                    {
                        int expireDaysLeft = taskInstance.GetExpireDays();
                        int expireDays = taskInstance.GetInitialExpireDays();

                        description += "<color=" + VisualTweak.Gold + ">Time left</color>\n";

                        // Colour by the fraction of time remaining: 6 of 10 days (0.6) is green, 1
                        // of 10 (0.1) is red, and 3 of 10 is orange. The integer counts are cast
                        // to float so the division is not truncated.
                        string expireColor = (float) expireDaysLeft / (float) expireDays > 0.5f ? VisualTweak.Green :
                                             (float) expireDaysLeft / (float) expireDays < 0.15f ? VisualTweak.Red : VisualTweak.Orange;

                        description += "<b><color=" + expireColor + ">" + expireDaysLeft + "</color>/" + expireDays + "</b> days\n";
                    }
                }
                break;
        }

        return description;
    }

    /// <summary>
    /// Advances the card column by one card width and wraps after the third card. x goes 0, 333.33,
    /// 666.67; the next step reaches 1000, which exceeds 667.67, so x resets to 0 and the row drops
    /// by taskCardHeight.
    /// </summary>
    void UpdateCardOffset(TaskCard card)
    {
        this.rightHOffset = this.rightHOffset + 333.33334f;	// card width
        if (this.rightHOffset > (666 + 1.666673f))
        {
            rightHOffset = 0;
            rightVOffset += taskCardHeight;
        }
    }

    /// <summary>
    /// Closes a partly filled last row by moving down one card height. It then pulls the offset up
    /// by 20 so the following separator sits closer to the cards.
    /// </summary>
    void UpdateAfterLastCard()
    {
        if (rightHOffset > 0)
        {
            rightHOffset = 0;
            rightVOffset += taskCardHeight;
        }
        rightVOffset -= 20;
    }

    /// <summary>
    /// Picks the description builder by task kind, checked in the order trade, passenger,
    /// mercenary, exploration. A card is instantiated at the current grid position only when the
    /// builder returns text. Skipped cards do not advance the grid, so the cards that are shown
    /// pack together. The icon sprite is card- plus the lower-cased card name.
    /// </summary>
    void CreateTaskCard(TaskCard card, TaskInstance taskInstance)
    {
        string description = "";

        if (taskInstance.IsTradeTask())
            description = GetTradeCardDescription(taskInstance, card);

        else if (taskInstance.IsPassengerTask())
            description = GetPassengerCardDescription(taskInstance, card);

        else if (taskInstance.IsMercenaryTask())
            description = GetMercenaryCardDescription(taskInstance, card);

        else if (taskInstance.IsExplorationTask())
            description = GetExplorationCardDescription(taskInstance, card);

        if (description == "")
            return;

        GameObject goCard = Instantiate(cardPrefab);
        goCard.transform.SetParent(this.rightHolderContent.transform);
        goCard.transform.localPosition = new Vector3(this.rightHOffset, -rightVOffset, 0);
        goCard.transform.localScale = Vector3.one;

        TextMeshProUGUI tmDescription = goCard.transform.Find("Holder/Description").GetComponent<TextMeshProUGUI>();
        tmDescription.text = description;
        Image cardIcon = goCard.transform.Find("Holder/Icon").GetComponent<Image>();
        Sprite sprite = Game.LoadSprite("UI/Book/TaskCards/", "card-" + card.ToString().ToLower(), true);
        Game.UpdateSprite(cardIcon, sprite);

        UpdateCardOffset(card);
    }

    /// <summary>
    /// Level 0 shows a sprite instead of a number. Other levels use String.ToRoman, giving for
    /// example Level III, then the task type and Task. Finished tasks append Completed or Failed,
    /// and in test builds active tasks show their status in red.
    /// </summary>
    string GetTaskHeader(TaskInstance taskInstance)
    {
        int level = taskInstance.GetLevel();

        string star = "";
        if (level == 0)
            star = "<sprite=\"icon_collector\" index=12>";
        else
            star = String.ToRoman(level);

        string status = "";
        if (!taskInstance.IsActive())
            status = taskInstance.IsSuccess() ? " - Completed" : " - Failed";
        else if (Game.IsTest())
            status = " <color=" + VisualTweak.Red + ">(" + taskInstance.GetStatus() + ")</color>";

        return "Level " + star + " " + taskInstance.GetTaskType() + " Task" + status;
    }

    /// <summary>
    /// With lowerCase false, it returns On time for Ontime and the enum name for everything else.
    /// With lowerCase true, it maps the four known values to lowercase text and falls back to the
    /// enum name.
    /// </summary>
    public static string DeliverTimeToString(DeliverTime deliverTime, bool lowerCase = false)
    {
        if (!lowerCase)
        {
            if (deliverTime == DeliverTime.Ontime)
                return "On time";

            return deliverTime.ToString();
        }

        switch (deliverTime)
        {
            case DeliverTime.Fast:
                return "fast";
            case DeliverTime.Ontime:
                return "on time";
            case DeliverTime.Late:
                return "late";
            case DeliverTime.Failed:
                return "failed";
        }

        return deliverTime.ToString();
    }

    /// <summary>
    /// Active tasks read, for example, Fast delivery deadline in 3 days, coloured by deadline
    /// state, or end with is today when 0 days remain. Mercenary tasks say completion instead of
    /// delivery. Finished tasks count the days since finishing: today's stamp 50 and finish stamp
    /// 47 give 3 days ago.
    /// </summary>
    string GetRewardTopText(TaskInstance taskInstance)
    {
        string rewardText = "";
        string deliverColor;
        int expireDaysLeft;

        bool isSuccess = taskInstance.IsSuccess();

        DeliverTime deliverTime = taskInstance.GetNextDeadline(out deliverColor, out expireDaysLeft);

        // The flag is true for finished tasks, so only those get the lowercase wording.
        string deadlineTypeLowerCase = DeliverTimeToString(deliverTime, !taskInstance.IsActive());

        string deadlineType = taskInstance.IsMercenaryTask() ? "completion" : "delivery";

        if (taskInstance.IsActive())
        {
            rewardText += "<color=" + deliverColor + ">" + deadlineTypeLowerCase + " " + deadlineType + "</color> deadline" + 
                (expireDaysLeft == 0 ? " is today." : " in <b>" + expireDaysLeft + (expireDaysLeft > 1 ? " days" : " day") + "</b>");
        }
        else
        {
            expireDaysLeft = game.calendar.GetDayStamp() - taskInstance.GetFinishedDaysStamp();

            rewardText += String.UppercaseFirst(deadlineType) + " " + (isSuccess ? "completed " : "failed ") + deadlineTypeLowerCase +
                (expireDaysLeft == 0 ? " today." : " <b>" + expireDaysLeft + (expireDaysLeft > 1 ? " days" : " day") + "</b> ago");
        }

        return rewardText;
    }

    /// <summary>
    /// Coins line with the actual payment. Passenger tasks with a positive payment and a tip add
    /// the tip percentage range, such as Tip 5-15%.
    /// </summary>
    string GetRewardMoneyText(TaskInstance taskInstance)
    {
        string moneyText = "";
        int payment = taskInstance.GetActualPayment(true);
        moneyText += "<b>Coins</b>      " + game.caravan.FormatMoney(payment, false, false, 3);

        if (taskInstance.IsPassengerTask())
            if (payment > 0)
                if (taskInstance.passenger.GetTip() > 0)
                    moneyText += "\n<b>Tip</b>          " + taskInstance.passenger.GetTipMinRate() + "-" + taskInstance.passenger.GetTipMaxRate() + "%";

        return moneyText;
    }

    /// <summary>
    /// Active tasks show the expected reputation, while finished tasks show the reputation actually
    /// awarded. Without a faction, the row is just ?. The bold tag opened here is closed inside
    /// FormatReputation.
    /// </summary>
    string GetTradeFactionText(TaskInstance taskInstance)
    {
        string factionText = "";

        if (!taskInstance.faction)
            return "?";

        int reputation = taskInstance.IsActive() ? taskInstance.GetExpectedFactionReputation() : taskInstance.GetActualReputationReward();

        factionText += "<b>" + taskInstance.faction.GetName(false) + "\n";
        factionText += FormatReputation(reputation) + "\n";

        return factionText;
    }

    string GetMercenaryFactionText(TaskInstance taskInstance)
    {
        string factionText = "";

        if (!taskInstance.faction)
            return "?";

        int reputation = taskInstance.IsActive() ? taskInstance.GetExpectedFactionReputation() : taskInstance.GetActualReputationReward();

        factionText += "<b>" + taskInstance.faction.GetName(false) + "\n";
        factionText += FormatReputation(reputation) + "\n";

        return factionText;
    }

    /// <summary>
    /// Passenger variant: returns empty without a faction, and shows the current faction reputation
    /// rounded to an int.
    /// </summary>
    string GetPassengerFactionText(TaskInstance taskInstance)
    {
        string factionText = "";
        if (taskInstance.faction)
        {
            factionText += "<b>" + taskInstance.faction.GetName(false) + "\n";
            factionText += FormatReputation(Mathf.RoundToInt((float)taskInstance.GetFactionReputation())) + "\n";
        }

        return factionText;
    }

    /// <summary>
    /// Reputation icon followed by the signed value, coloured green above 0, red below 0 and black
    /// at 0.
    /// </summary>
    string FormatReputation(int reputation)
    {
        string positiveColor = VisualTweak.Black;
        if (reputation > 0)
            positiveColor = VisualTweak.Green;
        else if (reputation < 0)
            positiveColor = VisualTweak.Red;

        return "<sprite=\"icon_collector\" index=24>" + "<color=" + positiveColor + ">" + String.Sign(reputation, true) + "</color></b>\n";
    }

    /// <summary>
    /// Days needed for the given tier, taken from TaskTweak. The Failed tier gets a plus sign, as
    /// in 12+ days, and the unit is day only when the count is 1 or less.
    /// </summary>
    string GetContractTime(TaskInstance taskInstance, DeliverTime deliverTime)
    {
        string contractTime = "";

        int timeNeeded = TaskTweak.GetDeliverDays(deliverTime, taskInstance.GetInitialExpireDays());

        contractTime += "<b>" + timeNeeded + (deliverTime == DeliverTime.Failed ? "+" : "") +  "</b> " + (timeNeeded > 1 ? "days" : "day");

        return contractTime;
    }

    string GetContractCommission(TaskInstance taskInstance, DeliverTime deliverTime)
    {
        string commission = "";

        int comission = taskInstance.GetContractCommission(deliverTime);

        commission += game.caravan.FormatMoney(comission, false, false, 3);

        return commission;
    }

    string GetContractReputation(TaskInstance taskInstance, DeliverTime deliverTime)
    {
        string reputation = "";
        int rep = taskInstance.GetContractReputation(deliverTime);

        reputation += FormatReputation(rep);

        return reputation;
    }

    /// <summary>
    /// Fast, Ontime and Late show the per-unit penalty as N/missing unit. Failed shows the total
    /// penalty as money, and any other tier gives an empty string.
    /// </summary>
    string GetContractMissingCargo(TaskInstance taskInstance, DeliverTime deliverTime)
    {
        string missingCargo = "";
        int totalPenalty = taskInstance.GetTotalPenalty();
        missingCargo = deliverTime == DeliverTime.Fast || deliverTime == DeliverTime.Ontime || deliverTime == DeliverTime.Late ?
            missingCargo + taskInstance.GetPenalties() + "/missing unit" : 
            deliverTime == DeliverTime.Failed ? missingCargo + game.caravan.FormatMoney(totalPenalty, false, false, 3) : missingCargo;

        return missingCargo;
    }

    /// <summary>
    /// Adds a destination row for one task step, with a button that opens the chart on that node
    /// for this task. The button is enabled only when the node reports its destination as visible.
    /// Nothing is drawn for a null node or for a trade task without goods.
    /// </summary>
    void CreateActionStepRow(TaskInstance taskInstance, Node node, int step, bool nearBy = false)
    {
        if (!node)
            return;

        if (taskInstance.IsTradeTask())
            if (taskInstance.goodsList == null || taskInstance.goodsList.Count == 0)
                return;

        GameObject goDeliverRow = Instantiate(deliverPrefab);
        goDeliverRow.transform.SetParent(this.rightHolderContent.transform);
        goDeliverRow.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goDeliverRow.transform.localScale = Vector3.one;

        GameObject goHolder = goDeliverRow.transform.Find("Holder").gameObject;
        TextMeshProUGUI tmPDeliver = goHolder.transform.Find("Description").GetComponent<TextMeshProUGUI>();

        tmPDeliver.text = taskInstance.GetDeliverText(node, step, nearBy);

        ButtonUI destButton = goHolder.transform.Find("DestButton").GetComponent<ButtonUI>();
        // The button payload is the node UID and the task UID joined by an underscore;
        // OpenChartNode splits it again.
        destButton.SetClickMethod(OpenChartNode, node.GetUID() + "_" + taskInstance.GetUID());
        destButton.Enable(node.IsTaskDestinationVisible());

        if (taskInstance.IsTradeTask())
        {
            // Trade rows grow with the goods list: 3 goods take 50 + 120 = 170 units.
            rightVOffset += 50 + 40 * taskInstance.goodsList.Count;
            return;
        }

        // Other rows estimate line wraps from text length using integer division. 120 characters
        // give 120 / 55 = 2 extra lines, so 75 + 40 = 115; test builds assume 30 characters per
        // line.
        rightVOffset += 75 + (tmPDeliver.text.Length / (Game.IsTest() ? 30 : 55)) * 20;
    }

    /// <summary>
    /// Passenger destination row. The chart button is shown and wired only when the passenger has a
    /// destination, and the block always takes the 100-unit text margin.
    /// </summary>
    void CreatePassengerDeliverRow(TaskInstance taskInstance)
    {
        Passenger passenger = taskInstance.passenger;

        GameObject goDeliverRow = Instantiate(deliverPrefab);
        goDeliverRow.transform.SetParent(this.rightHolderContent.transform);
        goDeliverRow.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goDeliverRow.transform.localScale = Vector3.one;

        GameObject goHolder = goDeliverRow.transform.Find("Holder").gameObject;
        TextMeshProUGUI tmPDeliver = goHolder.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        tmPDeliver.text = passenger.GetDeliverMessage();

        ButtonUI destButton = goHolder.transform.Find("DestButton").GetComponent<ButtonUI>();
        destButton.Visible(passenger.HasDestination());
        if (passenger.HasDestination())
        {
            destButton.SetClickMethod(OpenChartNode, passenger.GetDestinationNode().GetUID());
            destButton.Enable(true);
        }

        rightVOffset += rightTextBlockMargin;
    }

    /// <summary>
    /// Takes a node UID, optionally followed by an underscore and a task UID. Only a string with
    /// exactly two parts resolves a task; otherwise the chart opens on the first part alone.
    /// </summary>
    void OpenChartNode(string multipleuid)
    {
        Console.ClickLog("book.OpenChartNode " + multipleuid);

        TaskInstance taskInstance = null;

        string[] split = multipleuid.Split('_');

        if (split.Length == 2)
        {
            taskInstance = TaskInstance.FindByUID(split[1]);
        }

        string nodeUID = split[0];

        game.caravan.OpenChartNode(nodeUID, taskInstance);
    }

    /// <summary>
    /// Skipped when the flavour text is empty. Otherwise it adds 20 units above the block, then 90
    /// plus one unit per three characters below it, so 300 characters take 20 + 190.
    /// </summary>
    void CreateFlavorBlock(TaskInstance taskInstance)
    {
        string flavorText = taskInstance.GetMercenaryFlavorText();
        if (flavorText.Length == 0)
            return;

        rightVOffset = rightVOffset + 20;

        GameObject goFlavor = Instantiate(flavorPrefab);
        goFlavor.transform.SetParent(this.rightHolderContent.transform);
        goFlavor.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goFlavor.transform.localScale = Vector3.one;

        GameObject goHolder = goFlavor.transform.Find("Holder").gameObject;
        TextMeshProUGUI tmPFlavor = goHolder.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        tmPFlavor.text = flavorText;

        rightVOffset += 90 + (tmPFlavor.text.Length / 3);
    }

    /// <summary>
    /// The header title depends on task kind and state. The block's top row shows the deadline text
    /// for trade and mercenary tasks and is blank for passenger tasks. A fixed 240 units are
    /// reserved.
    /// </summary>
    void CreateRewardBlock(TaskInstance taskInstance)
    {
        if (taskInstance.IsTradeTask())
        {
            if (taskInstance.IsActive())
                CreateRightDivider("Potential Rewards");
            else
                CreateRightDivider("Final Rewards");
        }
        else if (taskInstance.IsMercenaryTask())
        {
            if (taskInstance.IsActive())
                CreateRightDivider("Potential Rewards");
            else
                CreateRightDivider("Final Rewards");
        }
        else if (taskInstance.IsPassengerTask())
            CreateRightDivider("Rewards");
        else
            CreateRightDivider("Unknown");

        GameObject goRewardBlock = Instantiate(rewardPrefab);
        goRewardBlock.transform.SetParent(this.rightHolderContent.transform);
        goRewardBlock.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goRewardBlock.transform.localScale = Vector3.one;

        GameObject goHolder = goRewardBlock.transform.Find("Holder").gameObject;
        TextMeshProUGUI tmPTopRow = goHolder.transform.Find("TopRow").GetComponent<TextMeshProUGUI>();

        if (taskInstance.IsTradeTask())
            tmPTopRow.text = GetRewardTopText(taskInstance);
        else if (taskInstance.IsMercenaryTask())
            tmPTopRow.text = GetRewardTopText(taskInstance);
        else if (taskInstance.IsPassengerTask())
            tmPTopRow.text = "";

        TextMeshProUGUI tmPMoneyRow = goHolder.transform.Find("MoneyRow").GetComponent<TextMeshProUGUI>();
        tmPMoneyRow.text = GetRewardMoneyText(taskInstance);

        Image factionImage = goRewardBlock.transform.Find("Holder/FactionIcon").GetComponent<Image>();
        Sprite sprite = taskInstance.faction ? taskInstance.faction.GetIcon() : null;
        Game.UpdateSprite(factionImage, sprite);

        TextMeshProUGUI tmPFactionRow = goHolder.transform.Find("FactionRow").GetComponent<TextMeshProUGUI>();

        if (taskInstance.IsTradeTask())
            tmPFactionRow.text = GetTradeFactionText(taskInstance);
        else if (taskInstance.IsPassengerTask())
            tmPFactionRow.text = GetPassengerFactionText(taskInstance);
        else if (taskInstance.IsMercenaryTask())
            tmPFactionRow.text = GetMercenaryFactionText(taskInstance);

        rightVOffset += 240;
    }

    /// <summary>
    /// Fills the fixed contract table with time, commission and reputation for each tier. The
    /// missing-cargo row is active only for trade tasks, and the consequences row only for
    /// mercenary tasks. A fixed 310 units are reserved.
    /// </summary>
    void CreateContractDetails(TaskInstance taskInstance)
    {
        CreateRightDivider("Contract Details");

        GameObject goContract = Instantiate(contractPrefab);
        goContract.transform.SetParent(this.rightHolderContent.transform);
        goContract.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goContract.transform.localScale = Vector3.one;

        GameObject goHolder = goContract.transform.Find("Holder").gameObject;
        GameObject goTime = goHolder.transform.Find("Time").gameObject;
        GameObject goCommission = goHolder.transform.Find("Commission").gameObject;
        GameObject goReputation = goHolder.transform.Find("Reputation").gameObject;
        GameObject goMissingCargo = goHolder.transform.Find("MissingCargo").gameObject;
        GameObject goConsequences = goHolder.transform.Find("Consequences").gameObject;

        goMissingCargo.SetActive(taskInstance.IsTradeTask());
        goConsequences.SetActive(taskInstance.IsMercenaryTask());

        TextMeshProUGUI tmTimeFast     = goTime.transform.Find("Fast").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmTimeOntime   = goTime.transform.Find("Ontime").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmTimeLate     = goTime.transform.Find("Late").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmTimeFailed   = goTime.transform.Find("Failed").GetComponent<TextMeshProUGUI>();

        TextMeshProUGUI tmCommissionFast   = goCommission.transform.Find("MoneySuccess").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmCommissionFailed = goCommission.transform.Find("MoneyFailed").GetComponent<TextMeshProUGUI>();

        TextMeshProUGUI tmReputationFast   = goReputation.transform.Find("Fast").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmReputationOntime = goReputation.transform.Find("Ontime").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmReputationLate   = goReputation.transform.Find("Late").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tmReputationFailed = goReputation.transform.Find("Failed").GetComponent<TextMeshProUGUI>();

        tmTimeFast.text   = GetContractTime(taskInstance, DeliverTime.Fast);
        tmTimeOntime.text = GetContractTime(taskInstance, DeliverTime.Ontime);
        tmTimeLate.text   = GetContractTime(taskInstance, DeliverTime.Late);
        tmTimeFailed.text = GetContractTime(taskInstance, DeliverTime.Failed);

        tmCommissionFast.text   = GetContractCommission(taskInstance, DeliverTime.Fast);
        tmCommissionFailed.text = GetContractCommission(taskInstance, DeliverTime.Failed);

        tmReputationFast.text   = GetContractReputation(taskInstance, DeliverTime.Fast);
        tmReputationOntime.text = GetContractReputation(taskInstance, DeliverTime.Ontime);
        tmReputationLate.text   = GetContractReputation(taskInstance, DeliverTime.Late);
        tmReputationFailed.text = GetContractReputation(taskInstance, DeliverTime.Failed);

        if (taskInstance.IsTradeTask())
        {
            TextMeshProUGUI tmMissingCargoFast   = goMissingCargo.transform.Find("MoneySuccess").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI tmMissinhCargoFailed = goMissingCargo.transform.Find("MoneyFailed").GetComponent<TextMeshProUGUI>();

            tmMissingCargoFast.text   = GetContractMissingCargo(taskInstance, DeliverTime.Fast);
            tmMissinhCargoFailed.text = GetContractMissingCargo(taskInstance, DeliverTime.Failed);
        }

        if (taskInstance.IsMercenaryTask())
        {
            TextMeshProUGUI tmConsequencesFailed = goConsequences.transform.Find("MoneyFailed").GetComponent<TextMeshProUGUI>();

            // GetContractMissingCargo with Failed returns the total penalty as money, which serves
            // here as the failure cost.
            tmConsequencesFailed.text = GetContractMissingCargo(taskInstance, DeliverTime.Failed);

            TextMeshProUGUI tmConsequencesReputationPenalty = goConsequences.transform.Find("Description").GetComponent<TextMeshProUGUI>();

            // A reputation penalty is shown only when standing with the opposing faction is
            // negative.
            tmConsequencesReputationPenalty.text = taskInstance.GetOpposingFactionReputation() < 0 ? FormatReputation(taskInstance.GetOpposingFactionReputation()) : "";

            Image consequencesIcon = goConsequences.transform.Find("Icon").GetComponent<Image>();
            Sprite sprite = taskInstance.opposingFactionForRep ? taskInstance.opposingFactionForRep.GetIcon() : null;
            Game.UpdateSprite(consequencesIcon, sprite);
        }

		rightVOffset += 310;
    }

    /// <summary>
    /// Text block at the current offset. The offset advances by the laid-out preferred height plus
    /// the 100-unit margin, so a height of 300 advances it by 400.
    /// </summary>
    BookTextBlock CreateRightTextBlock(string description, TextAlignmentOptions alignment = TextAlignmentOptions.TopJustified)
    {
        BookTextBlock newBlock = new BookTextBlock();
        newBlock.instance = Instantiate(textPrefab);
        newBlock.instance.transform.SetParent(rightHolderContent.transform);
        newBlock.instance.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        newBlock.instance.transform.localScale = Vector3.one;

        newBlock.tm = newBlock.instance.transform.Find("Holder/Description").GetComponent<TextMeshProUGUI>();
        newBlock.tm.text = description;
        newBlock.tm.alignment = alignment;

        rightVOffset += newBlock.tm.preferredHeight + rightTextBlockMargin;

        return newBlock;
    }

    /// <summary>
    /// Reverses CreateRightTextBlock's offset change. This only puts the offset back where the
    /// block started when the block is the last one on the page and its preferred height is
    /// unchanged. ShowLevel2 relies on this to replace the chapter text in place.
    /// </summary>
    void DestroyRightTextBlock(BookTextBlock textBlock)
    {
        rightVOffset -= textBlock.tm.preferredHeight + rightTextBlockMargin;
        Destroy(textBlock.instance);
        textBlock = null;
    }

    /// <summary>
    /// Thin divider line that takes 80 units.
    /// </summary>
    void AddSeparator()
    {
        GameObject goSeparator = Instantiate(separatorPrefab);
        goSeparator.transform.SetParent(rightHolderContent.transform);
        goSeparator.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goSeparator.transform.localScale = Vector3.one;
        rightVOffset += 80;
    }

    /// <summary>
    /// Row of chapter toggle buttons centred in the block, one per journal. Up to 6 chapters use
    /// 170 spacing and Chapter N labels, 7 or 8 use 110 and Ch. N, and more use 70 with bare
    /// numbers. The first x is -(n-1)*spacing/2, so 3 chapters sit at -170, 0 and 170.
    /// </summary>
    void CreateRightChapterBlock(List<Journal> journals)
    {
        GameObject goChapter = Instantiate(chapterPrefab);
        goChapter.transform.SetParent(this.rightHolderContent.transform);
        goChapter.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goChapter.transform.localScale = Vector3.one;

        float chapterSpacing = 0;
        string chapterText = "";

        if (journals.Count <= 6)
        {
            // large spacing and 'chapter' text label
            chapterSpacing = 170;
            chapterText = "Chapter ";
        }
        else if (journals.Count <= 8)
        {
            // small spacing and 'ch.' text label
            chapterSpacing = 110;
            chapterText = "Ch. ";
        }
        else
        {
            // tiny spacing and no text label
            chapterSpacing = 70;
            chapterText = "";
        }

        float offset = -(journals.Count - 1) * (chapterSpacing / 2);

        int chapterCount = 1;
        foreach (Journal journal in journals)
        {
            string chapterPrefabFile = "";
            // The button prefab shows completed, failed or in-progress art depending on the
            // chapter's objective state.
            if (journal.GetObjective() == JournalObjective.Completed)
                chapterPrefabFile = "ChapterCompletedButton";
            else if (journal.GetObjective() == JournalObjective.Failed)
                chapterPrefabFile = "ChapterFailedButton";
            else
                chapterPrefabFile = "ChapterProgressButton";

            ButtonUI button = (Instantiate(Resources.Load("UI/Buttons/Prefab/" + chapterPrefabFile) as GameObject)).GetComponent<ButtonUI>();
            button.transform.SetParent(goChapter.transform.Find("Holder").transform);
            button.transform.localPosition = new Vector3(offset, 0, 0);
            button.transform.localScale = Vector3.one;
            offset += chapterSpacing;

            button.EnableTitleColoring(false);
            button.SetToggleMode(true, "chapter");
            button.SetTitle(chapterText + chapterCount);
            // The click passes journal.ID, which ChapterClick resolves with FindByUID.
            button.SetClickMethod(ChapterClick, journal.ID);
            button.Refresh();

            // The last chapter starts selected, which matches the chapter that
            // UpdateJournalRightSideObjective shows.
            if (chapterCount == journals.Count)
                button.Select(true);

            chapterCount++;
        }

        rightVOffset += 160;
    }

    /// <summary>
    /// Passenger header with the passenger's full name and a leave button that is enabled only when
    /// the passenger can leave. The caller adds this block's height to the offset.
    /// </summary>
    void CreatePassengerTopBlock(TaskInstance taskInstance)
    {
        CreateRightDivider("Passengers");
        rightVOffset += 20;

        Passenger passenger = taskInstance.passenger;

        GameObject goPassengerTopBlock = Instantiate(passTopPrefab);
        goPassengerTopBlock.transform.SetParent(this.rightHolderContent.transform);
        goPassengerTopBlock.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goPassengerTopBlock.transform.localScale = Vector3.one;

        GameObject goHolder = goPassengerTopBlock.transform.Find("Holder").gameObject;
        goHolder.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = passenger.GetFullName();

        ButtonUI leaveButton = goHolder.transform.Find("LeaveButton").GetComponent<ButtonUI>();

        leaveButton.SetClickMethod(LeaveClick, passenger.GetUID());
        leaveButton.Enable(passenger.CanLeave());
    }

    /// <summary>
    /// Opens the chart and jumps to the passenger's destination node, but only when both the chart
    /// and the node exist.
    /// </summary>
    void DestinationClick(string passengerUID)
    {
        Passenger passenger = Passenger.FindByUID(passengerUID);
        if (!passenger)
            return;

        game.caravan.OpenChartUI(false);
        if (game.caravan.chartUI != null)
        {
            Node node = passenger.GetDestinationNode();
            if (node)
            {
                Console.ClickLog("book.OpenChart " + node.GetUID());
                game.caravan.chartUI.JumpToNode(node);
            }
        }
    }

    /// <summary>
    /// The checks repeat because the button state may be out of date by the time of the click.
    /// After the passenger leaves, the list is rebuilt.
    /// </summary>
    void LeaveClick(string passengerUID)
    {
        Passenger passenger = Passenger.FindByUID(passengerUID);
        if (!passenger)
            return;

        if (!passenger.CanLeave())
            return;

        Console.ClickLog("book.LeavePassenger " + passenger.GetUID());
        passenger.Leave();
        CreateEntries();
    }

    /// <summary>
    /// Replaces the chapter text with the clicked chapter's text; ignored when another UI is on
    /// top.
    /// </summary>
    void ChapterClick(string uid)
    {
        if (!this.IsTop())
            return;

        Journal journal = AirTableItem<Journal>.FindByUID(uid);
        if (!journal)
            return;

        game.sound.ClickSfx();
        ShowLevel2(journal);
    }

    /// <summary>
    /// Draws the header for a category and returns whether its rows should be listed. enabled is
    /// true when the category has items, and the rows show only when the divider is also expanded
    /// or forceExpand is set. A category with no registered EntryDivider draws nothing and returns
    /// false. The Note header hides its title, buttons and frame, and shows instead a button that
    /// opens an empty note editor.
    /// </summary>
    bool CreateEntryDivider(BookCategory category, bool enabled, bool forceExpand)
    {
        EntryDivider entryDivider = this.FindEntryDivider(category);

        if (entryDivider == null)
            return false;

        bool divEnabled = enabled && (entryDivider.expanded || forceExpand);
        entryDivider.instance = Instantiate(dividerPrefab);
        entryDivider.instance.transform.SetParent(this.leftContent.transform);
        entryDivider.instance.transform.localPosition = new Vector3(0, -entryVOffset, 0);
        entryDivider.instance.transform.localScale = Vector3.one;
        entryDivider.enabled = enabled;

        // Same 95 units as entryDividerHeight.
        entryVOffset += 95;

        entryDivider.title = entryDivider.instance.transform.Find("Holder/Title").GetComponent<TextMeshProUGUI>();
        entryDivider.title.text = entryDivider.category.ToString();

        entryDivider.buttonPlus = entryDivider.instance.transform.Find("Holder/ButtonPlus").GetComponent<ButtonUI>();
        // Both buttons call the int overload of ClickCategoryDivider, with 1 meaning expand and 0
        // meaning collapse.
        entryDivider.buttonPlus.SetClickMethod(ClickCategoryDivider, (int)entryDivider.category, 1);

        entryDivider.buttonMinus = entryDivider.instance.transform.Find("Holder/ButtonMinus").GetComponent<ButtonUI>();
        entryDivider.buttonMinus.SetClickMethod(ClickCategoryDivider, (int)entryDivider.category, 0);

        entryDivider.instance.transform.Find("Holder/ButtonEditNote").gameObject.SetActive(false);

        if (category == BookCategory.Note)
        {
            entryDivider.title.gameObject.SetActive(false);
            entryDivider.buttonPlus.gameObject.SetActive(false);
            entryDivider.buttonMinus.gameObject.SetActive(false);
            entryDivider.instance.transform.Find("Holder/Frame").gameObject.SetActive(false);

            Button editBtn = entryDivider.instance.transform.Find("Holder/EntryButton").GetComponent<Button>();
            editBtn.onClick.AddListener(delegate {
                CreateRightHolder();
                CreateNoteEditor();
            });
            editBtn.gameObject.SetActive(true);
        }
        else
        {
            entryDivider.buttonPlus.Enable(entryDivider.enabled);
            entryDivider.buttonMinus.Enable(entryDivider.enabled);

            // Expand receives the computed visibility, so an empty category is drawn collapsed.
            entryDivider.Expand(divEnabled);
        }

        return divEnabled;
    }

    /// <summary>
    /// ButtonUI passes ints: 1 expands and 0 collapses.
    /// </summary>
    void ClickCategoryDivider(int category, int expand)
    {
        BookCategory bookCategory = (BookCategory)category;
        bool bExpand = expand == 0 ? false : true;

        this.ClickCategoryDivider(bookCategory, bExpand);
    }

    /// <summary>
    /// Expands or collapses the first divider of that category, then rebuilds without scrolling.
    /// </summary>
    void ClickCategoryDivider(BookCategory category, bool expand)
    {
        if (!this.IsTop())
            return;

        foreach (EntryDivider ed in dividers)
            if (ed.category == category)
            {
                ed.Expand(expand);
                break;
            }

        this.CreateEntries(false);
    }

    /// <summary>
    /// Reads the first divider of the category; Kill uses this to save the expanded objective
    /// groups.
    /// </summary>
    bool IsCategoryExpanded(BookCategory category)
    {
        foreach (EntryDivider ed in dividers)
            if (ed.category == category)
                return ed.expanded;

        return false;
    }

    /// <summary>
    /// Creates the row object, hides all six state overlays and sets the icon. The caller fills in
    /// the title texts afterwards. A null entry only logs a warning.
    /// </summary>
    void AddEntry(BookEntry bookEntry)
    {
        if (bookEntry == null)
        {
            Debug.LogWarning("Book entry is null!");
            return;
        }

        bookEntry.instance = Instantiate(entryPrefab);
        bookEntry.instance.transform.SetParent(this.leftContent.transform);
        bookEntry.instance.transform.localPosition = new Vector3(0, -entryVOffset, 0);
        bookEntry.instance.transform.localScale = Vector3.one;
        entryVOffset += entryHeight;

        bookEntry.titleLeft = bookEntry.instance.transform.Find("Holder/TitleLeft").GetComponent<TextMeshProUGUI>();
        bookEntry.titleLeft.text = "";

        bookEntry.titleRight = bookEntry.instance.transform.Find("Holder/TitleRight").GetComponent<TextMeshProUGUI>();
        bookEntry.titleRight.text = "";

        bookEntry.normal = bookEntry.instance.transform.Find("Holder/Normal").gameObject;
        bookEntry.normal.SetActive(false);
        bookEntry.selected = bookEntry.instance.transform.Find("Holder/Selected").gameObject;
        bookEntry.selected.SetActive(false);
        bookEntry.hover = bookEntry.instance.transform.Find("Holder/Hover").gameObject;
        bookEntry.hover.SetActive(false);

        bookEntry.extnormal = bookEntry.instance.transform.Find("Holder/ExtNormal").gameObject;
        bookEntry.extnormal.SetActive(false);
        bookEntry.extselected = bookEntry.instance.transform.Find("Holder/ExtSelected").gameObject;
        bookEntry.extselected.SetActive(false);
        bookEntry.exthover = bookEntry.instance.transform.Find("Holder/ExtHover").gameObject;
        bookEntry.exthover.SetActive(false);

        bookEntry.icon = bookEntry.instance.transform.Find("Holder/Icon").GetComponent<Image>();
        bookEntry.button = bookEntry.instance.transform.Find("Holder/Button").GetComponent<Button>();
        // Row clicks go through ClickEntry, which ignores them unless the book is on top.
        bookEntry.button.onClick.AddListener(delegate { this.ClickEntry(bookEntry); });

        this.UpdateEntryIcon(bookEntry);
        entries.Add(bookEntry);
    }

    /// <summary>
    /// Membership test against the saved list. The Any variants check every BookCategory value.
    /// </summary>
    bool WasOpenObjectiveCategory(BookCategory bookCategory)
    {
        foreach (BookCategory bc in lastExpandedObjectiveCategories)
            if (bc == bookCategory)
                return true;

        return false;
    }

    bool WasOpenRumorCategory(BookCategory bookCategory)
    {
        foreach (BookCategory bc in lastExpandedRumorCategories)
            if (bc == bookCategory)
                return true;

        return false;
    }

    bool WasOpenTaskCategory(BookCategory bookCategory)
    {
        foreach (BookCategory bc in lastExpandedTaskCategories)
            if (bc == bookCategory)
                return true;

        return false;
    }

    bool WasOpenAnyObjectiveCategory()
    {
        foreach (BookCategory category in Enum.GetValues(typeof(BookCategory)))
            if (WasOpenObjectiveCategory(category))
                return true;

        return false;
    }

    bool WasOpenAnyRumorCategory()
    {
        foreach (BookCategory category in Enum.GetValues(typeof(BookCategory)))
            if (WasOpenRumorCategory(category))
                return true;

        return false;
    }

    bool WasOpenAnyTaskCategory()
    {
        foreach (BookCategory category in Enum.GetValues(typeof(BookCategory)))
            if (WasOpenTaskCategory(category))
                return true;

        return false;
    }

    /// <summary>
    /// Active opens when nothing was saved or when it was saved open; Completed and Failed open
    /// only if they were saved. The saved list is cleared afterwards, so it affects only the first
    /// build after the book reopens.
    /// </summary>
    void CreateObjectiveDividers()
    {
        dividers.Add(new EntryDivider(
            BookCategory.Active,
            !WasOpenAnyObjectiveCategory() || WasOpenObjectiveCategory(BookCategory.Active)
        ));
        dividers.Add(new EntryDivider(BookCategory.Completed, this.WasOpenObjectiveCategory(BookCategory.Completed)));
        dividers.Add(new EntryDivider(BookCategory.Failed, this.WasOpenObjectiveCategory(BookCategory.Failed)));

        lastExpandedObjectiveCategories.Clear();
    }

    /// <summary>
    /// Same rule as for objectives, with Active and Archived groups.
    /// </summary>
    void CreateRumorDividers()
    {
        dividers.Add(new EntryDivider(
            BookCategory.Active,
            !WasOpenAnyRumorCategory() || WasOpenRumorCategory(BookCategory.Active)
        ));
        dividers.Add(new EntryDivider(BookCategory.Archived, this.WasOpenRumorCategory(BookCategory.Archived)));

        lastExpandedRumorCategories.Clear();
    }

    /// <summary>
    /// Same rule as for objectives, with Active, Ready, Completed and Failed groups.
    /// </summary>
    void CreateTaskDividers()
    {
        dividers.Add(new EntryDivider(
            BookCategory.Active,
            !WasOpenAnyTaskCategory() || WasOpenTaskCategory(BookCategory.Active)
        ));
        dividers.Add(new EntryDivider(BookCategory.Ready, this.WasOpenTaskCategory(BookCategory.Ready)));
        dividers.Add(new EntryDivider(BookCategory.Completed, this.WasOpenTaskCategory(BookCategory.Completed)));
        dividers.Add(new EntryDivider(BookCategory.Failed, this.WasOpenTaskCategory(BookCategory.Failed)));

        lastExpandedTaskCategories.Clear();
    }

    /// <summary>
    /// Returns the first divider for that category in list order. Because the list is not cleared
    /// between rebuilds, this is the oldest one, and its expanded flag is the one that carries
    /// across rebuilds.
    /// </summary>
    EntryDivider FindEntryDivider(BookCategory category)
    {
        foreach (EntryDivider ed in dividers)
            if (ed.category == category)
                return ed;

        return null;
    }

    BookEntry FindBookEntry(CodexEntry codex)
    {
        foreach (BookEntry be in entries)
            if (be.codex == codex)
                return be;

        return null;
    }

    /// <summary>
    /// Compares by uid and reads note on every entry, so it must only run while the list holds note
    /// entries.
    /// </summary>
    BookEntry FindBookEntry(Note note)
    {
        foreach (BookEntry be in entries)
            if (be.note.uid == note.uid)
                return be;

        return null;
    }

    BookEntry FindBookEntry(News news)
    {
        foreach (BookEntry be in entries)
            if (be.news == news)
                return be;

        return null;
    }

    BookEntry FindBookEntry(Journal journal)
    {
        foreach (BookEntry be in entries)
            if (be.journal == journal)
                return be;

        return null;
    }

    BookEntry FindBookEntry(TaskInstance taskInstance)
    {
        foreach (BookEntry be in entries)
            if (be.taskInstance == taskInstance)
                return be;

        return null;
    }

    BookEntry FindBookEntry(Rumor rumor)
    {
        foreach (BookEntry be in entries)
            if (be.rumor == rumor)
                return be;

        return null;
    }

    void CreateEntry(CodexEntry codex)
    {
        BookEntry newEntry = new BookEntry(codex);
        AddEntry(newEntry);
        newEntry.titleLeft.text = codex.GetTitle();
    }

    void CreateEntry(Journal journal, JournalType type)
    {
        BookEntry newEntry = new BookEntry(journal, type);

        AddEntry(newEntry);

        // Hidden journals, which are listed only in test builds, have their title passed through
        // String.TestBlock.
        newEntry.titleLeft.text = journal.IsHidden() ? String.TestBlock(journal.GetTitle(), false) : journal.GetTitle();
    }

    /// <summary>
    /// News rows show the title with its age in italics on the left, and the distance in small caps
    /// on the right.
    /// </summary>
    void CreateEntry(News news)
    {
        BookEntry newEntry = new BookEntry(news);
        AddEntry(newEntry);
        newEntry.titleLeft.text = news.GetTitle() + " <i>(" + news.FormatDaysOld() + ")</i>";
        newEntry.titleRight.text = "<smallcaps>" + news.FormatDistance() + "</smallcaps>";
    }

    void CreateEntry(Note note)
    {
        BookEntry newEntry = new BookEntry(note);
        AddEntry(newEntry);
        newEntry.titleLeft.text = note.title;
    }

    void CreateEntry(Rumor rumor)
    {
        BookEntry newEntry = new BookEntry(rumor);
        AddEntry(newEntry);
        newEntry.titleLeft.text = rumor.GetTitle();
    }

    void CreateEntry(TaskInstance taskInstance)
    {
        BookEntry newEntry = new BookEntry(taskInstance);
        AddEntry(newEntry);
        // Test builds pass true for both FormatTitle flags.
        newEntry.titleLeft.text = taskInstance.FormatTitle(Game.IsTest(), Game.IsTest());
    }

    /// <summary>
    /// Builds the icon name from read state and entry type. A read codex entry in category People
    /// gives read_entry_people, an unread objective gives new_entry_quest, and a read completed
    /// objective gives read_entry_completed. forceRead treats the item as read. Note rows and
    /// objectives in an unlisted state produce names with no matching icon, so the sprite is null.
    /// </summary>
    void UpdateEntryIcon(BookEntry bookEntry, bool forceRead = false)
    {
        string assetName = "";

        if (bookEntry.bookType == BookType.Codex)
        {
            string codexCategoryName = bookEntry.codex.GetCategory().ToString().ToLower();
            assetName = (bookEntry.codex.IsRead() || forceRead ? "read" : "new") + "_entry_" + codexCategoryName;
        }
        else if (bookEntry.bookType == BookType.News)
        {
            assetName = (bookEntry.news.IsRead() || forceRead ? "read" : "new") + "_entry";
        }
        else if (bookEntry.bookType == BookType.Rumor)
        {
            assetName = (bookEntry.rumor.IsRead() || forceRead ? "read" : "new") + "_entry";
        }
        else if (bookEntry.bookType == BookType.Task)
        {
            assetName = (bookEntry.taskInstance.IsRead() || forceRead ? "read" : "new") + "_entry";
        }
        else if (bookEntry.bookType == BookType.Objective)
        {
            string progressName = "";

            if (bookEntry.journal.IsRead() || forceRead)
                switch (bookEntry.journal.GetObjective())
                {
                    case JournalObjective.Assigned:
                    case JournalObjective.Ready:
                        progressName = "progress";
                        break;
                    case JournalObjective.Completed:
                        progressName = "completed";
                        break;
                    case JournalObjective.Failed:
                        progressName = "failed";
                        break;
                    default:
                        progressName = "";
                        break;
                }
            else
                progressName = "quest";

            assetName = (bookEntry.journal.IsRead() || forceRead ? "read" : "new") + "_entry_" + progressName;
        }
        else if (bookEntry.bookType == BookType.Quality)
        {
            assetName = (bookEntry.journal.IsRead() || forceRead ? "read" : "new") + "_entry";
        }

        Game.UpdateSprite(bookEntry.icon, this.FindEntryIcon(assetName));
    }

    string GetDescription(CodexEntry codex)
    {
        string desc = Game.FormatText(codex.GetDescription(), true);

        return desc;
    }

    /// <summary>
    /// Clicks every row showing that codex entry.
    /// </summary>
    public void ClickEntry(CodexEntry codex)
    {
        foreach (BookEntry be in entries)
            if (be.codex == codex)
                this.ClickEntry(be);
    }

    void ClickEntry(Rumor rumor)
    {
        foreach (BookEntry be in entries)
            if (be.rumor == rumor)
                this.ClickEntry(be);
    }

    void ClickEntry(TaskInstance taskInstance)
    {
        foreach (BookEntry be in entries)
            if (be.taskInstance == taskInstance)
                this.ClickEntry(be);
    }

    void ClickEntry(News news)
    {
        foreach (BookEntry be in entries)
            if (be.news == news)
                this.ClickEntry(be);
    }

    void ClickEntry(Journal journal)
    {
        foreach (BookEntry be in entries)
            if (be.journal == journal)
                this.ClickEntry(be);
    }

    /// <summary>
    /// Core entry click, ignored unless the book is on top. It marks the item read, stores it as
    /// the tab's last-read item and rebuilds the right page by type; notes are not marked. It then
    /// selects the row, refreshes its icon and resizes the right scroller.
    /// </summary>
    void ClickEntry(BookEntry bookEntry)
    {
        if (!IsTop())
            return;

        game.sound.PagingSfx();

        // True while the book was opened on a specific item; the row icon is then drawn as read.
        bool wasNew = justOpenCodex || justOpenJournal || justOpenNews != null || justOpenRumor != null || justOpenTask != null;

        UpdateRightImage(bookEntry);

        if (bookEntry.bookType == BookType.Codex)
        {
            Console.ClickLog("book.Codex " + bookEntry.codex.GetName());

            // Codex text is scaled by the game's font-scale percentage.
            rightText.text = "<size=" + game.GetFontScalePercent() + "%>" + GetDescription(bookEntry.codex) + "</size>";
            bookEntry.codex.MarkAsRead();
            lastReadCodex = bookEntry.codex;
            UpdateCodexRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.News)
        {
            Console.ClickLog("book.News " + bookEntry.news.GetTitle());
            bookEntry.news.MarkAsRead();
            lastReadNews = bookEntry.news;
            UpdateNewsRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.Rumor)
        {
            Console.ClickLog("book.Rumor " + bookEntry.rumor.GetName());
            bookEntry.rumor.MarkAsRead();
            lastReadRumor = bookEntry.rumor;
            UpdateRumorRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.Task)
        {
            Console.ClickLog("book.Task");

            bookEntry.taskInstance.MarkAsRead();
            lastReadTask = bookEntry.taskInstance;
            UpdateTaskRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.Objective)
        {
            Console.ClickLog("book.Objective " + bookEntry.journal.ID);

            bookEntry.journal.MarkAsRead();
            lastReadObjective = bookEntry.journal;
            UpdateJournalRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.Quality)
        {
            Console.ClickLog("book.Quality " + bookEntry.journal.ID);

            bookEntry.journal.MarkAsRead();
            lastReadQuality = bookEntry.journal;
            UpdateJournalRightSide(bookEntry);
        }
        else if (bookEntry.bookType == BookType.Notes)
        {
            Console.ClickLog("book.Notes " + bookEntry.note.title);

            UpdateNoteRightSide(bookEntry);
        }

        SelectEntry(bookEntry);
        UpdateEntryIcon(bookEntry, wasNew);

        if (this.rightScroller != null)
        {
            // Codex pages scroll by the text component's height; other pages scroll by the
            // accumulated right offset.
            float rightHeight = 0;

            if (rightText)
                rightHeight = rightText.preferredHeight;
            else
                rightHeight = rightVOffset;

            this.rightScroller.UpdateHeight(rightHeight);
            this.rightScroller.ScrollToTop(true);
        }
        game.caravan.InvalidateUI();

    }

    /// <summary>
    /// Shows the chart button when the codex entry has a node UID or a region UID, opening the node
    /// when it is set and the region otherwise. Existing listeners are removed first, so repeated
    /// clicks do not stack handlers. The title layout is rebuilt immediately so its container fits
    /// the new text within the same frame.
    /// </summary>
    void UpdateCodexRightSide(BookEntry bookEntry)
    {
        UpdateCodexTags(bookEntry.codex);

        if ((bookEntry.codex.nodeuid != string.Empty || bookEntry.codex.regionuid != string.Empty))
        {
            this.btnOpenChart.gameObject.SetActive(true);
            this.btnOpenChart.onClick.RemoveAllListeners();
            this.btnOpenChart.onClick.AddListener(delegate 
                                                { 
                                                    if(bookEntry.codex.nodeuid != string.Empty)
                                                        Game.game.caravan.OpenChartNode(bookEntry.codex.nodeuid);
                                                    else
                                                        Game.game.caravan.OpenChartRegion(bookEntry.codex.regionuid);
                                                }
                                                );

            // The chart button is clickable only once the tutorial has enabled the map chart.
            this.btnOpenChart.interactable = Tutorial.status.mapChartEnabled;
        }
        else
        {
            this.btnOpenChart.onClick.RemoveAllListeners();
            this.btnOpenChart.gameObject.SetActive(false);
        }

        this.codexTitle.text = bookEntry.codex.GetTitle();

        this.codexTitle.transform.parent.gameObject.SetActive(true);
        RectTransform rt = this.codexTitle.GetComponent<RectTransform>();
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
    }

    /// <summary>
    /// News pages only get a blank holder; the page art comes from UpdateRightImage.
    /// </summary>
    void UpdateNewsRightSide(BookEntry bookEntry)
    {
        this.CreateRightHolder();
    }

    void UpdateRumorRightSide(BookEntry bookEntry)
    {
        CreateRightHolder();
        CreateRightDivider(bookEntry.rumor.GetTitle());

        string description = bookEntry.rumor.GetDescription().Trim();
        // The description is shown only when it is not blank after trimming.
        if (description.Length > 0)
            rightTextBlock = CreateRightTextBlock(Game.FormatText(description, true));

        CreateRumorBottomBlock(bookEntry.rumor);
    }

    void UpdateNoteRightSide(BookEntry bookEntry)
    {
        this.CreateRightHolder();
        this.CreateNoteRightDivider(bookEntry);
        this.CreateRightTextBlock(bookEntry.note.contentText);
    }

    /// <summary>
    /// Rumor footer holding the archive toggle; 160 units are reserved for it.
    /// </summary>
    void CreateRumorBottomBlock(Rumor rumor)
    {
        GameObject goBottomRumor = Instantiate(rumorBottomPrefab);
        goBottomRumor.transform.SetParent(rightHolderContent.transform);
        goBottomRumor.transform.localPosition = new Vector3(0, -rightVOffset, 0);
        goBottomRumor.transform.localScale = Vector3.one;

        GameObject goHolder = goBottomRumor.transform.Find("Holder").gameObject;

        buttonArchive = goHolder.transform.Find("ButtonArchive").GetComponent<ButtonUI>();
        buttonArchive.SetClickMethod(RumorToggleArchive, rumor.GetUID());
        rightVOffset += 160;

        UpdateRumorArchiveButton(rumor);
    }

    void UpdateRumorArchiveButton(Rumor rumor)
    {
        string titleName = rumor.IsArchived() ? "Unarchive" : "Archive";

        buttonArchive.SetTitle(titleName);
    }

    /// <summary>
    /// Toggles the archive flag and relabels the button. It then rebuilds with dividers forced
    /// open, so the rumor stays visible under its new category.
    /// </summary>
    void RumorToggleArchive(string uid)
    {
        Rumor rumor = Rumor.FindByUID(uid);
        if (!rumor)
            return;

        rumor.ToggleArchive();

        UpdateRumorArchiveButton(rumor);

        CreateEntries(true, true);
    }

    /// <summary>
    /// Non-passenger tasks get a header, a card grid, a separator, optional mercenary flavour text,
    /// up to two destination rows, rewards and contract details. Passenger tasks get a passenger
    /// header, a card grid, a separator, a destination row and rewards.
    /// </summary>
    void UpdateTaskRightSide(BookEntry bookEntry)
    {
        CreateRightHolder();
        TaskInstance taskInstance = bookEntry.taskInstance;

        if (!taskInstance.IsPassengerTask())
        {
            CreateRightDivider(GetTaskHeader(taskInstance), taskInstance);
            rightVOffset += 60;

            // Every card kind in TaskTweak's list is offered; the description builders decide
            // which ones yield text.
            foreach (TaskCard card in TaskTweak.GetTaskCardList())
                CreateTaskCard(card, taskInstance);

            UpdateAfterLastCard();
            AddSeparator();

            if (taskInstance.IsMercenaryTask())
                CreateFlavorBlock(taskInstance);

            bool hasStepOne        = taskInstance.GetMarkerNode(true) != null;
            bool hasStepTwo        = taskInstance.destNode != null;

            // Step numbering: with a marker node and a different destination, the two rows are
            // steps 1 and 2. Otherwise a single row uses step 3. When the marker equals the
            // destination, only the destination row is drawn.
            bool hasSameDestination = hasStepOne && hasStepTwo ? taskInstance.destNode == taskInstance.GetMarkerNode(false) : false;

            int step               = hasStepOne && hasStepTwo && !hasSameDestination ? 1 : 3;

            if (hasStepOne && !hasSameDestination)
            {
                CreateActionStepRow(taskInstance, taskInstance.GetMarkerNode(true), step, true);
                step++;
            }

            if (hasStepTwo)
                CreateActionStepRow(taskInstance, taskInstance.destNode, step);

            CreateRewardBlock(taskInstance);
            CreateContractDetails(taskInstance);
            return;
        }

        if (taskInstance.IsPassengerTask())
        {
            CreatePassengerTopBlock(taskInstance);
            // Height of the passenger top block, which CreatePassengerTopBlock does not add
            // itself.
            rightVOffset += 160;

            foreach (TaskCard card in TaskTweak.GetTaskCardList())
                CreateTaskCard(card, taskInstance);

            UpdateAfterLastCard();
            AddSeparator();

            CreatePassengerDeliverRow(taskInstance);
            CreateRewardBlock(taskInstance);

            return;
        }

        Debug.LogError("Unknown TaskInstance");
    }

    /// <summary>
    /// The page body is the description plus the quality line, trimmed so that a journal with
    /// neither gets no text block. Objectives then get the chapter section.
    /// </summary>
    void UpdateJournalRightSide(BookEntry bookEntry)
    {
        CreateRightHolder();
        CreateRightDivider(bookEntry.journal.GetTitle());

        string description = bookEntry.journal.GetDescription().Trim() + "\n\n" + GetQualityText(bookEntry.journal);
        description = description.Trim();

        if (description.Length > 0)
            rightTextBlock = CreateRightTextBlock(Game.FormatText(description, true));

        if (bookEntry.journal.IsObjective())
            UpdateJournalRightSideObjective(bookEntry);
    }

    /// <summary>
    /// Returns the quality title and value as Title: value, or an empty string when the journal has
    /// no quality title.
    /// </summary>
    string GetQualityText(Journal journal)
    {
        if (journal == null && !journal.IsQuality())
            return "";

        string qtyTitle = journal.GetQtyTitle();

        if (qtyTitle == null || qtyTitle.Length == 0)
            return "";

        return qtyTitle + ": " + journal.GetQuality();
    }

    /// <summary>
    /// The chapters are the finished children in order plus the next assigned or ready child. The
    /// next active chapter is shown when there is one, otherwise the last finished chapter. With
    /// neither, no chapter block is drawn.
    /// </summary>
    void UpdateJournalRightSideObjective(BookEntry bookEntry)
    {
        Journal parentJournal = bookEntry.journal;

        CreateRightDivider("Objectives");

        List<Journal> completedOrFailedChildrenInOrder = parentJournal.GetCompletedOrFailedChildrenInOrder();
        Journal firstChildAssignedOrReadyInOrder = parentJournal.GetNextChildAssignedOrReadyInOrder();
        Journal lastChildCompletedOrFailedInOrder = completedOrFailedChildrenInOrder.Count > 0 ? completedOrFailedChildrenInOrder[completedOrFailedChildrenInOrder.Count - 1] : null;

        if (firstChildAssignedOrReadyInOrder)
        {
            // Appending the active child last makes it the selected chapter in
            // CreateRightChapterBlock.
            completedOrFailedChildrenInOrder.Add(firstChildAssignedOrReadyInOrder);
            CreateRightChapterBlock(completedOrFailedChildrenInOrder);
            ShowLevel2(firstChildAssignedOrReadyInOrder);
        }
        else if (lastChildCompletedOrFailedInOrder)
        {
            CreateRightChapterBlock(completedOrFailedChildrenInOrder);
            ShowLevel2(lastChildCompletedOrFailedInOrder);
        }
        // else, NO children found to show
    }

    public void ScrollToEntry(CodexEntry codex)
    {
        BookEntry be = this.FindBookEntry(codex);
        if (be == null)
            return;
        this.ScrollToEntry(be);
    }

    void ScrollToEntry(News news)
    {
        BookEntry be = this.FindBookEntry(news);
        if (be == null)
            return;
        this.ScrollToEntry(be);
    }

    void ScrollToEntry(Journal journal)
    {
        BookEntry be = this.FindBookEntry(journal);
        if (be == null)
            return;
        this.ScrollToEntry(be);
    }

    void ScrollToEntry(TaskInstance taskInstance)
    {
        BookEntry be = this.FindBookEntry(taskInstance);
        if (be == null)
            return;

        this.ScrollToEntry(be);
    }

    void ScrollToEntry(Rumor rumor)
    {
        BookEntry be = this.FindBookEntry(rumor);
        if (be == null)
            return;
        this.ScrollToEntry(be);
    }

    /// <summary>
    /// Converts the row's y position into a scroll fraction: a row at y -650 with a maximum height
    /// of 1300 scrolls to 0.5.
    /// </summary>
    void ScrollToEntry(BookEntry bookEntry)
    {
        if (leftScroller != null)
        {
            float pos = -bookEntry.instance.transform.localPosition.y / leftScroller.GetMaxHeight();
            leftScroller.ScrollToPosition(pos, true);
        }
    }

    /// <summary>
    /// Swaps the chapter text. Removing the old block rewinds the offset so the new block takes its
    /// place; the right scroller is then resized to the new offset and reset to the top.
    /// </summary>
    void ShowLevel2(Journal journal)
    {
        if (rightTextBlock2 != null)
            DestroyRightTextBlock(rightTextBlock2);

        rightTextBlock2 = CreateRightTextBlock(GetLevel2Text(journal), TextAlignmentOptions.TopLeft);
        if (rightScroller != null)
        {
            rightScroller.UpdateHeight(rightVOffset);
            rightScroller.ScrollToTop(true);
        }
    }

    /// <summary>
    /// The checkbox sprite index is the enum's integer value. It is followed by the formatted
    /// description and a journal link passed through String.TestBlock.
    /// </summary>
    string GetChildJournal(CheckboxSprite cs, Journal journal)
    {
        string description = Game.FormatText(journal.GetDescription(), true);
        return "<sprite=\"checkboxicons\" index=" + ((int)cs).ToString() + ">" + "  " + description + String.TestBlock(" <link=journal_" + journal.ID + ">" + journal.GetName() + "</link>", true);
    }

    /// <summary>
    /// Chapter text: the description, then the days left if the journal expires, then one line per
    /// child with a checkbox for its objective state and its own days left. Available grandchildren
    /// follow, indented by six spaces, and line-height tags add space after each child group.
    /// Region links are appended at the end.
    /// </summary>
    string GetLevel2Text(Journal journal)
    {
        string txt = "";

        string desc = journal.GetDescription().Trim();
        if (desc.Length > 0)
            txt += Game.FormatText(desc, true) + "\n\n";

        // Days left is the expire stamp minus today's stamp, so stamp 60 on day 55 gives 5.
        int expireDayStamp = journal.GetExpireDayStamp();
        if (expireDayStamp > 0)
        {
            int expireDaysLeft = expireDayStamp - game.calendar.GetDayStamp();
            txt += "\n<sprite = \"timev2\" index=0> <b><i> " + expireDaysLeft + " days </i></b> left to complete";
        }

        txt += "<line-height=110%>";

        List<Journal> j2List = journal.GetSortedChildren();
        foreach (Journal j2 in j2List)
        {
            if (j2.GetObjective() == JournalObjective.Completed)
                txt += GetChildJournal(CheckboxSprite.Level3Completed, j2);

            else if (j2.GetObjective() == JournalObjective.Ready)
                txt += GetChildJournal(CheckboxSprite.Level3Ready, j2);

            else if (j2.GetObjective() == JournalObjective.Assigned)
                txt += GetChildJournal(CheckboxSprite.Level3Assigned, j2);

            else if (j2.GetObjective() == JournalObjective.Failed)
                txt += GetChildJournal(CheckboxSprite.Level3Failed, j2);


            expireDayStamp = j2.GetExpireDayStamp();
            if (expireDayStamp > 0)
            {
                int expireDaysLeft = expireDayStamp - game.calendar.GetDayStamp();
                txt += "\n<sprite = \"timev2\" index=0> <b><i> " + expireDaysLeft + " days </i></b> left to complete\n";
            }

            string x = "      ";
            // Only available grandchildren are listed.
            List<Journal> j3List = j2.GetSortedChildren().FindAll(delegate (Journal j3) { return j3.IsAvailable(); });
            if (j3List.Count > 0)
                txt += "\n";
            else if (j2.IsAvailable())
                txt += "<line-height=160%>\n</line-height>";

            for (int i = 0; i < j3List.Count; i++)
            {
                txt += x;
                if (j3List[i].GetObjective() == JournalObjective.Completed)
                    txt += GetChildJournal(CheckboxSprite.Level4Completed, j3List[i]);

                else if (j3List[i].GetObjective() == JournalObjective.Ready)
                    txt += GetChildJournal(CheckboxSprite.Level4Ready, j3List[i]);

                else if (j3List[i].GetObjective() == JournalObjective.Assigned)
                    txt += GetChildJournal(CheckboxSprite.Level4Assigned, j3List[i]);

                else if (j3List[i].GetObjective() == JournalObjective.Failed)
                    txt += GetChildJournal(CheckboxSprite.Level4Failed, j3List[i]);

                expireDayStamp = j3List[i].GetExpireDayStamp();
                if (expireDayStamp > 0)
                {
                    int expireDaysLeft = expireDayStamp - game.calendar.GetDayStamp();
                    txt += "\n" + x + "<sprite = \"timev2\" index=0> <b><i> " + expireDaysLeft + " days </i></b> left to complete";
                }

                // A newline goes between grandchildren but not after the last one; the line-height
                // tag below supplies that gap.
                if (i < j3List.Count - 1)
                    txt += "\n";
            }
            if (j3List.Count > 0)
                txt += "<line-height=160%>\n</line-height>";
        }

        txt += "</line-height>";

        txt += GetJournalRegions(journal);
        return txt;
    }

    /// <summary>
    /// Comma-separated, underlined links named after each region, prefixed by Regions: in a new
    /// paragraph. The result is empty when the journal has no regions.
    /// </summary>
    string GetJournalRegions(Journal journal)
    {
        string strRegions = "";
        List<Region> regions = journal.GetRegions();
        if (regions.Count == 0)
            return strRegions;

        foreach (Region r in regions)
        {
            if (strRegions.Length > 0)
                strRegions += ", ";

            strRegions += "<link=\"" + r.GetName() + "\"><u>" + r.GetName() + "</u></link>";
        }

        return "\n\nRegions: " + strRegions;
    }

    void DeselectAllEntry()
    {
        foreach (BookEntry be in entries)
            be.Select(false);
    }

    /// <summary>
    /// Deselects every row first, so only one row is highlighted.
    /// </summary>
    void SelectEntry(BookEntry bookEntry)
    {
        DeselectAllEntry();
        bookEntry.Select(true);
    }

    /// <summary>
    /// Destroys the row and divider objects and resets the left offset. The entries list is
    /// cleared, but the dividers list is not.
    /// </summary>
    void DestroyEntries()
    {
        foreach (BookEntry be in entries)
            Destroy(be.instance);

        foreach (EntryDivider ed in dividers)
            DestroyEntryDivider(ed);

        entries.Clear();
        entryVOffset = 0;
    }


    /// <summary>
    /// Codex list: applies the category filter (skipped for Unknown) and the search filter, then
    /// lists unread entries before read ones. Both groups are sorted by title regardless of
    /// bookSorting, and there are no dividers.
    /// </summary>
    void CreateCodexEntries()
    {
        List<CodexEntry> listRead = new List<CodexEntry>();
        List<CodexEntry> listUnread = new List<CodexEntry>();

        foreach (CodexEntry codex in CodexEntry.GetAvailable())
        {
            if (codexFilter != CodexCategory.Unknown)
                if (!codex.HasCategory(codexFilter))
                    continue;

            // A non-null filter hides entries whose Search does not match; null means no search.
            if (textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !codex.Search(textFilter))))
                continue;

            if (codex.IsRead())
                listRead.Add(codex);
            else
                listUnread.Add(codex);
        }

        listRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
        listUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));

        foreach (CodexEntry codex in listUnread)
            CreateEntry(codex);

        foreach (CodexEntry codex in listRead)
            CreateEntry(codex);
    }

    /// <summary>
    /// Time sorting orders news by days old in ascending order, so newer news comes first within
    /// both the unread and read groups.
    /// </summary>
    void CreateNewsEntries()
    {
        List<News> listRead = new List<News>();
        List<News> listUnread = new List<News>();

        foreach (News news in game.caravan.newsHolder.GetList())
        {
            if (textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !news.Search(textFilter))))
                continue;

            if (news.IsRead())
                listRead.Add(news);
            else
                listUnread.Add(news);
        }

        if (bookSorting == BookSorting.Alpha)
        {
            listRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
        }
        else if (bookSorting == BookSorting.Time)
        {
            listRead.Sort((a, b) => a.GetDaysOld().CompareTo(b.GetDaysOld()));
            listUnread.Sort((a, b) => a.GetDaysOld().CompareTo(b.GetDaysOld()));
        }

        foreach (News news in listUnread)
            CreateEntry(news);

        foreach (News news in listRead)
            CreateEntry(news);
    }

    /// <summary>
    /// Rumors are split into active and archived groups, each with unread before read. A group's
    /// rows are listed only when its divider allows it, and each listed group is followed by an
    /// extra row height.
    /// </summary>
    void CreateRumorEntries(bool forceOpenDivider = false)
    {
        List<Rumor> listRead = new List<Rumor>();
        List<Rumor> listUnread = new List<Rumor>();
        List<Rumor> listReadArchieved = new List<Rumor>();
        List<Rumor> listUnreadArchieved = new List<Rumor>();

        foreach (Rumor rumor in game.caravan.rumorHolder.GetRumors())
        {
            if (textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !rumor.Search(textFilter))))
                continue;

            if (rumor.IsArchived())
                if (rumor.IsRead())
                    listReadArchieved.Add(rumor);
                else
                    listUnreadArchieved.Add(rumor);
            else
            if (rumor.IsRead())
                listRead.Add(rumor);
            else
                listUnread.Add(rumor);
        }

        if (bookSorting == BookSorting.Alpha)
        {
            listRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listReadArchieved.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listUnreadArchieved.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
        }
        else if (bookSorting == BookSorting.Time)
        {
            listRead.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listUnread.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listReadArchieved.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listUnreadArchieved.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
        }

        // The enabled argument is simply whether the group has any rumors.
        if (this.CreateEntryDivider(BookCategory.Active, (listUnread.Count + listRead.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (Rumor rumor in listUnread)
                CreateEntry(rumor);

            foreach (Rumor rumor in listRead)
                CreateEntry(rumor);

            // The extra blank row height after a listed group separates it from the next divider.
            entryVOffset += entryHeight;
        }

        if (this.CreateEntryDivider(BookCategory.Archived, (listReadArchieved.Count + listUnreadArchieved.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (Rumor rumor in listUnreadArchieved)
                CreateEntry(rumor);

            foreach (Rumor rumor in listReadArchieved)
                CreateEntry(rumor);

            entryVOffset += entryHeight;
        }
    }

    /// <summary>
    /// Tasks are classified by their first match: succeeded, failed, ready, then active. A task
    /// matching none of these is not listed. Each of the four groups lists unread before read.
    /// </summary>
    void CreateTaskEntries(bool forceOpenDivider = false)
    {
        List<TaskInstance> listUnread = new List<TaskInstance>();
        List<TaskInstance> listRead = new List<TaskInstance>();

        List<TaskInstance> listReadyUnread = new List<TaskInstance>();
        List<TaskInstance> listReadyRead = new List<TaskInstance>();
        List<TaskInstance> listCompletedRead = new List<TaskInstance>();
        List<TaskInstance> listCompletedUnread = new List<TaskInstance>();
        List<TaskInstance> listFailedRead = new List<TaskInstance>();
        List<TaskInstance> listFailedUnread = new List<TaskInstance>();

        foreach (TaskInstance task in game.caravan.taskHolder.GetTasks())
        {
            if (textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !task.Search(textFilter))))
                continue;

            if (task.IsSuccess())
                if (task.IsRead())
                    listCompletedRead.Add(task);
                else
                    listCompletedUnread.Add(task);

            else if (task.IsFailed())
                if (task.IsRead())
                    listFailedRead.Add(task);
                else
                    listFailedUnread.Add(task);

            else if (task.IsReady())
                if (task.IsRead())
                    listReadyRead.Add(task);
                else
                    listReadyUnread.Add(task);

            else
            if (task.IsActive())
                if (task.IsRead())
                    listRead.Add(task);
                else
                    listUnread.Add(task);
        }

        if (bookSorting == BookSorting.Alpha)
        {
            listUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listReadyUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listReadyRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listCompletedRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listCompletedUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listFailedRead.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listFailedUnread.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
        }
        else if (bookSorting == BookSorting.Time)
        {
            listUnread.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listRead.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listReadyUnread.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listReadyRead.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listCompletedRead.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listCompletedUnread.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listFailedRead.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
            listFailedUnread.Sort((a, b) => a.GetSortingDaystamp().CompareTo(b.GetSortingDaystamp()));
        }

        if (this.CreateEntryDivider(BookCategory.Active, (listUnread.Count + listRead.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (TaskInstance task in listUnread)
                CreateEntry(task);

            foreach (TaskInstance task in listRead)
                CreateEntry(task);

            entryVOffset += entryHeight;
        }

        if (this.CreateEntryDivider(BookCategory.Ready, (listReadyUnread.Count + listReadyRead.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (TaskInstance task in listReadyUnread)
                CreateEntry(task);

            foreach (TaskInstance task in listReadyRead)
                CreateEntry(task);

            entryVOffset += entryHeight;
        }

        if (this.CreateEntryDivider(BookCategory.Completed, (listCompletedRead.Count + listCompletedUnread.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (TaskInstance task in listCompletedUnread)
                CreateEntry(task);

            foreach (TaskInstance task in listCompletedRead)
                CreateEntry(task);

            entryVOffset += entryHeight;
        }

        if (this.CreateEntryDivider(BookCategory.Failed, (listFailedRead.Count + listFailedUnread.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
        {
            foreach (TaskInstance task in listFailedUnread)
                CreateEntry(task);

            foreach (TaskInstance task in listFailedRead)
                CreateEntry(task);

            entryVOffset += entryHeight;
        }
    }

    /// <summary>
    /// Only top-level journals of the requested type are used, and hidden ones appear only in test
    /// builds. Quality journals form one flat list of available entries, new before read.
    /// Objectives go into Active, Completed and Failed groups, with unread before read in each.
    /// </summary>
    void CreateJournalEntries(JournalType journalType, bool forceOpenDivider = false)
    {
        List<Journal> listNew = new List<Journal>();
        List<Journal> listProgress = new List<Journal>();
        List<Journal> listCompleted = new List<Journal>();
        List<Journal> listCompleted2 = new List<Journal>();
        List<Journal> listFailed = new List<Journal>();
        List<Journal> listFailed2 = new List<Journal>();

        foreach (Journal journal in Journal.GetAvailable())
        {
            if (journal.type != journalType || journal.GetLevel() != 1)
                continue;
            if (journal.IsHidden() && !Game.IsTest())
                continue;
            if (textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !journal.Search(textFilter))))
                continue;

            if (journal.type == JournalType.Quality)
            {
                if (journal.IsAvailable())
                    if (journal.IsRead())
                        listProgress.Add(journal);
                    else
                        listNew.Add(journal);
            }
            else if (journal.type == JournalType.Objective)
            {
                if (journal.IsCompleted())
                    if (journal.IsRead())
                        listCompleted2.Add(journal);
                    else
                        listCompleted.Add(journal);

                else if (journal.IsFailed())
                    if (journal.IsRead())
                        listFailed2.Add(journal);
                    else
                        listFailed.Add(journal);

                else if (journal.IsAvailable())
                    if (journal.IsRead())
                        listProgress.Add(journal);
                    else
                        listNew.Add(journal);
            }
        }

        if (bookSorting == BookSorting.Alpha)
        {
            listProgress.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listNew.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listCompleted.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listCompleted2.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listFailed.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
            listFailed2.Sort((a, b) => a.GetTitle().CompareTo(b.GetTitle()));
        }
        else if (bookSorting == BookSorting.Time)
        {
            // Time sorting here is descending by modify order id, the reverse of the ascending
            // time sorts on the other tabs.
            listProgress.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
            listNew.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
            listCompleted.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
            listCompleted2.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
            listFailed.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
            listFailed2.Sort((a, b) => b.GetModifyOrderId().CompareTo(a.GetModifyOrderId()));
        }

        if (journalType == JournalType.Objective)
        {
            if (this.CreateEntryDivider(BookCategory.Active, (listNew.Count + listProgress.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
            {
                foreach (Journal j in listNew)
                    CreateEntry(j, journalType);
                foreach (Journal j in listProgress)
                    CreateEntry(j, journalType);
                entryVOffset += entryHeight;
            }

            if (this.CreateEntryDivider(BookCategory.Completed, (listCompleted2.Count + listCompleted.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
            {
                foreach (Journal j in listCompleted)
                    CreateEntry(j, journalType);
                foreach (Journal j in listCompleted2)
                    CreateEntry(j, journalType);
                entryVOffset += entryHeight;
            }

            if (this.CreateEntryDivider(BookCategory.Failed, (listFailed2.Count + listFailed.Count > 0 ? 1 : 0) != 0, forceOpenDivider))
            {
                foreach (Journal j in listFailed)
                    CreateEntry(j, journalType);
                foreach (Journal j in listFailed2)
                    CreateEntry(j, journalType);
                entryVOffset += entryHeight;
            }
        }
        else if (journalType == JournalType.Quality)
        {
            foreach (Journal j in listNew)
                CreateEntry(j, journalType);
            foreach (Journal j in listProgress)
                CreateEntry(j, journalType);
        }
    }

    /// <summary>
    /// Lists the notes of the self node under the Note divider, which also provides the new-note
    /// button. The divider is drawn even when there are no notes.
    /// </summary>
    void CreateNoteEntries()
    {
        List<Vagrus.Note> userNotes = NotesUI.GetNotesByNodeUID("self");
        List<Vagrus.Note> readyNotes = new List<Vagrus.Note>();

        this.CreateEntryDivider(BookCategory.Note, true, true);

        if (userNotes == null)
            return;

        foreach (Vagrus.Note note in userNotes)
        {
            if(textFilter != null && (textFilter.Length < minimumSearchCharacters || (textFilter.Length > 0 && !note.Search(textFilter))))
                continue;

            readyNotes.Add(note);
        }

        if (bookSorting == BookSorting.Alpha)
            readyNotes.Sort((a, b) => a.title.CompareTo(b.title));
        else if (bookSorting == BookSorting.Time)
            readyNotes.Sort((a, b) => a.daystamp.CompareTo(b.daystamp));

        foreach (Vagrus.Note note in readyNotes)
            CreateEntry(note);
    }

    /// <summary>
    /// Full left-page rebuild. It destroys the old rows, registers the tab's dividers, builds its
    /// rows and creates the scrollers on first use. It then sizes the left scroller to the content,
    /// optionally scrolls to the top, and redraws the right page from the last-read item. The
    /// components from FindComponents must already exist.
    /// </summary>
    void CreateEntries(bool scrollback = true, bool forceOpenDivider = false)
    {
        this.DestroyEntries();

        if (bookType == BookType.Objective)
            CreateObjectiveDividers();
        else if (bookType == BookType.Rumor)
            CreateRumorDividers();
        else if (bookType == BookType.Task)
            CreateTaskDividers();
        else if (bookType == BookType.Notes)
            this.dividers.Add(new EntryDivider(BookCategory.Note, true));

        if (bookType == BookType.Codex)
            CreateCodexEntries();
        else if (bookType == BookType.News)
            CreateNewsEntries();
        else if (bookType == BookType.Objective)
            CreateJournalEntries(JournalType.Objective, forceOpenDivider);
        else if (bookType == BookType.Quality)
            CreateJournalEntries(JournalType.Quality);
        else if (bookType == BookType.Rumor)
            CreateRumorEntries(forceOpenDivider);
        else if (bookType == BookType.Task)
            CreateTaskEntries(forceOpenDivider);
        else if (bookType == BookType.Notes)
            CreateNoteEntries();

        if (leftScroller == null)
        {
            leftScroller = new Scroller(this.canvas, this.leftMask, -1);
            leftScroller.Initialize();
        }

        if (rightScroller == null)
        {
            rightScroller = new Scroller(this.canvas, this.rightMask, -1);
            rightScroller.Initialize();
        }

        // Adds 32.5 units of padding below the content. One divider with 10 rows and its trailing
        // gap gives 95 + 650 + 65 = 810, so the height is 842.5.
        leftScroller.UpdateHeight(entryVOffset + 32.5f);

        if (scrollback)
            leftScroller.ScrollToTop(true);

        // Rows are deselected before SelectLastEntry clicks the remembered item again.
        DeselectAllEntry();
        game.caravan.InvalidateUI();

        SelectLastEntry();
    }

    /// <summary>
    /// Clears the right page and, when this tab has a last-read item, clicks it again so the page
    /// and selection reappear after a rebuild. The Notes tab has no last-read item and stays blank.
    /// </summary>
    void SelectLastEntry()
    {
        CreateRightHolder();

        if (rightScroller != null)
            rightScroller.UpdateHeight(0);

        if (bookType == BookType.Codex)
        {
            if (!lastReadCodex)
                return;

            ClickEntry(lastReadCodex);
            return;
        }
        if (bookType == BookType.News)
        {
            if (lastReadNews == null)
                return;

            ClickEntry(lastReadNews);
            return;
        }
        if (bookType == BookType.Rumor)
        {
            if (!lastReadRumor)
                return;

            ClickEntry(lastReadRumor);
            return;
        }
        if (bookType == BookType.Task)
        {
            if (lastReadTask == null)
                return;

            ClickEntry(lastReadTask);
            return;
        }
        if (bookType == BookType.Objective)
        {
            if (!lastReadObjective)
                return;

            ClickEntry(lastReadObjective);
            return;
        }
        if (bookType == BookType.Quality)
        {
            if (!lastReadQuality)
                return;

            ClickEntry(lastReadQuality);
            return;
        }
    }

    /// <summary>
    /// Shows known codex entries against all entries whose content requirements are met, as in
    /// Total 40 / 120.
    /// </summary>
    void UpdateInsight()
    {
        int known = CodexEntry.GetAvailableCount();
        int whole = 0;

        foreach (CodexEntry codex in Vagrus.Data.AirTableItem<CodexEntry>.GetAll())
        {
            if (!Game.AreContentRequirementsMet(codex.DLCs))
                continue;

            ++whole;
        }

        insightProgress.text = "Total " + known + " / " + whole;
    }

    /// <summary>
    /// Tag links use the tag title as their id, which CheckTagClick turns into a tag: search.
    /// </summary>
    void UpdateCodexTags(CodexEntry codex)
    {
        if (codex.tags.Count == 0)
        {
            tagsRow.text = "";
            return;
        }

        string taglist = "";

        foreach (CodexTag tag in codex.tags)
        {
            if (taglist.Length > 0)
                taglist += ", ";

            taglist += "<link=\"" + tag.title + "\"><u>" + tag.title + "</u></link>";
        }

        tagsRow.text = "Tags: " + taglist;
    }

    /// <summary>
    /// Picks the right page art from the entry's type, or from the tab's type when no entry is
    /// given. A codex entry uses its first tag's name with spaces removed and lower-cased, so Old
    /// Town becomes oldtown; without tags it uses pointofinterest. The image changes only when a
    /// sprite loaded, so it stays as it was when no entry is given on the codex tab.
    /// </summary>
    private void UpdateRightImage(BookEntry bookEntry = null)
    {
        Sprite sprite = null;

        switch (bookEntry != null ? bookEntry.bookType : this.bookType)
        {
            case BookType.Codex:

                if (bookEntry != null)
                {
                    CodexEntry codex = bookEntry.codex;

                    CodexTag tag = codex.tags.Count > 0 ? codex.tags[0] : null;

                    if (tag == null)  
                        sprite = Game.LoadSprite("UI/Book/Codex/RightPages/", "pointofinterest", true);
                    else
                        sprite = Game.LoadSprite("UI/Book/Codex/RightPages/", tag.GetName().Replace(" ", "").ToLower(), true);
                }
                break;

            case BookType.News:
                sprite = Game.LoadSprite("Journal/", "right_pageB", true);
                break;

            case BookType.Rumor:
                sprite = Game.LoadSprite("Journal/", "right_pageC", true);
                break;

            default:
                sprite = Game.LoadSprite("Journal/", "right_page", true);
                break;
        }

        if (sprite)
            Game.UpdateSprite(rightImage, sprite);
    }

    /// <summary>
    /// Ignored unless the book is on top, and while a tutorial waits for a held key.
    /// </summary>
    void ButtonClose()
    {
        if (!IsTop())
            return;

        if (Game.IsAnyTutorial() && Tutorial.IsWaitForHoldAnyKey())
            return;

        Console.ClickLog("book.Close");

        game.sound.CloseBookSfx();
        this.Kill();
    }

    /// <summary>
    /// Opens on a codex entry by making it both the last-read and the just-opened item, then
    /// rebuilds and scrolls to it. The components from Initialize must already exist.
    /// </summary>
    public void Open(CodexEntry codex)
    {
        lastReadCodex = codex;
        justOpenCodex = codex;
        CreateEntries(true);
        ScrollToLastReadEntry(lastReadCodex, null, null, null, null, null);
    }

    /// <summary>
    /// Stores the journal as the objective or the quality last-read item, depending on its kind.
    /// </summary>
    public void Open(Journal journal)
    {
        if (journal.IsObjective())
            lastReadObjective = journal;
        else
            lastReadQuality = journal;

        justOpenJournal = journal;
        CreateEntries(true);
        ScrollToLastReadEntry(null, lastReadObjective, lastReadQuality, null, null, null);
    }

    public void Open(TaskInstance taskInstance)
    {
        lastReadTask = taskInstance;
        justOpenTask = taskInstance;
        CreateEntries(true);
        ScrollToLastReadEntry(null, null, null, null, null, lastReadTask);
    }

    /// <summary>
    /// Rumor and news openings rebuild and scroll to the top, but do not scroll to the item.
    /// </summary>
    public void Open(Rumor rumor)
    {
        lastReadRumor = rumor;
        justOpenRumor = rumor;
        CreateEntries();
    }

    public void Open(News news)
    {
        lastReadNews = news;
        justOpenNews = news;
        CreateEntries();
    }

    /// <summary>
    /// Closes the window. It removes the tooltip, re-enables keys, saves the expanded objective
    /// categories, closes the first-codex tutorial, runs the callback, releases one UI order slot
    /// and destroys the window and this component. Unity applies Destroy at the end of the frame,
    /// so the map and UI calls after it still run.
    /// </summary>
    public void Kill()
    {
        if (tooltip)
            Destroy(tooltip);

        Tooltip.ActivatePage("book", false);

        Keybinding.EnableKeys(true);

        if (bookType == BookType.Objective)
        {
            lastExpandedObjectiveCategories.Clear();
            foreach (BookCategory category in Enum.GetValues(typeof(BookCategory)))
                if (IsCategoryExpanded(category))
                    lastExpandedObjectiveCategories.Add(category);
        }

        if (game.caravan.IsTutorialActive("FirstCodex"))
            game.caravan.CloseTutorialUI(true);

        if (callback != null)
            callback();

        // Gives back the sorting slot taken in Initialize.
        BaseUI.DecreaseOrder(1);

        Destroy(instance);
        Destroy(this);

        if (this.bookType == BookType.Codex)
            game.map.ShowMapCodex(true);
        else
            game.map.ShowMapJournal(true);

        game.caravan.InvalidateUI();
    }

    /// <summary>
    /// Resolves the book type, loads resources, instantiates the window hidden, takes the next
    /// sorting order, finds the components and builds the tab. It then marks a just-opened item
    /// read and scrolls to it, or otherwise scrolls to the tab's last-read item. Finally it clears
    /// the just-opened fields and, for the codex, shows the insight count.
    /// </summary>
    public void Initialize(System.Action callback, BookType _bookType)
    {
        // None with a last tab of Rumor gives Rumor; any explicitly requested type is kept as
        // given.
        BookType _bookType_ = _bookType == BookType.None && lastBookType != BookType.Codex ? lastBookType : _bookType;
        if (_bookType_ == BookType.None)
            _bookType_ = BookType.Objective;

        this.callback = callback;
        this.bookType = _bookType_;
        LoadResources();

        instance = Instantiate(prefab);
        // Hidden until the first Update applies visible.
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        // BookEntry.canvas is static, so rows see the canvas of the book initialized most
        // recently.
        BookEntry.canvas = canvas;

        // Tooltip component on this object; Kill destroys it.
        tooltip = base.gameObject.AddComponent<Tooltip>();

        FindComponents();
        // Builds the list, which in turn clicks the tab's last-read item.
        SetBookType(_bookType_);

        if (justOpenCodex)
        {
            justOpenCodex.MarkAsRead();
            ScrollToEntry(justOpenCodex);
        }
        else if (justOpenJournal)
        {
            justOpenJournal.MarkAsRead();
            ScrollToEntry(justOpenJournal);
        }
        else if (justOpenNews != null)
        {
            justOpenNews.MarkAsRead();
            ScrollToEntry(justOpenNews);
        }
        else if (justOpenRumor)
        {
            justOpenRumor.MarkAsRead();
            ScrollToEntry(justOpenRumor);
        }
        else if (justOpenTask != null)
        {
            justOpenTask.MarkAsRead();
            ScrollToEntry(justOpenTask);
        }
        else
        {
            ScrollToLastReadEntry(lastReadCodex, lastReadObjective, lastReadQuality, lastReadNews, lastReadRumor, lastReadTask);
        }

        justOpenCodex = null;
        justOpenJournal = null;
        justOpenNews = null;
        justOpenRumor = null;
        justOpenTask = null;

        if (_bookType_ == BookType.Codex)
            UpdateInsight();
    }

    /// <summary>
    /// Scrolls to whichever supplied item belongs to the current tab. The parameters shadow the
    /// static fields, so callers can pass saved copies.
    /// </summary>
    void ScrollToLastReadEntry(CodexEntry lastReadCodex, Journal lastReadObjective, Journal lastReadQuality, News lastReadNews, Rumor lastReadRumor, TaskInstance lastReadTask)
    {
        if (lastReadCodex && bookType == BookType.Codex)
        {
            ScrollToEntry(lastReadCodex);
            return;
        }

        if (lastReadObjective && bookType == BookType.Objective)
        {
            ScrollToEntry(lastReadObjective);
            return;
        }

        if (lastReadQuality && bookType == BookType.Quality)
        {
            ScrollToEntry(lastReadQuality);
            return;
        }

        if (lastReadNews != null && bookType == BookType.News)
        {
            ScrollToEntry(lastReadNews);
            return;
        }

        if (lastReadRumor && bookType == BookType.Rumor)
        {
            ScrollToEntry(lastReadRumor);
            return;
        }

        if (lastReadTask != null && bookType == BookType.Task)
            ScrollToEntry(lastReadTask);
    }
}
