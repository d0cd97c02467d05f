/*
 * Drives the character circles of a drag-and-drop deployment screen: pool circles list the
 * available characters, slot circles receive them, and a single drag dummy follows the mouse while
 * a drag is in progress. Every non-dummy circle registers itself in static lists, and the static
 * methods work over those lists to exclude, force-include, auto-fill or clear slots, sharing the
 * static selectedCompanion, active flag and callbacks across all circles. Each frame every circle
 * checks the mouse, moves the dummy and steps its colour fades. SetState picks the sprites,
 * colours and buttons along with the Included, Excluded and isAvailable flags that decide what can
 * be dragged and where it can land. SetDragDummy and EnableDrag(true) must be called before a drag
 * can start, and ResetDrag clears the shared state. GoodsDrag at the end is a separate plain
 * holder of drag fields with no behaviour.
 */
#region CompanionCircle.cs

using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompanionCircle : MonoBehaviour
{
    /// <summary>
    /// Last state passed to SetState; AutoFill reads it to skip circles already shown as Dragged
    /// and to find Empty slots.
    /// </summary>
    public CircleState State { get; private set; }
    
    [Header("Images")]
    public Image characterImage;
    public Image backImage;
    public Image Shadow;
    public Image DeployIcon;
    public GameObject TooltipRect;
    /// <summary>
    /// Graphics tinted together with the state colour; element 0 is the reference whose current
    /// colour starts each fade and decides when a fade is finished.
    /// </summary>
    public Graphic[] stateColorObjects;
    
    [Header("Sprites")]
    public Sprite EmptySlot;
    public Sprite BackgroundBlue;
    public Sprite BackgroundGold;
    public Sprite BackgroundRed;
    public Sprite DeploySword;
    public Sprite DeployChain;
    
    [Header("Colors")]
    public Color EmptySlotColor;
    public Color HighlightSlotColor;
    public Color UnavailableSlotColor;
    public Color UnavailableHighlightSlotColor;
    [Tooltip("The time it takes to change color in seconds.")]
    [Range(0f, 5f)]
    public float ColorChangeFadeTime;
    
    [Header("Materials")]
    public Material Grayscale;
    
    [Header("Buttons")]
    public Button statsButton;
    public Button defendButton;
    public Button banterButton;
    
    [Header("Other")]
    public bool isAvailable = true;
    public bool isSlot;
    public bool isDragDummy;
    public bool isEnemy;
    public string Tag;
    /// <summary>
    /// The displayed character, or null for an empty circle; matching against other circles is done
    /// through its airtableUID rather than by reference.
    /// </summary>
    private Character character;
    [NonSerialized]
    public Canvas canvas;
    private GameCharacter gCharacter;
    /// <summary>
    /// Excluded marks a greyed-out circle and Included marks a mandatory one; either makes
    /// IsDraggable false, and Included also stops the circle from being a drop target or being
    /// replaced.
    /// </summary>
    private bool Excluded = false;
    private bool Included = false;
    /// <summary>
    /// Start and end colours of the background fade and of the state-object fade; the two fades run
    /// independently, each with its own elapsed time.
    /// </summary>
    private Color targetColor;
    private Color prevColor;
    private Color objTargetColor;
    private Color prevColorObject;
    private float currentFadeTime;
    private float objCurrentFadeTime;
    /// <summary>
    /// Static callbacks shared by every circle; the Set*Callback methods replace them and ResetDrag
    /// nulls them, and a null callback hides the matching button in the character states.
    /// </summary>
    static Action<CompanionCircle, bool, bool> OnCharacterSelected;
    static Action<CompanionCircle, bool> OnDragStateChanged;
    static Action<CompanionCircle> HamburgerCallback;
    static Action<CompanionCircle> DefendCallback;
    static Action<CompanionCircle> BanterCallback;
    /// <summary>
    /// circles holds every registered non-dummy circle, split again into slotCircles and
    /// poolCircles by isSlot; all static lookups and the drop search walk these lists.
    /// </summary>
    public static List<CompanionCircle> circles = new List<CompanionCircle>();
    public static List<CompanionCircle> poolCircles = new List<CompanionCircle>();
    public static List<CompanionCircle> slotCircles = new List<CompanionCircle>();
    /// <summary>
    /// GameCharacters currently placed in slots; added when a pool character first enters a slot
    /// and removed when it leaves one.
    /// </summary>
    static List<GameCharacter> selectedCharacters = new List<GameCharacter>();
    public static CompanionCircle dragDummy;
    /// <summary>
    /// The circle whose character is being moved; PlaceSelectedCircle always acts on this static
    /// value rather than on the instance it is called on, so callers set it first.
    /// </summary>
    public static CompanionCircle selectedCompanion;
    public static bool dragEnabled;
    public static bool active;

    private void Awake()
    {
        // Starting the elapsed times at the full fade time means the first frame already treats a
        // fade as finished instead of lerping from default colours.
        currentFadeTime = ColorChangeFadeTime;
        objCurrentFadeTime = ColorChangeFadeTime;
        RegisterIfNeeded();
    }

    /// <summary>
    /// A null character empties the circle and hides its image and buttons; a character is shown
    /// with its icon and its caravan GameCharacter is looked up for the health check that drives
    /// the shadow.
    /// </summary>
    public void SetCharacter(Character character)
    {
        // Registering here as well as in Awake covers a circle that receives a character before
        // its own Awake has run.
        RegisterIfNeeded();
        this.character = character;

        if (!character)
        {
            // The drag dummy keeps its state here; ActivateDrag sets the dummy's state right after
            // clearing its character.
            if (!isDragDummy)
                SetState(CircleState.Empty);
            characterImage.gameObject.SetActive(false);
            statsButton.gameObject.SetActive(false);
            Shadow.gameObject.SetActive(false);
            gCharacter = null;
            return;
        }
        else
        {
            gCharacter = Game.game.caravan.GetGameCharacter(character);
            characterImage.gameObject.SetActive(true);
            characterImage.sprite = character.GetIcon();
            // A slot is left in Empty state here even with a character, so callers that fill a
            // slot follow up with SetState(Dragged) or MustDeploy.
            SetState(isEnemy ? CircleState.Enemy : (isSlot ? CircleState.Empty : CircleState.Draggable));
        }
    }

    /// <summary>
    /// Each button forwards this circle to its static callback and does nothing when no callback
    /// has been set.
    /// </summary>
    public void ButtonHamburger() { if (HamburgerCallback != null) HamburgerCallback(this); }
    public void ButtonDefend() { if (DefendCallback != null) DefendCallback(this); }
    public void ButtonBanter() { if (BanterCallback != null) BanterCallback(this); }

    public static void SetHamburgerCallback(Action<CompanionCircle> callback) { HamburgerCallback = callback; }
    public static void SetDefendCallback(Action<CompanionCircle> callback) { DefendCallback = callback; }
    public static void SetBanterCallback(Action<CompanionCircle> callback) { BanterCallback = callback; }

    /// <summary>
    /// Applies the visuals and flags for a state; most states start colour fades rather than
    /// setting colours at once, and every state clears the grayscale materials first so only
    /// Excluded keeps them.
    /// </summary>
    public void SetState(CircleState state)
    {
        characterImage.material = null;
        backImage.material = null;
        Excluded = false;
        switch (state)
        {
            case CircleState.Empty:
                SetBackgroundImage(null);
                DeployIcon.gameObject.SetActive(false);
                // The fade back to EmptySlotColor starts from the tint element 0 currently has,
                // unless that is white, so a slot leaving a highlight eases back instead of
                // jumping.
                Color prevColor = EmptySlotColor;
                if (stateColorObjects.Length != 0 && stateColorObjects[0].color != Color.white)
                   prevColor = stateColorObjects[0].color;
                SetTargetColor(EmptySlotColor, prevColor);
                SetObjectTargetColors(EmptySlotColor, prevColor);
                Shadow.gameObject.SetActive(false);
                Included = false;
                Excluded = false;
                isAvailable = true;
                statsButton.gameObject.SetActive(false);
                defendButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                // Enemy circles show the EmptySlot sprite as background when empty;
                // SetBackgroundImage(null) already picks the same sprite.
                if (isEnemy)
                    SetBackgroundImage(EmptySlot);
                break;

            case CircleState.EmptyNotAvailable:
                SetBackgroundImage(null);
                DeployIcon.gameObject.SetActive(false);
                SetTargetColor(UnavailableSlotColor);
                SetObjectTargetColors(UnavailableSlotColor);
                defendButton.gameObject.SetActive(false);
                statsButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                Shadow.gameObject.SetActive(false);
                Included = false;
                Excluded = false;
                isAvailable = false;
                break;

            case CircleState.EmptyHighlighted:
                SetBackgroundImage(null);
                DeployIcon.gameObject.SetActive(false);
                SetTargetColor(HighlightSlotColor);
                SetObjectTargetColors(HighlightSlotColor);
                defendButton.gameObject.SetActive(false);
                statsButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                Shadow.gameObject.SetActive(false);
                Included = false;
                Excluded = false;
                isAvailable = true;
                break;

            case CircleState.EmptyNotAvailableHighlighted:
                SetBackgroundImage(null);
                DeployIcon.gameObject.SetActive(false);
                SetTargetColor(UnavailableHighlightSlotColor);
                SetObjectTargetColors(UnavailableHighlightSlotColor);
                defendButton.gameObject.SetActive(false);
                statsButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                Shadow.gameObject.SetActive(false);
                Included = false;
                Excluded = false;
                isAvailable = false;
                break;

            case CircleState.Draggable:
                SetBackgroundImage(BackgroundBlue);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(EmptySlotColor);
                // Excluded was cleared at the top of SetState, so the shadow shows exactly when
                // the character is below max health; circles without a GameCharacter leave the
                // shadow as it was.
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = true;
                break;

            // Only flags change here, leaving the visuals as they were; Excluded being true makes
            // IsDraggable false.
            case CircleState.NotDraggable:
                isAvailable = false;
                Excluded = true;
                break;

            case CircleState.Dragged:
                SetBackgroundImage(BackgroundGold);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(EmptySlotColor);
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = true;
                break;

            case CircleState.DraggedNotAvailable:
                SetBackgroundImage(BackgroundGold);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(UnavailableSlotColor);
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = false;
                break;

            case CircleState.DraggedNotAvailableHighlighted:
                SetBackgroundImage(BackgroundGold);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(UnavailableHighlightSlotColor);
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = false;
                break;

            case CircleState.DraggedHighlighted:
                SetBackgroundImage(BackgroundGold);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(HighlightSlotColor);
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = true;
                break;

            // Greys out the character and background and snaps the state objects to
            // EmptySlotColor; only the stats button stays available.
            case CircleState.Excluded:
                characterImage.material = Grayscale;
                backImage.material = Grayscale;
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(EmptySlotColor);
                SetObjectColors(EmptySlotColor);
                // This health check runs before Excluded is set true below, so the shadow still
                // depends only on health.
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                defendButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                Included = false;
                Excluded = true;
                isAvailable = true;
                break;

            case CircleState.Enemy:
                SetBackgroundImage(BackgroundRed);
                DeployIcon.gameObject.SetActive(false);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(EmptySlotColor);
                SetObjectColors(EmptySlotColor);
                Shadow.gameObject.SetActive(false);
                defendButton.gameObject.SetActive(false);
                banterButton.gameObject.SetActive(false);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                Included = false;
                Excluded = false;
                isAvailable = false;
                // Once set, isEnemy stays true, so later SetCharacter calls keep choosing the
                // Enemy state.
                isEnemy = true;
                break;

            // Marks a mandatory character: Included is set, so the circle cannot be dragged,
            // replaced or chosen as a drop target, and ResetSlots and AutoFill leave it alone.
            case CircleState.MustDeploy:
                Included = true;
                Excluded = false;
                SetBackgroundImage(BackgroundGold);
                DeployIcon.gameObject.SetActive(true);
                backImage.color = new Color(1, 1, 1, 1);
                SetTargetColor(backImage.color);
                SetObjectTargetColors(EmptySlotColor);
                SetObjectColors(EmptySlotColor);
                if (gCharacter != null)
                    Shadow.gameObject.SetActive(!(gCharacter.IsMaxHealth()) && !Excluded);
                statsButton.gameObject.SetActive(HamburgerCallback != null && !isDragDummy);
                defendButton.gameObject.SetActive(DefendCallback != null && !isDragDummy);
                banterButton.gameObject.SetActive(BanterCallback != null && !isDragDummy);
                Excluded = false;
                isAvailable = true;
                break;
        }
        State = state;
    }

    /// <summary>
    /// Registers two tooltip links: the given text over TooltipRect, and a shared description over
    /// the stats button under the link name with "statButton" appended.
    /// </summary>
    public void AddTooltip (Tooltip tooltip, string page, string link, string text, GameObject parent, bool fix = false)
    {
        tooltip.AddLink(page, link, text, parent, TooltipRect, fix);
        tooltip.AddLink(page, link + "statButton", Tooltip.GetDescription("CharacterInfoButton"), parent, statsButton.gameObject, fix);
    }

    public Character GetCharacter()
    {
        return character;
    }

    /// <summary>
    /// Idempotent thanks to the Contains check; the drag dummy is never registered, so it never
    /// shows up in searches or drop targets.
    /// </summary>
    public void RegisterIfNeeded()
    {
        if (!circles.Contains(this) && !isDragDummy)
        {
            circles.Add(this);
            if (isSlot)
                slotCircles.Add(this);
            else
                poolCircles.Add(this);
        }
    }

    void SetObjectColors(Color color)
    {
        foreach (Graphic g in stateColorObjects)
            if (g != null) 
                g.color = color;
    }

    /// <summary>
    /// A null sprite falls back to the EmptySlot sprite, so the background image always has a
    /// sprite.
    /// </summary>
    void SetBackgroundImage(Sprite sprite)
    {
        if (!sprite)
        {
            backImage.sprite = EmptySlot;
            return;
        }
        backImage.sprite = sprite;
    }

    /// <summary>
    /// Snapping the background to prevColor first makes the fade start from that colour instead of
    /// the current one.
    /// </summary>
    void SetTargetColor(Color color, Color prevColor)
    {
        backImage.color = prevColor;
        SetTargetColor(color);
    }

    void SetObjectTargetColors(Color color, Color prevColor)
    {
        if (stateColorObjects.Length != 0)
            stateColorObjects[0].color = prevColor;
        SetObjectTargetColors(color);
    }
    /// <summary>
    /// Records the current background colour as the fade start and restarts the timer; FadeColor
    /// then moves towards the target over ColorChangeFadeTime.
    /// </summary>
    void SetTargetColor(Color color)
    {
        prevColor = backImage.color;
        targetColor = color;
        currentFadeTime = 0;
    }

    /// <summary>
    /// Without state objects there is nothing to fade, and indexing element 0 would fail.
    /// </summary>
    void SetObjectTargetColors(Color color)
    {
        if (stateColorObjects.Length == 0)
            return;
        prevColorObject = stateColorObjects[0].color;
        objTargetColor = color;
        objCurrentFadeTime = 0;
    }

    /// <summary>
    /// Color.Lerp clamps t to 0..1; with a fade time of 0.5 s, after 0.25 s t is 0.5 and the colour
    /// is halfway, and once t reaches 1 the colour equals the target and the timer resets. A fade
    /// time of 0 snaps straight to the target.
    /// </summary>
    void FadeColor()
    {
        if (backImage.color != targetColor)
        {
            if (ColorChangeFadeTime > 0)
            {
                float t = currentFadeTime / ColorChangeFadeTime;
                Color lerpColor = Color.Lerp(prevColor, targetColor, t);
                backImage.color = lerpColor;
                currentFadeTime += Time.deltaTime;
            }
            else
                backImage.color = targetColor;
        }
        else
            currentFadeTime = 0;
    }

    /// <summary>
    /// Works like FadeColor but on the whole stateColorObjects group, comparing only element 0 with
    /// the target.
    /// </summary>
    void FadeObjectColors()
    {
        if (stateColorObjects.Length < 1)
            return;
        if (stateColorObjects[0].color != objTargetColor)
        {
            if (ColorChangeFadeTime > 0)
            {
                float t = objCurrentFadeTime / ColorChangeFadeTime;
                Color lerpColor = Color.Lerp(prevColorObject, objTargetColor, t);
                SetObjectColors(lerpColor);
                objCurrentFadeTime += Time.deltaTime;
            }
            else
                SetObjectColors(objTargetColor);
        }
        else
            objCurrentFadeTime = 0;
    }

    /// <summary>
    /// Order matters within a frame: a release is handled before the dummy is moved, and fades run
    /// after any state changes made by the drop.
    /// </summary>
    void Update()
    {
        CheckDrag();
        Drag();
        FadeColor();
        FadeObjectColors();
    }

    /// <summary>
    /// Takes the circle out of the static lists and drops its character from the selection, so a
    /// destroyed slot does not leave a character counted as selected.
    /// </summary>
    private void OnDestroy()
    {
        if (!isDragDummy)
            circles.Remove(this);
        if (isSlot)
            slotCircles.Remove(this);
        else
            poolCircles.Remove(this);
        if (IsCharacterSelected(character))
            selectedCharacters.Remove(character.GetGameCharacter());
    }
    
    /// <summary>
    /// Returns the live list rather than a copy, so callers see later changes and can change it.
    /// </summary>
    public static List<GameCharacter> GetSelectedCharacters()
    {
        return selectedCharacters;
    }

    /// <summary>
    /// Greys out every pool circle matching the predicate, then reorders the pool: bool ordering
    /// puts non-excluded circles first, and ties sort by GameName, so every pool circle needs a
    /// character once names are compared.
    /// </summary>
    public static void SetExcludedCharacters(Predicate<CompanionCircle> excludeRequirement)
    {
        foreach (var circle in poolCircles)
        {
            if (excludeRequirement(circle))
                circle.SetState(CircleState.Excluded);
        }
        poolCircles.Sort(delegate (CompanionCircle c1, CompanionCircle c2)
        {
            int result = c1.Excluded.CompareTo(c2.Excluded);
            if (result == 0)
                return c1.GetCharacter().GameName().CompareTo(c2.GetCharacter().GameName());
            return result;
        });
        // Sibling indices are aligned with the sorted list so the UI layout shows the same order;
        // indices already right are left untouched.
        for (int i = 0; i < poolCircles.Count; i++)
        {
            if (poolCircles[i].transform.GetSiblingIndex() != i)
                poolCircles[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Places each matching pool circle into the next slot in order and locks both circles as
    /// MustDeploy; it stops once every slot is filled, and needs at least one registered slot when
    /// any circle matches.
    /// </summary>
    public static void SetIncludedCharacters(Predicate<CompanionCircle> includeRequirement)
    {
        int index = 0;
        foreach (var circle in poolCircles)
        {
            if (includeRequirement(circle))
            {
                selectedCompanion = circle;
                // Placement goes through PlaceSelectedCircle, so the slot must be available and
                // the character is added to the selection as a normal drop would add it.
                circle.PlaceSelectedCircle(slotCircles[index]);
                circle.SetState(CircleState.MustDeploy);
                slotCircles[index].SetState(CircleState.MustDeploy);
                index++;
                if (index > slotCircles.Count - 1)
                    return;
            }
        }
    }

    /// <summary>
    /// Lets the caller compute a state for each slot, for example to highlight the slots that can
    /// accept the current drag.
    /// </summary>
    public static void SetSlotStates(Func<CompanionCircle,CircleState> state)
    {
        foreach (var circle in slotCircles)
            circle.SetState(state(circle));
    }

    /// <summary>
    /// Fills the drop circles with available characters
    /// </summary>
    public static void AutoFill()
    {
        // order available drag circles list based on vitality highest to lowest
        List<CompanionCircle> availableCircles = new List<CompanionCircle>(poolCircles);
        // Sorts a copy so poolCircles keeps its display order; vitality sorts descending, so 8
        // comes before 5, and equal vitality falls back to GameName.
        availableCircles.Sort(delegate (CompanionCircle c1, CompanionCircle c2)
        {
            int result = c2.GetCharacter().GetGameCharacter().vitality.CompareTo(c1.GetCharacter().GetGameCharacter().vitality);
            if (result == 0)
                return c1.GetCharacter().GameName().CompareTo(c2.GetCharacter().GameName());
            return result;
        });
        int slot = 0;
        foreach (var circle in availableCircles)
        {
            // Mandatory, excluded and already-placed characters are skipped; the rest go into the
            // first slot whose state is Empty.
            if (!circle.Included && !circle.Excluded && circle.State != CircleState.Dragged)
            {
                for (int r = 0; r < slotCircles.Count; r++)
                    if (slotCircles[r].State == CircleState.Empty)
                {
                    selectedCompanion = circle;
                    // PlaceSelectedCircle acts on selectedCompanion, the pool circle set just
                    // above, so this drops that pool circle's character into slot r.
                    slotCircles[r].PlaceSelectedCircle(slotCircles[r]);
                    slot = r;
                    break;
                }
            }
            // Filling stops once a character has gone into the slot with the last index.
            if (slot == slotCircles.Count -1)
                return;
        }
    }

    /// <summary>
    /// Empties every slot holding a non-mandatory character: with the slot as selectedCompanion and
    /// a null target, PlaceSelectedCircle takes its removal path, returning the pool circle to
    /// Draggable and dropping the character from the selection.
    /// </summary>
    public static void ResetSlots()
    {
        foreach (var circle in slotCircles) {
            if (circle.character != null && !circle.Included) {
                selectedCompanion = circle;
                circle.PlaceSelectedCircle(null);
            }
        }
    }

    /// <summary>
    /// Matches pool circles only, by airtableUID, so the character passed in must not be null.
    /// </summary>
    public static CompanionCircle GetCharacterCircle(Character character)
    {
        for(int i = 0; i < poolCircles.Count;i++)
            if (poolCircles[i].character!= null && poolCircles[i].character.airtableUID == character.airtableUID)
                return poolCircles[i];
        return null;
    }
    /// <summary>
    /// Matches the inspector Tag exactly and returns the first pool circle found, or null.
    /// </summary>
    public static CompanionCircle GetCharacterCircleByTag(string Tag)
    {
        for (int i = 0; i < poolCircles.Count; i++)
            if (Tag == poolCircles[i].Tag)
                return poolCircles[i];
        return null;
    }
    public static CompanionCircle GetSlotCircleByTag(string Tag)
    {
        for (int i = 0; i < slotCircles.Count; i++)
            if (Tag == slotCircles[i].Tag)
                return slotCircles[i];
        return null;
    }

    /// <summary>
    /// Compares airtableUIDs rather than references; null returns false.
    /// </summary>
    public static bool IsCharacterSelected(Character character)
    {
        if (!character)
            return false;

        foreach(var c in selectedCharacters)
            if (character.airtableUID == c.character.airtableUID)
                return true;
        return false;
    }

    /// <summary>
    /// The static lists and callbacks outlive any single circle, so this clears them all together
    /// with the selection, dummy and drag flag; circles register again through Awake or
    /// SetCharacter.
    /// </summary>
    public static void ResetDrag()
    {
        circles.Clear();
        poolCircles.Clear();
        slotCircles.Clear();
        selectedCharacters.Clear();
        OnCharacterSelected = null;
        OnDragStateChanged = null;
        HamburgerCallback = null;
        DefendCallback = null;
        BanterCallback = null;
        selectedCompanion = null;
        dragDummy = null;
        dragEnabled = false;
    }

    public bool IsDraggable()
    {
        // Empty, excluded, mandatory and enemy circles never start a drag, and nothing can be
        // dragged until EnableDrag(true).
        return character && dragEnabled && !Excluded &&  !Included && !isEnemy;
    }

    /// <summary>
    /// Every draggable circle runs this each frame. A press over a circle's TooltipRect starts a
    /// drag from that circle; on release, the first draggable circle to update handles the drop,
    /// and because that clears the static active flag, later circles skip it in the same frame.
    /// </summary>
    void CheckDrag()
    {
        if (!IsDraggable())
            return;
        if (active)
        {
            if (Input.GetMouseButtonUp(0))
            {
                // The dummy's position under the mouse decides the target; a null result falls
                // into the removal path of PlaceSelectedCircle.
                CompanionCircle closestCircle = GetClosestIntersectingCircle(dragDummy);
                PlaceSelectedCircle(closestCircle);
                ActivateDrag(false);
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (Game.game.IsMouseOverUI(canvas.gameObject, TooltipRect.gameObject) && character)
                    ActivateDrag(true);
            }
        }
    }

    /// <summary>
    /// On end, the callback fires before selectedCompanion is cleared so the listener still gets
    /// the circle; on start, it fires after the dummy copies this circle's character and state.
    /// </summary>
    void ActivateDrag(bool enable)
    {
        if (!enable && OnDragStateChanged != null)
            OnDragStateChanged(selectedCompanion, enable);
        active = enable;
        selectedCompanion = (enable == true) ? this : null;
        dragDummy.gameObject.SetActive(enable);
        dragDummy.SetCharacter(enable ? character : null);
        dragDummy.SetState(enable ? selectedCompanion.State : CircleState.Empty);
        if (enable && OnDragStateChanged != null)
            OnDragStateChanged(selectedCompanion, enable);
    }

    void Drag()
    {
        if (active && IsDraggable())
        {
            // The dummy is placed at the screen-space mouse position, which assumes its canvas
            // uses screen coordinates.
            dragDummy.transform.position = Input.mousePosition;
        }
    }

    /// <summary>
    /// Compares squared screen distances: radius is the squared screen width of the dummy, from
    /// corner 0 to corner 2, so a 100 px dummy gives 10000 and a circle whose centre lies within
    /// 100 px qualifies; the nearest available circle that is not mandatory wins.
    /// </summary>
    CompanionCircle GetClosestIntersectingCircle(CompanionCircle circle)
    {
        Vector3[] corners = new Vector3[4];
        circle.backImage.rectTransform.GetWorldCorners(corners);
        Camera cam = Camera.main;
        float radius = Mathf.Pow(cam.WorldToScreenPoint(corners[0]).x - cam.WorldToScreenPoint(corners[2]).x,2);
        CompanionCircle closestCircle = null;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < circles.Count; i++)
        {
            float distance = (cam.WorldToScreenPoint(circles[i].transform.position) - cam.WorldToScreenPoint(circle.transform.position)).sqrMagnitude;
            if (distance < radius && circles[i].isAvailable && !circles[i].Included && (distance < closestDistance))
            {
                closestCircle = circles[i];
                closestDistance = distance;
            }
        }
        return closestCircle;
    }

    void PlaceSelectedCircle(CompanionCircle circle)
    {
        // A drop on nothing, or from a slot onto a pool circle, empties the source slot and
        // returns its pool circle to Draggable; from the pool it changes nothing.
        if (circle == null || (!circle.isSlot && selectedCompanion.isSlot))
        {
            if (!selectedCompanion.isSlot)
                return;
            SetCharacterDrageState(selectedCompanion.character, CircleState.Draggable);
            selectedCharacters.Remove(selectedCompanion.character.GetGameCharacter());
            if (OnCharacterSelected != null)
                OnCharacterSelected(selectedCompanion, false, false);
            Game.game.sound.CompanionCircleDropSfx();
            selectedCompanion.SetCharacter(null);
            selectedCompanion.SetState(CircleState.Empty);
            return;
        }
        // A target that is unavailable ignores the drop.
        if (!circle.isAvailable)
            return;

        if (circle != null)
        {
            // Pool targets are ignored, so dropping a pool character onto a pool circle does
            // nothing.
            if (circle.isSlot)
            {
                if (selectedCompanion.isSlot)
                {
                    // Slot to occupied slot swaps the two characters; the selection stays the
                    // same, so no callback fires, and a mandatory target refuses the swap.
                    if (circle.GetCharacter() != null)
                    {
                        if (circle.Included)
                            return;
                        Character selectedCharacter = circle.character;
                        circle.SetCharacter(selectedCompanion.character);
                        circle.SetState(CircleState.Dragged);
                        Game.game.sound.CompanionCircleDropSfx();
                        selectedCompanion.SetCharacter(selectedCharacter);
                        selectedCompanion.SetState(CircleState.Dragged);
                    }
                    else
                    {
                        // Slot to empty slot moves the character; the callback's third argument is
                        // true because the character was already placed.
                        circle.SetCharacter(selectedCompanion.character);
                        circle.SetState(CircleState.Dragged);
                        if (OnCharacterSelected != null)
                            OnCharacterSelected(circle, true, true);
                        Game.game.sound.CompanionCircleDropSfx();
                        selectedCompanion.SetCharacter(null);
                        selectedCompanion.SetState(CircleState.Empty);
                    }
                }
                else
                {
                    // Pool to slot: any previous occupant is released back to its pool circle and
                    // dropped from the selection, with a deselect callback.
                    if (circle.character != null)
                    {
                        if (circle.Included)
                            return;
                        // Dropping a character onto the slot it already holds changes nothing.
                        if (circle.character.airtableUID == selectedCompanion.character.airtableUID)
                            return;
                        SetCharacterDrageState(circle.character, CircleState.Draggable);
                        selectedCharacters.Remove(circle.character.GetGameCharacter());
                        if (OnCharacterSelected != null)
                            OnCharacterSelected(circle, false, false);
                    }
                    // If the dragged character already sits in another slot, that slot is emptied
                    // so it appears only once; otherwise it is new to the selection.
                    CompanionCircle cCircle = GetSelectedSlot(selectedCompanion.character);
                    if (cCircle != null)
                    {
                        cCircle.SetCharacter(null);
                        cCircle.SetState(CircleState.Empty);
                    }
                    else
                        selectedCharacters.Add(selectedCompanion.gCharacter);
                    circle.SetCharacter(selectedCompanion.character);
                    circle.SetState(CircleState.Dragged);                    
                    // The pool circle turns gold to show its character is placed; the callback's
                    // third argument tells whether it came from another slot.
                    selectedCompanion.SetState(CircleState.Dragged);
                    if (OnCharacterSelected != null)
                        OnCharacterSelected(circle, true, cCircle != null);
                    Game.game.sound.CompanionCircleDropSfx();
                }
            }
        }
    }

    /// <summary>
    /// Makes this circle the source and drops it onto the given circle, as a mouse release would.
    /// </summary>
    public void PlaceCircle(CompanionCircle circle)
    {
        selectedCompanion = this;
        PlaceSelectedCircle(circle);
    }

    /// <summary>
    /// Sets the state of the first pool circle holding the character, matched by airtableUID; slots
    /// are skipped.
    /// </summary>
    void SetCharacterDrageState(Character character, CircleState state)
    {
        for (int i = 0; i < circles.Count; i++)
            if (circles[i].character != null && circles[i].character.airtableUID == character.airtableUID && !circles[i].isSlot)
            {
                circles[i].SetState(state);
                return;
            }
    }

    /// <summary>
    /// Returns the slot holding the character, matched by airtableUID, or null when it is not
    /// placed.
    /// </summary>
    CompanionCircle GetSelectedSlot(Character character)
    {
        for (int i = 0; i < slotCircles.Count; i++)
            if (slotCircles[i].character != null && slotCircles[i].character.airtableUID == character.airtableUID)
                return slotCircles[i];
        return null;
    }

    /// <summary>
    /// Sets the delegate for when the dragged character is selected
    /// </summary>
    /// <param name="callback"></param>
    public static void SetCharacterSelectCallback(Action<CompanionCircle, bool, bool> callback) { OnCharacterSelected = callback; }

    /// <summary>
    /// Excecutes on drag start or end
    /// </summary>
    public static void SetDragStateChangeCallback(Action<CompanionCircle, bool> callback) { OnDragStateChanged = callback; }
    /// <summary>
    /// The dummy must be set before any drag starts, because ActivateDrag uses it.
    /// </summary>
    public static void SetDragDummy(CompanionCircle dummy) { dragDummy = dummy; }
    public static void EnableDrag(bool enable) { dragEnabled = enable; }
}

#endregion

#region GoodsTrade.DRAG.cs
/// <summary>
/// Holds the state of one goods drag as public fields with no behaviour of its own; whatever code
/// runs the drag reads and writes them.
/// </summary>
public class GoodsDrag
{
    public bool moved;
    public bool jumpback;
    public bool finish;
    public bool shift;
    public GoodsBox goodsBox;
    public CargoEquipmentData equipmentData;
    public bool isLeftEquipment;
    public MountBox mountBox;
    public MarketBox marketBox;
    public CargoSlot targetslot;
    /// <summary>
    /// The class sets no defaults, so qty starts at 0 and the position fields start at the zero
    /// vector until the caller fills them.
    /// </summary>
    public int qty;
    public Vector3 startmousepos;
    public Vector3 startholderpos;
}

#endregion
