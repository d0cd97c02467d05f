/*
 * Runs the victory epilogue. Initialize builds an ordered list of epilogue slide ids from the
 * leader's ambition, completed journals, global event variables and changed characters, and two
 * seconds later a slide show starts that shows, for each id, the art and epilogue text template of
 * the same name. The arrows step through the list, and the check button shown on the last slide
 * ends the show and only then reveals the Continue and Main menu buttons. Panel lifecycle, sorting
 * order and tooltip page handling follow the same pattern as GameOverUI.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Vagrus;
using Vagrus.Data;

public class WinGameUI : MonoBehaviour
{
    public static Game game; //copy of singleton
    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;
    private GameObject holder;
    private GameObject back;
    private Tooltip tooltip;

    private ButtonUI buttonContinue;
    private ButtonUI buttonMainMenu;

    //slide show
    private GameObject slideShowHolder;
    private ButtonUI buttonLeft;
    private ButtonUI buttonRight;
    private ButtonUI buttonCheck;
    private Image slideArt;
    private TextMeshProUGUI description;
    /// <summary>
    /// Empty until Initialize replaces it, so before that the show has no slides.
    /// </summary>
    private List<EpilogueId> epilogueIdList = new List<EpilogueId>();
    /// <summary>
    /// Index of the slide on screen, from 0 to epilogueIdList.Count, where Count means the show has
    /// ended.
    /// </summary>
    private int slideidx;

    /// <summary>
    /// Builds the slides in a fixed order: Starting, the ambition's victory slide, generic story
    /// slides behind a GenericStory header, character slides without a header, then Ending. The
    /// story and character sections are filled only when the full epilogue setting is on. Example:
    /// a Wealth ambition with the setting off yields Starting, WealthVictory, Ending; with the
    /// setting on and only the SecretsBelow journal completed, it yields Starting, WealthVictory,
    /// GenericStory, SecretsBelow, Ending.
    /// </summary>
    private List<EpilogueId> GetEpilogueIdList()
    {
        bool isfullepilogue = GeneralSettings.IsFullEpilogueEnabled();
        List<EpilogueId> epilogueIdList = new List<EpilogueId>();

        epilogueIdList.Add(EpilogueId.Starting);

        // Ambitions other than Renown, Wealth and Knowledge add no victory slide.
        switch (game.leader.GetAmbitionType())
        {
            case AmbitionType.Renown:
                epilogueIdList.Add(EpilogueId.RenownVictory);
                break;
            case AmbitionType.Wealth:
                epilogueIdList.Add(EpilogueId.WealthVictory);
                break;
            case AmbitionType.Knowledge:
                epilogueIdList.Add(EpilogueId.KnowledgeVictory);
                break;
        }

        // GENERIC STORIES
        Journal journal = null;
        List<EpilogueId> epilogueGenericStory = new List<EpilogueId>();
        if (isfullepilogue)
        {
            journal = Journal.FindByUID("s973MjS8VTwZnopn");
            // The imperials slide is checked only when the outlaws journal is missing or not
            // completed, so at most one of the two is added.
            if (!!journal && journal.IsCompleted())
                epilogueGenericStory.Add(EpilogueId.fortlariusoutlawsdefeated);
            else
            {
                journal = Journal.FindByUID("Q4m3MjfyzTwZnFcb");
                if (!!journal && journal.IsCompleted())
                    epilogueGenericStory.Add(EpilogueId.fortlariusimperialsdefeated);
            }

            journal = Journal.FindByUID("gtR3SMDtMaGWyMH1");
            if (!!journal && journal.IsCompleted())
                epilogueGenericStory.Add(EpilogueId.SecretsBelow);

            journal = Journal.FindByUID("Ug83PKJA4bapNWQd");
            if (!!journal && journal.IsCompleted())
            {
                // Each matching global variable adds its own slide, so more than one leviathan or
                // kandake slide can be added; kandakealone counts for values 1 or 2.
                foreach (EventVar var in GameEvent.globalVars)
                    if (var.prop == "thwartedleviathan" && var.val == "1")
                        epilogueGenericStory.Add(EpilogueId.goldentheoryleviathanthwarted);
                    else if (var.prop == "triumphantleviathan" && var.val == "1")
                        epilogueGenericStory.Add(EpilogueId.goldentheoryleviathanreturned);
                    else if (var.prop == "kandakealone")
                        if (var.val == "1" || var.val == "2")
                            epilogueGenericStory.Add(EpilogueId.goldentheorykandakeleft);
            }

            journal = Journal.FindByUID("md93V8oovUCfw6Fv");
            if (!!journal && journal.IsCompleted())
                epilogueGenericStory.Add(EpilogueId.daneramsgambit);

            journal = Journal.FindByUID("UFi3Pq8FgKvD7mRH");
            if (!!journal && journal.IsCompleted())
                epilogueGenericStory.Add(EpilogueId.TheSourceofDiscord);

            journal = Journal.FindByUID("hd73V5VrrUCfwKwh");
            if (!!journal && journal.IsCompleted())
            {
                // A value of 1 adds the poisoned slide and 2 adds the kept slide, while any other
                // value only logs a warning.
                foreach (EventVar var in GameEvent.globalVars)
                    if (var.prop == "vratlukchoice")
                        if (var.val == "1")
                            epilogueGenericStory.Add(EpilogueId.wyrmpoisoned);
                        else if (var.val == "2")
                            epilogueGenericStory.Add(EpilogueId.wyrmkept);
                        else
                            Debug.LogWarning("WyrmWar_Level2_10 completed, vratlukchoice found but value=" + var.val);
            }
        }

        // STORY OVERIDES
        if (epilogueGenericStory.Count > 0)
        {
            // The GenericStory header slide is added only when at least one generic story
            // qualified, and it comes before them.
            epilogueIdList.Add(EpilogueId.GenericStory);
            foreach (EpilogueId ep in epilogueGenericStory)
                epilogueIdList.Add(ep);
        }

        // SPECIFIC CHARACTERS
        Character character = null;
        List<EpilogueId> epilogueCharacterStory = new List<EpilogueId>();
        if (isfullepilogue)
        {
            character = Character.FindByUID("recbQNPNaK2LaLDtc");  //Harvek 
            // For each character, variant 1 is tested before variant 2, so a character yields at
            // most one slide, and none when neither holds or the character is not found.
            if (!!character)
                if (character.IsChangedHarvek(1))
                    epilogueCharacterStory.Add(EpilogueId.harvekwithoutson);
                else if (character.IsChangedHarvek(2))
                    epilogueCharacterStory.Add(EpilogueId.harvekwithson);

            character = Character.FindByUID("rec387kUISBEZo7an");  // Renkailon
            if (!!character)
                if (character.IsChangedRenkailon(1))
                    epilogueCharacterStory.Add(EpilogueId.renkailontooklifedrain);
                else if (character.IsChangedRenkailon(2))
                    epilogueCharacterStory.Add(EpilogueId.renkailonforfeitlifedrain);

            character = Character.FindByUID("rec2ot5Asw7c0Wjo1");  // Criftaa
            if (!!character)
                if (character.IsChangedCriftaa(1))
                    epilogueCharacterStory.Add(EpilogueId.criftaakilledaboleader);
                else if (character.IsChangedCriftaa(2))
                    epilogueCharacterStory.Add(EpilogueId.criftaakilledhandler);

            journal = Journal.FindByUID("vkh3Uok7AbQEUfv7");
            if (!!journal && journal.IsCompleted())
                epilogueCharacterStory.Add(EpilogueId.gorgoroarmor);

            journal = Journal.FindByUID("AYU3UZag4UJ6zvQd");
            if (!!journal && journal.IsCompleted())
                epilogueCharacterStory.Add(EpilogueId.garrikbusiness);

            journal = Journal.FindByUID("7QL3UiVsbUJ6zFf9");
            if (!!journal && journal.IsCompleted())
            {
                // Same value handling as vratlukchoice: 1 gives revealed, 2 gives kept, and
                // anything else is only logged.
                foreach (EventVar var in GameEvent.globalVars)
                    if (var.prop == "finnsdecision")
                        if (var.val == "1")
                            epilogueCharacterStory.Add(EpilogueId.finndurarthrevealedsecret);
                        else if (var.val == "2")
                            epilogueCharacterStory.Add(EpilogueId.finndurarthkeptsecret);
                        else
                            Debug.LogWarning("Finndurarth_BlackWhite_Level2_9 completed, finnsdecision found but value=" + var.val);
            }

            journal = Journal.FindByUID("vkG3UhejuUJ6zF93");
            if (!!journal && journal.IsCompleted())
                epilogueCharacterStory.Add(EpilogueId.nedirbounddemon);

            journal = Journal.FindByUID("ybK3UbTJmUJ6zAvt");  // Skornar
            if (!!journal && journal.IsCompleted())
                epilogueCharacterStory.Add(EpilogueId.skornarsailedaway);

            Journal.FindByUID("ovS3VDn2jFbM3px8");  // Eylani
            // Every global variable named eylanichoice adds a slide, where a value of 1 gives the
            // forgave slide and any other value gives the separated slide.
            foreach (EventVar var in GameEvent.globalVars)
                if (var.prop == "eylanichoice")
                    if (var.val == "1")
                        epilogueCharacterStory.Add(EpilogueId.eylaniforgavehusband);
                    else
                        epilogueCharacterStory.Add(EpilogueId.eylaniseparatedfromhusband);

            journal = Journal.FindByUID("qav3WQtU9iZX4NWJ");
            if (!!journal && journal.IsCompleted())
                epilogueCharacterStory.Add(EpilogueId.voraxreleased);
        }

        // CHARACTER STORIES OVERIDES
        if (epilogueCharacterStory.Count > 0)
        {
            foreach (EpilogueId ep in epilogueCharacterStory)
                epilogueIdList.Add(ep);
        }

        // Ending is always appended last, so even with the setting off the list holds at least
        // Starting and Ending.
        epilogueIdList.Add(EpilogueId.Ending);
        return epilogueIdList;
    }

    public bool IsMouseOver() => game.IsMouseOverUI(instance);

    void Awake()
    {
        LoadResources();
        instance = Instantiate(prefab);
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        tooltip = gameObject.AddComponent<Tooltip>();

        FindComponents();

        slideidx = 0;
    }

    /// <summary>
    /// Must be called after the component is added; Awake alone leaves the slide list empty.
    /// </summary>
    public void Initialize()
    {
        epilogueIdList = GetEpilogueIdList();
        // Invoke calls StartSlideShow by name after 2 seconds, so the slide show appears with that
        // delay.
        Invoke("StartSlideShow", 2);
    }

    public void SetVisible(bool show) => instance.SetActive(show);

    void LoadResources() => prefab = Resources.Load("WinGame/Prefab/WinGameUI") as GameObject;

    void FindComponents()
    {
        this.holder = instance.transform.Find("Holder").gameObject;
        back = holder.transform.Find("Back").gameObject;
        back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        buttonContinue = back.transform.Find("ButtonContinue").GetComponent<ButtonUI>();
        buttonContinue.SetClickMethod(ClickContinue);
        // Both exit buttons stay hidden until EndSlideShow, so the player must pass the last slide
        // to leave.
        buttonContinue.Visible(false);

        buttonMainMenu = back.transform.Find("ButtonMainMenu").GetComponent<ButtonUI>();
        buttonMainMenu.SetClickMethod(ClickMainMenu);
        buttonMainMenu.Visible(false);

        // slide show
        slideShowHolder = back.transform.Find("SlideShow").gameObject;
        // Hidden until StartSlideShow runs from the delayed Invoke.
        slideShowHolder.SetActive(false);
        slideArt = slideShowHolder.transform.Find("Art").GetComponent<Image>();
        description = slideShowHolder.transform.Find("TextBase/Text").GetComponent<TextMeshProUGUI>();

        buttonLeft = slideShowHolder.transform.Find("ButtonLeft").GetComponent<ButtonUI>();
        buttonLeft.SetClickMethod(ClickLeftArrow);

        buttonRight = slideShowHolder.transform.Find("ButtonRight").GetComponent<ButtonUI>();
        buttonRight.SetClickMethod(ClickRightArrow);

        buttonCheck = slideShowHolder.transform.Find("ButtonCheck").GetComponent<ButtonUI>();
        // The check button shares the right-arrow handler, and Refresh shows it only on the last
        // slide, where that handler ends the show.
        buttonCheck.SetClickMethod(ClickRightArrow);
    }

    void StartSlideShow()
    {
        slideShowHolder.SetActive(true);
        RefreshSlide();
    }
    void EndSlideShow()
    {
        // Swaps the slide show for the two exit buttons hidden in FindComponents.
        slideShowHolder.SetActive(false);
        buttonContinue.Visible(true);
        buttonMainMenu.Visible(true);
    }
    bool IsLeftArrowEnable()
    {
        return slideidx > 0;
    }

    /// <summary>
    /// With three slides the arrow shows on indices 0 and 1 and hides on 2, and an empty list never
    /// shows it.
    /// </summary>
    bool IsRightArrowVisible()
    {
        if (epilogueIdList.Count == 0) return false;
        return slideidx < epilogueIdList.Count - 1;
    }

    void ClickRightArrow()
    {
        // Example with three slides: from index 2 a click moves to 3, which equals Count, so the
        // show ends instead of refreshing. The clamp keeps repeated clicks from going past Count.
        slideidx++;
        if (slideidx > epilogueIdList.Count)
            slideidx = epilogueIdList.Count;

        if (slideidx == epilogueIdList.Count)
        {
            EndSlideShow();
            return;
        }

        RefreshSlide();
    }

    void ClickLeftArrow()
    {
        // Clamped at 0, so clicking left on the first slide just redraws it.
        slideidx--;
        if (slideidx < 0)
            slideidx = 0;
        RefreshSlide();
    }

    void RefreshSlide()
    {
        // Guards the index Count, which is reached when the show ends.
        if (slideidx >= epilogueIdList.Count) return;

        // The id's name, lowercased, is the art file name, and the unchanged name is the text
        // template name.
        string name = epilogueIdList[slideidx].ToString();
        Sprite sprite = Game.LoadSprite("Epilogue/Art/", name.ToLower());
        if (name.Contains("goldentheoryleviathan")) //Workaround, since the art for these events is the same but they are split to service different text.
            sprite = Game.LoadSprite("Epilogue/Art/", "goldentheoryleviathan");
        TextTemplate template = TextTemplate.FindByName(TextTemplateType.Epilogue, name);

        // On missing art, a missing template or empty text, the slide is skipped with a warning
        // and the previous slide's art and text stay on screen.
        if (!sprite)
        {
            Debug.LogWarning("Slide art does not exists: " + name.ToLower());
            return;
        }
        if (!template)
        {
            Debug.LogWarning("Slide text template does not exists: " + name);
            return;
        }

        if (template.GetText().Length < 1)
        {
            Debug.LogWarning("Slide text template empty for: " + name);
            return;
        }

        Game.UpdateSprite(slideArt, sprite);
        description.text = Game.FormatText(template.GetText(), false);
    }

    ///////////////////////
    // button functions  //
    ///////////////////////

    void ClickContinue()
    {
        Console.ClickLog("wingame.ClickContinue");

        Close();    // lets us see the caravan again when we restart
        // When we keep playing the changes are different.
        game.leader.SetAmbitionType(AmbitionType.Freeplay);
        // After Close, the mini caravan and calendar views are reopened so play continues in
        // freeplay.
        game.caravan.OpenMiniCaravanUI();
        game.caravan.OpenCalendarUI();
    }

    void ClickMainMenu()
    {
        Console.ClickLog("wingame.ClickMainMenu");

        Close();
        game.ExitToMainMenu();
    }

    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1;

        Refresh();
    }

    /// <summary>
    /// True only when this canvas's order equals BaseUI.order minus one and neither the console nor
    /// the bug report is open.
    /// </summary>
    public bool IsTop() => canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open;

    /// <summary>
    /// Runs every frame, so the arrow and check buttons follow slideidx without the click handlers
    /// updating them.
    /// </summary>
    void Refresh()
    {
        Tooltip.ActivatePage("wingame", IsTop());
        buttonLeft.Enable(IsLeftArrowEnable());
        buttonRight.Visible(IsRightArrowVisible());
        buttonCheck.Visible(!IsRightArrowVisible());
    }

    public void Close() => Kill();

    public void Kill()
    {
        if (!!tooltip) Destroy(tooltip);
        Tooltip.ActivatePage("wingame", false);

        // Undoes the step taken by GetIncrementOrder(1) in Awake.
        BaseUI.DecreaseOrder(1);  // reset ordering
        Destroy(instance);
        // Destroy is deferred to the end of the frame, so the caravan calls below still run.
        Destroy(this);

        game.caravan.InvalidateUI(); // allow normal ESC
        game.caravan.winGameUI = null;
    }

}
