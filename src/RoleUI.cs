/*
 * Runs the drag-and-drop panel for assigning caravan characters to nine role slots, drawn from a
 * scrollable pool of companion circles. TabInit stores the current role assignments as a baseline.
 * Update then shows the panel, and whenever the panel is on top and the caravan asks for a refresh
 * it rebuilds the pool, the slots and the drag callbacks. Drag and select events from the static
 * CompanionCircle hooks go to OnDragStateChanged and OnCharacterSelected, which write changes to
 * game.caravan.role. Outside camp and settlement, changes need the resourcefulness toggle, whose
 * cost is charged, refunded or turned into a cooldown when the panel closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoleUI : BaseUI
{
    private const int ROLE_BOTTOM_CHARACTERS = 7;
    private const int ROLE_BOTTOM_CHARACTERS_NEW = 12;
    /// <summary>
    /// Number of role slots, found as children Select1 to Select9; the count must match the 1-based
    /// cases in IndexToRoleType.
    /// </summary>
    private const int ROLE_TOP_CHARACTERS = 9;
    /// <summary>
    /// Lower bound on grid columns, and the number of columns treated as visible when deciding
    /// whether the grid can scroll right.
    /// </summary>
    private const int MIN_GRID_COLUMNS = 6;

    [Header("Text")]
    public TextMeshProUGUI availRoles;
    public TextMeshProUGUI deputyAccess;

    [Header("Images")]
    public Image AuthorityFrame;
    public Image AccessFrame;

    [Header("Sprites")]
    public Sprite Authority;
    public Sprite AuthorityFull;

    [Header("Buttons")]
    public Button btnLeft;
    public Button btnRight;
    public Button btnReset;
    public Toggle btnResourcefulness;

    [Header("Holders")]
    public GameObject companionPool;
    public GameObject crewHolder;
    public GameObject roleHolder;
    public GridLayoutGroup companionGrid;

    [Header("Other")]
    public CompanionCircle dragDummy;

    [Header("Prefabs")]
    public GameObject companionCirclePrefab;

    /// <summary>
    /// Filled by CharactersChanged and read by SetAvailableRoles, SetGridColumns and
    /// UpdateCompanionPool.
    /// </summary>
    private List<Character> characters = new List<Character>();
    private List<CompanionCircle> roleSlots = new List<CompanionCircle>();
    private List<CompanionCircle> companionCircles = new List<CompanionCircle>();
    /// <summary>
    /// Union of the roles any current character can take, without duplicates; a slot whose role is
    /// missing here shows as EmptyNotAvailable.
    /// </summary>
    private List<RoleType> availableRoles = new List<RoleType>();
    /// <summary>
    /// Role assignments captured in TabInit; IsDefaultRoleState compares the slots against it and
    /// ResetToDefaultState restores it.
    /// </summary>
    private List<CaravanRole> baseRoleState = new List<CaravanRole>();

    private bool rfOn = false;
    private int scrollIndex = 0;
    /// <summary>
    /// False from TabInit until ResetCompanionCircles finishes, so toggle changes made during setup
    /// neither invalidate the UI nor charge resourcefulness.
    /// </summary>
    private bool circlesInitialized = false;
    /// <summary>
    /// True from the end of TabInit until OnDisable; charging, refunding and reverting in
    /// ButtonResourcefulness only happen while it is set.
    /// </summary>
    private bool wasAlreadyOpen = false;

    private int MaxGridColumns { get => companionGrid.constraintCount; set => companionGrid.constraintCount = value; }

    void Awake()
    {
        // Toggle.onValueChanged also fires when code assigns isOn and the value changes, so the
        // writes in ButtonReset, OnDisable and TabInit run this handler too.
        btnResourcefulness.onValueChanged.AddListener(ButtonResourcefulness);
        
        prefab = Resources.Load("Caravan/Prefab/RoleUI") as GameObject;
    }

    void Start()
    {
        // Keeps the panel invisible until the first Update sets alpha back to 1.
        instance.GetComponent<CanvasGroup>().alpha = 0f;

        tooltip.InstanceTransform.localScale = Vector3.one;

        // CharactersChanged must run before SetAvailableRoles, which reads the characters list it
        // fills.
        CharactersChanged();
        SetAvailableRoles();

        FindBaseComponents(-1);

        Initialize();
    }

    protected void Initialize() {
        GameObject backGround = holder.transform.Find("Back").gameObject;

        // Both holders stay hidden until Update turns them on.
        crewHolder.SetActive(false);
        roleHolder.SetActive(false);

        deputyAccess.gameObject.SetActive(false);

        // The tooltip text is built once here; Update later replaces it through UpdateLink when a
        // refresh happens.
        tooltip.AddLink("role", "buttonRF", GetRFButtonTooltip(), canvas.gameObject, btnResourcefulness.gameObject, true);
    }

    /// <summary>
    /// While a drag is active, each slot's state is computed against the dragged circle, with camp
    /// rules when changes are allowed and read-only highlighting otherwise. When the drag ends, the
    /// states are recomputed from the role availability rules and the frames are restored.
    /// </summary>
    private void OnDragStateChanged(CompanionCircle selected, bool active)
    {
        if (active)
        {
            CompanionCircle.SetSlotStates((circle) => 
            { 
                if (CanDrag())
                    return GetCampDragSlotState(selected, circle);
                else 
                {
                    // The access frame is shown only while dragging is blocked; the drag-end
                    // branch hides it again.
                    AccessFrame.gameObject.SetActive(true);
                    return GetDragSlotState(selected, circle);
                }
            });
        }
        else
        {
            CompanionCircle.SetSlotStates((circle) =>
            {
                // On the road with resourcefulness off, any occupied slot is locked as Excluded
                // before the other checks run.
                if ((!game.camp.IsCamping()) && (!game.caravan.InSettlement()))
                {
                    if (!rfOn && circle.GetCharacter() != null)
                    {
                        return CircleState.Excluded;
                    }
                }

                if (game.camp.IsCamping() || game.caravan.InSettlement() || rfOn)
                {
                    if (availableRoles.Contains(ParseStringToRole(circle.Tag)))
                    {
                        if (circle.GetCharacter())
                            return CircleState.Dragged;
                        else
                            return CircleState.Empty;
                    }
                    else
                        return CircleState.EmptyNotAvailable;
                }
                else
                {
                    if (availableRoles.Contains(ParseStringToRole(circle.Tag)))
                    {
                        if (circle.GetCharacter())
                            return CircleState.NotDraggable;
                        else
                            return CircleState.Empty;
                    }
                    else
                        return CircleState.EmptyNotAvailable;
                }
            });
            
            AccessFrame.gameObject.SetActive(false);
            AuthorityFrame.sprite = Authority;
        }

        UpdateButtons();
    }

    /// <summary>
    /// Decides how a target slot looks while a character is dragged with changes allowed. An
    /// occupied slot is highlighted as a swap. An empty slot is refused only when the authority
    /// limit is reached and the drag would add a new role holder. Example: authority 3 with 3 roles
    /// filled means a pool character who holds no role gets EmptyNotAvailableHighlighted. A drag
    /// that starts from a slot, or a character who is already selected, only moves an existing
    /// role, so the count stays the same and the slot is allowed.
    /// </summary>
    private CircleState GetCampDragSlotState(CompanionCircle selected, CompanionCircle circle) {
        if (selected.GetCharacter().GetGameCharacter().IsRoleAvailableAndActive(ParseStringToRole(circle.Tag)))
        {
            if (circle.GetCharacter())
                return CircleState.DraggedHighlighted;
            else
            {
                if (game.caravan.role.GetCount() >= game.caravan.GetProperty(Prop.Authority, true))
                {
                    if (selected.isSlot)
                        return CircleState.EmptyHighlighted;
                    else if (CompanionCircle.IsCharacterSelected(selected.GetCharacter()))
                        return CircleState.EmptyHighlighted;
                    else
                    {
                        // Switches the authority frame to its full sprite to show why the slot is
                        // refused; the drag-end branch resets it.
                        AuthorityFrame.sprite = AuthorityFull;
                        return CircleState.EmptyNotAvailableHighlighted;
                    }
                }

                return CircleState.EmptyHighlighted;
                
            }   
        }
        else
        {
            if (circle.GetCharacter())
                return CircleState.DraggedNotAvailable;
            else
                return CircleState.EmptyNotAvailable;
        }
    }

    /// <summary>
    /// Used when changes are blocked: slots the character could fill are still highlighted, but
    /// every state is a NotAvailable variant.
    /// </summary>
    private CircleState GetDragSlotState(CompanionCircle selected, CompanionCircle circle) {
        if (selected.GetCharacter().GetGameCharacter().IsRoleAvailableAndActive(ParseStringToRole(circle.Tag)))
        {
            if (circle.GetCharacter())
                return CircleState.DraggedNotAvailableHighlighted;
            else
                return CircleState.EmptyNotAvailableHighlighted;
        }
        else
        {
            if (circle.GetCharacter())
                return CircleState.DraggedNotAvailable;
            else
                return CircleState.EmptyNotAvailable;
        }
    }

    /// <summary>
    /// slotChanged means the character moved from one slot to another, so the old role is removed
    /// before the new one is added; the character is not meant to hold two roles. Deselecting
    /// removes the role. The authority count text is refreshed either way.
    /// </summary>
    private void OnCharacterSelected(CompanionCircle circle, bool selected, bool slotChanged)
    {
        if (selected)
        {
            if (slotChanged)
            {
                game.caravan.role.RemoveCharacter(circle.GetCharacter(), false);
                game.caravan.role.AddCharacter(circle.GetCharacter().GetName(), ParseStringToRole(circle.Tag));
            }
            else
                game.caravan.role.AddCharacter(circle.GetCharacter().GetName(), ParseStringToRole(circle.Tag));
        }
        else
            game.caravan.role.RemoveCharacter(circle.GetCharacter(), false);

        UpdateAuthority();
    }

    public void CharactersChanged()
    {
        characters.Clear();

        // Rebuilds the list from the caravan's game characters, storing each one's Character
        // component.
        foreach (GameCharacter gameCharacter in game.caravan.GetCharacters(false, true))
            characters.Add(gameCharacter.character);
    }

    /// <summary>
    /// Example: A can take GuardCaptain and Scoutmaster and B can take Scoutmaster, giving
    /// [GuardCaptain, Scoutmaster].
    /// </summary>
    private void SetAvailableRoles()
    {
        availableRoles.Clear();

        foreach (Character character in characters)
        {
            foreach (RoleType role in character.GetGameCharacter().GetAvailableRoles().ToArray())
            {
                if (!availableRoles.Contains(role))
                    availableRoles.Add(role);
            }
        }
    }

    /// <summary>
    /// Slot tags hold RoleType names set in UpdateSlots; Enum.Parse throws for a string that names
    /// no RoleType.
    /// </summary>
    private RoleType ParseStringToRole(string text)
    {
        return (RoleType)Enum.Parse(typeof(RoleType), text);
    }

    /// <summary>
    /// Maps slot numbers 1 to 9 to roles, which fixes the slot order on screen; any other index
    /// gives Unknown.
    /// </summary>
    private RoleType IndexToRoleType(int index)
    {
        switch (index)
        {
            case 1:
                return RoleType.GuardCaptain;
            case 2:
                return RoleType.Scoutmaster;
            case 3:
                return RoleType.ChiefHandler;
            case 4:
                return RoleType.SlaveDriver;
            case 5:
                return RoleType.MarauderPrime;
            case 6:
                return RoleType.SuperCargo;
            case 7:
                return RoleType.Venatoris;
            case 8:
                return RoleType.TreasureHunter;
            case 9:
                return RoleType.Spellweaver;
            default:
                return RoleType.Unknown;
        }
    }

    /// <summary>
    /// True only if every slot matches the baseline. An occupied slot needs a baseline entry with
    /// the same role and the same airtableUID, and an empty slot needs no baseline entry for its
    /// role. Baseline entries for roles without a slot are not checked, and an empty slot list
    /// gives true.
    /// </summary>
    private bool IsDefaultRoleState()
    {       
        foreach (CompanionCircle slot in roleSlots)
        {
            bool matchFound = false;
            if (slot.GetCharacter())
            {
                if (baseRoleState.Find(r => r.type == ParseStringToRole(slot.Tag) && slot.GetCharacter().airtableUID == r.character.airtableUID) != null)
                    matchFound = true;
            }
            else
            {
                CaravanRole role = baseRoleState.Find(r => r.type == ParseStringToRole(slot.Tag));
                if (role == null)
                    matchFound = true;
            }

            if (!matchFound)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Example: with 8 columns, scrollIndex can go up to 2, because 8 - 2 = 6 is no longer greater
    /// than 6.
    /// </summary>
    private bool CanScrollRoleCharsToRight()
    {
        return (MaxGridColumns - scrollIndex) > MIN_GRID_COLUMNS;
    }

    private bool CanScrollRoleCharsToLeft()
    {
        return (scrollIndex > 0);
    }

    public void ButtonLeft()
    {
        if(CanScrollRoleCharsToLeft())
        {
            Console.ClickLog("role.ButtonLeft");

            game.sound.ClickSfx();
            scrollIndex--;
            UpdateScroll();
        }
    }

    public void ButtonRight()
    {
        if (CanScrollRoleCharsToRight())
        {
            Console.ClickLog("role.ButtonRight");

            game.sound.ClickSfx();
            scrollIndex++;
            UpdateScroll();
        }
    }

    /// <summary>
    /// Outside setup, turning the toggle on deducts RoleChangeRFCost and turning it off adds it
    /// back. For example, with a cost of 5 the caravan loses 5 when the toggle goes on and regains
    /// 5 when it goes off. Turning it off also reverts any changed roles to the baseline.
    /// </summary>
    public void ButtonResourcefulness(bool isOn)
    {
        rfOn = isOn;

        if (circlesInitialized)
        {
            game.caravan.InvalidateUI();

            if (wasAlreadyOpen)
                game.caravan.AddProperty(Prop.Resourcefulness, (isOn ? -1 : 1) * LeaderTweak.RoleChangeRFCost, false);
        }
            
        if (!isOn && !IsDefaultRoleState() && wasAlreadyOpen)
            ResetToDefaultState();
    }

    /// <summary>
    /// Hamburger callback: stores the character's index in the caravan list in the static
    /// Caravan.charIndex, then opens left tab 2. Circles without a character are ignored.
    /// </summary>
    private void OpenCharacterUI(CompanionCircle circle)
    {
        if (!circle.GetCharacter())
            return;
        
        Console.ClickLog("deputies.CompanionStat " + circle.GetCharacter().GameName(false));

        Caravan.charIndex = game.caravan.characters.IndexOf(circle.GetCharacter().GetGameCharacter());
        BaseUIEx.Instance.OnLeftTabClicked(2);
    }

    /// <summary>
    /// After restoring the baseline on the road, switching the toggle off runs
    /// ButtonResourcefulness(false), which refunds the cost. Because the state now matches the
    /// baseline, that handler does not reset again.
    /// </summary>
    public void ButtonReset()
    {
        ResetToDefaultState();

        UpdateButtons();

        if(rfOn && !game.camp.IsCamping() && !game.caravan.InSettlement())
            btnResourcefulness.isOn = false;
    }

    /// <summary>
    /// Works in two passes. The first calls PlaceCircle(null) on occupied slots whose role has no
    /// baseline entry. The second puts each baseline character's circle into the slot for their
    /// role.
    /// </summary>
    private void ResetToDefaultState()
    {
        foreach (CompanionCircle slot in roleSlots)
        {
            if (baseRoleState.Find(r => r.type == ParseStringToRole(slot.Tag)) == null)
            {
                if (slot.GetCharacter() != null)
                    slot.PlaceCircle(null);
            }
        }

        foreach (CompanionCircle slot in roleSlots)
        {
            CaravanRole role = baseRoleState.Find(r => r.type == ParseStringToRole(slot.Tag));
            if (role != null)
                CompanionCircle.GetCharacterCircle(role.character).PlaceCircle(slot);
        }
    }

    private void UpdateButtons()
    {
        bool isDefault = IsDefaultRoleState();

        // Reset is offered only when the roles differ from the baseline and changes are currently
        // allowed.
        btnReset.interactable = !isDefault && CanDrag();

        if (!game.camp.IsCamping() && !game.caravan.InSettlement() && rfOn)
            UpdateRFButtonState();
    }

    private void UpdateScroll()
    {
        // A negative left padding shifts the grid by 3 cells plus 2.5 spacings, then by one cell
        // plus one spacing per scroll step. Example: cell 100, spacing 10 and scrollIndex 1 give
        // -325 - 110 = -435.
        RectOffset padding = new RectOffset((int)(-(int)(3.0f * companionGrid.cellSize.x + 2.5f * companionGrid.spacing.x) - scrollIndex * (companionGrid.cellSize.x + companionGrid.spacing.x)), companionGrid.padding.right, companionGrid.padding.top, companionGrid.padding.bottom);
        companionGrid.padding = padding;

        btnLeft.interactable = CanScrollRoleCharsToLeft();
        btnRight.interactable = CanScrollRoleCharsToRight();
    }

    private void SetGridColumns()
    {
        // Half the characters, rounded up, with a minimum of MIN_GRID_COLUMNS. Example: 15
        // characters give 8 columns, and 9 characters give ceil(4.5) = 5, raised to 6.
        int columns = Mathf.CeilToInt(characters.Count / 2.0f);
        MaxGridColumns = ((columns < MIN_GRID_COLUMNS) ? MIN_GRID_COLUMNS : columns);
    }

    /// <summary>
    /// First destroys pool circles whose character is no longer in the caravan. Then, for each
    /// character in order, it reuses the pool circle with a matching airtableUID or creates one
    /// from the prefab. Finally it sets which circles cannot be dragged.
    /// </summary>
    private void UpdateCompanionPool()
    {
        bool found;
        foreach (CompanionCircle circle in companionCircles)
        {
            found = false;
            foreach (Character character in characters)
            {
                if (circle.GetCharacter().airtableUID == character.airtableUID)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                Destroy(circle.gameObject);
        }

        companionCircles.Clear();
        for(int i = 0; i < characters.Count; i++)
        {
            // Tooltip keys are numbered from 1 by the character's position in the list.
            string circleName = "companionCircle" + (i + 1).ToString();
            
            // Unity's Destroy takes effect at the end of the frame, so just-destroyed circles can
            // still be found here; their characters are no longer listed, so they do not match.
            CompanionCircle circle = new List<CompanionCircle>(companionPool.transform.GetComponentsInChildren<CompanionCircle>()).Find(predicateC => predicateC.GetCharacter().airtableUID == characters[i].airtableUID);
            // A matching circle already in the list is not reused twice; a new circle is created
            // from the prefab instead.
            if (circle && !companionCircles.Contains(circle))
            {
                companionCircles.Add(circle);
                circle.RegisterIfNeeded();
                circle.SetCharacter(circle.GetCharacter());

                if (CompanionCircle.IsCharacterSelected(circle.GetCharacter()))
                    circle.SetState(CircleState.Dragged);

                string tooltipText = Tooltip.GetDescription("CompanionHead");
                tooltipText = tooltipText.Replace("%name%", circle.GetCharacter().GameName(false));

                // The role-disabled note is added whenever the camp is not active.
                if (!game.camp.IsCamping())
                    tooltipText += "\n\n" + GeneralSettings.RoleDisabled; 
                circle.AddTooltip(tooltip, "role", circleName, tooltipText, gameObject, true);
            }
            else
            {
                CompanionCircle newCircle = Instantiate(companionCirclePrefab, companionPool.transform).GetComponent<CompanionCircle>();
                newCircle.SetCharacter(characters[i]);
                newCircle.canvas = canvas;
                companionCircles.Add(newCircle);

                string tooltipText = Tooltip.GetDescription("CompanionHead");
                tooltipText = tooltipText.Replace("%name%", newCircle.GetCharacter().GameName(false));

                if (!game.camp.IsCamping())
                    tooltipText += "\n\n" + GeneralSettings.RoleDisabled;
                newCircle.AddTooltip(tooltip, "role", circleName, tooltipText, gameObject, true);
            }
        }

        // With changes allowed, only severely or mortally wounded characters are excluded; when
        // changes are blocked, every circle is excluded.
        CompanionCircle.SetExcludedCharacters((circle) =>
        {
            if (CanDrag())
                return (circle.GetCharacter().GetGameCharacter().IsSeverelyWounded() || circle.GetCharacter().GetGameCharacter().IsMortallyWounded());
            else
                return true;
        });
    }

    /// <summary>
    /// Clears each slot, tags it with its role name and places the current role holder's circle in
    /// it. The pool must already exist, because GetCharacterCircle looks up circles by character.
    /// </summary>
    private void UpdateSlots()
    {
        roleSlots.Clear();
        for (int i = 1; i <= ROLE_TOP_CHARACTERS; i++)
        {
            CompanionCircle roleSlot = roleHolder.transform.Find("Select" + i).gameObject.GetComponent<CompanionCircle>();

            roleSlot.SetCharacter(null);
            roleSlot.canvas = canvas;
            roleSlot.Tag = IndexToRoleType(i).ToString();

            roleSlots.Add(roleSlot);

            Character character = game.caravan.role.GetCharacter(IndexToRoleType(i));
            if (character)
                CompanionCircle.GetCharacterCircle(character).PlaceCircle(roleSlot);

            string tooltipPath = "TopChar" + i;

            roleSlot.AddTooltip(tooltip, "role", tooltipPath, Role.GetTooltip(ParseStringToRole(roleSlot.Tag), null, true), gameObject, true);
        }

        CompanionCircle.SetSlotStates((circle) =>
        {
            // When changes are blocked, occupied slots are locked as Excluded.
            if (!CanDrag())
            {
                if (circle.GetCharacter() != null)
                    return CircleState.Excluded;
            }

            if (game.camp.IsCamping() || game.caravan.InSettlement() || rfOn)
            {
                if (availableRoles.Contains(ParseStringToRole(circle.Tag)))
                {
                    if (circle.GetCharacter())
                        return CircleState.Dragged;
                    else
                        return CircleState.Empty;
                }
                else
                    return CircleState.EmptyNotAvailable;
            }
            else
            {
                if (availableRoles.Contains(ParseStringToRole(circle.Tag)))
                {
                    if (circle.GetCharacter())
                        return CircleState.NotDraggable;
                    else
                        return CircleState.Empty;
                }
                else
                    return CircleState.EmptyNotAvailable;
            }
        });


        AccessFrame.gameObject.SetActive(false);
        AuthorityFrame.sprite = Authority;
    }

    private void UpdateAuthority()
    {
        // Shows filled roles over authority; for example, 2 roles filled with authority 4 shows
        // "2/4".
        availRoles.text = game.caravan.role.GetCount().ToString() + "/" + game.caravan.GetProperty(Prop.Authority, true).ToString();
    }

    private void UpdateDeputyAccess()
    {
        // The red access warning appears only on the road, outside camp and settlement.
        if (!game.camp.IsCamping() && !game.caravan.InSettlement())
        {
            deputyAccess.gameObject.SetActive(true);
            deputyAccess.text = "<color=" + VisualTweak.Red + ">" + TextTemplate.GetText(TextTemplateType.Deputy, "DeputyAccess",true) + "</color>";

        }
        else
            deputyAccess.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuild order matters: characters are refreshed first, then the grid columns and scroll,
    /// then the available roles, the pool, and finally the slots that depend on the pool. The
    /// callbacks and the drag dummy are registered before drag is enabled, and the panel is then
    /// marked as initialized.
    /// </summary>
    private void ResetCompanionCircles()
    {
        CompanionCircle.ResetDrag();
        scrollIndex = 0;

        CompanionCircle.SetHamburgerCallback(OpenCharacterUI);

        CharactersChanged();
        SetGridColumns();
        UpdateScroll();
        SetAvailableRoles();
        UpdateCompanionPool();
        UpdateSlots();

        CompanionCircle.SetExcludedCharacters((circle) =>
        {
            if (CanDrag())
                return (circle.GetCharacter().GetGameCharacter().IsSeverelyWounded() || circle.GetCharacter().GetGameCharacter().IsMortallyWounded());
            else
                return true;
        });
        CompanionCircle.SetDragStateChangeCallback(OnDragStateChanged);
        CompanionCircle.SetCharacterSelectCallback(OnCharacterSelected);
        CompanionCircle.SetDragDummy(dragDummy);
        CompanionCircle.EnableDrag(true);
        
        circlesInitialized = true;
    }

    public bool IsTop()
    {
        // The panel counts as on top only when the base UI is on top and neither the console nor
        // the bug report is open.
        return (BaseUIEx.IsTop() && !Console.open && !BugReport.open);
    }

    public bool OnTop()
    {
        return IsTop();
    }

    /// <summary>
    /// In camp or a settlement, changes are always allowed. On the road they are allowed only with
    /// resourcefulness on and only when the caravan permits a resourcefulness role change.
    /// </summary>
    private bool CanDrag()
    {
        if ((!game.camp.IsCamping()) && (!game.caravan.InSettlement()))
        {
            if (rfOn)
                return (game.caravan.CanRFRoleChange());
            else
                return false;
        }

        return true;
    }

    private void UpdateRFButtonState()
    {
        // Interactable when the cooldown allows it and there is enough resourcefulness, or when it
        // is already on, so it can still be switched off.
        btnResourcefulness.interactable = (game.caravan.CanRFRoleChange() && (game.caravan.GetProperty(Prop.Resourcefulness, true) >= LeaderTweak.RoleChangeRFCost || rfOn));
    }

    /// <summary>
    /// Built from the base description, a red warning when resourcefulness is too low and the
    /// toggle is off, the remaining cooldown days when a change is not yet allowed, and a cost
    /// line. Example: next change day 12 and current day 9 give 3.
    /// </summary>
    private string GetRFButtonTooltip()
    {
        string tooltipComplete = Tooltip.GetDescription("DeputyRFChange") + "\n";

        if (game.caravan.GetProperty(Prop.Resourcefulness, true) < LeaderTweak.RoleChangeRFCost && !rfOn)
            tooltipComplete += "\n<color=" + Tooltip.red + ">" + Tooltip.GetDescription("LeaderInactiveRF") + "</color>\n";

        if (!game.caravan.CanRFRoleChange())
        {
            string tooltipRemainingDays = Tooltip.GetDescription("DeputyRFDays");
            tooltipRemainingDays = tooltipRemainingDays.Replace("%remainingdays%", (game.caravan.nextRFRoleChangeDay - game.calendar.GetDayStamp()).ToString());

            tooltipComplete += "\n" + tooltipRemainingDays;
        }

        string tooltipCost = Tooltip.GetDescription("DeputyRFCost");
        tooltipCost = tooltipCost.Replace("%cost%", LeaderTweak.RoleChangeRFCost.ToString());

        tooltipComplete += "\n" + tooltipCost;

        return tooltipComplete;
    }

    void Update()
    {
        // Runs every frame; only the block below is gated on being on top and on a pending caravan
        // refresh.
        instance.GetComponent<CanvasGroup>().alpha = 1f;

        UpdateTab();
        Tooltip.ActivatePage("role", OnTop());

        crewHolder.SetActive(true);
        roleHolder.SetActive(true);

        if (OnTop() && game.caravan.IsNeedRefresh())
        {
            UpdateRFButtonState();
            // The toggle is hidden only when the camp UI is open while the caravan is in a
            // settlement.
            btnResourcefulness.gameObject.SetActive(!game.caravan.IsOpenCampUI() || !game.caravan.InSettlement());

            ResetCompanionCircles();

            // Here reset depends only on whether the roles differ from the baseline.
            btnReset.interactable = !IsDefaultRoleState();

            tooltip.UpdateLink("buttonRF", GetRFButtonTooltip());

            UpdateAuthority();

            UpdateDeputyAccess();
        }
    }

    /// <summary>
    /// If resourcefulness was on and the roles changed, the caravan's next role-change day is set.
    /// If it was on and nothing changed, the cost is refunded. wasAlreadyOpen is cleared before the
    /// toggle is reset, so that reset neither charges nor reverts.
    /// </summary>
    void OnDisable()
    {
        if (rfOn && !IsDefaultRoleState())
        {
            game.caravan.SetNextRFRoleChangeDay();
        }
        else if (rfOn && IsDefaultRoleState())
        {
            game.caravan.AddProperty(Prop.Resourcefulness, LeaderTweak.RoleChangeRFCost, false);
            game.caravan.InvalidateUI();
        }

        wasAlreadyOpen = false;
        btnResourcefulness.isOn = false;
    }

    /// <summary>
    /// Captures the current roles as the baseline and marks the circles for a rebuild. A toggle
    /// left on from before is switched off while both flags are false, so no cost is charged or
    /// refunded.
    /// </summary>
    public void TabInit()
    {
        scrollIndex = 0;
        baseRoleState.Clear();
        baseRoleState.InsertRange(0, game.caravan.role.GetRoles());

        circlesInitialized = false;

        UpdateRFButtonState();

        if (!wasAlreadyOpen && btnResourcefulness.isOn)
            btnResourcefulness.isOn = false;

        wasAlreadyOpen = true;
    }
}
