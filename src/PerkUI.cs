/*
 * Drives the character advancement screen. The player spends caravan Insight on Prowess levels,
 * then spends the Proficiency gained on perks and combat ability levels. All of these are held as
 * pending state in a VirtualPerk until Confirm writes them to the character. Initialize creates
 * the VirtualPerk and calls InitializeStats, which snapshots the character's perks, skills,
 * Prowess and Insight into the reset lists and rebuilds the perk columns from them. The prowess
 * and ability buttons wired in FindComponents edit only that pending state; Update then rolls back
 * ability picks whose dependencies fail and redraws. ClickReset rebuilds from the snapshot, while
 * ClickConfirm commits the changes and takes a new snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PerkUI : MonoBehaviour
{
    /// <summary>
    /// Owner screen. When it is set, Close hands the closing to it; otherwise Close only
    /// invalidates the caravan UI.
    /// </summary>
    [SerializeField]
    private Vagrus.UI.CharUI2 parentUI;

    [SerializeField]
    private Sprite spriteButtonActive;

    [SerializeField]
    private Sprite spriteButtonInactive;

    [SerializeField]
    private Sprite spriteButtonNotavail;

    /// <summary>
    /// Sprite for combat ability levels the character already owned when the snapshot was taken, as
    /// opposed to levels picked in this session.
    /// </summary>
    [SerializeField]
    private Sprite spriteButtonOldActive;

    [SerializeField]
    private Sprite spriteProwessActive;

    [SerializeField]
    private Sprite spriteProwessInactive;

    [SerializeField]
    private Sprite spriteProwessNotavail;

    /// <summary>
    /// Pending, uncommitted prowess, insight, proficiency and perk levels that every edit goes
    /// through; replaced on each Initialize, so nothing pending survives reopening.
    /// </summary>
    public VirtualPerk virtualPerk;

    private ButtonIcons buttonIcons;
    /// <summary>
    /// When true, the next Update frame that needs a refresh calls InitializeStats, which clears
    /// it. Starting true makes the first refresh take a snapshot.
    /// </summary>
    private bool reset = true;
    /// <summary>
    /// Static and read by Awake through game.caravan, so it must be assigned before any instance
    /// wakes.
    /// </summary>
    public static Game game;
    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;
    public GameObject holder;
    private GameObject back;
    private GameObject combatPerkMask;
    private GameObject combatPerkInstanceHolder;
    /// <summary>
    /// Captured once at the end of FindComponents; UpdateCPScroll offsets the perk holder's y from
    /// this value.
    /// </summary>
    private Vector3 combatPerkHolderOrigPos;
    private ButtonUI buttonRevert;
    public ButtonUI buttonClose;
    public ButtonUI buttonConfirm;
    /// <summary>
    /// Lets BuildPerkColumns skip the rebuild until a forced call clears it.
    /// </summary>
    private bool perkbuilt;
    private List<PerkPerkColumnUI> perkColumns = new List<PerkPerkColumnUI>();
    private List<GameObject> combatAbilityGOHolder = new List<GameObject>();
    private GameCharacter gchar;
    private bool hireling;
    /// <summary>
    /// Nine prowess buttons in order; index b stands for prowess level b + 1.
    /// </summary>
    public List<Button> prowessBtnList = new List<Button>();
    /// <summary>
    /// One row per ability slot, created in FindComponents; holds the levels selected in this
    /// session, indexed like resetCombatAbilities.
    /// </summary>
    private List<CombatAbility> combatAbilitiesList = new List<CombatAbility>();
    /// <summary>
    /// The reset lists hold the character's state captured by InitializeStats. Revert returns to
    /// them, and the change checks compare against them. The MAX lists come from
    /// Perk.GetMaximumForCharacter for the same perk types.
    /// </summary>
    private List<PerkEntry> resetAttributes = new List<PerkEntry>();
    private List<PerkEntry> resetProfessions = new List<PerkEntry>();
    private List<Skill> resetCombatAbilities = new List<Skill>();
    private List<PerkEntry> resetCombatPerks = new List<PerkEntry>();
    private List<PerkEntry> resetDeputies = new List<PerkEntry>();
    private List<PerkEntry> resetAttributesMAX = new List<PerkEntry>();
    private List<PerkEntry> resetProfessionsMAX = new List<PerkEntry>();
    private List<PerkEntry> resetCombatPerksMAX = new List<PerkEntry>();
    private List<PerkEntry> resetDeputiesMAX = new List<PerkEntry>();

    /// <summary>
    /// The merge of each snapshot list with its MAX list, built by GetCombinedPerkList; these
    /// entries are what the perk columns display.
    /// </summary>
    private List<PerkEntry> combinedAttributes = new List<PerkEntry>();
    private List<PerkEntry> combinedProfessions = new List<PerkEntry>();
    private List<PerkEntry> combinedDeputies = new List<PerkEntry>();
    private List<PerkEntry> combinedCombatPerks = new List<PerkEntry>();
    /// <summary>
    /// Prowess read from the character at snapshot time; it only sets each ability row's level cap.
    /// </summary>
    private int prowess = 1;
    /// <summary>
    /// Both the number of prowess buttons looked up in FindComponents and the highest prowess
    /// level.
    /// </summary>
    private int maxProwess = 9;
    /// <summary>
    /// Story cap from GetMaxCharProwess. Buttons at or above it draw as not available, and
    /// ChangeProwess refuses purchases there.
    /// </summary>
    private int maxCharProwess = 2;
    /// <summary>
    /// Number of ability row slots looked up in the prefab; rows beyond the character's skill count
    /// are hidden.
    /// </summary>
    private int maxCombatAbilities = 4;
    private int insight;
    /// <summary>
    /// Insight at snapshot time. When the caravan's Insight differs from it, Update retakes the
    /// snapshot.
    /// </summary>
    private int initialInsight;
    /// <summary>
    /// Rows the combat perk mask shows at once; longer lists scroll.
    /// </summary>
    private int maxVisibleCombatPerks = 9;
    private TextMeshProUGUI descriptionText;
    private TextMeshProUGUI insightText;
    private TextMeshProUGUI proficiencyText;
    private TextMeshProUGUI prowessValueText;
    /// <summary>
    /// Row height that turns the count of hidden combat perks into scroll distance.
    /// </summary>
    private const int spaceBetweenCombatPerks = 50;
    /// <summary>
    /// Current offset, eased each frame toward combatPerkScrollTarget.
    /// </summary>
    private float combatPerkScrollY;
    private float combatPerkScrollTarget;
    private const float scrollSmoothTime = 0.08f;
    private const float scrollWheelSpd = 150f;
    private int maxCombatAbilityLevel = 3;

    private Tooltip tooltip;
    /// <summary>
    /// Proficiency seen on the last tooltip refresh; -1 makes the first refresh clear the cache for
    /// any non-negative proficiency.
    /// </summary>
    private int prevProficiency = -1;

    /// <summary>
    /// Pushes committed levels into each column first, then resets the VirtualPerk so it restarts
    /// from them. Used right after Confirm has written the perks.
    /// </summary>
    private void ActualizePerks()
    {
        foreach (var perkcol in perkColumns)
            perkcol.ActualizeLevel();

        virtualPerk.Reset();
    }

    /// <summary>
    /// Discards pending perk choices: the VirtualPerk is reset first, then each column resets
    /// against it.
    /// </summary>
    private void ResetPerks()
    {
        virtualPerk.Reset();

        foreach (var perkcol in perkColumns)
            perkcol.Reset();
    }

    /// <summary>
    /// Same as ResetPerks, but the VirtualPerk is first handed the full entry list gathered from
    /// all columns, so it tracks every perk the screen shows.
    /// </summary>
    private void ResetPerks(ref List<PerkEntry> perkEntryList)
    {
        virtualPerk.SetPerkEntryList(ref perkEntryList);
        virtualPerk.Reset();

        foreach (var perkcol in perkColumns)
            perkcol.Reset();
    }

    /// <summary>
    /// Sums the selected levels over every row, hidden rows included.
    /// </summary>
    public int GetCombatAbilityLevels()
    {
        var total = 0;
        foreach (var m in combatAbilitiesList)
            total += m.level;

        return total;
    }

    /// <summary>
    /// The shared PerkEntry.textCache is cleared only when proficiency changed since the last call;
    /// every column then refreshes its tooltips.
    /// </summary>
    public void RefreshPerkTooltipText()
    {
        if (virtualPerk.proficiency != prevProficiency)
        {
            PerkEntry.textCache.Clear();
            prevProficiency = virtualPerk.proficiency;
        }

        foreach (var perkcol in perkColumns)
            perkcol.RefreshPerkTooltipText();
    }

    /// <summary>
    /// Asks the first column of the given type for the button; returns null when no column has that
    /// type.
    /// </summary>
    public GameObject GetPerkButton(MixedPerkType perkType, Perk perk)
    {
        foreach (var perkcol in perkColumns)
            if (perkcol.perkType == perkType)
                return perkcol.GetPerkButton(perk);

        return null;
    }

    private bool IsPerksChanged()
    {
        foreach (var perkcol in perkColumns)
            if (perkcol.IsAnyPerkChanged())
                return true;

        return false;
    }

    /// <summary>
    /// Compares rows to the snapshot by position over the shorter of the two lists, so extra
    /// entries on either side never count as a change.
    /// </summary>
    private bool IsCombatAbilitiesChanged()
    {
        for (var i = 0; i < Math.Min(combatAbilitiesList.Count, resetCombatAbilities.Count); i++)
            if (combatAbilitiesList[i].level != resetCombatAbilities[i].level)
                return true;

        return false;
    }

    /// <summary>
    /// Tears down each column's contents; the list itself is cleared later in BuildPerkColumns.
    /// </summary>
    private void DestroyPerkColumns()
    {
        foreach (var perkcol in perkColumns)
            perkcol.Destroy();
    }

    /// <summary>
    /// Hides the canvas with zero alpha until the first Update restores it, and registers this
    /// component on the caravan. LoadResources must run first so buttonIcons is filled. The Tooltip
    /// must exist before FindComponents, because that method registers links on it.
    /// </summary>
    private void Awake()
    {
        LoadResources();

        instance = gameObject;
        instance.GetComponent<CanvasGroup>().alpha = 0f;

        canvas = instance.GetComponent<Canvas>();
        game.caravan.perkUI = instance.GetComponent<PerkUI>();        

        tooltip = gameObject.AddComponent<Tooltip>();
        tooltip.InstanceTransform.localScale = Vector3.one;
        FindComponents();
        holder.SetActive(false);
    }

    /// <summary>
    /// Toggles the whole GameObject, unlike Awake and Update, which only change alpha.
    /// </summary>
    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    private void LoadResources()
    {
        prefab = Resources.Load("Caravan/Prefab/PerkUI") as GameObject;

        buttonIcons.active = spriteButtonActive;
        buttonIcons.inactive = spriteButtonInactive;
        buttonIcons.notavail = spriteButtonNotavail;
    }

    /// <summary>
    /// Resolves the fixed child hierarchy by name, wires the three command buttons and builds the
    /// prowess and ability controls. A missing child leads to a null reference here, because each
    /// Find result is dereferenced at once.
    /// </summary>
    private void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;

        back = holder.transform.Find("Back").gameObject;
        buttonClose = back.transform.Find("ButtonClose").GetComponent<ButtonUI>();
        buttonClose.gameObject.SetActive(true);
        buttonClose.SetClickMethod(Close);
        buttonClose.InitializeTooltip("perk");
        buttonClose.UpdateTooltip(Tooltip.GetDescription("PerkCloseButton"));
        buttonClose.UpdateInactiveTooltip(Tooltip.GetDescription("PerkCloseDisabledButton"));
        buttonRevert = back.transform.Find("ButtonReset").GetComponent<ButtonUI>();
        buttonRevert.gameObject.SetActive(true);
        buttonRevert.SetClickMethod(ClickReset);
        buttonRevert.InitializeTooltip("perk");
        buttonRevert.UpdateTooltip(Tooltip.GetDescription("PerkResetButton"));
        buttonRevert.UpdateInactiveTooltip(Tooltip.GetDescription("PerkResetDisabledButton"));
        buttonConfirm = back.transform.Find("ButtonConfirm").GetComponent<ButtonUI>();
        buttonConfirm.gameObject.SetActive(true);
        buttonConfirm.SetClickMethod(ClickConfirm);
        buttonConfirm.InitializeTooltip("perk");
        buttonConfirm.UpdateTooltip(Tooltip.GetDescription("PerkConfirmButton"));
        buttonConfirm.UpdateInactiveTooltip(Tooltip.GetDescription("PerkConfirmDisabledButton"));
        var holderProwess = back.transform.Find("Prowess").gameObject;
        var holderCombat = back.transform.Find("Combat").gameObject;
        combatPerkMask = holderCombat.transform.Find("PerkMask").gameObject;
        combatPerkInstanceHolder = combatPerkMask.transform.Find("Perks").gameObject;

        descriptionText = back.transform.Find("Description").gameObject.GetComponent<TextMeshProUGUI>();
        insightText = back.transform.Find("InsightValue").gameObject.GetComponent<TextMeshProUGUI>();
        proficiencyText = back.transform.Find("ProficiencyValue").gameObject.GetComponent<TextMeshProUGUI>();
        descriptionText.text =
            "Increase the Prowess of this character by clicking on the next Prowess level. Each increase in Prowess allows characters to allocate Proficiency points. Click the Confirm button to save your changes.";

        prowessValueText = holderProwess.transform.Find("Value").gameObject.GetComponent<TextMeshProUGUI>();

        // Button i is registered with index i - 1, so ChangeProwess receives a zero-based level.
        // Its link key prowesshint + i matches the keys RefreshProwessButtonTooltips updates.
        for (var i = 1; i <= maxProwess; i++)
        {
            var button = holderProwess.transform.Find("Button" + i).gameObject.GetComponent<Button>();
            RegisterProwessButton(button, i - 1);
            tooltip.AddLink("perk",
                "prowesshint" + i,
                Tooltip.GetDescription("ProwessTooltip"),
                instance,
                button.gameObject);
            prowessBtnList.Add(button);
        }

        for (var i = 1; i <= maxCombatAbilities; i++)
        {
            // ca and btnTemp are declared inside the loop bodies, so each listener lambda captures
            // its own row and button rather than the last ones.
            var ca = new CombatAbility();
            ca.nameText = holderCombat.transform.Find("Ability" + i + "/Name").gameObject.GetComponent<TextMeshProUGUI>();
            ca.nameBtn = holderCombat.transform.Find("Ability" + i).gameObject.GetComponent<Button>();
            ca.nameBtn.onClick.AddListener(() => ButtonDescriptionCombatAbilities(ca.nameBtn));
            for (var j = 1; j <= maxCombatAbilityLevel; j++)
            {
                var btnTemp = holderCombat.transform.Find("Ability" + i + "/Level" + j).gameObject.GetComponent<Button>();
                btnTemp.onClick.AddListener(() => ButtonAddCombatAbilityLevel(btnTemp));
                ca.btnLevels.Add(btnTemp);
                // Level keys join the ability and level indices as text: ability 0, level 3 gives
                // perk_combatability02. With 4 abilities and 3 levels, these two-digit keys never
                // clash with the one-digit name keys registered below.
                tooltip.AddLink("perk",
                    "perk_combatability" + (i - 1) + (j - 1),
                    "",
                    instance,
                    ca.btnLevels[j - 1].gameObject);
            }

            combatAbilitiesList.Add(ca);
            combatAbilityGOHolder.Add(holderCombat.transform.Find("Ability" + i).gameObject);

            tooltip.AddLink("perk",
                "perk_combatability" + (i - 1),
                "",
                instance,
                ca.nameBtn.gameObject);
        }

        combatPerkHolderOrigPos = combatPerkMask.transform.position;
    }

    /// <summary>
    /// A separate method makes each lambda capture its own idx parameter; capturing the for-loop
    /// counter would hand every button the counter's final value.
    /// </summary>
    private void RegisterProwessButton(Button button, int idx)
    {
        button.onClick.AddListener(() => ButtonAddProwess(idx));
    }

    /// <summary>
    /// Returns true in every case, so the IsTop guards in this class never block.
    /// </summary>
    private bool IsTop()
    {
        return true;
    }

    /// <summary>
    /// Close is blocked only during the prologue tutorial, until the tutorial status enables it.
    /// </summary>
    private bool IsCloseButtonEnabled()
    {
        if (!IsTop())
            return false;

        if (Game.IsPrologueTutorial() && !Tutorial.status.perkCloseEnabled)
            return false;

        return true;
    }

    /// <summary>
    /// Hirelings never get Revert. Otherwise Revert is on when any column, any ability row or the
    /// VirtualPerk differs from the snapshot.
    /// </summary>
    private bool IsRevertButtonEnabled()
    {
        if (!IsTop())
            return false;

        if (virtualPerk.gchar.character.IsHireling() || virtualPerk.gchar.character.IsHirelingNoFight())
            return false;

        if (IsPerksChanged())
            return true;

        if (IsCombatAbilitiesChanged())
            return true;

        if (virtualPerk.IsChanged())
            return true;

        return false;
    }

    /// <summary>
    /// Confirm follows Revert exactly; the hireling check repeats the one inside
    /// IsRevertButtonEnabled.
    /// </summary>
    private bool IsConfirmButtonEnabled()
    {
        if (!IsTop())
            return false;

        if (virtualPerk.gchar.character.IsHireling() || virtualPerk.gchar.character.IsHirelingNoFight())
            return false;

        return IsRevertButtonEnabled();
    }

    /// <summary>
    /// Buttons keep their last enabled state on frames where the caravan does not ask for a
    /// refresh.
    /// </summary>
    private void UpdateButtonEnable()
    {
        if (!game.caravan.IsNeedRefresh())
            return;

        buttonClose.Enable(IsCloseButtonEnabled());

        buttonRevert.Enable(IsRevertButtonEnabled());

        buttonConfirm.Enable(IsConfirmButtonEnabled());
    }

    /// <summary>
    /// Runs every frame. Escape handling, tooltip paging and column updates always run. The
    /// dependency rollback, snapshot refresh and redraw run only on frames where the caravan needs
    /// a refresh.
    /// </summary>
    private void Update()
    {
        // Undoes the zero alpha set in Awake.
        instance.GetComponent<CanvasGroup>().alpha = 1f;

        // Returns right after Close, so nothing else runs on the closing frame.
        if (BaseUIEx.IsTop() && Game.IsEscapeSafe(true, true))
        {
            Console.KeyLog("perk.ESC");
            Close();
            return;
        }

        Tooltip.ActivatePage("perk", IsTop());

        UpdateButtonEnable();

        RefreshPerkTooltipText();

        foreach (var perkcol in perkColumns)
            perkcol.Update();

        if (!game.caravan.IsNeedRefresh())
            return;

        // The column redraw below is forced when the VirtualPerk dependency check returns true or
        // when any ability gets rolled back.
        var noPerkDependencies = false;
        if (virtualPerk.CheckAllDependencies())
            noPerkDependencies = true;

        // Each pass lowers at most one level, then restarts, because the lowered ability may still
        // fail at its new level. Example: base 1, pending 3, required perk unselected gives 3 to
        // 2, then 2 to 1; a pass that rolls nothing back ends the loop.
        var combatAbilitiesRolledBack = false;
        do
        {
            combatAbilitiesRolledBack = false;

            var baseSkillsCount = gchar.GetBaseSkills(false).Count;
            for (var i = 0; i < baseSkillsCount; i++)
            {
                // Rows and snapshot skills share indices, so both lists must hold at least
                // baseSkillsCount entries.
                var resetSkill = resetCombatAbilities[i];
                var baseLevel = gchar.GetSkillCurLevel(resetSkill, 1).level;

                var curLevel = combatAbilitiesList[i].level;
                // A row still at its owned level is skipped, so owned levels are never rolled
                // back.
                if (baseLevel == curLevel)
                    continue;

                var skillOnGivenLevel = gchar.GetGivenLevelOfSkill(resetSkill, curLevel);
                if (skillOnGivenLevel == null)
                    continue;

                var depsMet = TestCombatAbilityDependencies(skillOnGivenLevel);
                if (depsMet)
                    continue;

                // Drops one level and refunds the GetPerkCost value for the step from the checked
                // level to the one above it.
                combatAbilitiesList[i].level--;
                var cost = LeaderTweak.GetPerkCost(Perk.GetTerrifying(), skillOnGivenLevel.level,
                    skillOnGivenLevel.level + 1, 0, virtualPerk.GetCombatSkillsTraits());
                virtualPerk.proficiency += cost;
                noPerkDependencies = true;
                combatAbilitiesRolledBack = true;
                break;
            }

        } while (combatAbilitiesRolledBack);

        if (noPerkDependencies)
        {
            foreach (var perkcol in perkColumns)
                perkcol.ActualizeLevel();
        }

        foreach (var perkcol in perkColumns)
            perkcol.Update();

        // Caravan Insight that differs from the snapshot value forces InitializeStats, which
        // rebuilds columns and ability rows from the character.
        if (game.caravan.GetProperty(Prop.Insight, true) != initialInsight)
            reset = true;

        if (reset)
        {
            InitializeStats();
        }

        if (gchar != null)
            UpdateVisuals();

        // Scrolling is handled only when the combat perk list has more entries than the mask
        // shows.
        if (combinedCombatPerks.Count > maxVisibleCombatPerks)
            UpdateCPScroll();
    }

    /// <summary>
    /// Starts a fresh VirtualPerk each time. ResetChanges(true) takes the snapshot immediately
    /// rather than waiting for the next refresh frame.
    /// </summary>
    public void Initialize(GameCharacter gchar)
    {
        virtualPerk = new VirtualPerk();
        virtualPerk.perkUI = this;

        if (game.caravan.IsOpenLeaderUI())
            game.caravan.leaderUI.ResetPerks();

        this.gchar = gchar;

        if (this.gchar != null)
        {
            virtualPerk.Initialize(gchar);
            hireling = gchar.character.IsHireling();

            maxCharProwess = gchar.GetMaxCharProwess();
        }

        ResetChanges(true);

        game.caravan.perkUI = this;
    }

    /// <summary>
    /// Caps by prowess: 6 or more allows 3 levels, 3 to 5 allows 2, below 3 allows 1, so prowess 4
    /// gives max 2. Levels are read back from the character, which discards session picks.
    /// </summary>
    private void InitializeCombatAbilities()
    {
        var baseSkillsCount = gchar.GetBaseSkills(false).Count;
        for (var i = 0; i < baseSkillsCount; i++)
        {
            combatAbilitiesList[i].level = gchar.GetLevelsOfSkill(resetCombatAbilities[i]).level;
            combatAbilitiesList[i].max = prowess >= 6 ? maxCombatAbilityLevel : prowess >= 3 ? 2 : 1;
            combatAbilitiesList[i].description = resetCombatAbilities[i].GetDescription();
        }
    }

    private void InitializeStats()
    {
        // Cleared first. The values read below become the baseline that every change check and
        // Revert measures against.
        reset = false;

        prowess = gchar.GetProperty(Prop.Prowess, true);
        insight = game.caravan.GetProperty(Prop.Insight, true);
        initialInsight = insight;

        //Vanilla perk entries
        resetAttributes = gchar.perks.GetEntriesByType(PerkType.Attribute);
        resetAttributesMAX = Perk.GetMaximumForCharacter(gchar.character, PerkType.Attribute);
        combinedAttributes = GetCombinedPerkList(resetAttributes, resetAttributesMAX);

        resetProfessions = gchar.perks.GetEntriesByType(PerkType.Profession);
        resetProfessionsMAX = Perk.GetMaximumForCharacter(gchar.character, PerkType.Profession);
        combinedProfessions = GetCombinedPerkList(resetProfessions, resetProfessionsMAX);

        // Combat abilities are snapshot as Skill objects rather than perk entries; they feed
        // InitializeCombatAbilities, the rollback in Update and ApplyCombatAbilities.
        resetCombatAbilities = gchar.GetSkills(false);

        resetCombatPerks = gchar.perks.GetEntriesByType(PerkType.CombatTrait);
        resetCombatPerksMAX = Perk.GetMaximumForCharacter(gchar.character, PerkType.CombatTrait);
        combinedCombatPerks = GetCombinedPerkList(resetCombatPerks, resetCombatPerksMAX);

        resetDeputies = gchar.perks.GetEntriesByType(PerkType.CaravanRole);
        resetDeputiesMAX = Perk.GetMaximumForCharacter(gchar.character, PerkType.CaravanRole);
        combinedDeputies = GetCombinedPerkList(resetDeputies, resetDeputiesMAX);

        //Building Vanilla Perks
        BuildPerkColumns(true);

        // Runs after the columns are built and relies on resetCombatAbilities having been filled
        // above.
        InitializeCombatAbilities();
    }

    /// <summary>
    /// Without force, this does nothing once built. With force, old columns are destroyed and
    /// rebuilt from the combined lists.
    /// </summary>
    private void BuildPerkColumns(bool force = false)
    {
        if (force)
        {
            DestroyPerkColumns();
            perkbuilt = false;
        }

        if (perkbuilt)
            return;

        perkbuilt = true;

        int resetPerkEntryCount;

        // Each combined entry's dummylevel becomes the snapshot base level of the perk with the
        // same name, or 0 when the character lacks that perk; a snapshot base level of 2 gives
        // dummylevel 2.
        for (var i = 0; i < combinedProfessions.Count; i++)
        {
            var resetIdx = resetProfessions.FindIndex(x => x.perk.GetName() == combinedProfessions[i].perk.GetName());
            resetPerkEntryCount = resetIdx == -1 ? 0 : resetProfessions[resetIdx].GetBaseLevel(true);
            combinedProfessions[i].dummylevel = resetPerkEntryCount;
        }

        for (var i = 0; i < combinedAttributes.Count; i++)
        {
            var resetIdx = resetAttributes.FindIndex(x => x.perk.GetName() == combinedAttributes[i].perk.GetName());
            resetPerkEntryCount = resetIdx == -1 ? 0 : resetAttributes[resetIdx].GetBaseLevel(true);
            combinedAttributes[i].dummylevel = resetPerkEntryCount;
        }

        for (var i = 0; i < combinedDeputies.Count; i++)
        {
            var resetIdx = resetDeputies.FindIndex(x => x.perk.GetName() == combinedDeputies[i].perk.GetName());
            resetPerkEntryCount = resetIdx == -1 ? 0 : resetDeputies[resetIdx].GetBaseLevel(true);
            combinedDeputies[i].dummylevel = resetPerkEntryCount;
        }

        for (var i = 0; i < combinedCombatPerks.Count; i++)
        {
            var resetIdx = resetCombatPerks.FindIndex(x => x.perk.GetName() == combinedCombatPerks[i].perk.GetName());
            resetPerkEntryCount = resetIdx == -1 ? 0 : resetCombatPerks[resetIdx].GetBaseLevel(true);
            combinedCombatPerks[i].dummylevel = resetPerkEntryCount;
        }

        perkColumns.Clear();
        // Prefab columns Column1 to Column5 take these types in this order. The loop stops at the
        // first missing column, so later types then get no column.
        var perkColumnsOrder = new List<MixedPerkType>();
        perkColumnsOrder.Add(MixedPerkType.Profession);
        perkColumnsOrder.Add(MixedPerkType.Attribute);
        perkColumnsOrder.Add(MixedPerkType.Deputy);
        perkColumnsOrder.Add(MixedPerkType.CombatAbility);
        perkColumnsOrder.Add(MixedPerkType.CombatPerk);

        var combinedPerkList = new List<PerkEntry>();
        var allPerkList = new List<PerkEntry>();

        var columnIdx = 1;
        foreach (var p in perkColumnsOrder)
        {
            var instanceT = back.transform.Find("PerkColumns/Column" + columnIdx);
            if (!instanceT)
                break;

            switch (p)
            {
                case MixedPerkType.Profession:
                    combinedPerkList = combinedProfessions;
                    break;
                case MixedPerkType.Attribute:
                    combinedPerkList = combinedAttributes;
                    break;
                case MixedPerkType.Deputy:
                    combinedPerkList = combinedDeputies;
                    break;
                case MixedPerkType.CombatAbility:
                    // The combat ability column gets an empty list; abilities are drawn by the
                    // separate rows from FindComponents instead.
                    combinedPerkList = new List<PerkEntry>();
                    break;
                case MixedPerkType.CombatPerk:
                    combinedPerkList = combinedCombatPerks;
                    break;
            }

            // Collects entries from every built column, so the VirtualPerk receives them all in
            // one list.
            foreach (var item in combinedPerkList)
                allPerkList.Add(item);

            // Same Column transform found above; this local hides the instance field.
            var instance = back.transform.Find("PerkColumns/Column" + columnIdx).gameObject;
            var perkColumnUI = new PerkPerkColumnUI(virtualPerk, p, combinedPerkList, instance, tooltip);
            perkColumns.Add(perkColumnUI);

            columnIdx++;
        }

        // Tooltips refresh before ResetPerks points the VirtualPerk at the gathered entries and
        // resets the columns.
        RefreshPerkTooltipText();
        ResetPerks(ref allPerkList);
    }

    /// <summary>
    /// Button b (level b + 1) is active below the pending prowess, selectable below the story cap
    /// and not available beyond it. With prowess 3 and cap 5, buttons 0 to 2 are active, 3 to 4
    /// selectable and 5 to 8 not available.
    /// </summary>
    private void UpdateProwess()
    {
        prowessValueText.text = virtualPerk.prowess.ToString();
        for (var b = 0; b < maxProwess; b++)
        {
            var image = prowessBtnList[b].GetComponent<Image>();
            if (b < virtualPerk.prowess)
                image.sprite = spriteProwessActive;
            else if (b < maxCharProwess)
                image.sprite = spriteProwessInactive;
            else
                image.sprite = spriteProwessNotavail;
        }

        string tooltipText;
        // The story hint replaces the normal text only when the character's cap is below 9, the
        // pending prowess has reached it and Game.IsVanilla is true.
        if (virtualPerk.gchar.GetMaxCharProwess() < 9 &&
            virtualPerk.gchar.GetMaxCharProwess() <= virtualPerk.prowess &&
            Game.IsVanilla())
            tooltipText = Tooltip.GetDescription("ProwessInactiveStory");
        else
            tooltipText = Tooltip.GetDescription("ProwessTooltip");

        RefreshProwessButtonTooltips(tooltipText);
    }

    /// <summary>
    /// Buttons above the pending prowess show the cost of jumping from the current level straight
    /// to theirs, with Proficiency shown as that cost times InsightToProficiency; hirelings see
    /// zeros. At prowess 9, every button gets the max-level note instead.
    /// </summary>
    private void RefreshProwessButtonTooltips(string tooltipText)
    {
        for (var i = 1; i <= maxProwess; i++)
        {
            var temp = tooltipText;
            if (i > virtualPerk.prowess)
            {
                var prowessCost = hireling ? 0 : LeaderTweak.GetProwessCost(virtualPerk.prowess, i);
                var insightToProficiency = hireling ? 0 : LeaderTweak.InsightToProficiency;
                temp += "\n[Costs " + prowessCost + " Insight; Grants " +
                        prowessCost * insightToProficiency + " Proficiency]";
            }
            else if (virtualPerk.prowess == maxProwess)
            {
                temp += "\n[" + Tooltip.GetDescription("ProwessMaxLevelReached") + "]";
            }

            tooltip.UpdateLink("prowesshint" + i, temp);
        }
    }

    /// <summary>
    /// Redraws each ability row the character has. The name and name tooltip show the next level's
    /// skill when one exists, otherwise the current one.
    /// </summary>
    private void UpdateCombatAbilitiesOld()
    {
        var combatAbilityCount = 0;

        var count = gchar.GetBaseSkills(false).Count;
        while (combatAbilityCount < count)
        {
            var ca = combatAbilitiesList[combatAbilityCount];
            combatAbilityGOHolder[combatAbilityCount].SetActive(true);
            var resetSkill = resetCombatAbilities[combatAbilityCount];
            var nextLevelSkill = gchar.GetSkillCurLevel(resetSkill, 1);
            var skillOnGivenLevel = gchar.GetSkillNextLevel(nextLevelSkill);

            var displaySkill = skillOnGivenLevel == null ? nextLevelSkill : skillOnGivenLevel;
            ca.nameText.text = displaySkill.GameName();
            tooltip.UpdateLink("perk_combatability" + combatAbilityCount,
                displaySkill.GetTooltip(virtualPerk.gchar.character));

            // maxedSkillLevel is what the character owns; selectedSkillLevel is the pending level
            // in the row.
            var maxedSkillLevel = nextLevelSkill.level;
            var selectedSkillLevel = combatAbilitiesList[combatAbilityCount].level;

            for (var j = 0; j < maxCombatAbilityLevel; j++)
            {
                var level = j + 1;
                skillOnGivenLevel = gchar.GetGivenLevelOfSkill(resetSkill, level);
                // Stays -1 when this level does not exist; that case always falls to not
                // available, because the null test fails before the cost is compared.
                var combatAbilityCost = -1;
                if (skillOnGivenLevel != null)
                {
                    var displayTooltip = skillOnGivenLevel.GetTooltipVirtual(gchar.character, virtualPerk);
                    // Cost is computed from the selected level to this level, and it is added to
                    // the tooltip only for levels above the selection.
                    combatAbilityCost = LeaderTweak.GetPerkCost(Perk.GetTerrifying(), selectedSkillLevel, level, 0,
                        virtualPerk.GetCombatSkillsTraits());
                    if (combatAbilityCost > 0 && level > selectedSkillLevel)
                        displayTooltip += "\n\n[Costs " + combatAbilityCost + " Proficiency]";

                    tooltip.UpdateLink("perk_combatability" + combatAbilityCount + j, displayTooltip);
                }

                var combatAbilityImage = combatAbilitiesList[combatAbilityCount].btnLevels[j].GetComponent<Image>();
                // Owned levels use the old active sprite and pending ones the active sprite.
                // Levels that exist, pass their dependencies and are affordable show as
                // selectable; all others show as not available.
                if (level <= maxedSkillLevel)
                    Game.UpdateSprite(combatAbilityImage, spriteButtonOldActive);
                else if (level <= selectedSkillLevel)
                    Game.UpdateSprite(combatAbilityImage, spriteButtonActive);
                else if (skillOnGivenLevel != null && TestCombatAbilityDependencies(skillOnGivenLevel) &&
                         virtualPerk.proficiency >= combatAbilityCost)
                    Game.UpdateSprite(combatAbilityImage, spriteButtonInactive);
                else
                    Game.UpdateSprite(combatAbilityImage, spriteButtonNotavail);
            }

            combatAbilityCount++;
        }

        // Steps one past the count so the 1-based loop hides slot indices count to 3. With 2
        // skills, slots 2 and 3 are hidden; with 4 skills, none are.
        combatAbilityCount++;
        while (combatAbilityCount <= maxCombatAbilities)
        {
            combatAbilityGOHolder[combatAbilityCount - 1].SetActive(false);
            combatAbilityCount++;
        }
    }

    /// <summary>
    /// Level 3 needs pending prowess 6, and any other level needs 3. The skill's single dependency
    /// is then checked against the character. Every listed perk must reach its required level in
    /// the pending VirtualPerk.
    /// </summary>
    private bool TestCombatAbilityDependencies(Skill skill)
    {
        var prowessRequirement = skill.level == 3 ? 6 : 3;

        if (virtualPerk.prowess < prowessRequirement)
            return false;

        if (skill.dependency != null && !skill.dependency.IsMet(virtualPerk.gchar))
            return false;

        foreach (var perkLevelDependency in skill.dependencies)
            foreach (var dependencyPerk in perkLevelDependency.perks)
                if (virtualPerk.LoadPerkLevel(dependencyPerk) < perkLevelDependency.level)
                    return false;

        return true;
    }

    /// <summary>
    /// Shows the holder, which Awake left inactive, then refreshes prowess, the insight and
    /// proficiency numbers and the ability rows.
    /// </summary>
    private void UpdateVisuals()
    {
        holder.SetActive(true);

        UpdateProwess();

        insightText.text = virtualPerk.insight.ToString();
        proficiencyText.text = virtualPerk.proficiency.ToString();

        UpdateCombatAbilitiesOld();
    }

    /// <summary>
    /// Walks the whole perk pool. Base and effect levels come from the first list, where a later
    /// match overwrites an earlier one, and any entry in the second list then overwrites the base.
    /// Perks with a base level come first, sorted by name, followed by effect-only perks, sorted by
    /// name; perks with neither are left out. Base 1 in the first list and 3 in the second yields
    /// base 3.
    /// </summary>
    private List<PerkEntry> GetCombinedPerkList(List<PerkEntry> perkEntryList1, List<PerkEntry> perkEntryList2)
    {
        var leveledList = new List<PerkEntry>();
        var effectOnlyList = new List<PerkEntry>();
        foreach (var perk in Perk.GetPool())
        {
            var baseLevel = 0;
            var effectLevel = 0;
            foreach (var perkEntry in perkEntryList1)
                if (perkEntry.perk == perk)
                {
                    baseLevel = perkEntry.GetBaseLevel(true);
                    effectLevel = perkEntry.GetEffectLevel();
                }

            foreach (var maxEntry in perkEntryList2)
                if (maxEntry.perk == perk)
                    baseLevel = maxEntry.GetBaseLevel(true);

            if (baseLevel > 0)
            {
                leveledList.Add(new PerkEntry(perk, baseLevel, effectLevel, true));
            }

            if (baseLevel == 0 && effectLevel != 0)
            {
                effectOnlyList.Add(new PerkEntry(perk, baseLevel, effectLevel, true));
            }
        }

        leveledList.Sort((a, b) => a.perk.GetName().CompareTo(b.perk.GetName()));
        effectOnlyList.Sort((a, b) => a.perk.GetName().CompareTo(b.perk.GetName()));
        foreach (var item in effectOnlyList)
            leveledList.Add(item);

        return leveledList;
    }

    /// <summary>
    /// Wheel input over the mask moves the target by 150 per unit times the canvas y scale. The
    /// target is clamped to 0 through the overflow: 12 combat perks give (12 - 9) * 50 = 150 times
    /// the scale.
    /// </summary>
    private void UpdateCPScroll()
    {
        var mouseScroll = Game.GetMouseScroll();
        if (mouseScroll != 0 && Game.IsMouseOverObjectRect(canvas, combatPerkMask))
            combatPerkScrollTarget += mouseScroll * 150f * canvas.transform.localScale.y;

        var overflowHeight = (combinedCombatPerks.Count - maxVisibleCombatPerks) * 50;
        if (combatPerkScrollTarget < 0f)
            combatPerkScrollTarget = 0f;

        if (combatPerkScrollTarget > canvas.transform.localScale.y * overflowHeight)
            combatPerkScrollTarget = canvas.transform.localScale.y * overflowHeight;

        // velocity is local and restarts at 0 each frame, so SmoothDamp carries no speed between
        // frames.
        var velocity = 0f;
        combatPerkScrollY = Mathf.SmoothDamp(combatPerkScrollY, combatPerkScrollTarget, ref velocity, 0.08f);
        combatPerkInstanceHolder.transform.position = new Vector3(combatPerkInstanceHolder.transform.position.x,
            combatPerkHolderOrigPos.y + combatPerkScrollY, 0f);
    }

    /// <summary>
    /// Sums the selected level of each row.
    /// </summary>
    private int GetPerkListLevels(List<CombatAbility> perkList)
    {
        var totalLevel = 0;
        for (var i = 0; i < perkList.Count; i++)
            totalLevel += perkList[i].level;

        return totalLevel;
    }

    /// <summary>
    /// idx is the zero-based button index, so the button for level idx + 1 costs
    /// GetProwessCost(idx, idx + 1) Insight. The values are passed by ref, so the VirtualPerk
    /// fields change directly. A description is always written, even when the purchase fails.
    /// </summary>
    private void ChangeProwess(int idx, ref int _prowess, ref int _insight, ref int _proficiency)
    {
        game.caravan.InvalidateUI();

        var prowessCost = hireling ? 0 : LeaderTweak.GetProwessCost(idx, idx + 1);
        var insightToProficiency = hireling ? 0 : LeaderTweak.InsightToProficiency;
        var prowessTooltipText = "<b>Prowess</b> - The level of a character's experience and efficiency. ";
        prowessTooltipText += hireling
            ? "Hireling character prowess cannot be increased."
            : "Each level is granted using your Insight and grants Proficiency points you can allocate.";

        // Hirelings, and characters already at their story cap, only get the error sound and an
        // explanation.
        if (hireling)
        {
            game.sound.ErrorSfx();
        }
        else if (_prowess > maxCharProwess - 1)
        {
            prowessTooltipText += "\nStory progression required";
            game.sound.ErrorSfx();
        }
        else if (_prowess < maxProwess)
        {
            prowessTooltipText +=
                "\n[Costs " + prowessCost + " Insight; Grants " + prowessCost * insightToProficiency + " Proficiency]";

            // Only the button for the next level buys. At prowess 2, button 3 (idx 2) lowers
            // Insight by the cost, raises Proficiency by cost times InsightToProficiency and sets
            // prowess to 3; further buttons give the error sound.
            if (idx == _prowess && _insight >= prowessCost)
            {
                game.sound.ClickSfx();
                _insight -= prowessCost;
                _proficiency += prowessCost * insightToProficiency;
                _prowess++;
            }
            else
            {
                game.sound.ErrorSfx();
            }
        }

        descriptionText.text = prowessTooltipText;
    }

    private void ButtonAddProwess(int idx)
    {
        ChangeProwess(idx, ref virtualPerk.prowess, ref virtualPerk.insight, ref virtualPerk.proficiency);
    }

    /// <summary>
    /// Finds the row and zero-based level of the clicked button. A button at or above the row's
    /// pending level tries to buy one level. A lower button sells one level back while the row is
    /// above the snapshot; otherwise only the description changes.
    /// </summary>
    private void ButtonAddCombatAbilityLevel(Button button)
    {
        game.caravan.InvalidateUI();
        var text = "<b>";
        var abilityIdx = -1;
        var levelIdx = -1;
        for (var i = 0; i < combatAbilitiesList.Count; i++)
        {
            var btnIdx = combatAbilitiesList[i].btnLevels.FindIndex(x => x.Equals(button));
            if (btnIdx != -1)
            {
                abilityIdx = i;
                levelIdx = btnIdx;
                break;
            }
        }

        text = text + combatAbilitiesList[abilityIdx].nameText.text + "</b> - " +
               combatAbilitiesList[abilityIdx].description;

        var skill = resetCombatAbilities[abilityIdx];
        if (hireling)
        {
            game.sound.ErrorSfx();
        }
        else if (combatAbilitiesList[abilityIdx].level <= levelIdx)
        {
            Perk.CountPerkTypeLevel(PerkType.CombatTrait, gchar.character);
            GetPerkListLevels(combatAbilitiesList);
            // The price is GetPerkCost from level 0 to 1, the same whichever level button was
            // clicked.
            var perkCost = LeaderTweak.GetPerkCost(Perk.GetTerrifying(), 0, 1, 0, virtualPerk.GetCombatSkillsTraits());
            text = text + " [Costs " + perkCost + " Proficiency]\n";
            // The level being bought is levelIdx + 1, so a click on a level above the next one is
            // rejected only if that skill level is missing or its dependencies fail.
            var skillOnGivenLevel = gchar.GetGivenLevelOfSkill(skill, levelIdx + 1);
            if (virtualPerk.proficiency >= perkCost && skillOnGivenLevel != null &&
                TestCombatAbilityDependencies(skillOnGivenLevel))
            {
                game.sound.ClickSfx();
                virtualPerk.proficiency -= perkCost;
                // Only one level is added, even when a higher button was clicked.
                combatAbilitiesList[abilityIdx].level++;
            }
            else
            {
                game.sound.ErrorSfx();
            }
        }
        else if (combatAbilitiesList[abilityIdx].level > resetCombatAbilities[abilityIdx].level)
        {
            Perk.CountPerkTypeLevel(PerkType.CombatTrait, gchar.character);
            GetPerkListLevels(combatAbilitiesList);
            // The refund is that same GetPerkCost result minus one.
            var perkCost = LeaderTweak.GetPerkCost(Perk.GetTerrifying(), 0, 1, 0, virtualPerk.GetCombatSkillsTraits()) - 1;
            game.sound.ClickSfx();
            virtualPerk.proficiency += perkCost;
            combatAbilitiesList[abilityIdx].level--;
        }

        descriptionText.text = text;
    }

    /// <summary>
    /// Shows the row's name and description; the sound only tells whether the row is below its
    /// prowess cap.
    /// </summary>
    private void ButtonDescriptionCombatAbilities(Button button)
    {
        game.caravan.InvalidateUI();
        var text = "<b>";
        _ = LeaderTweak.CostOfCombatAbility;
        var abilityIdx = combatAbilitiesList.FindIndex(x => x.nameBtn.Equals(button));
        text = text + combatAbilitiesList[abilityIdx].nameText.text + "</b> - " +
               combatAbilitiesList[abilityIdx].description;
        if (combatAbilitiesList[abilityIdx].level < combatAbilitiesList[abilityIdx].max)
            game.sound.ClickSfx();
        else
            game.sound.ErrorSfx();

        descriptionText.text = text;
    }

    /// <summary>
    /// Drops all pending choices: the text cache is cleared, the VirtualPerk and columns are reset,
    /// and InitializeStats rereads the character and rebuilds.
    /// </summary>
    private void ClickReset()
    {
        if (!IsTop())
            return;

        Console.ClickLog("perk.Revert");
        game.sound.ClickSfx();
        PerkEntry.textCache.Clear();

        ResetPerks();
        InitializeStats();
    }

    /// <summary>
    /// Tutorial gating comes first. While the CharacterPerks tutorial is active, closing sets
    /// mapLeaderEnabled and fades out the tutorial panel.
    /// </summary>
    public void Close()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.perkCloseEnabled)
            return;

        if (!IsTop())
            return;

        Console.ClickLog("perk.Close");

        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("CharacterPerks"))
        {
            Tutorial.status.mapLeaderEnabled = true;
            game.caravan.tutorialUI.FadeKill();
        }

        if (parentUI != null)
            parentUI.ClosePerkUI();
        else
            game.caravan.InvalidateUI();

        Tooltip.ActivatePage("perk", false);
    }

    /// <summary>
    /// Commits pending state: Insight goes to the caravan, and Prowess and Proficiency go to the
    /// character. ApplyCombatAbilities must run while resetCombatAbilities still holds the old
    /// snapshot, since it adds the difference. The final InitializeStats retakes the snapshot, so
    /// nothing compares as changed afterwards and Revert and Confirm turn off.
    /// </summary>
    private void ClickConfirm()
    {
        if (!IsTop())
            return;

        Console.ClickLog("perk.Confirm");
        game.sound.ClickSfx();
        PerkEntry.textCache.Clear();

        game.caravan.SetProperty(Prop.Insight, virtualPerk.insight);
        gchar.SetProperty(Prop.Prowess, virtualPerk.prowess);
        gchar.SetProperty(Prop.Proficiency, virtualPerk.proficiency);
        // RemoveAll followed by AddBase rebuilds base perks from scratch, so any perk missing from
        // perkLevels is dropped.
        gchar.perks.RemoveAll();
        foreach (var perk in virtualPerk.perkLevels)
            gchar.perks.AddBase(perk.perk, perk.level);

        ApplyCombatAbilities();
        ActualizePerks();
        
        // Effects are recalculated after perks and skills change, and before modifiers update and
        // the snapshot is retaken.
        Perk.RecalculateLeaderPerkEffects();
        Perk.RecalculateCompanionPerkEffects();
        gchar.UpdateModifiers();
        InitializeStats();
        RefreshPerkTooltipText();
        if (Game.IsPrologueTutorial())
        {
            Tutorial.status.stickyCloseEnabled = true;
            Tutorial.status.perkCloseEnabled = true;
            Tutorial.status.crewEnabled = true;
            Tutorial.status.cargoEnabled = true;
        }

        CheckProwessAchievements();
    }

    /// <summary>
    /// Counts non-hireling caravan characters at prowess 6 or more and at 9 or more. Six of each
    /// unlock the two tier achievements, and any character at 9 unlocks the maxed one. The skill
    /// check covers every character, hirelings included, and stops once one has exactly four skills
    /// at level 3.
    /// </summary>
    private void CheckProwessAchievements()
    {
        var tier1 = 0;
        var tier2 = 0;
        var companionsSkillAchievement = false;

        foreach (var character in game.caravan.GetCharacters())
        {
            if (!character.character.IsHireling())
            {
                if (character.GetProperty(Prop.Prowess, true) >= 6)
                    tier1++;

                if (character.GetProperty(Prop.Prowess, true) >= 9)
                    tier2++;
            }

            if (companionsSkillAchievement)
                continue;

            var maxedSkills = 0;

            foreach (var skill in character.GetBaseSkills())
                if (character.GetLevelsOfSkill(skill).level == 3)
                    maxedSkills++;

            if (maxedSkills == 4)
                companionsSkillAchievement = true;
        }

        if (tier1 >= 6)
            Achievement.Unlock("Vanilla_CompanionsProwessTier1");

        if (tier2 >= 6)
            Achievement.Unlock("Vanilla_CompanionsProwessTier2");

        if (tier2 > 0)
            Achievement.Unlock("Vanilla_CompanionMaxedOut");

        if (companionsSkillAchievement)
            Achievement.Unlock("Vanilla_CompanionSkillsMaxedOut");
    }

    /// <summary>
    /// Without immediate, the reset flag makes Update retake the snapshot on its next refresh
    /// frame.
    /// </summary>
    public void ResetChanges(bool immediate = false)
    {
        game.caravan.InvalidateUI();

        reset = true;
        if (immediate)
            InitializeStats();
    }

    /// <summary>
    /// Matches each row to a snapshot skill by the row's displayed name and raises the character's
    /// skill level by the pending level minus the snapshot level. A zero or negative difference
    /// leaves the skill unchanged, and rows whose name matches no snapshot skill are skipped.
    /// </summary>
    private void ApplyCombatAbilities()
    {
        var i = 0;
        while (i < combatAbilitiesList.Count)
        {
            var index = resetCombatAbilities.FindIndex(x => x.GameName() == combatAbilitiesList[i].nameText.text);
            var limit = combatAbilitiesList[i].level;
            if (index >= 0)
            {
                limit -= resetCombatAbilities[index].level;
                var levelsOfSkill = gchar.GetLevelsOfSkill(resetCombatAbilities[index]);
                int j;
                for (j = 0; j < limit; j++)
                    levelsOfSkill.level++;
            }

            i++;
        }
    }

    /// <summary>
    /// One ability row: level is the pending level, max the prowess cap set in
    /// InitializeCombatAbilities, and btnLevels the level buttons in order.
    /// </summary>
    private class CombatAbility
    {
        public TextMeshProUGUI nameText;
        public Button nameBtn;
        public int level;
        public int max;
        public string description;
        public List<Button> btnLevels = new List<Button>();
    }

    /// <summary>
    /// Held as a struct field, so LoadResources sets its members on the field itself.
    /// </summary>
    private struct ButtonIcons
    {
        public Sprite active;
        public Sprite inactive;
        public Sprite notavail;
    }
}
