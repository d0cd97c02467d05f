/*
 * Runs the scrolling parchment window that shows a game event's text log and its choice buttons.
 * Awake instantiates several separate root prefabs (backdrop frame, main event canvas, and the
 * portrait, NPC and hero holders) and gives them consecutive sorting orders from a reserved block.
 * Each step goes through SelectStep, which builds one button per choice and decorates it with
 * dependency, action and test icons whose tooltips are registered on the "event" tooltip page.
 * Every frame, Update eases scrollY toward scrollTarget and moves the text, paper tiles and
 * barrels to match; it also handles escape, clicks on text links and wheel or key scrolling.
 * UpdateScrollTarget and UpdateChoiceButtonPositions share currentButtonsHeight to bound
 * scrolling, and Kill destroys every instantiated root and releases the sorting slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus.UI;

/*
 * @brief Events-only UI
 * 
 * @see LeaderDialogUI for character events
 */

public class EventUI : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances and never assigned here, so it must be set before Update,
    /// OpenHeroSelectUI, Kill or SelectStep run.
    /// </summary>
    [NonSerialized] public static Game game;
    public GameEvent gameEvent;
    public static int choiceIndent = 120;
    public HeroSelectUI heroSelectUI;
    /// <summary>
    /// When true, ScrollSmoothMove keeps its velocity in scrollVelocity between frames and caps
    /// easing speed at scrollKeySpdMultiplier units per second.
    /// </summary>
    public static bool LimitScrollSpeed = false;
    /// <summary>
    /// Awake copies this static into isTaskInstance, so it must be set before the component is
    /// added. Show reads the static directly when it decides whether the backdrop frame appears.
    /// </summary>
    public static bool IsTask = false;
    /// <summary>
    /// Besides its name, this value is the 50 percent boundary between the "Lower" and
    /// "Significantly lower" bands in GetEvaluatePrice.
    /// </summary>
    const int maxPages = 50;
    /// <summary>
    /// Wheel input is scaled by this, the player's event scroll speed and canvas.scaleFactor: one
    /// wheel notch at speed 1 and scale 1 scrolls 1000 units.
    /// </summary>
    const float scrollWheelSpdMultiplier = 1000f;
    const float scrollKeySpdMultiplier = 200f;
    const float scrollOverflowRate = 0f;
    /// <summary>
    /// scrollY is the offset currently drawn, scrollTarget is where easing is heading,
    /// lastUpdateScrollTarget is the last target set by UpdateScrollTarget(true), and
    /// scrollTargetMax is the clamp used by ScrollBy, BottomButton and ScrollToBottom.
    /// </summary>
    float scrollY = 0, scrollTarget = 0, lastUpdateScrollTarget = 0, scrollTargetMax = 0;
    public Canvas canvas;
    public GameObject instance;
    /// <summary>
    /// Each pair holds two copies of a texture tiled vertically. ScrollSmoothMove wraps the offset
    /// with a modulo so the pair loops without a seam.
    /// </summary>
    RectTransform backgroundScrollRect1, backgroundScrollRect2;
    RectTransform barrelTopRect1, barrelTopRect2;
    RectTransform barrelBottomRect1, barrelBottomRect2;
    TextMeshProUGUI eventText;
    TextMeshProUGUI debugTitle;
    Button bottomButton, topButton;
    RectTransform textRectTransform;
    /// <summary>
    /// Captured once in Awake before UpdateScrollTarget enlarges the rect. textOrigSize.y is the
    /// visible page height used for paging and for the scroll bounds.
    /// </summary>
    Vector2 textOrigPos;
    Vector2 textOrigSize;
    /// <summary>
    /// Holds the icons for every choice of the current step. The Get*Icons helpers return [start,
    /// end) ranges into this list, and SelectStep clears it at each new step.
    /// </summary>
    List<ChoiceIcon> choiceIcons = new List<ChoiceIcon>();
    /// <summary>
    /// Only ever incremented, so tooltip link ids such as "deplink_7" or "actlink_8" stay unique
    /// for this window across steps and icon kinds.
    /// </summary>
    int choicelinkidx = -1;
    public GameObject eventBackFrame = null;
    /// <summary>
    /// Non-null only while the full-screen background is open; IsFullBackground depends on this.
    /// </summary>
    public GameObject eventBackFull = null;
    GameObject portraitHolder = null, npcHolder = null, heroHolder = null;
    public Sprite backgroundAsset = null;
    /// <summary>
    /// Static, so the enhancement flags are shared between windows. They are set by the button
    /// click handler or SelectEnhance1/2 and cleared by PrepareNewEvent and ResetEnhance.
    /// </summary>
    static bool useEnhance1 = false;
    static bool useEnhance2 = false;
    /// <summary>
    /// Frame in which the full background was last closed. ShowFullBackground refuses to reopen it
    /// in that same frame.
    /// </summary>
    int hideFrame;
    Tooltip tooltip;
    public int numCanvas = 10; // this is necessary so bottom UI element of dialog menu doesn't block the text
    /// <summary>
    /// First sorting slot of the reserved block: backdrop at baseorder, main canvas at +1, holders
    /// at +2, and the full background at +2 or +3 depending on who sets it.
    /// </summary>
    int baseorder;
    bool visible = false;
    List<EventChoiceButton> currentChoiceButtons = new List<EventChoiceButton>();
    /// <summary>
    /// Maps a choice's 1-based position in step.choices to its button. Choices whose button
    /// creation returned null have no entry, so the keys can have gaps.
    /// </summary>
    private Dictionary<int, EventChoiceButton> originalChoiceIndices = new Dictionary<int, EventChoiceButton>();
    /// <summary>
    /// -1 is the sentinel for "no end step recorded yet". AddEndStep sets a real value and
    /// PrepareNewEvent resets it.
    /// </summary>
    float lastChoiceScrollTarget = -1.0f;
    bool isTaskInstance;
    float scrollVelocity;

    void Awake()
    {
        // The task/non-task decision is frozen here. Changing IsTask later only affects Show's
        // backdrop check, not which prefab was loaded.
        isTaskInstance = IsTask;
        // Reserves numCanvas sorting slots. Kill gives them back through BaseUI.DecreaseOrder.
        baseorder = BaseUI.GetIncrementOrder(numCanvas);

        eventBackFull = null;
        // These prefabs are instantiated as separate roots, not children of this GameObject. That
        // is why Show toggles each one and Kill destroys each one by hand.
        eventBackFrame = Instantiate(Resources.Load("Event/Prefab/BackFrame")) as GameObject;
        portraitHolder = Instantiate(Resources.Load("Event/Prefab/PortraitHolder")) as GameObject;
        npcHolder = Instantiate(Resources.Load("Event/Prefab/NPCHolder")) as GameObject;
        heroHolder = Instantiate(Resources.Load("Event/Prefab/HeroHolder")) as GameObject;

        if (isTaskInstance)
        {
            // Task events use a different main prefab and never show the backdrop frame.
            instance = Instantiate(Resources.Load("Event/Prefab/EventUI-FactionTask")) as GameObject;
            eventBackFrame.SetActive(false);
        }
        else
        {
            instance = Instantiate(Resources.Load("Event/Prefab/EventUI")) as GameObject;
        }

        // Keeps the window invisible until the first Update sets alpha back to 1.
        instance.GetComponent<CanvasGroup>().alpha = 0;

        // The backdrop frame's button opens the full-screen view of the current background.
        eventBackFrame.transform.Find("Holder/Button").GetComponent<Button>().onClick.AddListener(delegate () { ShowFullBackground(true); } );
        // The debug title stays hidden unless Start finds a test build.
        debugTitle = instance.transform.Find("TopMask/DebugTitle").GetComponent<TextMeshProUGUI>();
        debugTitle.gameObject.SetActive(false);

        topButton = instance.transform.Find("TopMask/Button").GetComponent<Button>();
        topButton.onClick.AddListener(delegate () { TopButton(); });
        bottomButton = instance.transform.Find("BottomMask/Button").GetComponent<Button>();
        bottomButton.onClick.AddListener(delegate () { BottomButton(); });

        canvas = instance.GetComponent<Canvas>();
        // Backdrop, text canvas and holders are layered in this order. Holders share one slot
        // above the text canvas.
        eventBackFrame.GetComponent<Canvas>().sortingOrder = baseorder;
        canvas.sortingOrder = baseorder + 1;
        portraitHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;
        npcHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;
        heroHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;

        // These Find paths must match the prefab hierarchy. A renamed child makes Find return null
        // and the GetComponent call throw.
        GameObject textobj = instance.transform.Find("PaperMask/Text").gameObject;
        backgroundScrollRect1 = instance.transform.Find("PaperMask/Paper1").GetComponent<RectTransform>();
        backgroundScrollRect2 = instance.transform.Find("PaperMask/Paper2").GetComponent<RectTransform>();
        barrelTopRect1 = instance.transform.Find("TopMask/Barrel1").GetComponent<RectTransform>();
        barrelTopRect2 = instance.transform.Find("TopMask/Barrel2").GetComponent<RectTransform>();
        barrelBottomRect1 = instance.transform.Find("BottomMask/Barrel1").GetComponent<RectTransform>();
        barrelBottomRect2 = instance.transform.Find("BottomMask/Barrel2").GetComponent<RectTransform>();

        heroSelectUI = instance.transform.Find("PaperMask/HeroSelectUI").GetComponent<HeroSelectUI>();
        // The hero picker gets the hero holder's canvas so it can work with the hero portrait
        // layer.
        if (heroSelectUI) heroSelectUI.heroHolderCanvas = heroHolder.GetComponent<Canvas>();

        // With a 0.5 threshold, clicks on barrel pixels whose alpha is below one half fall through
        // to what lies beneath.
        instance.transform.Find("TopBarrelHolder").GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        instance.transform.Find("BottomBarrelHolder").GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        eventText = textobj.GetComponent<TextMeshProUGUI>();
        textRectTransform = textobj.GetComponent<RectTransform>();
        textOrigPos = textRectTransform.anchoredPosition;
        // Original width and height of the text rect, taken before any resizing.
        textOrigSize = new Vector2(textRectTransform.rect.width, textRectTransform.rect.height);
        scrollY = 0;
        scrollTarget = 0;
        scrollTargetMax = 0;

        // The tooltip scans eventText for link tags. SelectStep and AddEndButton re-register
        // eventText after clearing the source list.
        tooltip = this.gameObject.AddComponent<Tooltip>();
        tooltip.AddSourceText(eventText);
    }

    void Start()
    {
        // gameEvent must already be assigned by Start, because the test title reads its name.
        if (Game.IsTest())
        {
            debugTitle.text = gameEvent.GetName();
            debugTitle.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Portrait slots are children named "0", "1" and so on, up to 16. The loop stops at the first
    /// missing name, and slots past the list's end are hidden with their sprite cleared. For
    /// example, 3 characters and 5 slots show slots 0 to 2 and hide 3 and 4; a null list hides
    /// every slot.
    /// </summary>
    public void UpdatePortraitHolder(List<Character> characters = null)
    {
        GameObject holder = portraitHolder.transform.Find("Holder").gameObject;

        for (int i = 0; i < 16; i++)
        {
            Transform child = holder.transform.Find(i.ToString());
            if (!child) break;
            GameObject go = child.gameObject;

            Image image = go.transform.Find("Mask/Image").GetComponent<Image>();
            Character character = (characters != null && i < characters.Count) ? characters[i] : null;
            if (character != null)
            {
                // Portraits are refreshed before GetIcon so the icon reflects the character's
                // current portrait.
                character.UpdatePortraits();
                go.SetActive(true);
                Sprite s = character.GetIcon();
                Game.UpdateSprite(image, s);
            }
            else
            {
                go.SetActive(false);
                Game.UpdateSprite(image, (Sprite)null);
            }
        }
    }

    /// <summary>
    /// Same slot scheme as UpdatePortraitHolder, but it takes the icon from each GameCharacter's
    /// underlying character.
    /// </summary>
    public void UpdateHeroHolder(List<GameCharacter> characters = null)
    {
        GameObject holder = heroHolder.transform.Find("Holder").gameObject;

        for (int i = 0; i < 16; i++)
        {
            Transform child = holder.transform.Find(i.ToString());
            if (!child) break;
            GameObject go = child.gameObject;

            Image image = go.transform.Find("Mask/Image").GetComponent<Image>();
            GameCharacter character = (characters != null && i < characters.Count) ? characters[i] : null;
            if (character != null)
            {
                go.SetActive(true);
                Sprite s = character.character.GetIcon();
                Game.UpdateSprite(image, s);
            }
            else
            {
                go.SetActive(false);
                Game.UpdateSprite(image, (Sprite)null);
            }
        }
    }

    /// <summary>
    /// Same slot scheme, but each NPC icon is loaded by lowercased name from "NPC/Icons/".
    /// </summary>
    public void UpdateNPCHolder(List<string> npcs = null)
    {
        GameObject holder = npcHolder.transform.Find("Holder").gameObject;

        for (int i = 0; i < 16; i++)
        {
            Transform child = holder.transform.Find(i.ToString());
            if (!child) break;
            GameObject go = child.gameObject;

            Image image = go.transform.Find("Mask/Image").GetComponent<Image>();
            string npc = (npcs != null && i < npcs.Count) ? npcs[i] : null;
            if (npc != null)
            {
                go.SetActive(true);
                Sprite s = Game.LoadSprite("NPC/Icons/", npc.ToLower(), true);
                Game.UpdateSprite(image, s, true);
            }
            else
            {
                go.SetActive(false);
                Game.UpdateSprite(image, (Sprite)null);
            }
        }
    }

    /// <summary>
    /// A step's own background wins; if the step is absent or has none, the event's background is
    /// used. backgroundAsset is also what ShowFullBackground displays.
    /// </summary>
    public void UpdateBackground(EventStep step = null)
    {
		backgroundAsset = (step) ? step.GetBackground() : null;
		if (!backgroundAsset) backgroundAsset = gameEvent.GetBackground();

		// The image object and its Animator are cached in BG_* fields because Update drives the
		// panning animation from them every frame.
		BG_imageGO = eventBackFrame.transform.Find("Holder/ImageMask/Image").gameObject;
		BG_image = BG_imageGO.GetComponent<Image>();
		// Compared before the assignment, so the animator is only reset to "default" when the
		// sprite actually changes.
		bool update = BG_image.sprite != backgroundAsset;
		BG_image.sprite = backgroundAsset;

		if (BG_imageGO != null)
		{
			BG_imageAnimator = BG_imageGO.GetComponent<Animator>();

			if (BG_imageAnimator != null)
			{
				if (update) BG_imageAnimator.SetTrigger("default");
			}
		}
    }

    /// <summary>
    /// Takes a fresh block of sorting slots and restacks every layer on top of it. Show calls this
    /// when simulateOrder is set.
    /// </summary>
    void BringToFront()
    {
        baseorder = BaseUI.GetIncrementOrder(numCanvas);
        eventBackFrame.GetComponent<Canvas>().sortingOrder = baseorder;
        canvas.sortingOrder = baseorder + 1;
        if (portraitHolder) portraitHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;
        if (npcHolder) npcHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;
        if (heroHolder) heroHolder.GetComponent<Canvas>().sortingOrder = baseorder + 2;
        // The full background sits above the holders at +3 here.
        if (eventBackFull) eventBackFull.GetComponent<Canvas>().sortingOrder = baseorder + 3;
    }

	private GameObject BG_imageGO;
	private Image BG_image;
	private Animator BG_imageAnimator;

    public bool IsVisible() { return visible; }

    /// <summary>
    /// With simulateOrder, showing takes new top sorting slots and hiding releases them, so the two
    /// calls must be paired.
    /// </summary>
    public void Show(bool show, bool simulateOrder = false)
    {
        visible = show;

        if (simulateOrder) {
            if (show) BringToFront();
            else BaseUI.DecreaseOrder(numCanvas);
        }
        if (instance)
        {
            // Button positions are recomputed after activation so layout uses active objects.
            instance.SetActive(show);
            UpdateChoiceButtonPositions();
        }
        // Task windows never show the backdrop frame, even while visible.
        if (eventBackFrame) eventBackFrame.SetActive(show && !IsTask);
        if (portraitHolder) portraitHolder.SetActive(show);
        if(npcHolder) npcHolder.SetActive(show);
        if (heroHolder) heroHolder.SetActive(show);
        if (eventBackFull) eventBackFull.SetActive(show);
    }

    /// <summary>
    /// While true, Update ignores wheel and key scrolling.
    /// </summary>
    bool heroSelectUIOpen = false;
    /// <summary>
    /// Hides the event text while the picker is open. The wrapper callback restores the text and
    /// clears heroSelectUIOpen before passing the picked index to choiceCallback.
    /// </summary>
    public void OpenHeroSelectUI(HeroSelect heroSelect = null, Func<int, bool> choiceCallback = null, int choiceIdx = 0)
    {
        heroSelectUIOpen = true;
        game.caravan.InvalidateUI();
        eventText.gameObject.SetActive(false);

        Func<int, bool> cb = delegate (int arg)
        {
            heroSelectUIOpen = false;
            eventText.gameObject.SetActive(true);
            return choiceCallback(arg);
        };

        this.heroSelectUI.gameObject.SetActive(true);
        heroSelectUI.Initialize(heroSelect, cb, choiceIdx);
    }

    /// <summary>
    /// With checktop, the close is skipped unless the picker reports itself as top. withCallback is
    /// passed to the picker's Kill.
    /// </summary>
    public void CloseHeroSelectUI(bool withCallback = true, bool checktop = false)
    {
        if (heroSelectUI)
        {
            if (checktop && !heroSelectUI.IsTop()) return;
            heroSelectUI.Kill(withCallback);
            game.caravan.InvalidateUI();
            heroSelectUIOpen = false;
        }
    }

    /// <summary>
    /// Teardown order: clear and remove the tooltip, deactivate the "event" tooltip page, release
    /// the sorting slots, destroy each separately instantiated root and null its field, then
    /// destroy this GameObject. Finally it refreshes the caravan UI and clicks the current node
    /// again. Unity's Destroy takes effect at the end of the frame, so the later game calls still
    /// run.
    /// </summary>
    public void Kill()
    {
        if (tooltip)
        {
            tooltip.ClearSourceTextList();
            Destroy(tooltip);
        }
        Tooltip.ActivatePage("event", false);
        BaseUI.DecreaseOrder(numCanvas);

        if (instance)
        {
            Destroy(instance);
            instance = null;
        }

        if (eventBackFrame)
        {
            Destroy(eventBackFrame);
            eventBackFrame = null;
        }

        if (portraitHolder)
        {
            Destroy(portraitHolder);
            portraitHolder = null;
        }

        if (npcHolder)
        {
            Destroy(npcHolder);
            npcHolder = null;
        }

        if (heroHolder)
        {
            Destroy(heroHolder);
            heroHolder = null;
        }

        if (eventBackFull)
        {
            Destroy(eventBackFull);
            eventBackFull = null;
        }

        Destroy(this.gameObject);
        game.caravan.InvalidateUI();
        if (game.caravan.curNode) game.caravan.curNode.Click();
    }

    /// <summary>
    /// True only while the full-screen background exists.
    /// </summary>
    public bool IsFullBackground()
    {
        return eventBackFull != null;
    }

    /// <summary>
    /// Per frame: force visibility, enable the "event" tooltip page only when top, then animate
    /// scrolling. Easing and background panning keep running even when input is blocked.
    /// </summary>
    void Update()
    {
        // Undoes the alpha 0 set in Awake, so the window first appears on its first Update.
        instance.GetComponent<CanvasGroup>().alpha = 1;
        Tooltip.ActivatePage("event", IsTop());

        ScrollSmoothMove();

        // Every step from here on is input handling, skipped while the event disables input or
        // another UI is above this one.
        if (!gameEvent.IsInputEnabled() || !IsTop()) return;
        if (Game.IsEscapeSafe(true, true))
        {
            // Escape first closes the full background. Otherwise it ends the event in test builds
            // or opens the main menu.
            if (IsFullBackground()) ShowFullBackground(false);
            else
            {
                if (Game.IsTest()) { gameEvent.End(true); return; }
                game.caravan.OpenMainMenuUI(false, true);
            }
        }
        // Rewrites the text from the event log every input frame, so new log lines appear without
        // an explicit refresh.
        UpdateEventText();
        // ClickOnEventText runs only when the pointer is over this window and no full background
        // is open. When it returns false, the rest of the frame, including scrolling, is skipped.
        if (Input.GetMouseButtonDown(0))
        {
            //mouse is over event UI but no event was clicked so click on event text
            if (game.IsMouseOverUI(instance) && !eventBackFull && !ClickOnEventText()) return;
        }
        //Mouse scrolled
        int scroll = Game.GetMouseScroll();
        // Scroll deltas are multiplied by canvas.scaleFactor so one notch or key press covers the
        // same on-screen distance at any UI scale. A key press at speed 1 and scale 1 adds 200
        // units per frame while held.
        if (!heroSelectUIOpen)
        {
            if (scroll != 0) ScrollBy(scroll * game.GetEventScrollSpeed() * scrollWheelSpdMultiplier  * canvas.scaleFactor);
            if (Game.GetKeySafe(KeyType.EventScrollDown, true)) ScrollBy(game.GetEventScrollSpeed() * scrollKeySpdMultiplier * canvas.scaleFactor);
            if (Game.GetKeySafe(KeyType.EventScrollUp, true)) ScrollBy(-game.GetEventScrollSpeed() * scrollKeySpdMultiplier * canvas.scaleFactor);
        }

		// For camera settings 1 and 3, a new pan trigger is picked at random whenever the base
		// layer is back in the "default" state. Any other setting keeps re-triggering "default".
		if (game.settings.pubSettings.eventIllustrationCamera == 1 || game.settings.pubSettings.eventIllustrationCamera == 3)
		{
			if (BG_imageAnimator != null)
			{
				if (BG_imageAnimator.GetCurrentAnimatorStateInfo(0).IsName("default"))
				{
					// The int overload of Random.Range excludes its upper bound, so this yields 0,
					// 1 or 2.
					switch (UnityEngine.Random.Range(0, 3))
					{
						case 0:
							BG_imageAnimator.SetTrigger("pan_1");
							break;

						case 1:
							BG_imageAnimator.SetTrigger("pan_2");
							break;

						case 2:
							BG_imageAnimator.SetTrigger("pan_3");
							break;

						default:
							BG_imageAnimator.SetTrigger("pan_1");
							break;
					}
				}
			}
		}
		else
		{
			if (BG_imageAnimator != null) BG_imageAnimator.SetTrigger("default");
		}
	}

    /// <summary>
    /// In page mode this moves up one visible page, clamped at 0; for example, a target of 1500
    /// with a 600-unit page becomes 900. Otherwise it goes to the last recorded end step, or to the
    /// top when none is recorded.
    /// </summary>
    void TopButton() // "zoom out" to previous choice/start of event.
    {
        if (!IsTop()) return;
        Console.ClickLog("event.ScrollTop");
        if (game.settings.pubSettings.eventScrollPages)
        {
            scrollTarget = Mathf.Max(0, scrollTarget - textOrigSize.y);
            return;
        }

        if (lastChoiceScrollTarget == -1.0f)
        {
            ScrollToTop();
            return;
        }

        ScrollToLastStep();
    }

    /// <summary>
    /// In page mode this moves down one page, clamped at scrollTargetMax; otherwise it jumps
    /// straight to the bottom.
    /// </summary>
    void BottomButton()
    {
        if (!IsTop()) return;
        Console.ClickLog("event.ScrollBottom");
        if (game.settings.pubSettings.eventScrollPages)
        {
            scrollTarget = Mathf.Min(scrollTargetMax, scrollTarget + textOrigSize.y);
            return;
        }

        ScrollToBottom();
    }

    /// <summary>
    /// Closing records the frame and shows the holders again. Opening needs the window to be top, a
    /// different frame from the last close, and a background sprite. The full view is created at
    /// baseorder+2, and the holders at the same order are hidden while it is open.
    /// </summary>
    void ShowFullBackground(bool show)
    {
        if (show && !IsTop()) return;
        if (!show)
        {
            hideFrame = Time.frameCount;
            Destroy(eventBackFull);
            eventBackFull = null;
            if (portraitHolder) portraitHolder.SetActive(true);
            if (npcHolder) npcHolder.SetActive(true);
            if (heroHolder) heroHolder.SetActive(true);
            return;
        }

        // Stops a click that closes the full view from reopening it in the same frame.
        if(hideFrame == Time.frameCount) return;
        if (!backgroundAsset) return;
        eventBackFull = Instantiate(Resources.Load("Event/Prefab/BackFullFrame")) as GameObject;
        eventBackFull.GetComponent<Canvas>().sortingOrder = baseorder + 2;


        eventBackFull.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate () { ShowFullBackground(false); });
        GameObject image = eventBackFull.transform.Find("Image").gameObject;
        image.GetComponent<Image>().sprite = backgroundAsset;

        if (portraitHolder) { portraitHolder.SetActive(false); }
        if (npcHolder) { npcHolder.SetActive(false); }
        if(heroHolder) { heroHolder.SetActive(false); }
    }

    /// <summary>
    /// Replaces the whole text with the event's log; nothing is appended incrementally.
    /// </summary>
    void UpdateEventText()
    {
        eventText.text = gameEvent.GetTextLog();
    }

    /// <summary>
    /// Refreshes the text and stretches the text rect to 50 page heights so a long log fits. The
    /// target is the text's preferred height minus yoffset. The maximum is that height plus
    /// whatever part of the button stack exceeds one page: text 2000, buttons 800 and page 600 give
    /// a maximum of 2200. The maximum is raised if the target already lies beyond it.
    /// </summary>
    public void UpdateScrollTarget(bool updateScroll = false, float yoffset = 0)
    {
        UpdateEventText();
        textRectTransform.sizeDelta = new Vector2(textRectTransform.rect.width, 50*textOrigSize.y);
        float targetY = eventText.preferredHeight - yoffset;
        // Only when updateScroll is set does the view jump, and this position becomes the
        // reference for IsLastStepScroll.
        if (updateScroll) { scrollTarget = targetY; lastUpdateScrollTarget = targetY; }
        scrollTargetMax = eventText.preferredHeight + Mathf.Max(0, currentButtonsHeight - textOrigSize.y);
        if (scrollTargetMax < scrollTarget) scrollTargetMax = scrollTarget;
    }

    public float GetTextHeight() {
        return eventText.preferredHeight;
    }

    /// <summary>
    /// Wheel and key scrolling are ignored while the pointer is over the game log. The result is
    /// clamped to [0, scrollTargetMax].
    /// </summary>
    void ScrollBy(float value) {
        if (GameLogUI.instance && game.IsMouseOverUI(GameLogUI.instance.canvas.gameObject)) return;
        scrollTarget += value;
        if (scrollTarget < 0) scrollTarget = 0;
        if (scrollTarget > scrollTargetMax) scrollTarget = scrollTargetMax;
    }
    
    void ScrollToTop() { scrollTarget = 0; }
    /// <summary>
    /// Does nothing while the -1 sentinel is in place.
    /// </summary>
    public void ScrollToLastStep() { 
		if (lastChoiceScrollTarget != -1.0f) scrollTarget = lastChoiceScrollTarget; 
	}
    private void ScrollToBottom() { scrollTarget = scrollTargetMax; }
    /// <summary>
    /// True for any target less than 1 unit past lastUpdateScrollTarget, including positions above
    /// it. The top button is hidden in those cases.
    /// </summary>
    bool IsLastStepScroll() { return scrollTarget - lastUpdateScrollTarget < 1.0f; }
    bool IsTopScroll() { return scrollTarget < 1.0f; }
    /// <summary>
    /// True when less than 1 unit of text plus buttons remains below the visible page. With text
    /// 2000, buttons 400 and page 600, the button hides once the target passes 1799.
    /// </summary>
    bool IsBottomScroll() { return (eventText.preferredHeight + currentButtonsHeight - textOrigSize.y - scrollTarget < 1); }

    /// <summary>
    /// Moves the displayed offset toward the target, then places text, paper and barrels from it
    /// and sets the top and bottom button visibility.
    /// </summary>
    void ScrollSmoothMove()
    {
        // In the unlimited mode this local starts at zero each call, so SmoothDamp carries no
        // momentum between frames. The limited mode keeps scrollVelocity and caps speed at 200
        // units per second.
        float velocity = 0f;
        if (Game.IsEaseScrollEnabled()) {
            if (LimitScrollSpeed) scrollY = Mathf.SmoothDamp(scrollY, scrollTarget, ref scrollVelocity, game.GetEaseSpeedInverse(), scrollKeySpdMultiplier);
            else scrollY = Mathf.SmoothDamp(scrollY, scrollTarget, ref velocity, game.GetEaseSpeedInverse());
		}
        else scrollY = scrollTarget;

        // Positive scrollY lifts the text, so larger targets show later parts of the log.
        textRectTransform.anchoredPosition = new Vector2(textRectTransform.anchoredPosition.x, textOrigPos.y + scrollY);
        float paperScrollY = scrollY;
        const float finalOffset = 0;
        // Wraps the paper offset into one tile height and places the two tiles one and two heights
        // below it. With a tile height of 1000 and scrollY 2300, the offset is 300 and the tiles
        // sit at -700 and -1700.
        paperScrollY %= backgroundScrollRect1.sizeDelta.y; // Scroll background
		backgroundScrollRect1.anchoredPosition = new Vector2(backgroundScrollRect1.anchoredPosition.x, paperScrollY - backgroundScrollRect1.sizeDelta.y);
        backgroundScrollRect2.anchoredPosition = new Vector2(backgroundScrollRect2.anchoredPosition.x, paperScrollY - 2 * backgroundScrollRect1.sizeDelta.y);

        // Barrels move at 80 percent of the text speed and in the opposite direction, then wrap
        // the same way using their own tile height.
        float barrelY = scrollY * 0.8f;
        barrelY %= barrelTopRect1.sizeDelta.y; //Scroll barrels
        barrelTopRect1.anchoredPosition =    new Vector2(barrelTopRect1.anchoredPosition.x,    -barrelY - finalOffset);
        barrelTopRect2.anchoredPosition =    new Vector2(barrelTopRect2.anchoredPosition.x,    -barrelY - barrelTopRect1.sizeDelta.y - finalOffset);
        barrelBottomRect1.anchoredPosition = new Vector2(barrelBottomRect1.anchoredPosition.x, -barrelY - finalOffset);
        barrelBottomRect2.anchoredPosition = new Vector2(barrelBottomRect2.anchoredPosition.x, -barrelY - barrelBottomRect1.sizeDelta.y - finalOffset);

        // Outside page mode, the arrows hide once there is nothing further in their direction; in
        // page mode both stay visible.
        if (!game.settings.pubSettings.eventScrollPages)
        {
            topButton.gameObject.SetActive(!IsLastStepScroll());
            bottomButton.gameObject.SetActive(!IsBottomScroll());
        }
        else
        {
            topButton.gameObject.SetActive(true);
            bottomButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// During the prologue tutorial, opening a codex entry also enables event choices and shows the
    /// map codex.
    /// </summary>
    void ClickOnCodex(CodexEntry codex)
    {
        if (Game.IsPrologueTutorial())
        {
            Tutorial.status.eventChoicesEnabled = true;
            game.map.ShowMapCodex(true);
        }

        Console.ClickLog("event.OpenCodex " + codex.GetName());
        game.sound.ClickSfx();
        game.caravan.OpenCodex(codex);
    }

    //returns true if event window should be refreshed, false if game UI changed eg opened codex
    bool ClickOnEventText()
    {
        // Prefers the plain hover link and falls back to the extended hover check. Links have the
        // form kind_id_extra, split on underscores.
        string hoverLink = RichText.GetHoverLink(eventText);
        string hover2 = RichText.GetHoverLinkExtend(eventText);
        string hover = (hoverLink.Length > 0) ? hoverLink : hover2;
        if (hover == "endevent")
        {
            Console.ClickLog("event.End");
            game.sound.ClickSfx();
            gameEvent.End();
        }
        else
        {
            string[] step = hover.Split('_');
            string stepstr = (step.Length >= 1) ? step[0] : "";
            string stepidx = (step.Length >= 2) ? step[1] : "";
            string choice = (step.Length >= 3) ? step[2] : "";
            // For "choice_12_2", step 12 and choice 2 are parsed. The choice is selected only if
            // step 12 is current. A failed SelectChoice is the only case that returns false.
            if (stepstr == "choice")
            {
                int curStepid, buttonidx;
                if (int.TryParse(stepidx, out curStepid))
                {
                    if (int.TryParse(choice, out buttonidx))
                    {
                        if (gameEvent.curStep && gameEvent.curStep.GetId() == curStepid && !gameEvent.curStep.SelectChoice(buttonidx)) { return false; }
                    }
                }
            }
            else if (stepstr == "codex")
            {
                // The second field is the codex UID; an unknown UID is ignored.
                CodexEntry codex = Vagrus.Data.AirTableItem<CodexEntry>.FindByUID(stepidx);
                if (codex) ClickOnCodex(codex);
            }
            else if(stepstr == "event" && Game.IsTest())
            {
                // In test builds, "event" and "step" links open the external editor page for this
                // event or step.
                Application.OpenURL("https://editor.example/editor/?eventuid=" + gameEvent.ID);
			}
            else if (stepstr == "step" && Game.IsTest())
            {
                Application.OpenURL("https://editor.example/editor/?eventuid=" + gameEvent.ID + "&stepuid=" + stepidx);
			}
        }
        return true;
    }

	// choice action functions
	private void GetActionIcons(EventStep step, EventChoice choice, out int start, out int end)
    {
        start = 0;
        end = 0;

        if (choice.next.exists)
        {
            GetChoiceActionIcons(step, choice.next, out start, out end);
            return;
        }
        if (choice.success.exists)
        {
            GetChoiceActionIcons(step, choice.success, out start, out end);
            return;
        }
        if (choice.fail.exists)
        {
            GetChoiceActionIcons(step, choice.fail, out start, out end);
            return;
        }
        if (choice.end.exists)
        {
            GetChoiceActionIcons(step, choice.end, out start, out end);
            return;
        }
        if (choice.auto.exists) GetChoiceActionIcons(step, choice.auto, out start, out end);
    }
    /// <summary>
    /// Appends a "after N day(s)" line only for positive delays.
    /// </summary>
    public static void FormatTooltipAfterDays(ref string row, int afterdays)
    {
        if (afterdays > 0) row += "\nafter " + String.Plural(afterdays, "day", "s");
    }
    /// <summary>
    /// Experienced evaluators (perk sum 6 or more, or max 3 or more) see the exact percentage.
    /// Others see a band: 150 and above, 110 to 149, 90 to 109, 50 to 89, below 50. A discount of
    /// 120 reads "Higher than the local price".
    /// </summary>
    public static void GetEvaluatePrice(int discount, int evaluatesum, int evaluatemax, out string assessment)
    {
        assessment = "";
        if (evaluatesum >= 6 || evaluatemax >= 3)
        {
            assessment = discount.ToString() + "% of the local price";
            return;
        }
        if (discount >= 150) { assessment = "Significantly higher than the local price"; return; }
        if (discount >= 110 && discount < 150) { assessment = "Higher than the local price"; return; }
        if (discount >= 90 && discount < 110) { assessment = "Close to the local price"; return; }
        if (discount >= maxPages && discount < 90) { assessment = "Lower than the local price"; return; }
        if(discount < maxPages) assessment = "Significantly lower than the local price";
    }
    /// <summary>
    /// Adds an icon only for visible market actions with a price mode, a property and a matching
    /// Crew. Each icon gets a Buy or Sell tooltip filled from the market block. Icons are appended
    /// to choiceIcons, and the new range is returned.
    /// </summary>
    private void GetChoiceActionIcons(EventStep step, ChoiceAction action, out int start, out int end)
    {
        start = choiceIcons.Count;
        int evaluatesum;
        int evaluatemax;
        game.caravan.GetEvaluatePerkSumMax(out evaluatesum, out evaluatemax);
        foreach (PropertyAction s in action.properties) {
			if(s.marketBlock != null)
			{
				if (s.marketBlock.mode != PriceMode.None)
				{
					if (s.property)
					{
						if (!s.hide || Game.IsTest())
						{
							// check if player has item
							Crew thecrew = Crew.FindByProperty(s.property.prop);
							if (thecrew)
							{
								choicelinkidx++;
								// A positive qty is a purchase and a negative one a sale; the
								// displayed amount is its absolute value.
								string row = Tooltip.GetDescription((s.marketBlock.qty > 0) ? "BuyAction" : "SellAction");
								int unitprice = thecrew.GetMarketPrice(s.marketBlock);
								int amount = Mathf.Abs(s.marketBlock.qty);
								int discount = s.marketBlock.priceRate;
								string assessment = "Not experienced enough to judge these prices";
								// Below perk max 2 and sum 4, the player only sees the "not
								// experienced" text instead of a price assessment.
								if (evaluatemax >= 2 || evaluatesum >= 4)
								{
									string asstmp;
									GetEvaluatePrice(discount, evaluatesum, evaluatemax, out asstmp);
									assessment = asstmp;
								}

								String.Replace(ref row, "%qty%", amount);
								String.Replace(ref row, "%name%", s.property.GetTitle(false));
								String.Replace(ref row, "%stack%", "");
								String.Replace(ref row, "%money%", game.caravan.FormatMoney(unitprice, true, true, 3, ""));
								String.Replace(ref row, "%actqty%", game.caravan.GetProperty(s.property.prop, true));
								String.Replace(ref row, "%guestimate%", assessment);
								String.Replace(ref row, "%cargospace%", "");
                                FormatTooltipAfterDays(ref row, s.afterdays);
                                ChoiceIcon icon = new ChoiceIcon(EventSprite.CrewIcon, "actlink_" + choicelinkidx, false);
								choiceIcons.Add(icon);
								tooltip.AddLink("event", icon.linkid, row);
                            }
						}
					}
				}
			}
		}
        end = choiceIcons.Count;
    }
    /// <summary>Updates start, end to [start, end) range in of the set choiceIcons.</summary>
    private void GetDependencyIcons(EventStep step, EventChoice choice, int choiceidx, out int start, out int end)
    {
        start = choiceIcons.Count;

        // Show and check dependencies
        DependencyBlock block = choice.dependency.AddDependencyBlock(choice.GetAutoDependencyBlock());
        // The trigger limit and day frequency are read once and used by the two test icons at the
        // end.
        int max = block.GetMaxTrigger();
        int dayfreq = block.GetDayFreq();
        int successcount = 0;
        bool normal = false, pool = false, success = false;
        //Event dependency
        foreach (EventDependency e in block.events)
        {
            pool = true;
            normal = false;
            success = gameEvent.EventDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("EventDependency" + ((e.logic_not) ? "NOT" : ""));
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + e.gameEvent.GetName() + " Event");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        // Codex dependency
        foreach (CodexDependency e in block.codexes)
        {
            pool = true;
            normal = false;
            success = gameEvent.CodexDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("CodexDependency" + ((e.logic_not) ? "NOT" : ""));
            String.Replace(ref row, "%name%", e.codex.GetName());
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Codex");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Faction
        foreach (FactionDependency e in block.factions)
        {
            // Outside test builds, the opponent faction of a task event with a task instance gets
            // no icon.
            if (!Game.IsTest() && gameEvent.IsTask() && gameEvent.GetEventTaskInstance() != null && e.prefix == FactionPrefix.TaskOpponent)
                continue;
            // Only dependencies with factionpresence 0 produce an icon; the others are skipped
            // entirely, without using a link id.
            if (e.factionpresence == 0)
            {
                pool = true;
                normal = false;
                success = gameEvent.FactionDependencyLogic(DependencyType.Choice, e, ref successcount, ref normal, ref pool, true);
                choicelinkidx++;
                string row = Tooltip.GetDescription("FactionDependency" + ((e.logic_not) ? "NOT" : ""));
                String.Replace(ref row, "%name%", e.faction.GetName());
                String.Replace(ref row, "%value%", e.value);
                row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Faction");
                ChoiceIcon icon = new ChoiceIcon(EventSprite.FactionIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
                choiceIcons.Add(icon);
                tooltip.AddLink("event", icon.linkid, row);
            }
        }
        //Rumor
        foreach (RumorDependency e in block.rumors)
        {
            pool = true;
            normal = false;
            success = gameEvent.RumorDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("RumorDependency" + ((e.logic_not) ? "NOT" : ""));
            String.Replace(ref row, "%name%", e.rumor.GetName());
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Rumor");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Property
        foreach (PropertyDependency e in block.properties) {
			pool = true;
			normal = false;
			success = gameEvent.PropertyDependencyLogic(e, ref successcount, ref normal, ref pool, true) == FailReason.Success;
			choicelinkidx++;
			// Hidden properties are still checked and still use a link id, but get no icon.
			if (!e.property.hidden) {
				string row = "";
				EventSprite icontype = EventSprite.Unknown;
				
				if (e.property.type == PropertyType.Status)
				{
					icontype = EventSprite.StatusIcon;
					row = Tooltip.GetDescription((e.character ? "PropertyCharDependency" : "PropertyDependency") + ((e.logic_not) ? "NOT" : ""));
					String.Replace(ref row, "%status%", e.property.GetTitle(false));
					if (e.character) String.Replace(ref row, "%character%", e.character.GameName(false));
					row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Property");
				}
				else if (e.property.type == PropertyType.Numeric) {
					// A value of 0 is shown as 1.
					int value = (e.value == 0) ? 1 : e.value;
					string numericName = "";
					// Travel properties use their own name as the description key prefix, for
					// example "TravelToDependency"; all others use "ValueDependency".
					if (e.property.prop == Prop.SendToLocation || e.property.prop == Prop.TravelTo || e.property.prop == Prop.NewTravelTo)
					{
						numericName = e.property.prop.ToString();
					}
					else numericName = "Value";
					
					// Selects the icon category for the numeric property; anything not listed gets
					// the crew icon.
					switch (e.property.prop) {
						case Prop.Supply:
						case Prop.Torches:
						case Prop.Heliocyanin:
						case Prop.Quickmoves:
						case Prop.Marl:
							icontype = EventSprite.SupplyIcon;
							break;
						case Prop.Morale:
						case Prop.Bravery7:
						case Prop.Bravery:
						case Prop.Recklessness:
						case Prop.Boldness:
						case Prop.Luck:
						case Prop.Welfare:
							icontype = EventSprite.MoraleIcon;
							break;
						case Prop.Days:
						case Prop.DaysDormant:
						case Prop.DaysRiding:
						case Prop.DaysWalking:
						case Prop.RidingSpeed:
						case Prop.WalkingSpeed:
						case Prop.Heal:
							icontype = EventSprite.MovementIcon;
							break;
						case Prop.PeopleCount:
						case Prop.PeopleBarterPower:
							icontype = EventSprite.WorkforceIcon;
							break;
						case Prop.SaleAmount:
						case Prop.Goods:
						case Prop.Cargo:
							icontype = EventSprite.GoodsIcon;
							break;
						case Prop.Men:
						case Prop.Beasts:
						case Prop.Money:
						case Prop.CargoWorth:
						case Prop.EquipmentWorth:
							icontype = EventSprite.MoneyIcon;
							break;
						case Prop.Dice:
							icontype = EventSprite.CallingIcon;
							break;
						default:
							icontype = EventSprite.CrewIcon;
							break;
					}

					// Money-category properties are shown as formatted money. The two worth
					// properties use a dependency description; the others read "<amount>
					// required".
					if (icontype == EventSprite.MoneyIcon)
					{
						int moneyValue = 0;
						switch (e.property.prop) {
							case Prop.Supply:
								moneyValue = value;
								break;
							case Prop.Goods:
								moneyValue = value * 10;
								break;
							case Prop.SaleAmount:
								moneyValue = value * 100;
								break;
							default:
								moneyValue = value;
								break;
						}
						
						if (e.property.prop == Prop.CargoWorth || e.property.prop == Prop.EquipmentWorth)
						{
							row = Tooltip.GetDescription( numericName + "Dependency" + ((e.logic_not) ? "NOT" : ""));
							String.Replace(ref row, "%name%", e.property.GetTitle(false));
							String.Replace(ref row, "%value%", game.caravan.FormatMoney(moneyValue, false, false, 3, ""));
						}
						else
							row = game.caravan.FormatMoney(moneyValue, false, false, 3, "") + " required";
					}
					else if (!e.character)
					{
						// Caravan-wide numeric checks also show the caravan's current amount as
						// %count%.
						int count = game.caravan.GetProperty(e.property.prop, true);
						row = Tooltip.GetDescription(numericName + "Dependency" + ((e.logic_not) ? "NOT" : ""));
						String.Replace(ref row, "%name%", e.property.GetTitle(false));
						String.Replace(ref row, "%value%", value);
						String.Replace(ref row, "%count%", count);
					}
					else if (e.property.prop == Prop.Prowess && e.property.target == PropertyTarget.Companion)
					{
						GameCharacter realcharacter = game.caravan.GetGameCharacter(e.character);
						int realcount_ = (realcharacter != null) ? realcharacter.GetProperty(e.property.prop, true) : 0;
						row = Tooltip.GetDescription(numericName + "Dependency" + ((e.logic_not) ? "NOT" : ""));
						String.Replace(ref row, "%name%", e.property.GetTitle(false));
						String.Replace(ref row, "%value%", value);
						String.Replace(ref row, "%count%", realcount_);
					}
					else if (e.property.prop == Prop.LoyaltyTier && e.property.target == PropertyTarget.Companion)
					{
						// Loyalty picks its description key from the check result, not from
						// logic_not.
						row = Tooltip.GetDescription((!success) ? "LoyaltyDependencyNOT" : "LoyaltyDependency");
						String.Replace(ref row, "%name%", e.character.GameName(false));
					}
					else
					{
						row = Tooltip.GetDescription(numericName + "Dependency" + ((e.logic_not) ? "NOT" : ""));
						String.Replace(ref row, "%name%", e.property.GetTitle(false));
						String.Replace(ref row, "%value%", value);
					}
					row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " " + numericName);
				}
				ChoiceIcon icon = new ChoiceIcon(icontype, "deplink_" + choicelinkidx, !success, e.logic_or);
				choiceIcons.Add(icon);
				tooltip.AddLink("event", icon.linkid, row);
			}
        }
        //Tasks
        foreach (TaskDependency e in block.tasks)
        {
            pool = true;
            normal = false;
            success = gameEvent.TaskDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("TaskDependency" + ((e.logic_not) ? "NOT" : ""));
            String.Replace(ref row, "%name%", e.GetName());
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Task");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        // General Tasks
        foreach (GeneralTaskDependency e in block.generaltasks)
        {
            pool = true;
            normal = false;
            success = gameEvent.GeneralTaskDependencyLogic(DependencyType.Choice, null, null, e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("GeneralTaskDependency" + ((e.logic_not) ? "NOT" : ""));
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " GeneralTask");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //News
        foreach (NodeDependency e in block.nodes)
        {
            if (e.news) {
                pool = true;
                normal = false;
                success = gameEvent.NodeDependencyLogic(e, null, CityEventType.None, ref successcount, ref normal, ref pool, true) == FailReason.Success;
                choicelinkidx++;
                Node node = Node.FindByUID(e.uid);
                string hubname = (node == null) ? "?" : node.GetName();
                string row = Tooltip.GetDescription("NewsDependency" + ((e.logic_not) ? "NOT" : ""));
                String.Replace(ref row, "%node%", hubname);
                row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + hubname + " Node");
                ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
                choiceIcons.Add(icon);
                tooltip.AddLink("event", icon.linkid, row);
            }
        }
        //Journal
        foreach (JournalDependency e in block.journals)
        {
            pool = true;
            normal = false;
            success = gameEvent.JournalDependencyLogic(e, ref successcount, ref normal, ref pool, true) == FailReason.Success;
            choicelinkidx++;
            Journal tmp_j = Vagrus.Data.AirTableItem<Journal>.FindByUID(e.journalID);
            string row;
            int tmp_q = tmp_j.GetQuality();
            row = Tooltip.GetDescription("JournalQuality" + ((tmp_q > 1) ? "More" : "") + ((e.logic_not) ? "NOT" : ""));
            // Quality journals pick a key for hidden entries, for a required value of 1, or for
            // higher values with or without a quantity title, then fill in the required and
            // current quality.
            if (tmp_j.IsQuality())
            {
                int tmp_q_player = tmp_j.GetQuality();
                if (tmp_j.hidden) row = Tooltip.GetDescription("JournalQualityHidden" + ((e.logic_not) ? "NOT" : ""));
                else row = Tooltip.GetDescription("JournalQuality" + ((e.value == 1) ? "" : (string.IsNullOrEmpty(tmp_j.qtytitle) ? "NoQtyTitle" : "More")) + ((e.logic_not) ? "NOT" : ""));
                String.Replace(ref row, "%name%", tmp_j.GetTitle());
                String.Replace(ref row, "%value%", e.value);
                String.Replace(ref row, "%valueplayer%", tmp_q_player);
                row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Quality Journal");
            }
            else
            {
                // A negated objective journal whose check passed gets no icon, though its link id
                // is already used.
                if (success && e.logic_not) continue;
                row = Tooltip.GetDescription("JournalDependencyReq" + ((success) ? "True" : "False") + ((e.logic_not) ? "NOT" : ""));
                String.Replace(ref row, "%level1name%", tmp_j.GetLevel1Journal().GetTitle());
                row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Objective Journal");
            }
            ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Perk
        foreach (PerkDependency e in block.perks)
        {
            pool = true;
            normal = false;
            success = gameEvent.PerkDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            // Caravan-role perks use the deputy wording and the property icon instead of the perk
            // icon.
            bool deputy = e.perk.type == PerkType.CaravanRole;

            string row = "";
            if (deputy)
            {
                row = Tooltip.GetDescription("DeputyDependency" + ((e.logic_not) ? "NOT" : ""));
            }
            else
            {
                row = Tooltip.GetDescription("PerkDependency" + ((e.logic_not) ? "NOT" : ""));
            }

            // Levels of 0 or below are shown as level 1.
            int level_req = (e.value <= 0) ? 1 : e.value;
            
            String.Replace(ref row, "%name%", e.perk.GetName());
            String.Replace(ref row, "%level%", level_req);
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Perk");

            ChoiceIcon icon = new ChoiceIcon(deputy? EventSprite.PropertyIcon : EventSprite.PerkIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Characters
        foreach (CharacterDependency e in block.characters)
        {
            pool = true;
            normal = false;
            success = gameEvent.CharacterDependencyLogic(e, ref successcount, ref normal, ref pool, true) == FailReason.Success;
            choicelinkidx++;
            string row;
            // An unknown health means presence only, Maximum means full vitality, and any other
            // value uses the health wording.
            switch (e.health) {
                case Health.Unknown:
                    row = Tooltip.GetDescription("CharacterDependency" + ((e.logic_not) ? "NOT" : ""));
                    break;
                case Health.Maximum:
                    row = Tooltip.GetDescription("CharacterMAXVITDependency" + ((e.logic_not) ? "NOT" : ""));
                    break;
                default:
                    row = Tooltip.GetDescription("CharacterHealthDependency" + ((e.logic_not) ? "NOT" : ""));
                    break;
            }
            String.Replace(ref row, "%name%", e.character.GameName(false));
            String.Replace(ref row, "%healthstatus%", GameCharacter.FormatHealth(e.health));
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + e.character.GameName(false) + " Character");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.CharacterIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Passengers
        foreach (PassengerDependency e in block.passengers) {
			pool = true;
			normal = false;
			success = gameEvent.PassengerDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("PassengerDependency" + ((e.logic_not) ? "NOT" : ""));
			String.Replace(ref row, "%name%", e.passenger.GetFullName());
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Passenger");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.CrewIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}
        //Callings
        foreach (CallingDependency e in block.callingtypes) {
			pool = true;
			normal = false;
			success = gameEvent.CallingDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("CallingDependency" + ((e.logic_not) ? "NOT" : ""));
			String.Replace(ref row, "%name%", e.type.ToString());
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Calling");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.CallingIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}
        //Races
        foreach (RaceDependency e in block.racetypes) {
			pool = true;
			normal = false;
			success = gameEvent.RaceDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("RaceDependency" + ((e.logic_not) ? "NOT" : ""));
			String.Replace(ref row, "%name%", e.type.ToString());
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Race");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.CallingIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		foreach (BackgroundDependency e in block.backgroundtypes)
		{
			pool = true;
			normal = false;
			success = gameEvent.BackgroundDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("BackgroundDependency" + ((e.logic_not) ? "NOT" : ""));
			// Splits a PascalCase enum name into words, so a name like OneTwo becomes "One Two".
			String.Replace(ref row, "%name%", new string(e.type.ToString().SelectMany((x, i) => char.IsUpper(x) && i > 0 ? new[] { ' ', x } : new[] { x }).ToArray()).TrimStart(' '));
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Background");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.CallingIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		foreach (AmbitionDependency e in block.ambitiontypes)
		{
			pool = true;
			normal = false;
			success = gameEvent.AmbitionDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("AmbitionDependency" + ((e.logic_not) ? "NOT" : ""));
			String.Replace(ref row, "%name%", e.type.ToString());
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Ambition");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.CallingIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		//Dates
		foreach (DateDependency e in block.dates) {
			pool = true;
			normal = false;
			// Date dependencies are always checked, but their icon appears only in test builds.
			success = gameEvent.DateDependencyLogic(e, game.calendar, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			if (Game.IsTest()) {
				string row = (!e.logic_not ? "" : "NOT ") + (!e.logic_or ? "" : "OR ") + e.type + " " + e.relation + " " + game.calendar.FormatDate("y.m.d", e.value1) + (e.value2 > 0 ? (" to " + game.calendar.FormatDate("y.m.d", e.value2)) : "");
				row += String.TestBlock(" Date");
				ChoiceIcon icon = new ChoiceIcon(EventSprite.DateIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
				choiceIcons.Add(icon);
				tooltip.AddLink("event", icon.linkid, row);
			}
		}

		//Achievement
		foreach (AchievementDependency e in block.achievements) {
			pool = true;
			normal = false;
			success = gameEvent.AchievementDependencyLogic(e, ref successcount, ref normal, ref pool, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("AchievementDependency" + ((e.logic_not) ? "NOT" : ""));
			String.Replace(ref row, "%name%", e.achievement.GetName());
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Achievement");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.MoneyIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		//Goods
		foreach (GoodsDependency e in block.goods) {
			pool = true;
			normal = false;
			// The check fills this list. The first entry names the goods unless the dependency is
			// random, and "Unknown" is shown when nothing was found.
			List<GoodsQty> pass_goodslist = new List<GoodsQty>();
			success = gameEvent.GoodsDependencyLogic(e, ref successcount, ref normal, ref pool, pass_goodslist, true);
			choicelinkidx++;
			string row = Tooltip.GetDescription("GoodsDependency" + ((e.goods.IsRandom()) ? "Random" : "") + ((e.logic_not) ? "NOT" : ""));
			Goods passgoods = (e.goods.IsRandom()) ? null : ((pass_goodslist.Count > 0) ? pass_goodslist[0].goods : null);
			int value = (e.value <= 0) ? 1 : e.value;
			String.Replace(ref row, "%name%", (passgoods) ? passgoods.GetName() : "Unknown");
			String.Replace(ref row, "%value%", value);
			row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Goods");
			ChoiceIcon icon = new ChoiceIcon(EventSprite.GoodsIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}
        //Gears
        foreach (GearDependency e in block.gears)
        {
            pool = true;
            normal = false;
            success = gameEvent.GearDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            // checkMount selects the "Mounted" wording for equipped gear instead of available
            // gear.
            string row = Tooltip.GetDescription("GearDependency" + ((e.checkMount) ? "Mounted" : "") + ((e.logic_not) ? "NOT" : ""));
            String.Replace(ref row, "%name%", e.gear.GetName());
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Gear " + ((e.checkMount) ? "[equipped] " : "[available]"));
            ChoiceIcon icon = new ChoiceIcon(EventSprite.EquipmentIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Items
        foreach (ItemDependency e in block.items)
        {
            pool = true;
            normal = false;
            success = gameEvent.ItemDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("ItemDependency" + ((e.logic_not) ? "NOT" : ""));
            int value = (e.value <= 0) ? 1 : e.value;
            String.Replace(ref row, "%name%", e.item.GetName());
            String.Replace(ref row, "%value%", value);
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Item");
            ChoiceIcon icon = new ChoiceIcon(EventSprite.EquipmentIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        //Equipment
        foreach (EquipmentDependency e in block.equipments)
        {
            pool = true;
            normal = false;
            success = gameEvent.EquipmentDependencyLogic(e, ref successcount, ref normal, ref pool, true);
            choicelinkidx++;
            string row = Tooltip.GetDescription("EquipmentDependency" + ((e.checkMount) ? "Mounted" : "") + ((e.logic_not) ? "NOT" : ""));
            String.Replace(ref row, "%name%", e.equipment.GetName());
            String.Replace(ref row, "%value%", e.value);
            row += String.TestBlock(" " + ((e.logic_not) ? "NOT " : "") + ((e.logic_or) ? "OR " : "") + " Equipment " + ((e.checkMount) ? "[equipped] " : "[available]"));
            ChoiceIcon icon = new ChoiceIcon(EventSprite.EquipmentIcon, "deplink_" + choicelinkidx, !success, e.logic_or);
            choiceIcons.Add(icon);
            tooltip.AddLink("event", icon.linkid, row);
        }
        // Variables
        bool allVarsSucceed = true;
        string valuesForTooltip = "";
        foreach (VariableDependency e in block.vars) {
			pool = true;
			normal = false;
			success = gameEvent.VariableDependencyLogic(e, ref successcount, ref normal, ref pool) == FailReason.Success;
			if (!success) allVarsSucceed = false;
			valuesForTooltip += String.TestBlock(" " + (!e.logic_not ? "" : "NOT ") + (!e.logic_or ? "" : "OR ") + " " + e.prop + " " + e.relation + " " + e.value);
		}
		if (block.vars.Count > 0) {
			choicelinkidx++;
			string row = Tooltip.GetDescription(!allVarsSucceed ? "VariableDependencyFail" : "VariableDependencySuccess");
			row += valuesForTooltip;
			ChoiceIcon icon = new ChoiceIcon(EventSprite.JournalIcon, "deplink_" + choicelinkidx, !allVarsSucceed);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		// Test builds only: gray once this choice has been picked the maximum number of times. Its
		// OR flag is whatever value the last check left in normal.
		if (block.maxTriggerMin > 0 && Game.IsTest()) {
			success = true;
			if (max > 0) if (GameEvent.GetChoiceTriggerCount(step, choiceidx) >= max) success = false;
			choicelinkidx++;
			string row = Tooltip.GetDescription("MaxDependency");
			String.Replace(ref row, "%max1%", block.maxTriggerMin);
			String.Replace(ref row, "%max2%", block.maxTriggerMax);
			ChoiceIcon icon = new ChoiceIcon(EventSprite.DateIcon, "deplink_" + choicelinkidx, !success, normal);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}
		
		// Gray while fewer than dayfreq days have passed since the choice was last taken; -1 means
		// never taken, so it stays lit. With dayfreq 5 and 3 days elapsed, it is gray. An equal
		// min and max uses the single-frequency key, with "More" above 1; otherwise the range key
		// is used.
		if (block.dayFreqMin > 0) {
			success = true;
			if (dayfreq > 0) {
				int dayElapsed = GameEvent.GetLastChoiceTriggerDayElapsed(step, choiceidx);
				if (dayElapsed != -1)
				{
					if (dayElapsed < dayfreq) success = false;
				}
			}
			choicelinkidx++;
			string row = "";
			if(block.dayFreqMin == block.dayFreqMax) row = Tooltip.GetDescription("FreqDependency" + ((block.dayFreqMin > 1) ? "More" : ""));
			else row = Tooltip.GetDescription("FreqDependencyRange");
			String.Replace(ref row, "%freq%", block.dayFreqMin);
			String.Replace(ref row, "%freq2%", block.dayFreqMax);
			ChoiceIcon icon = new ChoiceIcon(EventSprite.DateIcon, "deplink_" + choicelinkidx, !success, normal);
			choiceIcons.Add(icon);
			tooltip.AddLink("event", icon.linkid, row);
		}

		end = choiceIcons.Count;
    }

    /// <summary>
    /// Fills the task title and both faction icons. A missing faction logs a warning; a missing
    /// opposing faction also returns before its icon is set.
    /// </summary>
    public void SetupTask(TaskInstance taskInstance) {
        if (taskInstance == null) {
            Debug.LogWarning("No taskinstance for Setuptask()");
        } else {
            GameObject title = instance.transform.Find("Background/Title").gameObject;
            Faction faction1 = taskInstance.GetFaction();
            Faction faction2 = taskInstance.GetOpposingFaction();
            title.GetComponent<TextMeshProUGUI>().text = "<uppercase>" + taskInstance.FormatTitle(false, false) + "</uppercase>\n" + (faction1 ? faction1.GetName(false) : "");
            if (!faction1) { Debug.LogWarning("No Faction for task"); }
            else instance.transform.Find("Background/Faction1").GetComponent<Image>().sprite = faction1.GetIcon();
            if (!faction2) { Debug.LogWarning("No opposingFaction for task"); return; }
            instance.transform.Find("Background/Faction2").GetComponent<Image>().sprite = faction2.GetIcon();
        }
    }

    /// <summary>
    /// Resets per-event scroll, layout and the shared enhancement flags and blanks the text.
    /// Existing choice buttons are not touched here.
    /// </summary>
    internal void PrepareNewEvent(GameEvent gameEvent)
    {
        this.gameEvent = gameEvent;
        useEnhance1 = false;
        useEnhance2 = false;
        scrollTarget = 0f;
        scrollY = 0f;
        currentButtonsHeight = 0f;
        lastChoiceScrollTarget = -1f;
        eventText.text = "";
        textRectTransform.anchoredPosition = new Vector2(textRectTransform.anchoredPosition.x, textOrigPos.y + scrollY);
    }

    /// <summary>
    /// Adds one icon per chance modifier, labelled like "Name +15%". An icon is gray when the whole
    /// choice cannot be selected or its modifier adds 0.
    /// </summary>
    private void GetTestIcons(EventStep step, EventChoice choice, out int start, out int end, bool allgray)
    {
        start = choiceIcons.Count;

        ChoiceTest choiceTest = choice.test;
        foreach (ChanceModifier chanceModifier in choiceTest.chanceModifiers)
        {
            choicelinkidx = choicelinkidx + 1;
            int testModifierValue = step.GetTestModifierValue(chanceModifier, choiceTest.onlyLeader);
            string testicon = step.GetTestModifierName(chanceModifier) + " +" + testModifierValue + "%";
            bool gray = allgray || testModifierValue == 0;
            ChoiceIcon icon = new ChoiceIcon(EventSprite.PerkIcon, "testlink_" + choicelinkidx, gray);
            this.choiceIcons.Add(icon);
            this.tooltip.AddLink("event", icon.linkid, testicon, null, null);
        }

        end = choiceIcons.Count;
	}

	/// <summary>Number of event choices in the current event.</summary>
	public int CurrentChoiceButtonCount
	{
		get { return currentChoiceButtons.Count; }
	}

	/// <summary>Return the UI choice button corresponding to an index corresponding to the choice returned from the server;
	/// despite we try to preserve indices, it may not be true if we removed choices not satisfying all extended dependencies.</summary>
	/// <param name="index">Index of choice starting from 1.</param>
	public EventChoiceButton GetButtonForOriginalChoice(int index)
	{
		// A missing key means that choice produced no button, so null is returned.
		if (originalChoiceIndices == null) return null;
		EventChoiceButton result;
		if (originalChoiceIndices.TryGetValue(index, out result)) return result;
		return null;
	}

	/// <summary>Return the current step's choice button index-th displayed, starting from 1.</summary>
	public EventChoiceButton GetButtonForChoice(int index)
	{
		// 1-based display order: index 1 gives the first created button, and an index past the
		// count gives null.
		if (currentChoiceButtons.Count >= index) return currentChoiceButtons[index - 1];
		return null;
	}

	public void SelectStep(EventStep step) // Calls on every step of an event
    {
		// Portraits come from the step, then the event; noportrait clears them. NPCs come from the
		// step, then the event, otherwise none. Heroes always come from the caravan's hero
		// selection.
		if (step.noportrait) UpdatePortraitHolder(null);
        else if (step.characters.Count > 0) UpdatePortraitHolder(step.characters);
        else UpdatePortraitHolder(gameEvent.characters);
		if (step.npcs.Count > 0) UpdateNPCHolder(step.npcs);
		else if (gameEvent.npcs.Count > 0) UpdateNPCHolder(gameEvent.npcs);
		else UpdateNPCHolder(null);
        UpdateHeroHolder(game.caravan.heroselects);

        // The index table restarts with a single 0 entry for the new step.
        gameEvent.choiceIndexTable.Clear(); gameEvent.choiceIndexTable.Add(0);
        // The source text is re-registered after clearing so links in the log keep working.
        tooltip.ClearSourceTextList();
        tooltip.AddSourceText(eventText);
        currentButtonsHeight = 0;
        currentChoiceButtons.Clear();
        originalChoiceIndices.Clear();

        choiceIcons.Clear();
        // add buttons
        int origCounter = 0;
        // origCounter counts every choice, including ones without a button. It is the index passed
        // to SelectChoice and the key in originalChoiceIndices. c counts only the created buttons.
        foreach (EventChoice choice in step.choices)
        {
            origCounter++;
            bool valid = gameEvent.CanSelectChoice(step, choice, origCounter);
            //create icon
            int start, end;
            GetDependencyIcons(step, choice, origCounter, out start, out end);
            // Non-OR icons come first. The OR icons follow after a three-space gap, joined as a
            // sentence: icons A, B(or) and C(or) render as "A   B or C".
            List<ChoiceIcon> iconsOrBlock = new List<ChoiceIcon>(
                choiceIcons.Skip(start).Take(end - start).Where(icon => !icon.succeedWithOr));
            List<ChoiceIcon> iconsOrBlockOr = new List<ChoiceIcon>(
                choiceIcons.Skip(start).Take(end - start).Where(icon => icon.succeedWithOr));
            StringBuilder iconString = new StringBuilder();
            foreach (ChoiceIcon icon in iconsOrBlock)
                icon.AppendToStringBuilder(iconString);
            if (iconsOrBlockOr.Count > 0)
            {
                if (iconsOrBlock.Count > 0) iconString.Append("   ");
                // OR icons; split into 1+ icons in an "X or Y" sentence
                for (int i = 0; i < iconsOrBlockOr.Count - 1; ++i)
                {
                    iconsOrBlockOr[i].AppendToStringBuilder(iconString);
                    iconString.Append(" or ");
                }
                iconsOrBlockOr[iconsOrBlockOr.Count - 1].AppendToStringBuilder(iconString);
            }
            string icons = iconString.ToString();
            int start2, end2;
            // Action icons go on their own line as links to the collector sprite sheet, using the
            // gray sheet for gray icons.
            GetActionIcons(step, choice, out start2, out end2);
            string icons2 = "";
            if (end2 > start2) icons2 += "\n";
            for (int i = start2; i < end2; i++)
            {
                ChoiceIcon icon = choiceIcons[i];
                string sprite = icon.gray ? "icon_collector_gray" : "icon_collector";
                icons2 += "<link=" + icon.linkid + "><sprite=\"" + sprite + "\" index=" + icon.idx + "></link>";
            }
            int starttest, endtest;
            // Test icons are gray when the choice cannot be selected. They are shown only for
            // visible tests with a positive base chance.
            GetTestIcons(step, choice, out starttest, out endtest, !valid);
            string icontests = "";
            int endbasechance = step.ComputeTestChance(choice.test);
            if (endbasechance > 0 && choice.test.type == ChoiceTestType.Visible)
                    for (int i = starttest; i < endtest; i++)
                    {
                        ChoiceIcon icon = choiceIcons[i];
                        string sprite = icon.gray ? "icon_collector_gray" : "icon_collector";
                        icontests += "<link=" + icon.linkid + "><sprite=\"" + sprite + "\" index=" + icon.idx + "></link>";
                    }
            int c = currentChoiceButtons.Count + 1;
            EventChoice choice2 = choice;
            EventChoiceButton btn = EventChoiceButton.CreateButton(c, origCounter, textRectTransform, choice2, gameEvent, step, game, tooltip, icons, icons2);
            if (btn != null)
            {
                btn.SetupBaseTest(endbasechance, icontests, delegate (bool use, EventChoiceButton callerButton) { this.SelectEnhance1(use, callerButton); }, delegate (bool use, EventChoiceButton callerButton) { this.SelectEnhance2(use, callerButton); });
                currentChoiceButtons.Add(btn);
                originalChoiceIndices[origCounter] = btn;
                int indexClosure = origCounter;
                EventStep stepClosure = step;
                // The click is ignored unless the window is top and this step is still current. In
                // per-button mode, the button's own enhancement toggles become the shared flags;
                // choices without a test clear them before selecting.
                btn.SetClickHandler(delegate
                {
                    if (IsTop() && gameEvent.curStep != null && gameEvent.curStep.GetId() == step.GetId())
                    {
                        if (!game.settings.pubSettings.eventToggleAll)
                        {
                            useEnhance1 = btn.Enhanced1;
                            useEnhance2 = btn.Enhanced2;
                        }
                        if (!btn.HasTest)
                        {
                            useEnhance1 = false;
                            useEnhance2 = false;
                        }
                        stepClosure.SelectChoice(indexClosure);
                    }
                });

                // The layout is built immediately so UpdateChoiceButtonPositions can read real
                // button heights.
                LayoutRebuilder.ForceRebuildLayoutImmediate(btn.GetComponent<RectTransform>());
            }
        }
        UpdateChoiceButtonPositions();
    }

    public static bool UsingEnhance1 { get { return useEnhance1;  } }
    public static bool UsingEnhance2 { get { return useEnhance2; } }
    /// <summary>
    /// Charges the resourcefulness cost of each enhancement still enabled, then clears both flags.
    /// With both on, it deducts CostOfEnhance1 plus CostOfEnhance2.
    /// </summary>
    public static void ResetEnhance()
    {
        if (useEnhance1) game.caravan.AddProperty(Prop.Resourcefulness, -1 * LeaderTweak.CostOfEnhance1);
        if (useEnhance2) game.caravan.AddProperty(Prop.Resourcefulness, -1 * LeaderTweak.CostOfEnhance2);
        useEnhance1 = false;
        useEnhance2 = false;
    }

    /// <summary>
    /// In toggle-all mode the shared flag changes and every button is refreshed. Enabling fails
    /// when unaffordable, and enhancement 2 is dropped when both together are too costly; with 3
    /// resourcefulness and costs of 2 each, 1 turns on and 2 turns off. In per-button mode, other
    /// buttons are reset and only the caller changes; the shared flags are copied at click time.
    /// </summary>
    void SelectEnhance1(bool use, EventChoiceButton callerButton)
    {
        int resourcefulness = game.caravan.GetProperty(Prop.Resourcefulness, true);
        if (game.settings.pubSettings.eventToggleAll)
        {
            if (use)
            {
                if (LeaderTweak.CostOfEnhance1 > resourcefulness) use = false;
                else if (useEnhance2 && LeaderTweak.CostOfEnhance1 + LeaderTweak.CostOfEnhance2 > resourcefulness) useEnhance2 = false;
            }
            useEnhance1 = use;
            foreach (EventChoiceButton btn1 in currentChoiceButtons) btn1.UpdateTestChance(useEnhance1, useEnhance2);
        }
        else
        {
            bool is2 = callerButton.Enhanced2;
            if (use)
            {
                if (LeaderTweak.CostOfEnhance1 > resourcefulness) use = false;
                else if (callerButton.Enhanced2 && LeaderTweak.CostOfEnhance1 + LeaderTweak.CostOfEnhance2 > resourcefulness) is2 = false;
            }
            foreach (EventChoiceButton btn1 in currentChoiceButtons) if (btn1 != callerButton) btn1.UpdateTestChance(false, false);
            callerButton.UpdateTestChance(use, is2);
        }
    }

    /// <summary>
    /// Mirror of SelectEnhance1 for enhancement 2. When both do not fit, enhancement 1 is the one
    /// dropped.
    /// </summary>
    void SelectEnhance2(bool use, EventChoiceButton callerButton)
    {
        int resourcefulness = game.caravan.GetProperty(Prop.Resourcefulness, true);
        if (game.settings.pubSettings.eventToggleAll)
        {
            if (use)
            {
                if (LeaderTweak.CostOfEnhance2 > resourcefulness) use = false;
                else if (useEnhance1 && LeaderTweak.CostOfEnhance1 + LeaderTweak.CostOfEnhance2 > resourcefulness) useEnhance1 = false;
            }
            useEnhance2 = use;
            foreach (EventChoiceButton btn1 in currentChoiceButtons) btn1.UpdateTestChance(useEnhance1, useEnhance2);
        }
        else
        {
            bool is1 = callerButton.Enhanced1;
            if (use)
            {
                if (LeaderTweak.CostOfEnhance2 > resourcefulness) use = false;
                else if (callerButton.Enhanced1 && LeaderTweak.CostOfEnhance1 + LeaderTweak.CostOfEnhance2 > resourcefulness) is1 = false;
            }
            foreach (EventChoiceButton btn1 in currentChoiceButtons) if (btn1 != callerButton) btn1.UpdateTestChance(false, false);
            callerButton.UpdateTestChance(is1, use);
        }
    }

    /// <summary>
    /// Stacks buttons under the text, each 32 units below the previous one, and totals their
    /// heights into currentButtonsHeight for the scroll bounds. With text 800 and buttons 100 and
    /// 60 tall, they start at 800 and 932 below the rect's centre, and the total is 292.
    /// </summary>
    public void UpdateChoiceButtonPositions()
    {
        // Forces a canvas update so preferredHeight reflects the latest text before positions are
        // computed.
        Canvas.ForceUpdateCanvases();
        currentButtonsHeight = 0;
        float currentHeight = eventText.preferredHeight;
        float halfHeight = textRectTransform.rect.height / 2;
        foreach (EventChoiceButton btn in currentChoiceButtons)
        {
            RectTransform rt = btn.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, halfHeight - currentHeight);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            float btnHeight = btn.GetComponent<RectTransform>().rect.height + 32;
            currentHeight += btnHeight;
            currentButtonsHeight += btnHeight;
        }
    }

    private float currentButtonsHeight;

    /// <summary>
    /// Replaces all choice buttons with one end button that ends the event, places it under the
    /// text the same way, then scrolls to the recorded end step.
    /// </summary>
    public void AddEndButton()
    {
        tooltip.ClearSourceTextList();
        tooltip.AddSourceText(eventText);
        currentButtonsHeight = 0;

        currentChoiceButtons.Clear();

        EventChoiceButton btn = EventChoiceButton.CreateEndButton(textRectTransform, game);

        currentChoiceButtons.Add(btn);
        btn.SetClickHandler(delegate
        {
            Console.ClickLog("event.End");
            game.sound.ClickSfx();
            gameEvent.End();
        });

        LayoutRebuilder.ForceRebuildLayoutImmediate(btn.GetComponent<RectTransform>());
        Canvas.ForceUpdateCanvases();
        float currentHeight = eventText.preferredHeight;
        float halfHeight = textRectTransform.rect.height / 2;
        foreach (EventChoiceButton btn1 in currentChoiceButtons)
        {
            RectTransform rt = btn1.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, halfHeight - currentHeight);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            float btnHeight = btn.GetComponent<RectTransform>().rect.height + 32;
            currentHeight += btnHeight;
            currentButtonsHeight += btnHeight;
        }

        ScrollToLastStep();
    }

    public void AddEndStep(string text)
    {
        // Recorded before the closing text is added, so it marks where the ending begins; text
        // 1200 tall gives 1208. TopButton and AddEndButton scroll back to this point.
        lastChoiceScrollTarget = eventText.preferredHeight + 8;
        gameEvent.AddLog("<indent=2%><b>" + text + "</b></indent>");
        // Refreshes the text mesh before preferredHeight is read for the backdrop size.
        eventText.ForceMeshUpdate();

        // The end backdrop is parented to the text, so it scrolls with it. Its top sits 16 units
        // above the recorded mark, and it spans the new text plus 32 units.
        GameObject endbackground = Instantiate(Resources.Load<GameObject>("Event/Prefab/EndChoice"));
        endbackground.transform.SetParent(eventText.transform);
        RectTransform rt = endbackground.GetComponent<RectTransform>();
        rt.localScale = Vector3.one;
        rt.pivot = new Vector2(0.5f, 1);
        rt.sizeDelta = new Vector2(textOrigSize.x, eventText.preferredHeight - lastChoiceScrollTarget + 32);
        float halfHeight = textRectTransform.rect.height / 2;
        rt.anchoredPosition = new Vector2(0, halfHeight - lastChoiceScrollTarget + 16);
        gameEvent.AddLog("\n");
    }

    /// <summary>
    /// Destroys every current choice button and returns the text height, which callers can use as a
    /// scroll target.
    /// </summary>
    public float RemoveUnusedChoicesFromLog(int choiceIdx)
    {
        tooltip.ClearSourceTextList();
        tooltip.AddSourceText(eventText);
        foreach (EventChoiceButton btn in currentChoiceButtons)
        {
            Destroy(btn.gameObject);
        }
        currentChoiceButtons.Clear();

        return eventText.preferredHeight;
    }

    /// <summary>
    /// With numCanvas 10, the canvas at baseorder+1 counts as top only when BaseUI.order equals
    /// baseorder+10, and only while the console and bug report are closed.
    /// </summary>
    public bool IsTop()
    {
        if (canvas.sortingOrder == BaseUI.order - (numCanvas - 1) //this canvas is the one with the highest sorting order
            && !Console.open && !BugReport.open) return true;
        return false;
    }
}
