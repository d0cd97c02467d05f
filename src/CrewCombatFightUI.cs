using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The fight view of the crew combat screen: the groups of both sides with their round
/// animations, the round and its chances, the orders of a fight round (actions, command), the
/// offer of a flee, the healing options, the deal with a beaten enemy, the log, and the wounded
/// and dead at the end. The execute button carries the combat on: fight a round, make the offer,
/// heal, finish.
/// </summary>
public class CrewCombatFightUI
{
    public static Game game;

    // Slots of the fight groups: the player's crew, the companions, the enemy leaders and elites,
    // the other enemies
    public const int FighterIndex = 0;
    public const int OutriderIndex = 1;
    public const int ScoutIndex = 2;
    public const int WorkerIndex = 3;
    public const int SlaveIndex = 4;
    public const int PassengerIndex = 5;
    public static readonly int[] CompanionIndices = { 6, 7, 8, 9, 10, 11 };
    public static readonly int[] EliteIndices = { 12, 13, 14 };
    public static readonly int[] EnemyIndices = { 15, 16, 17, 18, 19, 20, 21, 22, 23 };
    const int EndUnits = 12;

    /// <summary>
    /// A thing offered to the enemy in a flee: crew or money (prop), goods of the cargo or an item,
    /// up to what the caravan has.
    /// </summary>
    class OfferRow
    {
        public Prop prop;
        public Goods goods;
        public GameObject instance;
        public int qty;
        public int max;
        TextMeshProUGUI value;

        public OfferRow(GameObject instance, string title, Action<OfferRow, int> change)
        {
            this.instance = instance;
            instance.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = title;
            value = instance.transform.Find("Value").GetComponent<TextMeshProUGUI>();
            instance.transform.Find("ButtonPlus").GetComponent<ButtonUI>().SetClickMethod(change, this, 1);
            instance.transform.Find("ButtonMinus").GetComponent<ButtonUI>().SetClickMethod(change, this, -1);
        }

        public void Update() => value.text = qty + " / " + max;
    }

    public CrewCombatUI crewCombatUI;
    CrewCombat crewCombat;
    GameObject holder;
    Tooltip tooltip;

    List<CrewCircleGroup> circles = new List<CrewCircleGroup>();
    List<CrewCircleGroup> endCircles = new List<CrewCircleGroup>();
    GameObject endHolder;
    public int endScrollerUnits;
    bool roundAnimations;
    float roundAnimationEndTime;

    public TextMeshProUGUI round;
    public ChanceMeter chanceMeter;
    public ButtonUI buttonExecute;
    public ButtonUI buttonLog;
    ButtonUI buttonActions;
    public ButtonUI buttonCommand;
    public bool commandEnabled;
    TextMeshProUGUI activeActionRow;
    GameObject lineArt;
    TextMeshProUGUI lineArtText;

    public CrewCombatScroll leftScroll;
    public CrewCombatScroll rightScroll;
    public bool activeActions;
    public bool activeLog;
    public List<CrewCombatAction> availActionInitialList;
    List<ActionEntry> actionEntries = new List<ActionEntry>();

    GameObject healHolder;
    ButtonUI buttonStopHeal;
    ButtonUI buttonHealRF;
    public bool activeStopHeal;
    public bool activeHealRF;

    GameObject dealHolder;
    TextMeshProUGUI dealText;
    Dictionary<DealType, ButtonUI> dealButtons = new Dictionary<DealType, ButtonUI>();

    GameObject offerHolder;
    Transform offerContent;
    List<OfferRow> crewOffers = new List<OfferRow>();
    List<OfferRow> cargoOffers = new List<OfferRow>();
    List<ItemEntry> itemOffers = new List<ItemEntry>();
    public int offerMoney;
    public int offerSlaves;
    public int offerMount;
    public int offerBeast;

    public CrewCombatFightUI(CrewCombatUI crewCombatUI, GameObject holder, Tooltip tooltip, Canvas canvas)
    {
        this.crewCombatUI = crewCombatUI;
        this.holder = holder;
        this.tooltip = tooltip;
        crewCombat = game.crewCombat;
        ActionEntry.canvas = canvas;

        Transform t = holder.transform;
        round = t.Find("Round").GetComponent<TextMeshProUGUI>();
        chanceMeter = new ChanceMeter(t.Find("ChanceMeter").gameObject);
        buttonExecute = t.Find("ButtonExecute").GetComponent<ButtonUI>();
        buttonExecute.SetClickMethod(ExecuteClick);
        buttonLog = t.Find("ButtonLog").GetComponent<ButtonUI>();
        buttonLog.SetClickMethod(() => { if (activeLog) CloseLog(); else OpenLog(); });
        buttonActions = t.Find("ButtonActions").GetComponent<ButtonUI>();
        buttonActions.SetClickMethod(() => { if (activeActions) DestroyActions(); else OpenActions(); });
        buttonCommand = t.Find("ButtonCommand").GetComponent<ButtonUI>();
        buttonCommand.SetClickMethod(CommandClick);
        activeActionRow = t.Find("ActiveActions").GetComponent<TextMeshProUGUI>();
        lineArt = t.Find("LineArt").gameObject;
        lineArtText = t.Find("LineArt/Text").GetComponent<TextMeshProUGUI>();
        lineArt.SetActive(false);

        leftScroll = new CrewCombatScroll(this, t.Find("LeftScroll").gameObject, ScrollSide.Left);
        rightScroll = new CrewCombatScroll(this, t.Find("RightScroll").gameObject, ScrollSide.Right);

        healHolder = t.Find("Heal").gameObject;
        buttonStopHeal = t.Find("Heal/ButtonStopHeal").GetComponent<ButtonUI>();
        buttonStopHeal.SetClickMethod(() => { activeStopHeal = !activeStopHeal && game.caravan.GetProperty(Prop.Move) >= CrewCombatTweak.StopForHealMoveCost; game.caravan.InvalidateUI(); });
        buttonHealRF = t.Find("Heal/ButtonHealRF").GetComponent<ButtonUI>();
        buttonHealRF.SetClickMethod(() => { activeHealRF = !activeHealRF && game.caravan.GetProperty(Prop.Resourcefulness) >= CrewCombatTweak.HealResourcefulnessCost; game.caravan.InvalidateUI(); });

        dealHolder = t.Find("Deal").gameObject;
        dealText = t.Find("Deal/Text").GetComponent<TextMeshProUGUI>();
        foreach (DealType type in Enum.GetValues(typeof(DealType)))
        {
            if (type == DealType.None) continue;
            ButtonUI button = t.Find("Deal/Types/" + type).GetComponent<ButtonUI>();
            button.SetTitle(type.ToString());
            button.SetToggleMode(true, "crewcombatdeal");
            button.SetClickMethod(SelectDeal, type);
            dealButtons[type] = button;
        }
        dealHolder.SetActive(false);

        offerHolder = t.Find("Offers").gameObject;
        offerContent = t.Find("Offers/Content");
        foreach (Prop prop in new Prop[] { Prop.Money, Prop.Slave, Prop.Mount, Prop.Beast })
            crewOffers.Add(new OfferRow(t.Find("Offers/" + prop).gameObject, game.caravan.FindProperty(prop).GetName(), ChangeOffer) { prop = prop });
        offerHolder.SetActive(false);

        endHolder = t.Find("End").gameObject;
        endHolder.SetActive(false);
    }

    //# Groups ##################################################################################

    /// <summary>
    /// Makes the group slots of both sides afresh, before the groups are put in them.
    /// </summary>
    public void VisualGroupLink()
    {
        circles.Clear();
        int count = EnemyIndices[EnemyIndices.Length - 1] + 1;
        for (int i = 0; i < count; i++)
        {
            CrewCircleGroup circle = new CrewCircleGroup(holder.transform.Find("Groups/" + (i + 1)).gameObject, i < EliteIndices[0]);
            circle.TooltipInitialize(tooltip, "crewcombat", holder);
            circle.Show(false);
            circles.Add(circle);
        }
        endCircles.Clear();
        for (int i = 0; i < EndUnits; i++)
        {
            CrewCircleGroup circle = new CrewCircleGroup(endHolder.transform.Find("Groups/" + (i + 1)).gameObject, true, i);
            circle.TooltipInitialize(tooltip, "crewcombat", endHolder);
            circle.Show(false);
            endCircles.Add(circle);
        }
    }

    /// <summary>
    /// Puts the group in the slot; a null group empties a free slot. False for a slot that does not
    /// exist; result tells whether the group now stands in the slot, so a caller moves on to the
    /// next slot when another group holds this one.
    /// </summary>
    public bool GroupLink(CrewCombatGroup group, CrewSlotCategory slot, int index, out bool result)
    {
        return Link(circles, group, slot, index, out result);
    }

    /// <summary>
    /// The same for the slots of the wounded and dead shown at the end.
    /// </summary>
    public bool EndGroupLink(CrewCombatGroup group, CrewSlotCategory slot, int index, out bool result)
    {
        return Link(endCircles, group, slot, index, out result);
    }

    bool Link(List<CrewCircleGroup> slots, CrewCombatGroup group, CrewSlotCategory slot, int index, out bool result)
    {
        result = false;
        if (index < 0 || index >= slots.Count) return false;
        CrewCircleGroup circle = slots[index];
        if (group == null)
        {
            if (circle.crewCombatGroup == null) circle.Show(false);
            return true;
        }
        if (circle.crewCombatGroup == group) result = true;
        else if (circle.crewCombatGroup == null) result = circle.LinkCrewCombatGroup(group, slot);
        if (result) circle.Show(true);
        return true;
    }

    public int GetAvailableEndUnits()
    {
        return endCircles.Count;
    }

    /// <summary>
    /// The shown group of the side in that slot category, null when there is none.
    /// </summary>
    public GameObject GetGroupCenterPosition(CrewSide side, CrewSlotCategory slot)
    {
        foreach (CrewCircleGroup circle in circles)
            if (circle.crewCombatGroup != null && circle.crewCombatGroup.side == side && circle.slot == slot) return circle.GetHolder();
        return null;
    }

    public void StartInitialAnimation()
    {
        foreach (CrewCircleGroup circle in circles) circle.StartInitialAnimation();
        crewCombatUI.StartAnimations(CrewCombatUI.AnimationLength);
    }

    //# Round animations ########################################################################

    public bool IsPlayingRoundAnimations()
    {
        return roundAnimations && Time.time < roundAnimationEndTime;
    }

    /// <summary>
    /// Plays what the round did to the groups one group after the other: the fighting groups shake,
    /// then heals, damage, taken crew and kills, each kind spread over its time. The counts of a
    /// group wait for its animation.
    /// </summary>
    public void ScheduleRoundAnimations()
    {
        CrewCombatTweak.GetRoundAnimationFrequency(crewCombat.CountDamagedGroups(), crewCombat.CountKillGroups(), crewCombat.CountTakenGroups(), crewCombat.CountHealedGroups(),
            out float damageRepeat, out float killRepeat, out float takenRepeat, out float healRepeat);
        float delay = CrewCombatTweak.RoundAnimationVibrationBeginDelay;
        foreach (CrewCircleGroup circle in circles)
        {
            circle.EnableUpdate(false);
            if (circle.crewCombatGroup == null || !circle.crewCombatGroup.IsFighting()) continue;
            circle.PlayVibration(delay);
            delay += CrewCombatTweak.RoundAnimationVibrationRepeat;
        }
        float time = CrewCombatTweak.RoundAnimationBeginDelay;
        time = ScheduleGroupAnimations(time, CrewCombatTweak.RoundAnimationHealDelay, healRepeat, CrewCombatTweak.RoundAnimationHealWait, s => s.healFromDeadCount + s.healFromWoundedCount, (c, d) => c.PlayHealAnim(d));
        time = ScheduleGroupAnimations(time, CrewCombatTweak.RoundAnimationDamageDelay, damageRepeat, CrewCombatTweak.RoundAnimationDamageWait, s => s.damageCount, (c, d) => c.PlayDamageAnim(d));
        time = ScheduleGroupAnimations(time, CrewCombatTweak.RoundAnimationTakenDelay, takenRepeat, CrewCombatTweak.RoundAnimationTakenWait, s => s.takenCount, (c, d) => c.PlayTakenAnim(d));
        time = ScheduleGroupAnimations(time, CrewCombatTweak.RoundAnimationKillDelay, killRepeat, CrewCombatTweak.RoundAnimationKillWait, s => s.killCount, (c, d) => c.PlayKillAnim(d));
        roundAnimations = true;
        roundAnimationEndTime = Time.time + Mathf.Max(time, delay) + CrewCombatTweak.RoundAnimationEndWait;
    }

    float ScheduleGroupAnimations(float time, float begin, float repeat, float wait, Func<GroupStat, int> count, Action<CrewCircleGroup, float> play)
    {
        bool any = false;
        foreach (CrewCircleGroup circle in circles)
        {
            if (circle.crewCombatGroup == null || count(circle.crewCombatGroup.stat) == 0) continue;
            if (!any) time += begin;
            any = true;
            play(circle, time);
            time += repeat;
        }
        return any ? time + wait : time;
    }

    /// <summary>
    /// Shows why the fight stopped: who gave up, fled or was satisfied.
    /// </summary>
    public void UpdateLineArt(AbortReason reason, CrewSide side)
    {
        string who = side == CrewSide.Player ? "Your crew" : "The enemy";
        switch (reason)
        {
            case AbortReason.Retreat: lineArtText.text = who + " retreats"; break;
            case AbortReason.Surrender: lineArtText.text = who + " surrenders"; break;
            case AbortReason.Disengage: lineArtText.text = who + " disengages"; break;
            case AbortReason.Satisfied: lineArtText.text = who + " is satisfied"; break;
            case AbortReason.Flee: lineArtText.text = who + " flees"; break;
            case AbortReason.Destroyed: lineArtText.text = who + " is destroyed"; break;
            case AbortReason.BothDestroyed: lineArtText.text = "Both sides are destroyed"; break;
            case AbortReason.Appeased: lineArtText.text = who + " is appeased"; break;
            default: lineArt.SetActive(false); return;
        }
        lineArt.SetActive(true);
    }

    //# Execute #################################################################################

    bool IsExecuteEnabled()
    {
        if (crewCombatUI.IsAnimationPhase() || crewCombat.IsStatusScheduled()) return false;
        if (crewCombat.healOrGameOverScheduled || crewCombat.scheduledAbort != null) return false;
        return crewCombat.IsFight() || crewCombat.IsFlee() || crewCombat.IsHeal() || crewCombat.IsEnd();
    }

    /// <summary>
    /// Fights a round with the ordered actions (a companion fight first when one is ordered),
    /// makes the offer of a flee, heals, or finishes the combat.
    /// </summary>
    void ExecuteClick()
    {
        if (!IsExecuteEnabled()) return;
        if (crewCombat.IsFight())
        {
            DestroyActions();
            crewCombat.ApplyActions();
            if (crewCombat.HasCompCombatAction()) crewCombat.SwitchToCompCombat();
            else ContinueExecute();
        }
        else if (crewCombat.IsFlee()) crewCombat.FleeSack();
        else if (crewCombat.IsHeal())
        {
            crewCombat.Heal();
            crewCombat.SetStatus(CrewCombatStatus.End);
            JoinDealCrew();
        }
        else if (crewCombat.IsVictory()) crewCombat.Success();
        else crewCombat.Fail();
        game.caravan.InvalidateUI();
    }

    /// <summary>
    /// The round itself, after the orders (and after the companion fight they asked for): a
    /// fight round, or all the rounds of the aftermath at once. The orders end with it.
    /// </summary>
    public void ContinueExecute()
    {
        if (crewCombat.IsAftermath()) crewCombat.AfterMathRounds();
        else
        {
            crewCombat.NextRound();
            crewCombatUI.StartAnimations(0f);
        }
        crewCombatUI.PlaySfx(SfxAsset.CrewCombatFight);
        crewCombat.RemoveAllActions();
    }

    //# Orders ##################################################################################

    void OpenActions()
    {
        activeActions = true;
        availActionInitialList = null;
        UpdateActiveActionRow();
    }

    /// <summary>
    /// Closes the list of actions.
    /// </summary>
    public void DestroyActions()
    {
        activeActions = false;
        foreach (ActionEntry entry in actionEntries) Object.Destroy(entry.instance);
        actionEntries.Clear();
    }

    /// <summary>
    /// Shows the ordered actions with what they cost, and lists the actions to choose from again
    /// when the list is open and was reset.
    /// </summary>
    public void UpdateActiveActionRow()
    {
        string text = "";
        for (int i = 0; i < crewCombat.actions.Count; i++)
            text += (i > 0 ? ", " : "") + crewCombat.actions[i].GetTitle() + " (" + crewCombat.GetActionRFCost(crewCombat.actions[i], i) + " RF)";
        activeActionRow.text = text;
        if (!activeActions || availActionInitialList != null) return;
        DestroyActions();
        activeActions = true;
        availActionInitialList = crewCombat.GetActionsList();
        GameObject prefab = Resources.Load<GameObject>("CrewCombat/Prefab/ActionEntry");
        foreach (CrewCombatAction action in availActionInitialList)
        {
            ActionEntry entry = new ActionEntry(action);
            entry.instance = Object.Instantiate(prefab, leftScroll.content.transform);
            Transform t = entry.instance.transform;
            entry.normal = t.Find("Normal").gameObject;
            entry.selected = t.Find("Selected").gameObject;
            entry.hover = t.Find("Hover").gameObject;
            entry.inactive = t.Find("Inactive").gameObject;
            entry.actived = t.Find("Active").gameObject;
            entry.title = t.Find("Title").GetComponent<TextMeshProUGUI>();
            entry.icon = t.Find("Icon").GetComponent<Image>();
            entry.buttonOpen = t.Find("ButtonOpen").GetComponent<Button>();
            entry.buttonActive = t.Find("ButtonActive").GetComponent<Button>();
            entry.buttonOpen.onClick.AddListener(() => ToggleAction(entry.action));
            entry.buttonActive.onClick.AddListener(() => ToggleAction(entry.action));
            entry.SetTitle(action.GetTitle());
            entry.voffsetorig = actionEntries.Count * ActionEntry.height;
            entry.ResetPosition();
            actionEntries.Add(entry);
        }
        leftScroll.SetHeight(actionEntries.Count * ActionEntry.height);
    }

    void ToggleAction(CrewCombatAction action)
    {
        if (crewCombat.HasAction(action)) crewCombat.RemoveAction(action);
        else crewCombat.AddAction(action);
        UpdateActiveActionRow();
    }

    /// <summary>
    /// Command costs resourcefulness when given and is paid back when taken back (or when no action
    /// is ordered with it); it makes later actions cheaper and some possible.
    /// </summary>
    void CommandClick()
    {
        if (commandEnabled)
        {
            commandEnabled = false;
            game.caravan.AddProperty(Prop.Resourcefulness, CrewCombatTweak.CommandRFCost);
        }
        else if (game.caravan.GetProperty(Prop.Resourcefulness) >= CrewCombatTweak.CommandRFCost)
        {
            commandEnabled = true;
            game.caravan.AddProperty(Prop.Resourcefulness, -CrewCombatTweak.CommandRFCost);
        }
        buttonCommand.Select(commandEnabled);
        crewCombat.UpdateActiveActions();
        UpdateActiveActionRow();
        game.caravan.InvalidateUI();
    }

    public void OpenLog()
    {
        activeLog = true;
        rightScroll.ScrollToBottom();
    }

    public void CloseLog()
    {
        activeLog = false;
    }

    //# Deal ####################################################################################

    /// <summary>
    /// Offers the deals the beaten enemy can be made; the first one is chosen.
    /// </summary>
    public void BuildDealWithTheEnemy()
    {
        crewCombat.ResetDeal();
        List<DealType> types = crewCombat.GetAvailableDealType();
        foreach (KeyValuePair<DealType, ButtonUI> pair in dealButtons) pair.Value.Visible(types.Contains(pair.Key));
        if (types.Count > 0) SelectDeal(types[0]);
    }

    void SelectDeal(DealType type)
    {
        crewCombat.selectedDealType = type;
        crewCombat.DealLogicForSelectedDeal();
        dealButtons[type].Select(true);
        string text = "";
        foreach (DealCrew crew in crewCombat.dealCrewList)
            if (crew.type == type) text += String.Sign(crew.qty) + " " + game.caravan.FindProperty(crew.prop).GetName() + "\n";
        dealText.text = text;
        game.caravan.InvalidateUI();
    }

    /// <summary>
    /// The crew of the chosen deal joins the caravan; the combat applies the rest of the deal.
    /// </summary>
    void JoinDealCrew()
    {
        if (!crewCombat.IsDealActive(false)) return;
        foreach (DealCrew crew in crewCombat.dealCrewList)
            if (crew.type == crewCombat.selectedDealType && Crew.FindByProperty(crew.prop)) game.caravan.AddCrew(crew.prop, crew.qty);
    }

    //# Offer ###################################################################################

    /// <summary>
    /// Lists the goods of the cargo and the items the enemy would take, to offer them.
    /// </summary>
    public void BuildCargo()
    {
        DestroyCargo();
        cargoOffers.Clear();
        itemOffers.Clear();
        GameObject rowPrefab = Resources.Load<GameObject>("CrewCombat/Prefab/OfferRow");
        foreach (CargoSlot slot in game.caravan.cargo.GetSlots())
        {
            if (!slot.goods || slot.qty == 0 || cargoOffers.Exists(r => r.goods == slot.goods)) continue;
            OfferRow row = new OfferRow(Object.Instantiate(rowPrefab, offerContent), slot.goods.GetTitle(), ChangeOffer) { goods = slot.goods };
            row.max = game.caravan.cargo.CountGoodsQty(slot.goods);
            cargoOffers.Add(row);
        }
        List<Item> items = crewCombat.GetAvailableItemsToOffer(out List<Item> accepted);
        items.AddRange(accepted);
        GameObject itemPrefab = Resources.Load<GameObject>("CrewCombat/Prefab/ItemEntry");
        foreach (Item item in items)
        {
            ItemEntry entry = new ItemEntry(item, itemOffers.Count);
            entry.instance = Object.Instantiate(itemPrefab, offerContent);
            Transform t = entry.instance.transform;
            entry.leftTitle = t.Find("LeftTitle").GetComponent<TextMeshProUGUI>();
            entry.rightTitle = t.Find("RightTitle").GetComponent<TextMeshProUGUI>();
            entry.leftQty = t.Find("LeftQty").GetComponent<TextMeshProUGUI>();
            entry.rightQty = t.Find("RightQty").GetComponent<TextMeshProUGUI>();
            entry.buttonLeft = t.Find("ButtonLeft").GetComponent<ButtonUI>();
            entry.buttonRight = t.Find("ButtonRight").GetComponent<ButtonUI>();
            entry.buttonLeft.SetClickMethod(() => { entry.RemoveOffer(); OfferChanged(); });
            entry.buttonRight.SetClickMethod(() => { entry.AddOffer(); OfferChanged(); });
            itemOffers.Add(entry);
        }
    }

    /// <summary>
    /// Removes the rows of the cargo and items; what they offer stays until it is applied.
    /// </summary>
    public void DestroyCargo()
    {
        foreach (OfferRow row in cargoOffers) Object.Destroy(row.instance);
        foreach (ItemEntry entry in itemOffers) Object.Destroy(entry.instance);
    }

    void ChangeOffer(OfferRow row, int sign)
    {
        int step = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1;
        row.qty = Mathf.Clamp(row.qty + sign * step, 0, row.max);
        OfferChanged();
    }

    void OfferChanged()
    {
        UpdateCrewOffers();
        crewCombat.AppeaseOffer();
        game.caravan.InvalidateUI();
    }

    /// <summary>
    /// Keeps the offered crew and money within what the caravan has and the enemy accepts.
    /// </summary>
    public void UpdateCrewOffers()
    {
        foreach (OfferRow row in crewOffers)
        {
            row.max = crewCombat.CanAccept(row.prop) ? game.caravan.GetProperty(row.prop) : 0;
            row.qty = Mathf.Clamp(row.qty, 0, row.max);
        }
        offerMoney = crewOffers[0].qty;
        offerSlaves = crewOffers[1].qty;
        offerMount = crewOffers[2].qty;
        offerBeast = crewOffers[3].qty;
        foreach (OfferRow row in cargoOffers)
        {
            row.max = game.caravan.cargo.CountGoodsQty(row.goods);
            row.qty = Mathf.Clamp(row.qty, 0, row.max);
        }
    }

    /// <summary>
    /// Keeps the offered items within what the caravan has.
    /// </summary>
    public void UpdateItemOffers()
    {
        foreach (ItemEntry entry in itemOffers)
        {
            entry.myItems = game.caravan.itemHolder.GetCount(entry.item);
            entry.SetOffer(Mathf.Min(entry.GetOffer(), entry.myItems));
        }
    }

    /// <summary>
    /// Hands the offer over to the enemy; it is gone from the caravan and from the offer.
    /// </summary>
    public void ApplyOffers()
    {
        foreach (OfferRow row in crewOffers)
            if (row.qty > 0) game.caravan.AddProperty(row.prop, -row.qty);
        foreach (GoodsQty goodsQty in GetOfferCargo()) game.caravan.cargo.Remove(goodsQty.goods, goodsQty.qty, true);
        foreach (ItemQty itemQty in GetOfferItems()) game.caravan.itemHolder.Remove(itemQty.item, itemQty.qty, true);
        foreach (OfferRow row in crewOffers) row.qty = 0;
        cargoOffers.Clear();
        itemOffers.Clear();
        UpdateCrewOffers();
        game.caravan.InvalidateUI();
    }

    public List<GoodsQty> GetOfferCargo()
    {
        List<GoodsQty> result = new List<GoodsQty>();
        foreach (OfferRow row in cargoOffers) if (row.qty > 0) result.Add(new GoodsQty(row.goods, row.qty));
        return result;
    }

    public List<ItemQty> GetOfferItems()
    {
        List<ItemQty> result = new List<ItemQty>();
        foreach (ItemEntry entry in itemOffers) if (entry.GetOffer() > 0) result.Add(new ItemQty(entry.item, entry.GetOffer()));
        return result;
    }

    //# Update ##################################################################################

    /// <summary>
    /// Refreshes the view for the state of the combat.
    /// </summary>
    public void Update()
    {
        bool shown = crewCombat.IsFight() || crewCombat.IsFlee() || crewCombat.IsFleeFight() || crewCombat.IsHeal() || crewCombat.IsEnd();
        holder.SetActive(shown);
        if (!shown) return;

        round.text = crewCombat.IsEnd() ? crewCombat.GetEndTitle() : crewCombat.IsHeal() ? "Healing" : crewCombat.GetRoundText();
        chanceMeter.Show(!crewCombat.IsEnd());
        if (crewCombat.IsHeal()) chanceMeter.SetChances(crewCombat.CalculateHealChances());
        else if (!crewCombat.IsEnd()) chanceMeter.SetChances(crewCombat.CalculateFightChances());

        buttonExecute.SetTitle(crewCombat.IsFight() ? (crewCombat.IsAftermath() ? "Aftermath" : "Fight") : crewCombat.IsFlee() ? "Offer" : crewCombat.IsHeal() ? "Heal" : "Continue");
        buttonExecute.Enable(IsExecuteEnabled());
        buttonActions.Visible(crewCombat.IsFight());
        buttonCommand.Visible(crewCombat.IsFight() && TweakFunctions.HasCommand());
        buttonCommand.Enable(commandEnabled || game.caravan.GetProperty(Prop.Resourcefulness) >= CrewCombatTweak.CommandRFCost);
        if (!crewCombat.IsFight() && activeActions) DestroyActions();

        offerHolder.SetActive(crewCombat.IsFlee());
        if (crewCombat.IsFlee())
        {
            foreach (OfferRow row in crewOffers)
            {
                row.instance.SetActive(crewCombat.CanAccept(row.prop));
                row.Update();
            }
            foreach (OfferRow row in cargoOffers) row.Update();
            foreach (ItemEntry entry in itemOffers) entry.Update();
        }

        healHolder.SetActive(crewCombat.IsHeal());
        buttonStopHeal.Select(activeStopHeal);
        buttonHealRF.Select(activeHealRF);
        dealHolder.SetActive(crewCombat.IsHeal() && crewCombat.IsDealActive());

        endHolder.SetActive(crewCombat.IsEnd());
        for (int i = 0; i < endCircles.Count; i++) endCircles[i].Show(crewCombat.IsEnd() && i < endScrollerUnits);
    }

    /// <summary>
    /// Every frame: the groups and scrolls animate, and once the round animations are over the
    /// groups show their counts again and a stop or the heal or end the round asked for follows.
    /// </summary>
    public void UpdateAlways()
    {
        if (roundAnimations && !IsPlayingRoundAnimations())
        {
            roundAnimations = false;
            foreach (CrewCircleGroup circle in circles) circle.EnableUpdate(true);
            game.caravan.InvalidateUI();
        }
        if (!IsPlayingRoundAnimations())
        {
            if (crewCombat.scheduledAbort != null)
            {
                crewCombat.ScheduleAbort();
                crewCombat.scheduledAbort = null;
            }
            if (crewCombat.healOrGameOverScheduled) crewCombat.ScheduleHealOrGameOver();
        }
        if (!holder.activeSelf) return;
        foreach (CrewCircleGroup circle in circles) circle.Update();
        foreach (CrewCircleGroup circle in endCircles) circle.Update();
        leftScroll.Update();
        rightScroll.Update();
        foreach (ActionEntry entry in actionEntries) entry.Update();
    }
}
