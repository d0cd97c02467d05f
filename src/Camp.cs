/*
 * Runs the caravan's nightly camp: choosing the camp mode and defence level, paying or accruing
 * crew upkeep, spending supplies by ration, and rolling hunting, foraging, odd jobs and healing. A
 * day goes through BeginCamp (seeds the random generator, stores movement, applies rest and status
 * effects, pre-selects hunting and foraging), then EndCamp (charges costs, applies the chosen
 * impacts, snapshots crew and closes the camp UI), then HuntingForagingHealing (fills the four
 * HFResult objects), ExecuteHF (applies them to the caravan) and CampingEnd (ends the turn). Every
 * member reaches the caravan through the static game field, and the toggle and lock fields carry
 * the player's choices from one camp to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vagrus;
using Vagrus.Data;

/// <summary>
/// Holds the state of the current and previous camp. It is created once and reset through
/// Initialize; the static game reference must be set before any method that reads the caravan runs.
/// </summary>
public class Camp
{
    /// <summary>
    /// Shared by every instance and used on every caravan read, so it has to be assigned before the
    /// first camp runs.
    /// </summary>
    public static Game game;

    /// <summary>
    /// Field defaults come only from Initialize, so building a Camp also draws a fresh random seed.
    /// </summary>
    public Camp()
    {
        this.Initialize();
    }

    /// <summary>
    /// Pre-selects the hunting and foraging toggles from the player's triggers in hfSave. BeginCamp
    /// calls this last, after storedMovement has been filled, so it sees the current day's
    /// movement. In the prologue tutorial it leaves the toggles untouched unless auto supply has
    /// been enabled.
    /// </summary>
    public void EvaluateAutoHF()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.autoSupplyEnabled)
        {
            return;
        }

        // Hunting is computed with a null argument and foraging with true; UpdateChances passes
        // false for foraging, so these figures can differ from the ones shown in the UI.
        HFChance huntingChance = HuntingTweak.CalculateHuntingChances(null);
        HFChance foragingChance = ForagingTweak.CalculateForagingChances(true, null);
        // Integer average of the expected yield range, truncated. For example min 4 and max 9 give
        // 13 / 2 = 6.
        int huntingAverage = (huntingChance.minValue + huntingChance.maxValue) / 2;
        int foragingAverage = (foragingChance.minValue + foragingChance.maxValue) / 2;

        // Hunting scouts
        bool eligible = storedMovement >= 2 || this.hfSave.canUseVigor;
        bool hunt_chances = huntingChance.criticalTest.critSuccess + huntingChance.criticalTest.success >= this.hfSave.HuntChanceTrigger;
        bool hunt_supplies = huntingAverage >= this.hfSave.HuntSuppliesTrigger;
        // With the And logic, both the success chance and the average yield must reach their
        // triggers; with Or, either one is enough. For example chances 55 against a trigger of 50
        // and an average of 3 against 5 gives true under Or and false under And.
        this.huntingScouts = eligible && ((this.hfSave.huntLogic == HuntForageSettings.Logic.And) ? (hunt_chances && hunt_supplies) : (hunt_chances || hunt_supplies));

        // Foraging slaves and workers
        bool forage_chances = foragingChance.criticalTest.critSuccess + foragingChance.criticalTest.success >= this.hfSave.ForageChanceTrigger;
        bool forage_supplies = foragingAverage >= this.hfSave.ForageSuppliesTrigger;
        this.foragingSlaves = eligible && ((this.hfSave.forageLogic == HuntForageSettings.Logic.And) ? (forage_chances && forage_supplies) : (forage_chances || forage_supplies));

        // Workers forage whenever slaves do; no separate trigger exists for workers.
        this.foragingWorkers = this.foragingSlaves;
    }

    /// <summary>
    /// Applies the camp UI's choices before EndCamp charges anything. A non-null save copies the
    /// settings and returns. A null save with skipReset changes nothing. A null save otherwise
    /// clears the one-shot options and keeps anything protected by a lock.
    /// </summary>
    public void LoadSettings(CampUISave campUISave, bool skipReset = false)
    {
        if (campUISave != null)
        {
            this.oddJobsWorkers = campUISave.oddJobsWorkers;
            this.oddJobsSlaves = campUISave.oddJobsSlaves;
            this.moraleBoost = campUISave.moraleBoost;
            this.rationLock = campUISave.rationLock;
            this.payLock = campUISave.payLock;
            this.oddJobsLock = campUISave.oddJobsLock;
            this.promiseDouble = campUISave.promiseDouble;
            this.payAll = campUISave.payAll;
            this.healBoost = campUISave.healBoost;
            this.silentHeal = campUISave.silentHeal;
            this.silentHF = campUISave.silentHF;
            return;
        }

        // With skipReset the previous camp's one-shot choices stay on as they were.
        if (skipReset)
        {
            return;
        }
        
        // Morale boost, double promise and heal boost never carry over to the next camp when no UI
        // save is supplied.
        this.moraleBoost = false;
        this.promiseDouble = false;
        this.healBoost = false;
        // payLock is what keeps pay-all switched on from one camp to the next.
        if (!this.payLock)
        {
            this.payAll = false;
        }
        // Odd jobs settings are only cleared in a settlement camp and only when oddJobsLock is
        // off, so in a general camp they stay as they were.
        if (this.IsSettlementCamp() && !this.oddJobsLock)
        {
            this.oddJobsWorkers = false;
            this.oddJobsSlaves = false;
        }
    }

    /// <summary>
    /// Resets every choice and lock, sets the default ration of 100 percent, general defence 2 and
    /// settlement defence 1, and creates empty crew lists and empty results for the four
    /// activities. A new seed is drawn, so the next BeginCamp replays a different random sequence.
    /// </summary>
    public void Initialize()
    {
        this.camping = false;
        this.campingend = false;
        this.mor = 0;
        this.vig = 0;
        this.huntingScouts = false;
        this.foragingWorkers = false;
        this.foragingSlaves = false;
        this.oddJobsWorkers = false;
        this.oddJobsSlaves = false;
        this.moraleBoost = false;
        this.healBoost = false;
        this.silentHeal = false;
        this.silentHF = false;
        this.rationLock = false;
        this.payLock = false;
        this.huntingLock = false;
        this.oddJobsLock = false;
        this.promiseDouble = false;
        this.payAll = false;
        this.paid = false;
        this.campOpenSeed = Game.GetRandomSeed();

        this.hfSave = new Vagrus.HFSave();
        this.consumptionRation = 100;
        this.generalDefenceMode = 2;
        this.settlementDefenceMode = 1;
        this.unpaidDayCounter = 0;
        this.campcrewlist = new List<CampCrew>();
        this.passengerlist = new List<Passenger>();
        this.characterlist = new List<Character>();
        this.huntingResult = new HFResult(HFType.Hunting);
        this.foragingResult = new HFResult(HFType.Foraging);
        this.oddJobsResult = new HFResult(HFType.OddJobs);
        this.healingResult = new HFResult(HFType.Healing);
        // Runs after unpaidDayCounter is zeroed so that properties depending on it are clamped
        // against the new value.
        Property.ClampAll();
    }

    /// <summary>
    /// Always resets. Only a new game also records a crew baseline, so that GetCrewChange and the
    /// accrued upkeep have a starting point before the first EndCamp.
    /// </summary>
    public void StartGame(bool newgame)
    {
        this.Initialize();
        if (!newgame)
        {
            return;
        }
        // Same bookkeeping as the loop at the end of EndCamp: one CampCrew per property, reused
        // when one already exists.
        foreach (Prop prop in PropList.CrewOutriderSplitCompanionPassengerTotal)
        {
            CampCrew campCrew = this.GetCampCrew(prop);
            if (campCrew == null)
            {
                campCrew = new CampCrew(prop);
                this.campcrewlist.Add(campCrew);
            }
            campCrew.qty = Camp.game.caravan.GetProperty(prop, true);
            campCrew.upkeepToday = Camp.game.caravan.GetProperty(Property.ToUpkeep(prop), true);
            // upkeepSum is added to, not replaced, so an existing record keeps its earlier debt;
            // the amount is 0 when paid is set.
            campCrew.upkeepSum += GetUpkeepPromise(Property.ToUpkeep(prop));
            campCrew.consumption = Camp.game.caravan.GetProperty(Property.ToConsumption(prop), true);
        }
    }

    /// <summary>
    /// Restores a saved camp. Passengers and characters are stored as UIDs and resolved here. Any
    /// UID that no longer resolves is logged and dropped, so the restored lists can be shorter than
    /// the saved ones. campMode, the stored movement fields and the seed are not read from the
    /// save.
    /// </summary>
    public void Load(CampSave campSave)
    {
        this.mor = campSave.mor;
        this.vig = campSave.vig;
        this.oddJobsWorkers = campSave.oddJobsWorkers;
        this.oddJobsSlaves = campSave.oddJobsSlaves;
        this.moraleBoost = campSave.moraleBoost;
        this.healBoost = campSave.healBoost;
        this.silentHeal = campSave.silentHeal;
        this.silentHF = campSave.silentHF;
        this.rationLock = campSave.rationLock;
        this.payLock = campSave.payLock;
        this.huntingLock = campSave.huntingLock;
        this.oddJobsLock = campSave.oddJobsLock;
        this.promiseDouble = campSave.promiseDouble;
        this.payAll = campSave.payAll;
        this.paid = campSave.paid;
        this.consumptionRation = campSave.consumptionRation;
        this.generalDefenceMode = campSave.generalDefenceMode;
        this.settlementDefenceMode = campSave.settlementDefenceMode;
        this.unpaidDayCounter = campSave.unpaidDayCounter;
        this.hfSave = campSave.hfSave;
        // A new list is built from the saved CampCrew items, so adding to or removing from this
        // list does not change campSave's list.
        this.campcrewlist = new List<CampCrew>();
        foreach (CampCrew item in campSave.campcrewlist)
        {
            this.campcrewlist.Add(item);
        }
        this.passengerlist = new List<Passenger>();
        foreach (string passengerUID in campSave.passengerlist)
        {
            Passenger passenger = Passenger.FindByUID(passengerUID);
            if (passenger)
            {
                this.passengerlist.Add(passenger);
            }
            else
            {
                Debug.LogWarning("Passenger not found " + passengerUID);
            }
        }
        this.characterlist = new List<Character>();
        foreach (string characterUID in campSave.characterlist)
        {
            Character character = Character.FindByUID(characterUID);
            if (character)
            {
                this.characterlist.Add(character);
            }
            else
            {
                Debug.LogWarning("Character not found " + characterUID);
            }
        }
    }

    /// <summary>
    /// Only general and settlement camps have a defence mode; any other campMode answers false for
    /// every level.
    /// </summary>
    public bool IsDefenceModeActive(int defenceMode)
    {
        if (this.campMode == CampMode.General)
        {
            return this.generalDefenceMode == defenceMode;
        }
        return this.campMode == CampMode.Settlement && this.settlementDefenceMode == defenceMode;
    }

    /// <summary>
    /// Prices the given level in the current camp mode; the private overload lets callers price a
    /// mode other than the current one.
    /// </summary>
    public int GetDefenceCost(int defence)
    {
        return this.GetDefenceCost(this.campMode, defence);
    }

    /// <summary>
    /// The cost scales with the paid crew's consumption and uses the settlement or the general
    /// formula; any mode that is not Settlement is priced as general.
    /// </summary>
    private int GetDefenceCost(CampMode mode, int defence)
    {
        int consumptionPaidCrew = Camp.game.caravan.GetConsumptionPaidCrew();
        if (mode == CampMode.Settlement)
        {
            return TweakFunctions.SettlementCampCost(consumptionPaidCrew, defence);
        }
        return TweakFunctions.GeneralCampCost(consumptionPaidCrew, defence);
    }

    /// <summary>
    /// Reports why a settlement camp can't be chosen. "mansiolevel" means the node's rest level is
    /// below 1 and is checked first; "cost" means the money on hand is below the cheapest
    /// settlement defence level. reason is empty when the result is true.
    /// </summary>
    public bool IsSettlementCampEnabled(out string reason)
    {
        reason = "";
        if (Camp.game.caravan.curNode.GetRestLevel() < 1)
        {
            reason = "mansiolevel";
            return false;
        }
        if (Camp.game.caravan.GetMoney() < this.GetDefenenceMinimumCost())
        {
            reason = "cost";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the lowest settlement price among levels 1, 2 and 3, always priced as a settlement
    /// whatever campMode is. The search starts at 65536, so that value is returned when every level
    /// costs at least that much.
    /// </summary>
    public int GetDefenenceMinimumCost()
    {
        int result = 65536;
        for (int i = 1; i <= 3; i++)
        {
            int defenceCost = this.GetDefenceCost(CampMode.Settlement, i);
            if (defenceCost < result)
            {
                result = defenceCost;
            }
        }
        return result;
    }

    /// <summary>
    /// A level must first be affordable. In a general camp the crew requirement is then checked
    /// through IsGeneralCampEnabled; in a settlement the node's rest level must be at least the
    /// level, so rest level 2 allows levels 1 and 2 but not 3. Other modes answer false.
    /// </summary>
    public bool IsDefenceModeEnabled(int defence)
    {
        if (Camp.game.caravan.GetMoney() < this.GetDefenceCost(defence))
        {
            return false;
        }
        if (this.campMode == CampMode.General)
        {
            return TweakFunctions.IsGeneralCampEnabled(defence, true);
        }
        return this.campMode == CampMode.Settlement && Camp.game.caravan.curNode.GetRestLevel() >= defence;
    }

    /// <summary>
    /// Builds the red tooltip suffix for a defence choice in a settlement camp. A level above the
    /// mansio's rest level is reported before a lack of coins, so at most one message is shown. The
    /// result is empty outside settlements and when the level is usable.
    /// </summary>
    public string DefenceMansioText(int defence)
    {
        if (!this.IsSettlementCamp())
        {
            return "";
        }
        int defenceCost = this.GetDefenceCost(defence);
        int restLevel = Camp.game.caravan.curNode.GetRestLevel();
        string text = "";
        if (this.campMode == CampMode.Settlement && restLevel < defence)
        {
            text = "\n\n<i><color=" + Tooltip.red + ">Not an available option in this Mansio</color></i>";
        }
        else if (Camp.game.caravan.GetMoney() < defenceCost)
        {
            text = "\n\n<i><color=" + Tooltip.red + ">Not enough coins.</color></i>";
        }
        return text;
    }

    /// <summary>
    /// Returns -1 when the camp is neither general nor settlement.
    /// </summary>
    public int GetDefenceMode()
    {
        if (this.campMode == CampMode.General)
        {
            return this.generalDefenceMode;
        }
        if (this.campMode == CampMode.Settlement)
        {
            return this.settlementDefenceMode;
        }
        return -1;
    }

    public CampMode GetCampMode()
    {
        return this.campMode;
    }

    public bool IsSettlementCamp()
    {
        return this.GetCampMode() == CampMode.Settlement;
    }

    /// <summary>
    /// Also true after EndCamp and until CampingEnd clears campingend, so the camp counts as active
    /// while its results are being shown and applied.
    /// </summary>
    public bool IsCamping()
    {
        return this.camping || this.campingend;
    }

    public int GetUnpaidDays()
    {
        return this.unpaidDayCounter;
    }

    /// <summary>
    /// These getters turn each toggle into 0 or 1 for code that expects numbers.
    /// </summary>
    public int GetPromiseDouble()
    {
        if (!this.promiseDouble)
        {
            return 0;
        }
        return 1;
    }

    public int GetMoraleBoost()
    {
        if (!this.moraleBoost)
        {
            return 0;
        }
        return 1;
    }

    public int GetHealBoost()
    {
        if (!this.healBoost)
        {
            return 0;
        }
        return 1;
    }

    public int GetRationLock()
    {
        if (!this.rationLock)
        {
            return 0;
        }
        return 1;
    }

    public int GetPayLock()
    {
        if (!this.payLock)
        {
            return 0;
        }
        return 1;
    }

    public int GetHuntingLock()
    {
        if (!this.huntingLock)
        {
            return 0;
        }
        return 1;
    }

    public int GetOddJobsLock()
    {
        if (!this.oddJobsLock)
        {
            return 0;
        }
        return 1;
    }

    public int GetConsumptionRation()
    {
        return this.consumptionRation;
    }

    /// <summary>
    /// Negative values are stored as 0. The UI is invalidated first and properties are clamped
    /// afterwards, since other values depend on the unpaid day count.
    /// </summary>
    public void SetUnpaidDays(int val)
    {
        Camp.game.caravan.InvalidateUI();
        if (val >= 0)
        {
            this.unpaidDayCounter = val;
        }
        else
        {
            this.unpaidDayCounter = 0;
        }
        Property.ClampAll();
    }

    /// <summary>
    /// Adds the value, which may be negative, and floors the total at 0: 2 days minus 5 gives 0.
    /// </summary>
    public void AddUnpaidDays(int val)
    {
        Camp.game.caravan.InvalidateUI();
        this.unpaidDayCounter += val;
        if (this.unpaidDayCounter < 0)
        {
            this.unpaidDayCounter = 0;
        }
        Property.ClampAll();
    }

    /// <summary>
    /// Upkeep promised for the day that has just ended: 0 once the debt has been paid this camp,
    /// otherwise the caravan's upkeep value for prop, doubled when promiseDouble is on. Upkeep 7
    /// with double gives 14.
    /// </summary>
    private int GetUpkeepPromise(Prop prop)
    {
        if (this.paid)
        {
            return 0;
        }
        if (!this.promiseDouble)
        {
            return 1 * Camp.game.caravan.GetProperty(prop, true);
        }
        return 2 * Camp.game.caravan.GetProperty(prop, true);
    }

    /// <summary>
    /// Unpaid upkeep for one crew type: the sum of upkeepSum over its CampCrew records, plus, while
    /// the camp UI is open, today's upkeep at 1x or 2x as a preview. For example a stored 6 plus an
    /// upkeep of 3 doubled gives 12.
    /// </summary>
    private int GetUpkeepAccrued(Prop prop)
    {
        if (this.paid)
        {
            return 0;
        }
        int total = 0;
        foreach (CampCrew campCrew in this.campcrewlist)
        {
            if (campCrew.prop == prop)
            {
                total += campCrew.upkeepSum;
            }
        }
        if (Camp.game.caravan.IsOpenCampUI())
        {
            total += (this.promiseDouble ? 2 : 1) * Camp.game.caravan.GetProperty(Property.ToUpkeep(prop), true);
        }
        return total;
    }

    /// <summary>
    /// Only companions, guards, scouts and workers are counted; other crew records are not part of
    /// the debt total.
    /// </summary>
    public int GetUpkeepAccruedTotal()
    {
        int companionUpkeep = this.GetUpkeepAccrued(Prop.Companion);
        int guardUpkeep = this.GetUpkeepAccrued(Prop.CrewGuard);
        int scoutUpkeep = this.GetUpkeepAccrued(Prop.Scout);
        int workerUpkeep = this.GetUpkeepAccrued(Prop.Worker);
        return companionUpkeep + guardUpkeep + scoutUpkeep + workerUpkeep;
    }

    /// <summary>
    /// Returns the first record for prop, or null when none exists yet; callers create one on null.
    /// </summary>
    private CampCrew GetCampCrew(Prop prop)
    {
        foreach (CampCrew campCrew in this.campcrewlist)
        {
            if (campCrew.prop == prop)
            {
                return campCrew;
            }
        }
        return null;
    }

    /// <summary>
    /// Membership is tested with the == operator on each entry, and an empty list gives false.
    /// </summary>
    public bool FindPassenger(Passenger passenger)
    {
        foreach (Passenger listedPassenger in this.passengerlist)
        {
            if (listedPassenger == passenger)
            {
                return true;
            }
        }
        return false;
    }

    public bool FindCharacter(Character character)
    {
        foreach (Character listedCharacter in this.characterlist)
        {
            if (listedCharacter == character)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsDebitPaid()
    {
        return this.paid;
    }

    /// <summary>
    /// Positive when crew of this type has been gained since the last snapshot, negative when lost.
    /// A type with no record yet gives 0, not its full count.
    /// </summary>
    public int GetCrewChange(Prop prop)
    {
        CampCrew campCrew = this.GetCampCrew(prop);
        if (campCrew == null)
        {
            return 0;
        }
        return Camp.game.caravan.GetProperty(prop, true) - campCrew.qty;
    }

    /// <summary>
    /// Pay-all needs a non-zero debt and enough money for the debt and the defence cost together.
    /// Debt 40, defence 15 and money 50 gives false, because 55 is more than 50.
    /// </summary>
    public bool IsPayAllEnabled(int defence)
    {
        int defenceCost = this.GetDefenceCost(defence);
        int upkeepAccruedTotal = this.GetUpkeepAccruedTotal();
        return upkeepAccruedTotal != 0 && upkeepAccruedTotal + defenceCost <= Camp.game.caravan.GetMoney();
    }

    /// <summary>
    /// Doubling a promise is only offered while the caravan owes some upkeep.
    /// </summary>
    public bool IsPromiseDoubleEnabled()
    {
        return Camp.game.caravan.GetProperty(Prop.TotalUpkeep, true) != 0;
    }

    /// <summary>
    /// Checks, in order, the leader's perk, enough resourcefulness to pay for encourage, and the
    /// day cooldown, and reports "Perk", "RF" or "FreqActive" for the first one that fails. The
    /// cooldown is skipped while moraleBoost is already on, so an option already chosen stays
    /// enabled.
    /// </summary>
    public bool IsMoraleBoostEnabled(out string reason)
    {
        reason = "";
        if (!Camp.game.leader.HasPerk(Perk.FindByUID("rec4PsnXVJYg0mgOx"), 1))
        {
            reason = "Perk";
            return false;
        }
        if (Camp.game.caravan.GetProperty(Prop.Resourcefulness, true) < LeaderTweak.CostOfEncourage)
        {
            reason = "RF";
            return false;
        }
        if (!this.moraleBoost && Camp.game.calendar.GetDayStamp() < Caravan.encourageCanActiveDay)
        {
            reason = "FreqActive";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Available while the stock of medkits is at least the heal boost cost.
    /// </summary>
    public bool IsHealBoostEnabled()
    {
        return Item.GetMedkits() >= CampTweak.HealBoostMedkitCost;
    }

    public bool IsSilentHealEnabled()
    {
        return true;
    }

    public bool IsSilentHFEnabled()
    {
        return true;
    }

    public bool IsRationLockEnabled()
    {
        return true;
    }

    public bool IsPayLockEnabled()
    {
        return true;
    }

    public bool IsHuntingLockEnabled()
    {
        return true;
    }

    /// <summary>
    /// The meter is shown only when the caravan has companions and at least one character is below
    /// maximum health.
    /// </summary>
    public bool IsHealChanceMeterVisible()
    {
        if (Camp.game.caravan.GetProperty(Prop.Companion, true) == 0)
        {
            return false;
        }
        bool anyInjured = false;
        foreach (GameCharacter gameCharacter in Camp.game.caravan.characters)
        {
            if (gameCharacter.GetHealth() != Health.Maximum)
            {
                anyInjured = true;
            }
        }
        return anyInjured;
    }

    /// <summary>
    /// Works out the movement or vigor cost of the selected activities. With show true it returns
    /// the first cost as signed text and changes nothing; with show false it applies the costs to
    /// the caravan and returns an empty string. In a settlement the cost is odd-jobs vigor;
    /// outside, hunting and foraging are paid from stored movement or, when that is too low, from
    /// vigor.
    /// </summary>
    public string HuntingForagingVirtualImpact(bool show)
    {
        if (this.IsSettlementCamp())
        {
            // The odd-jobs crew factor is charged as vigor; a factor of 0 costs nothing.
            int crewFactor = OddJobsTweak.GetCrewFactor(this.GetOddJobsCrew());
            if (crewFactor > 0)
            {
                PropQty propQty = new PropQty(Prop.Vigor, -crewFactor);
                if (show)
                {
                    return String.Sign(propQty.qty, true) + " " + propQty.prop.ToString();
                }
                Camp.game.caravan.AddProperty(propQty.prop, propQty.qty, false);
            }
            return "";
        }
        else
        {
            // Hunting is only charged when foraging is off. With both selected, only the foraging
            // cost below is shown or applied.
            if (this.IsHuntingAvailable() && !this.IsForagingAvailable())
            {
                // Compares against storedMovement, captured at BeginCamp, rather than the
                // caravan's current movement.
                if (this.storedMovement >= HuntingTweak.HuntingMoveCost)
                {
                    PropQty huntingMove = new PropQty(Prop.Move, -HuntingTweak.HuntingMoveCost);
                    if (show)
                    {
                        return String.Sign(huntingMove.qty, true) + " " + huntingMove.prop.ToString();
                    }
                    Camp.game.caravan.AddProperty(huntingMove.prop, huntingMove.qty, false);
                }
                else
                {
                    PropQty huntingVigor = new PropQty(Prop.Vigor, -HuntingTweak.HuntingVigorCost);
                    if (show)
                    {
                        return String.Sign(huntingVigor.qty, true) + " " + huntingVigor.prop.ToString();
                    }
                    Camp.game.caravan.AddProperty(huntingVigor.prop, huntingVigor.qty, false);
                }
            }
            if (this.IsForagingAvailable())
            {
                if (this.storedMovement >= ForagingTweak.ForagingMoveCost)
                {
                    PropQty foragingMove = new PropQty(Prop.Move, -ForagingTweak.ForagingMoveCost);
                    if (show)
                    {
                        return String.Sign(foragingMove.qty, true) + " " + foragingMove.prop.ToString();
                    }
                    Camp.game.caravan.AddProperty(foragingMove.prop, foragingMove.qty, false);
                }
                else
                {
                    PropQty foragingVigor = new PropQty(Prop.Vigor, -ForagingTweak.ForagingVigorCost);
                    if (show)
                    {
                        return String.Sign(foragingVigor.qty, true) + " " + foragingVigor.prop.ToString();
                    }
                    Camp.game.caravan.AddProperty(foragingVigor.prop, foragingVigor.qty, false);
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Fills the %guardposting% and %vigor% placeholders of a defence description from the
    /// show-only version of DefenceOrderVirtualImpact, then colours the signed numbers for a
    /// tooltip or for paper. The placeholders are only replaced when the guard text and the
    /// description are both non-empty; in a settlement camp the guard text is always empty, so they
    /// are left as they are.
    /// </summary>
    public string GetDefenceDescription(string _description, int defenceMode, bool tooltip = false)
    {
        string str;
        string value;
        Camp.game.camp.DefenceOrderVirtualImpact(defenceMode, true, out str, out value);
        if (str.Length > 0 && _description.Length > 0)
        {
            String.Replace(ref _description, "%guardposting%", str);
            String.Replace(ref _description, "%vigor%", value);
        }
        if (tooltip)
        {
            _description = String.ColorizeSigned(_description, Colorize.Tooltip);
        }
        else
        {
            _description = String.ColorizeSigned(_description, Colorize.Paper);
        }
        return _description;
    }

    /// <summary>
    /// Describes (show true) or applies (show false) the vigor change tied to guard posting in a
    /// general camp. Settlement camps leave both outputs at their defaults and change nothing.
    /// vigor starts as the neutral text for level 2 and is replaced only when a bonus or penalty
    /// applies.
    /// </summary>
    public void DefenceOrderVirtualImpact(int defmode, bool show, out string guardposting, out string vigor)
    {
        guardposting = "";
        vigor = ((defmode == 2) ? "No bonuses; No penalties" : "");
        if (this.IsSettlementCamp())
        {
            return;
        }
        // Both flags come from the same function: the first call ignores the money condition and
        // the second includes it, so a camp can be enabled while the crew is too small.
        int unDefendedLevel = TweakFunctions.GetUnDefendedLevel(false);
        bool sufficientCrew = TweakFunctions.IsGeneralCampEnabled(defmode, false);
        bool campEnabled = TweakFunctions.IsGeneralCampEnabled(defmode, true);
        if (defmode == 1)
        {
            // Level 1 at undefended level 3: guards can't be posted and no vigor is changed.
            if (unDefendedLevel == 3)
            {
                if (show)
                {
                    guardposting = "<b>Unable to post guards</b>";
                    return;
                }
                return;
            }
            else
            {
                // At undefended levels 0 or 1, posting no guards gives a vigor bonus of
                // GeneralCampVigorCost; at level 2 only the text is set and vigor is unchanged.
                if (unDefendedLevel <= 1)
                {
                    PropQty propQty = new PropQty(Prop.Vigor, GeneralSettings.GeneralCampVigorCost);
                    if (show)
                    {
                        guardposting = "<b>Post no guards</b>";
                        vigor = String.Sign(propQty.qty, true) + " " + propQty.prop.ToString() + ";";
                        return;
                    }
                    Camp.game.caravan.AddProperty(propQty.prop, propQty.qty, false);
                    return;
                }
                else if (show)
                {
                    guardposting = "<b>Post no guards</b>";
                }
            }
        }
        else if (defmode == 2 || defmode == 3)
        {
            // Guarded levels that are enabled but lack armed crew cost GeneralCampVigorCost in
            // vigor; with enough crew there is no change.
            if (campEnabled && !sufficientCrew)
            {
                PropQty vigorPenalty = new PropQty(Prop.Vigor, -GeneralSettings.GeneralCampVigorCost);
                if (show)
                {
                    guardposting = "<b>Post guards (insufficient armed crew)</b>";
                    vigor = String.Sign(vigorPenalty.qty, true) + " " + vigorPenalty.prop.ToString() + ";";
                    return;
                }
                Camp.game.caravan.AddProperty(vigorPenalty.prop, vigorPenalty.qty, false);
                return;
            }
            else if (sufficientCrew)
            {
                if (show)
                {
                    guardposting = "<b>Post guards (sufficient armed crew)</b>";
                    return;
                }
            }
            else if (show)
            {
                guardposting = "<b>Post guards</b>";
            }
        }
    }

    /// <summary>
    /// Pays the whole accrued debt. The amount is taken while paid is still false, so the preview
    /// part of GetUpkeepAccrued is included when the UI is open. Setting paid makes
    /// GetUpkeepPromise return 0 for the snapshot that follows in EndCamp, and EndCamp clears paid
    /// again afterwards.
    /// </summary>
    private void PayAllDebit()
    {
        Camp.game.caravan.InvalidateUI();
        Camp.game.caravan.AddMoney(-this.GetUpkeepAccruedTotal(), true);
        this.paid = true;
        foreach (CampCrew campCrew in this.campcrewlist)
        {
            campCrew.upkeepSum = 0;
        }
        this.unpaidDayCounter = 0;
        Property.ClampAll();
    }

    /// <summary>
    /// Supply needed at a ration percentage, rounded to the nearest whole number: total consumption
    /// 30 at 150 percent gives 45.
    /// </summary>
    private int GetRatedConsumption(int ration)
    {
        return Mathf.RoundToInt((float)Camp.game.caravan.GetProperty(Prop.TotalConsumption, true) * ((float)ration / 100f));
    }

    public bool IsConsumptionRationSelectable(int ration)
    {
        return Camp.game.caravan.GetProperty(Prop.Supply, true) >= this.GetRatedConsumption(ration);
    }

    /// <summary>
    /// Scans rationlist from the largest ration down and returns the index of the first one the
    /// supplies cover. With 40 supply and consumption 30, 200 and 150 percent need 60 and 45 and
    /// fail, 100 percent needs 30 and passes, so the result is 1. It returns -1 when even 50
    /// percent is not covered.
    /// </summary>
    public int GetMaxAvailableRationIndex()
    {
        for (int i = Camp.rationlist.Length - 1; i >= 0; i--)
        {
            int ration = Camp.rationlist[i];
            if (this.IsConsumptionRationSelectable(ration))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Camps for several days. An active event in its end action only records the day count and
    /// returns. A silent camp runs the whole sequence once per day with default settings; otherwise
    /// the camp UI opens with the day count.
    /// </summary>
    public void CampDays(int days, bool forceSilentCamp = false, bool fromConsole = false)
    {
        GameEvent activeEvent = Game.GetActiveEvent();
        if (activeEvent && activeEvent.IsEndAction())
        {
            activeEvent.SetCampDays(days);
            return;
        }

        if (forceSilentCamp || (Game.IsPrologueTutorial() && Tutorial.status.silentcamp))
        {
            for (int i = 0; i < days; i++)
            {
                // The order matters: BeginCamp seeds and pre-selects, SetAutoCamp then clears
                // those selections, EndCamp charges a 100 percent ration at defence 1, and the
                // results are rolled and applied before the turn ends.
                this.BeginCamp(false);
                this.SetAutoCamp(CampMode.General);
                this.EndCamp(100, 1);
                this.HuntingForagingHealing();
                this.ExecuteHF();
                this.CampingEnd();
            }
            return;
        }

        Camp.game.caravan.OpenCampUI(fromConsole, false, days, false, true, false);
    }

    /// <summary>
    /// Runs one camp from saved UI settings without the interactive camp screen. The results window
    /// is opened only when there is something to show, and it continues through ContinueEndCamp
    /// when closed; otherwise the chain continues at once.
    /// </summary>
    public void QuickCamp(CampUISave campUISave)
    {
        this.BeginCamp(false);
        this.LoadSettings(campUISave, false);
        this.EndCamp(this.consumptionRation, this.generalDefenceMode);
        this.HuntingForagingHealing();
        // The window is shown for hunting or foraging outside a settlement unless silentHF is set,
        // or for a healing result unless silentHeal is set. Odd jobs alone don't open it.
        if (((Camp.game.camp.huntingScouts || Camp.game.camp.foragingWorkers || Camp.game.camp.foragingSlaves) && !Camp.game.camp.IsSettlementCamp() && !Camp.game.camp.silentHF) || (!Camp.game.camp.silentHeal && Camp.game.camp.healingResult.HasResult()))
        {
            Camp.game.caravan.OpenHFResultUI(this.ContinueEndCamp);
            return;
        }
        this.ContinueEndCamp();
    }

    /// <summary>
    /// The chain stops here when ExecuteHF reports that cargo has to be thrown out; CampingEnd is
    /// not called on that path.
    /// </summary>
    public void ContinueEndCamp()
    {
        if (Camp.game.camp.ExecuteHF())
        {
            this.ContinueExecuteHF();
        }
    }

    /// <summary>
    /// In a general camp, with no active event and before the demo day limit, the end-of-camp event
    /// runs and finishes with CampingEnd as its callback; otherwise the camp ends at once.
    /// </summary>
    public void ContinueExecuteHF()
    {
        if (Camp.game.camp.IsEndCampEventEnabled())
        {
            Camp.game.caravan.EndCampEvent(this.CampingEnd);
            return;
        }
        this.CampingEnd();
    }

    /// <summary>
    /// Hunting and foraging chances go into static fields on HFMethods, which Hunting() and
    /// Foraging() read later; heal and odd jobs chances stay on this object. BeginCamp calls this,
    /// so OddJobs finds no chances until a camp has begun.
    /// </summary>
    public void UpdateChances()
    {
        this.healChances = this.CalculateHealChances();
        HFMethods.huntingChances = HuntingTweak.CalculateHuntingChances(null);
        HFMethods.foragingChances = ForagingTweak.CalculateForagingChances(false, null);
        this.oddJobsChances = OddJobsTweak.CalculateOddJobsChances();
    }

    public void UpdateStoredMovements()
    {
        this.storedMovement = Camp.game.caravan.GetMove();
        this.storedMaxMovement = Camp.game.caravan.GetMaxMove();
        this.storedMarch = Camp.game.caravan.GetMarch();
        this.storedMaxMarch = Camp.game.caravan.GetMaxMarch();
    }

    /// <summary>
    /// Opens a camp and applies the effects of the day's travel. Reseeding with campOpenSeed makes
    /// every roll from here on repeat if the camp is opened again before EndCamp draws a new seed.
    /// With skipBegin only the seed, chances and stored movement are set, and no effects or auto
    /// selection are applied.
    /// </summary>
    public void BeginCamp(bool skipBegin = false)
    {
        this.autocamp = false;
        UnityEngine.Random.InitState(this.campOpenSeed);
        Console.Debug("[CAMP] Begin", 0);
        this.camping = true;
        this.UpdateChances();
        this.storedMovement = Camp.game.caravan.GetMove();
        this.storedMaxMovement = Camp.game.caravan.GetMaxMove();
        this.storedMarch = Camp.game.caravan.GetMarch();
        this.storedMaxMarch = Camp.game.caravan.GetMaxMarch();
        if (skipBegin)
        {
            return;
        }
        // Share of movement left, as a rounded percentage: 3 of 8 gives 37.5, rounded to 38. It is
        // -1 when the maximum is 0, so those checks are skipped.
        int movePercent = (Camp.game.caravan.GetMaxMove() > 0) ? Mathf.RoundToInt((float)(100 * Camp.game.caravan.GetMove()) / (float)Camp.game.caravan.GetMaxMove()) : -1;
        int marchPercent = (Camp.game.caravan.GetMaxMarch() > 0) ? Mathf.RoundToInt((float)(100 * Camp.game.caravan.GetMarch()) / (float)Camp.game.caravan.GetMaxMarch()) : -1;
        // Rest-all-day, early-camp and used-up are tested independently here, so more than one can
        // apply when their conditions overlap.
        if (movePercent != -1)
        {
            if (TweakFunctions.IsRestAllDay(movePercent, marchPercent))
            {
                Effect[] restModifiers = Impact.FindByName("RestAllDay").baseModifiers;
                for (int i = 0; i < restModifiers.Length; i++)
                {
                    restModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
            if (TweakFunctions.IsEarlyCamp(movePercent, marchPercent))
            {
                Effect[] earlyCampModifiers = Impact.FindByName("EarlyCamp").baseModifiers;
                for (int i = 0; i < earlyCampModifiers.Length; i++)
                {
                    earlyCampModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
            if (TweakFunctions.IsUsedUp(movePercent, marchPercent))
            {
                Effect[] usedUpModifiers = Impact.FindByName("UsedUp").baseModifiers;
                for (int i = 0; i < usedUpModifiers.Length; i++)
                {
                    usedUpModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
        }
        if (marchPercent != -1)
        {
            if (TweakFunctions.IsLightForcedMarch(movePercent, marchPercent))
            {
                Effect[] lightMarchModifiers = Impact.FindByName("LightForcedMarch").baseModifiers;
                for (int i = 0; i < lightMarchModifiers.Length; i++)
                {
                    lightMarchModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
            if (TweakFunctions.IsHeavyForcedMarch(movePercent, marchPercent))
            {
                Effect[] heavyMarchModifiers = Impact.FindByName("HeavyForcedMarch").baseModifiers;
                for (int i = 0; i < heavyMarchModifiers.Length; i++)
                {
                    heavyMarchModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
        }
        // Each status property contributes the begin-camp modifiers of the status found for it.
        foreach (Prop prop in PropList.Status)
        {
            Status status = Status.FindByProperty(prop, int.MaxValue, true);
            if (status)
            {
                Effect[] beginCampModifiers = status.beginCampModifiers;
                for (int i = 0; i < beginCampModifiers.Length; i++)
                {
                    beginCampModifiers[i].ApplyOnBaseProperty(false, null, false);
                }
            }
        }
        // The unpaid modifiers are always applied here; any dependence on the unpaid day count has
        // to lie in the modifiers themselves.
        Effect[] unpaidModifiers = Impact.FindByName("Unpaid").baseModifiers;
        for (int i = 0; i < unpaidModifiers.Length; i++)
        {
            unpaidModifiers[i].ApplyOnBaseProperty(false, null, false);
        }
        // Looping over a copy keeps the enumeration valid if applying camp effects changes
        // propertyStatusList.
        List<PropertyStatus> list = new List<PropertyStatus>();
        foreach (PropertyStatus propertyStatus in Camp.game.caravan.propertyStatusList)
        {
            list.Add(propertyStatus);
        }
        foreach (PropertyStatus propertyStatus in list)
        {
            if (Camp.game.caravan.HasStatus(propertyStatus.property))
            {
                Effect[] campEffects = propertyStatus.property.campEffects;
                for (int i = 0; i < campEffects.Length; i++)
                {
                    campEffects[i].ApplyOnBaseProperty(false, null, false);
                }
            }
        }
        // Runs last, because it needs the storedMovement captured above.
        this.EvaluateAutoHF();
    }

    /// <summary>
    /// Switches to an automatic camp in the given mode and clears every activity toggle, one-shot
    /// option and lock except oddJobsLock and the odd jobs toggles. autocamp is later passed to
    /// EndTurn by CampingEnd.
    /// </summary>
    public void SetAutoCamp(CampMode campMode = CampMode.General)
    {
        this.autocamp = true;
        this.campMode = campMode;
        this.huntingScouts = false;
        this.foragingWorkers = false;
        this.foragingSlaves = false;
        this.moraleBoost = false;
        this.healBoost = false;
        this.silentHeal = false;
        this.silentHF = false;
        this.rationLock = false;
        this.payLock = false;
        this.huntingLock = false;
        this.promiseDouble = false;
        this.payAll = false;
    }

    /// <summary>
    /// Closes the camp and charges it. Order matters: the debt is paid or a day is counted as
    /// unpaid before the defence cost, ration, mode, guard, promise and morale effects are applied,
    /// and the crew snapshot is taken after PayAllDebit so that a paid camp adds no new upkeep to
    /// upkeepSum.
    /// </summary>
    public void EndCamp(int consumptionRation = 100, int defenceMode = 1)
    {
        this.camping = false;
        this.campingend = true;
        // Pay-all happens only when it is chosen and affordable together with the defence cost;
        // otherwise the unpaid day counter goes up.
        if (this.IsPayAllEnabled(defenceMode) && this.payAll)
        {
            Camp.game.caravan.GetMoney();
            this.PayAllDebit();
        }
        else
        {
            this.unpaidDayCounter++;
            Property.ClampAll();
        }
        Camp.game.caravan.GetMoney();
        Camp.game.caravan.AddMoney(-this.GetDefenceCost(defenceMode), true);
        // Uses the impact named after the ration, e.g. "Ration150", or "RationNone" when no ration
        // is affordable. Supplies are still reduced at the given ration below.
        Effect[] baseModifiers = Impact.FindByName("Ration" + ((this.GetMaxAvailableRationIndex() != -1) ? consumptionRation.ToString() : "None")).baseModifiers;
        for (int i = 0; i < baseModifiers.Length; i++)
        {
            baseModifiers[i].ApplyOnBaseProperty(false, null, false);
        }
        // The impact name combines the mode and the level, so a general camp at level 2 uses
        // "GeneralCamp2".
        baseModifiers = Impact.FindByName(this.campMode.ToString() + "Camp" + defenceMode.ToString()).baseModifiers;
        for (int i = 0; i < baseModifiers.Length; i++)
        {
            baseModifiers[i].ApplyOnBaseProperty(false, null, false);
        }
        string guardposting;
        string vigor;
        // Applies the guard-posting vigor change that the UI previewed with show true.
        Camp.game.camp.DefenceOrderVirtualImpact(defenceMode, false, out guardposting, out vigor);
        if (this.promiseDouble)
        {
            baseModifiers = Impact.FindByName("PromiseDouble").baseModifiers;
            for (int i = 0; i < baseModifiers.Length; i++)
            {
                baseModifiers[i].ApplyOnBaseProperty(false, null, false);
            }
        }
        if (this.moraleBoost)
        {
            Camp.game.caravan.AddProperty(Prop.Morale, LeaderTweak.EffectOfEncourage, false);
        }
        // The chosen ration and defence level are kept as defaults for the next camp.
        this.consumptionRation = consumptionRation;
        if (this.campMode == CampMode.General)
        {
            this.generalDefenceMode = defenceMode;
        }
        else if (this.campMode == CampMode.Settlement)
        {
            this.settlementDefenceMode = defenceMode;
        }
        // Morale and vigor are snapshotted after all the camp's effects and before supplies are
        // spent.
        this.mor = Camp.game.caravan.GetProperty(Prop.Morale, true);
        this.vig = Camp.game.caravan.GetProperty(Prop.Vigor, true);
        foreach (Prop prop in PropList.CrewOutriderSplitCompanionPassengerTotal)
        {
            CampCrew campCrew = this.GetCampCrew(prop);
            if (campCrew == null)
            {
                campCrew = new CampCrew(prop);
                this.campcrewlist.Add(campCrew);
            }
            campCrew.qty = Camp.game.caravan.GetProperty(prop, true);
            campCrew.upkeepToday = Camp.game.caravan.GetProperty(Property.ToUpkeep(prop), true);
            campCrew.upkeepSum += GetUpkeepPromise(Property.ToUpkeep(prop));
            campCrew.consumption = Camp.game.caravan.GetProperty(Property.ToConsumption(prop), true);
        }
        this.passengerlist.Clear();
        foreach (Passenger passenger in Camp.game.caravan.passengerHolder.GetPassengers())
        {
            this.passengerlist.Add(passenger);
        }
        this.characterlist.Clear();
        foreach (GameCharacter gameCharacter in Camp.game.caravan.characters)
        {
            this.characterlist.Add(gameCharacter.character);
        }
        // paid only covers the camp in which PayAllDebit ran; from here on new upkeep is counted
        // again.
        this.paid = false;
        Camp.game.caravan.GetProperty(Prop.Supply, true);
        Camp.game.caravan.AddSupply(-this.GetRatedConsumption(consumptionRation), true, true);
        // With no slaves, obedience is set to 5.
        if (Camp.game.caravan.GetProperty(Prop.Slave, true) == 0)
        {
            Camp.game.caravan.SetProperty(Prop.Obedience, 5, false);
        }
        Camp.game.caravan.AddProperty(Prop.DisciplineUsed, -1, false);
        Camp.game.caravan.AddProperty(Prop.LiberateUsed, -1, false);
        Camp.game.caravan.RefreshMovementPoints(false, false);
        // The sum is checked against two thresholds: above 20 unlocks the first achievement, and
        // above 28 also the second; 11 points give 22 and unlock only the first.
        int actMoveTotal = Camp.game.caravan.GetProperty(Prop.ActMove, true) + Camp.game.caravan.GetProperty(Prop.ActMove, true);
        if (actMoveTotal > 20)
        {
            Achievement.Unlock(Achievement.FindByUID("recwhwpqiH5quNktk"), false);
            if (actMoveTotal > 28)
            {
                Achievement.Unlock(Achievement.FindByUID("rec4LVPgJRXjoxSdn"), false);
            }
        }
        // Each of these journals loses one quality per camp while it is available, and never goes
        // below 0.
        Journal journal = Vagrus.Data.AirTableItem<Journal>.FindByUID("5de3Szm4AxaxPgWj");
        if (journal && journal.IsAvailable() && journal.GetQuality() > 0)
        {
            journal.AddQuality(-1);
        }
        journal = Vagrus.Data.AirTableItem<Journal>.FindByUID("9Tp3SzkyuxaxPgWi");
        if (journal && journal.IsAvailable() && journal.GetQuality() > 0)
        {
            journal.AddQuality(-1);
        }
        journal = Vagrus.Data.AirTableItem<Journal>.FindByUID("HYz3PCqtNAq6ZgCE");
        if (journal && journal.IsAvailable() && journal.GetQuality() > 0)
        {
            journal.AddQuality(-1);
        }
        // Counters stored as text in these two global event variables count down by one per camp
        // and stop at 0; values that are not numbers are left unchanged.
        foreach (EventVar eventVar in GameEvent.globalVars)
        {
            if (eventVar.prop == "lowmorale" || eventVar.prop == "lowobedience")
            {
                int counter;
                if (int.TryParse(eventVar.val, out counter))
                {
                    if (counter > 0)
                    {
                        counter--;
                    }
                    eventVar.val = counter.ToString();
                }
            }
        }
        // A new seed here means the next camp rolls a different sequence.
        this.campOpenSeed = Game.GetRandomSeed();
        Game.TestRandomize(-1);
        Camp.game.caravan.CloseUI(MenuType.Camp);
    }

    /// <summary>
    /// Clears all four results before rolling, so results from earlier camps never add up. The
    /// non-short-circuit | makes sure both Hunting and Foraging run even when the first returns
    /// true, and PayHF is called once when either does.
    /// </summary>
    public void HuntingForagingHealing()
    {
        this.huntingResult.Reset();
        this.foragingResult.Reset();
        this.oddJobsResult.Reset();
        this.healingResult.Reset();
        this.OddJobs();
        if (HFMethods.Hunting() | HFMethods.Foraging())
        {
            HFMethods.PayHF();
        }
        this.Healing();
    }

    /// <summary>
    /// Rolls losses from disease. Unity's integer Random.Range excludes its upper bound, so with
    /// 100 crew and companions the bound is max(3, 2) = 3 and there are 1 or 2 rolls; with 200
    /// there are 1 to 3. Each roll first passes a test at 30, then a test at the crew share of the
    /// total, which picks a crew member rather than a companion.
    /// </summary>
    public void DoBlackRot()
    {
        int crewCompanionCount = Camp.game.caravan.GetProperty(Prop.CrewCompanion, true);
        int crewCount = Camp.game.caravan.GetProperty(Prop.Crew, true);
        int rolls = UnityEngine.Random.Range(1, Mathf.Max(3, crewCompanionCount / 50));
        Dictionary<Prop, int> crewLosses = new Dictionary<Prop, int>();
        Dictionary<int, int> companionLosses = new Dictionary<int, int>();
        for (int i = 0; i < rolls; i++)
        {
            int roll;
            if (Game.Test(30, out roll, true))
            {
                if (Game.Test((int)((float)crewCount / (float)crewCompanionCount * 100f), out roll, true))
                {
                    List<Prop> candidates = new List<Prop>();
                    foreach (Prop prop in PropList.Crew)
                    {
                        int qty = Camp.game.caravan.GetProperty(prop, true);
                        // A crew type stays a candidate only while its count is above the losses
                        // already rolled for it, so a type can't lose more members than it has.
                        if (qty > 0 && (!crewLosses.ContainsKey(prop) || qty > crewLosses[prop]))
                        {
                            candidates.Add(prop);
                        }
                    }
                    int index = UnityEngine.Random.Range(0, candidates.Count);
                    Prop victim = candidates[index];
                    // Losses rolled on outriders are recorded against fighters.
                    if (victim == Prop.Outrider)
                    {
                        victim = Prop.Fighter;
                    }
                    if (crewLosses.ContainsKey(victim))
                    {
                        crewLosses[victim] = crewLosses[victim] + 1;
                    }
                    else
                    {
                        crewLosses.Add(victim, 1);
                    }
                }
                else
                {
                    int characterIndex = UnityEngine.Random.Range(0, Camp.game.caravan.characters.Count);
                    // Each companion is hit at most once per call, losing 3 to 5 vitality, and
                    // gets the status only when it doesn't already have it.
                    if (!companionLosses.ContainsKey(characterIndex))
                    {
                        companionLosses.Add(characterIndex, UnityEngine.Random.Range(3, 6));
                        if (!Camp.game.caravan.characters[characterIndex].HasStatus(Property.FindByUID("recSiZpFLhMBywX90")))
                        {
                            Camp.game.caravan.characters[characterIndex].AddStatus(Property.FindByUID("recSiZpFLhMBywX90"), 0);
                        }
                    }
                }
            }
        }
        if (crewLosses.Count > 0)
        {
            string casualties = "";
            int entry = 0;
            foreach (KeyValuePair<Prop, int> crewLoss in crewLosses)
            {
                Camp.game.caravan.AddProperty(crewLoss.Key, -crewLoss.Value, false);
                // Builds a readable list: with three entries the separators are ", " then " and ",
                // giving for example "2 Workers, 1 Guard and 3 Slaves"; an "s" is added when the
                // count is above 1.
                casualties += crewLoss.Value.ToString() + " " + crewLoss.Key.ToString() + ((crewLoss.Value > 1) ? "s" : "") + ((entry < crewLosses.Count - 1) ? ((entry == crewLosses.Count - 2) ? " and " : ", ") : "");
                entry++;
            }
            string crewLog = TextTemplate.GetText(TextTemplateType.GameLog, "BlackRotCrew", true);
            crewLog = crewLog.Replace("%casualties%", casualties);
            GameLogUI.Add(GameLogType.People, crewLog, "crew");
        }
        foreach (KeyValuePair<int, int> companionLoss in companionLosses)
        {
            Camp.game.caravan.characters[companionLoss.Key].AddVitality(-companionLoss.Value, false);
            string companionLog = TextTemplate.GetText(TextTemplateType.GameLog, "BlackRotCompanion", true).Replace("%companion%", Camp.game.caravan.characters[companionLoss.Key].character.GameName(false));
            string oldValue = "%vitality%";
            int value = companionLoss.Value;
            string str = companionLog.Replace(oldValue, value.ToString());
            GameLogUI.Add(GameLogType.People, str, "companion_" + Camp.game.caravan.characters[companionLoss.Key].character.airtableUID);
        }
        // When no loss is rolled, only the warning-signs log entry is written.
        if (crewLosses.Count == 0 && companionLosses.Count == 0)
        {
            string signsLog = TextTemplate.GetText(TextTemplateType.GameLog, "BlackRotSigns", true);
            GameLogUI.Add(GameLogType.People, signsLog, "crew");
        }
    }

    /// <summary>
    /// The bonus starts at 40 in easy mode and 0 otherwise, adds 20 in a settlement at a defence
    /// level above 1, and adds one bonus for the first matching travel state in this order: rest
    /// all day 40, early camp 35, heavy march 20, light march 25, used up 30.
    /// </summary>
    private HFChance CalculateHealChances()
    {
        int maxValue = Game.IsEasyMode() ? 40 : 0;
        if (this.campMode == CampMode.Settlement && this.GetDefenceMode() > 1)
        {
            maxValue += 20;
        }
        // Integer division is done before rounding here, so the percentage is truncated: 2 of 3
        // gives 66, while BeginCamp's float version gives 67.
        int movePercent = (Camp.game.caravan.GetMaxMove() > 0) ? Mathf.RoundToInt((float)(100 * Camp.game.caravan.GetMove() / Camp.game.caravan.GetMaxMove())) : -1;
        int marchPercent = (Camp.game.caravan.GetMaxMarch() > 0) ? Mathf.RoundToInt((float)(100 * Camp.game.caravan.GetMarch() / Camp.game.caravan.GetMaxMarch())) : -1;
        if (movePercent != -1)
        {
            if (TweakFunctions.IsRestAllDay(movePercent, marchPercent))
            {
                maxValue += 40;
            }
            else if (TweakFunctions.IsEarlyCamp(movePercent, marchPercent))
            {
                maxValue += 35;
            }
            else if (TweakFunctions.IsHeavyForcedMarch(movePercent, marchPercent))
            {
                maxValue += 20;
            }
            else if (TweakFunctions.IsLightForcedMarch(movePercent, marchPercent))
            {
                maxValue += 25;
            }
            else if (TweakFunctions.IsUsedUp(movePercent, marchPercent))
            {
                maxValue += 30;
            }
        }
        // The heal boost is passed on to crewCombat, which sets the actual chances.
        return new HFChance(HFType.Healing, Camp.game.crewCombat.CalculateHealChances(false, maxValue, this.healBoost), 0, 0);
    }

    /// <summary>
    /// Rolls one critical test per character with the chances from UpdateChances, collecting heal
    /// text and the medkits used. A second pass removes characters marked to kill; the index goes
    /// back one after each removal so the next character isn't skipped.
    /// </summary>
    private void Healing()
    {
        CriticalTest criticalTest = this.healChances.criticalTest;
        string text = "";
        int medkitsUsed = 0;
        foreach (GameCharacter gameCharacter in Camp.game.caravan.characters)
        {
            CriticalTestResult critTest = criticalTest.Test();
            text += gameCharacter.Heal(critTest, this.healBoost, ref medkitsUsed);
        }
        for (int i = 0; i < Camp.game.caravan.characters.Count; i++)
        {
            GameCharacter gameCharacter = Camp.game.caravan.characters[i];
            if (gameCharacter.GetHealth() == Health.MarkedToKill)
            {
                string deathLog = TextTemplate.GetText(TextTemplateType.GameLog, "CompanionDeath", true);
                deathLog = deathLog.Replace("%character%", gameCharacter.GameName(true));
                deathLog = deathLog.Replace("%charpronoun%", gameCharacter.character.GetCharacterPronoun(true));
                GameLogUI.Add(GameLogType.People, deathLog, "");
                Camp.game.caravan.RemoveCharacter(gameCharacter.character);
                // Removal shifts the rest of the list down by one, so the same index must be
                // checked again.
                i--;
            }
        }
        if (medkitsUsed > 0)
        {
            text = text + medkitsUsed.ToString() + " medical supplies used";
        }
        // A heal result is recorded only when some text was produced; IsHealingAvailable and
        // QuickCamp depend on that.
        if (text.Length > 0)
        {
            this.healingResult.Add(text);
        }
    }

    /// <summary>
    /// Hunting and foraging only happen outside settlements, and odd jobs only inside them,
    /// whatever the toggles hold.
    /// </summary>
    public bool IsHuntingAvailable()
    {
        return !this.IsSettlementCamp() && this.huntingScouts;
    }

    public bool IsForagingAvailable()
    {
        return !this.IsSettlementCamp() && (this.foragingWorkers || this.foragingSlaves);
    }

    public bool IsOddJobsAvailable()
    {
        return this.IsSettlementCamp() && (this.oddJobsWorkers || this.oddJobsSlaves);
    }

    public bool IsSettlementOddJobsDecorVisible()
    {
        this.IsSettlementCamp();
        return false;
    }

    /// <summary>
    /// Counts the workers and slaves whose toggle is on, or both groups when all is true.
    /// </summary>
    public int GetForagingCrew(bool all = false)
    {
        return (all || this.foragingWorkers ? Camp.game.caravan.GetProperty(Prop.Worker, true) : 0) + (all || this.foragingSlaves ? Camp.game.caravan.GetProperty(Prop.Slave, true) : 0);
    }

    /// <summary>
    /// Workforce values are divided by 100, so a worker workforce of 150 counts as 1.5.
    /// </summary>
    public float GetForagingWorkforce(bool all = false)
    {
        return (float)(all || this.foragingWorkers ? Camp.game.caravan.GetProperty(Prop.WorkerWorkforce, true) : 0) / 100f + (float)(all || this.foragingSlaves ? Camp.game.caravan.GetProperty(Prop.SlaveWorkforce, true) : 0) / 100f;
    }

    public int GetOddJobsCrew()
    {
        return (this.oddJobsWorkers ? Camp.game.caravan.GetProperty(Prop.Worker, true) : 0) + (this.oddJobsSlaves ? Camp.game.caravan.GetProperty(Prop.Slave, true) : 0);
    }

    public float GetOddJobsWorkforce()
    {
        return (float)(this.oddJobsWorkers ? Camp.game.caravan.GetProperty(Prop.WorkerWorkforce, true) : 0) / 100f + (float)(this.oddJobsSlaves ? Camp.game.caravan.GetProperty(Prop.SlaveWorkforce, true) : 0) / 100f;
    }

    /// <summary>
    /// Chooses which of two factions employs the odd jobs at the current node. A faction qualifies
    /// at tier 2 or above with a level above 0 at the node. When only one qualifies, it is chosen;
    /// when both do, the higher tier wins, then the higher node level, and a tie goes to the first.
    /// It returns null when neither qualifies.
    /// </summary>
    public Faction GetOddJobsFaction()
    {
        Faction result = null;
        Faction faction = Faction.FindByUID("reclXBoZGM0sdIEzK");
        Faction faction2 = Faction.FindByUID("rec3KrHbFI1xZe3co");
        int tier = faction.GetTier();
        int tier2 = faction2.GetTier();
        Node curNode = Camp.game.caravan.curNode;
        int factionLevel = curNode.GetFactionLevel(faction);
        int factionLevel2 = curNode.GetFactionLevel(faction2);
        bool firstEligible = tier >= 2 && factionLevel > 0;
        bool secondEligible = tier2 >= 2 && factionLevel2 > 0;
        if ((firstEligible && !secondEligible) || (firstEligible && secondEligible && tier > tier2))
        {
            result = faction;
        }
        else if ((!firstEligible && secondEligible) || (firstEligible && secondEligible && tier < tier2))
        {
            result = faction2;
        }
        else if (firstEligible && secondEligible)
        {
            result = ((factionLevel >= factionLevel2) ? faction : faction2);
        }
        return result;
    }

    public bool IsHealingAvailable()
    {
        return this.healingResult.HasResult();
    }

    /// <summary>
    /// Rolls one odd-jobs outcome in a settlement camp and records money, vigor, crew, obedience,
    /// morale or goods in oddJobsResult. It does nothing when odd jobs are off or no chances have
    /// been computed.
    /// </summary>
    private void OddJobs()
    {
        if (!this.IsOddJobsAvailable())
        {
            return;
        }
        if (this.oddJobsChances == null)
        {
            return;
        }

        CriticalTestResult critTest = this.oddJobsChances.criticalTest.Test();
        int crew = this.GetOddJobsCrew();
        this.GetOddJobsWorkforce();
        int crewFactor = OddJobsTweak.GetCrewFactor(crew);
        // The OddJobsBase property raises pay by its percentage: 20 gives a factor of 1.2.
        float payFactor = 1f + (float)Camp.game.caravan.GetProperty(Prop.OddJobsBase, true) / 100f;
        Goods goods;
        switch (critTest)
        {
            case CriticalTestResult.CritFail:
                {
                    // A rare draw on a critical failure can cost one slave, or failing that one
                    // worker, each only when a second draw beats obedience or morale divided by
                    // 10. Otherwise the pay is 10 to 40 percent of the crew's maximum and vigor
                    // drops by one more than the crew factor.
                    if (Game.GetFloatRandom(0f, 1f) > 0.98f)
                    {
                        if (this.oddJobsSlaves && Game.GetFloatRandom(0f, 1f) > (float)Camp.game.caravan.GetProperty(Prop.Obedience, true) / 10f)
                        {
                            this.oddJobsResult.Add(Prop.Slave, -1);
                        }
                        else if (this.oddJobsWorkers && Game.GetFloatRandom(0f, 1f) > (float)Camp.game.caravan.GetProperty(Prop.Morale, true) / 10f)
                        {
                            this.oddJobsResult.Add(Prop.Worker, -1);
                        }
                    }
                    else
                    {
                        // Each payment band is crew × MaxPaymentFactor × a band share × payFactor.
                        // With 10 crew and a factor of 5 this band is 5 to 20 coins before
                        // payFactor.
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 0.1f, (float)crew * OddJobsTweak.MaxPaymentFactor * 0.4f)));
                        this.oddJobsResult.Add(Prop.Vigor, -1 - crewFactor);
                    }
                    break;
                }
            case CriticalTestResult.Fail:
                {
                    if (Game.GetFloatRandom(0f, 1f) > 0.8f)
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 0.6f, (float)crew * OddJobsTweak.MaxPaymentFactor * 0.8f)));
                        this.oddJobsResult.Add(Prop.Vigor, -1);
                    }
                    else
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 0.5f, (float)crew * OddJobsTweak.MaxPaymentFactor * 0.6f)));
                        this.oddJobsResult.Add(Prop.Vigor, -crewFactor);
                    }
                    break;
                }
            case CriticalTestResult.Success:
                {
                    // A success pays 70 to 100 percent with no vigor loss, or, in most cases, 60
                    // to 90 percent and costs vigor equal to the crew factor.
                    if (Game.GetFloatRandom(0f, 1f) > 0.75f)
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 0.7f, (float)crew * OddJobsTweak.MaxPaymentFactor * 1f)));
                    }
                    else
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 0.6f, (float)crew * OddJobsTweak.MaxPaymentFactor * 0.9f)));
                        this.oddJobsResult.Add(Prop.Vigor, -crewFactor);
                    }
                    break;
                }
            case CriticalTestResult.CritSuccess:
                {
                    // A rare critical success pays 150 to 200 percent plus one of two goods;
                    // otherwise it pays 100 to 120 percent and may raise obedience or morale.
                    if (Game.GetFloatRandom(0f, 1f) > 0.9f)
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 1.5f, (float)crew * OddJobsTweak.MaxPaymentFactor * 2f)));
                        if (Game.GetFloatRandom(0f, 1f) > 0.5f)
                        {
                            goods = Goods.FindByUID("recbL3tQzIsSlh096");
                            if (goods)
                            {
                                this.oddJobsResult.Add(goods, Game.GetRandom(1, 2));
                            }
                        }
                        else
                        {
                            goods = Goods.FindByUID("recKRuoNm7Zgh72OX");
                            if (goods)
                            {
                                this.oddJobsResult.Add(goods, Game.GetRandom(1, 4));
                            }
                        }
                    }
                    else
                    {
                        this.oddJobsResult.Add(Prop.Money, Mathf.RoundToInt(payFactor * Game.GetFloatRandom((float)crew * OddJobsTweak.MaxPaymentFactor * 1f, (float)crew * OddJobsTweak.MaxPaymentFactor * 1.2f)));
                        if (this.oddJobsSlaves && Game.GetFloatRandom(0f, 1f) > (float)Camp.game.caravan.GetProperty(Prop.Obedience, true) / 10f)
                        {
                            this.oddJobsResult.Add(Prop.Obedience, 1);
                        }
                        else if (this.oddJobsWorkers && Game.GetFloatRandom(0f, 1f) > (float)Camp.game.caravan.GetProperty(Prop.Morale, true) / 10f)
                        {
                            this.oddJobsResult.Add(Prop.Morale, crewFactor);
                        }
                    }
                    break;
                }
        }
        // The achievement counts all the money in this camp's odd-jobs result, which was reset
        // before the roll.
        int moneyTotal = 0;
        foreach (PropQty propQty in this.oddJobsResult.propList)
        {
            if (propQty.prop == Prop.Money)
            {
                moneyTotal += propQty.qty;
            }
        }
        if (moneyTotal > 500)
        {
            Achievement.Unlock("Vanilla_OddJobs");
        }
    }

    /// <summary>
    /// Adds extra goods to a hunting or foraging result, keeping the result within 4 goods stacks.
    /// Only non-random, non-supply goods from the activity's collection are used. There are as many
    /// picks as whole numbers below loot minus 1: a loot of 3.5 allows i = 0, 1 and 2, so three
    /// goods.
    /// </summary>
    public void UpdateHFExtraLoot(float loot, bool hunting)
    {
        HFResult hfresult = hunting ? this.huntingResult : this.foragingResult;
        int freeStacks = 4 - GoodsQty.GetStackCount(ref hfresult.goodsList, true);
        if (freeStacks < 1)
        {
            return;
        }
        
        Goods hfgoodsCollection = HuntingTweak.GetHFGoodsCollection(hunting);
        if (!hfgoodsCollection || hfgoodsCollection.goodsCollection == null)
        {
            Debug.LogWarning("no hunting goods collection");
            return;
        }
        List<Goods> list = new List<Goods>();
        foreach (Goods goods in hfgoodsCollection.goodsCollection)
        {
            if (!goods.IsRandom() && !goods.IsSupply())
            {
                list.Add(goods);
            }
        }
        if (list.Count == 0)
        {
            return;
        }
        list.Shuffle();
        List<Goods> pickedGoods = new List<Goods>();
        int i = 0;
        while ((float)i < loot - 1f)
        {
            hfgoodsCollection = null;
            // New goods are taken while the list has fewer entries than the free stack count;
            // after that only goods already picked are repeated, so no further stack is opened.
            if (hfresult.goodsList.Count < freeStacks)
            {
                hfgoodsCollection = list[Game.GetRandom(0, list.Count)];
            }
            else if (pickedGoods.Count > 0)
            {
                hfgoodsCollection = pickedGoods[Game.GetRandom(0, pickedGoods.Count)];
            }
            if (hfgoodsCollection)
            {
                pickedGoods.Add(hfgoodsCollection);
                hfresult.Add(hfgoodsCollection, 1);
            }
            i++;
        }
    }

    /// <summary>
    /// True when any of the four activities produced something to show or apply.
    /// </summary>
    public bool HasHFResult()
    {
        return this.huntingResult.HasResult() || this.foragingResult.HasResult() || this.oddJobsResult.HasResult() || this.healingResult.HasResult();
    }

    /// <summary>
    /// Applies all four results to the caravan, then recalculates cargo size. It returns false when
    /// the cargo is over capacity and goods must be thrown out, which stops ContinueEndCamp.
    /// </summary>
    public bool ExecuteHF()
    {
        this.huntingResult.Execute();
        this.foragingResult.Execute();
        this.oddJobsResult.Execute();
        this.healingResult.Execute();
        Camp.game.caravan.cargo.UpdateSize(true);
        return !Camp.game.caravan.cargo.needThrowOut;
    }

    /// <summary>
    /// Both demo checks compare the day count with the demo limit: this one is true on the limit
    /// day itself, the next one only after it.
    /// </summary>
    public bool IsTutorialEnd()
    {
        return Game.IsDemo() && Game.IsVanilla() && Camp.game.calendar.GetDayCount(0, 0) >= GeneralSettings.DemoDayLimit;
    }

    public bool IsTutorialEndPlusDays()
    {
        return Game.IsDemo() && Game.IsVanilla() && Camp.game.calendar.GetDayCount(0, 0) > GeneralSettings.DemoDayLimit;
    }

    public bool IsEndCampEventEnabled()
    {
        return this.campMode == CampMode.General && !Camp.game.IsActiveEvent() && !this.IsTutorialEnd();
    }

    /// <summary>
    /// The decor for an activity is visible when the activity yielded no cargo, or for hunting also
    /// when it was off; for healing, when there is no heal result.
    /// </summary>
    public bool IsDecorVisible(HFType type)
    {
        return (type == HFType.Hunting && (!this.IsHuntingAvailable() || !this.huntingResult.HasCargo())) || (type == HFType.Foraging && !this.foragingResult.HasCargo()) || (type == HFType.OddJobs && !this.oddJobsResult.HasCargo()) || (type == HFType.Healing && !this.IsHealingAvailable());
    }

    /// <summary>
    /// campingend is cleared only after EndTurn, so IsCamping stays true during the turn change.
    /// </summary>
    public void CampingEnd()
    {
        Camp.game.caravan.EndTurn(this.autocamp);
        this.campingend = false;
    }

    /// <summary>
    /// Chooses which defence level, costs and activities apply; set through SetAutoCamp or by code
    /// outside the methods above.
    /// </summary>
    public CampMode campMode;

    /// <summary>
    /// Morale and vigor as they stood at the last EndCamp, before supplies were spent.
    /// </summary>
    public int mor;

    public int vig;

    public bool huntingScouts;

    public bool foragingWorkers;

    public bool foragingSlaves;

    public bool oddJobsWorkers;

    public bool oddJobsSlaves;

    public bool moraleBoost;

    public bool healBoost;

    public bool silentHeal;

    public bool silentHF;

    /// <summary>
    /// The lock flags keep matching choices from being reset between camps; payLock and oddJobsLock
    /// are the ones LoadSettings checks.
    /// </summary>
    public bool rationLock;

    public bool payLock;

    public bool huntingLock;

    public bool oddJobsLock;

    public bool promiseDouble;

    public bool payAll;

    /// <summary>
    /// True only during the EndCamp in which the debt was paid; it zeroes the promised upkeep for
    /// that snapshot.
    /// </summary>
    public bool paid;

    /// <summary>
    /// Ration percentage, one of the rationlist values when chosen through the UI; 100 by default.
    /// </summary>
    public int consumptionRation;

    /// <summary>
    /// Defence level last used in a general camp and then in a settlement camp; levels 1 to 3 are
    /// the ones priced and checked above.
    /// </summary>
    public int generalDefenceMode;

    public int settlementDefenceMode;

    public Vagrus.HFSave hfSave;

    /// <summary>
    /// Camps since upkeep was last paid; never negative through the setters, and reset by
    /// PayAllDebit.
    /// </summary>
    public int unpaidDayCounter;

    /// <summary>
    /// Crew snapshot per crew type from the last EndCamp, holding the counts, today's upkeep,
    /// consumption and unpaid upkeepSum.
    /// </summary>
    public List<CampCrew> campcrewlist;

    public List<Passenger> passengerlist;

    public List<Character> characterlist;

    public HFResult huntingResult;

    public HFResult foragingResult;

    public HFResult oddJobsResult;

    public HFResult healingResult;

    public HFChance healChances;

    public HFChance oddJobsChances;

    /// <summary>
    /// camping is set from BeginCamp to EndCamp, and campingend from EndCamp to CampingEnd;
    /// IsCamping reports either one.
    /// </summary>
    public bool camping;

    public bool campingend;

    /// <summary>
    /// Movement and march values captured at BeginCamp, so auto selection and costs use the
    /// start-of-camp figures.
    /// </summary>
    public int storedMovement;

    public int storedMaxMovement;

    public int storedMarch;

    public int storedMaxMarch;

    /// <summary>
    /// Seed for the camp's random rolls, drawn anew by Initialize and EndCamp and applied in
    /// BeginCamp.
    /// </summary>
    private int campOpenSeed;

    /// <summary>
    /// True once SetAutoCamp runs and false again at the next BeginCamp; passed to EndTurn.
    /// </summary>
    private bool autocamp;

    /// <summary>
    /// Ration percentages offered in the camp, in ascending order; GetMaxAvailableRationIndex
    /// relies on that order when it scans down from the last entry.
    /// </summary>
    public static int[] rationlist = new int[]
    {
        50,
        100,
        150,
        200
    };
}
