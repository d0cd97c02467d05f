/*
 * Holds one property's stored value for the caravan or for one character, and turns it into the
 * number the game reads. Get asks GetBase for the raw value: either the stored val or, for
 * computed-base properties, a value pulled fresh from caravan, camp, combat or calendar state.
 * When the property allows effects, ApplyEffects gathers every effect source that targets this
 * prop and folds them in through ApplyChain, clamped to GetMin and GetMax. Set and Add write the
 * stored value, clamp it, call Property.InvalidateCache, and for some computed props pass the
 * change on to the system that owns it. A depth counter stops runaway re-entry when properties
 * read one another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropInstance
{
  public Property property;
  public GameCharacter gchar; // Reference to which it's related, generally property are attributes of crew characters and this reference makes it easier to gather Crew Property base value, otherwise had to search across Caravan for it, thus the effectSources reference

  private Dictionary<Prop, EffectSource> effectSources;
  private PropInstance max = null; // Prop with dynamic max value the base structure, PropInstance reference allow to bind property and max
  private PropInstance baseprop = null; // PropMax has a reference to its base PropInstance for easier clamp cross access (e.g. limited Heroselect still able to clamp on Companion lowered)
  private int val = 0; // Current value of current object
  private int min = 0;
  /// <summary>
  /// Lower bound on the size of one Add step. With the default of 0 there is no floor; Add mirrors
  /// it for negative steps.
  /// </summary>
  private int minchange;
  /// <summary>
  /// Upper bound on the size of one Add step. With the default of int.MaxValue there is no cap; Add
  /// mirrors it for negative steps.
  /// </summary>
  private int maxchange;
  /// <summary>
  /// Counts nested GetBase and ApplyEffects calls on this instance. It only grows when this same
  /// instance is re-entered before it returns.
  /// </summary>
  private int depth = 0;
  /// <summary>
  /// Past this nesting level, GetBase and ApplyEffects raise Game.Exception with the property name.
  /// </summary>
  private const int MAX_DEPTH = 4;
  /// <summary>
  /// Set by Get when Property.enableBoost is on. It is only honoured together with Property.boost
  /// and a null gchar, so character-bound instances always recompute.
  /// </summary>
  public bool cached = false;
  /// <summary>
  /// Last base value produced by GetBase or Get. Served by the fast path of Get(false).
  /// </summary>
  private int cacheBase;
  /// <summary>
  /// Last value produced by Get, after effects when they were applied. Served by the fast path of
  /// Get(true).
  /// </summary>
  private int cacheTotal;

  /// <summary>
  /// Clamp runs on the initial value. If a max instance is bound, it is evaluated here through its
  /// Get(true), effects included. maxchange starts at int.MaxValue, so Add steps are not capped
  /// until SetMinMaxChange is called.
  /// </summary>
  public PropInstance(Property property, int val = 0, int min = 0, PropInstance max = null, GameCharacter gchar = null)
  {
    this.property = property;
    this.val = val;
    this.min = min;
    this.max = max;
    this.minchange = 0;
    this.maxchange = int.MaxValue;
    this.depth = 0;

    if (gchar != null)
      this.gchar = gchar;

    Clamp();
    Property.InvalidateCache();
  }


  /// <summary>
  /// Called on a max-property instance so that its Clamp cascades to the base instance. Once
  /// linked, lowering the max also pulls the base value down.
  /// </summary>
  public void LinkBaseProp(PropInstance baseprop)
  {
    this.baseprop = baseprop;
  }

  /// <summary>
  /// A save whose propuid does not match this property's UID is logged and ignored, and all state
  /// stays as it was. min comes from the Property definition, not the save, and the bound max
  /// instance is not touched.
  /// </summary>
  public void Load(PropInstanceSave save)
  {
    if (property.GetUID() != save.propuid)
    {
      Debug.LogError("Saved property mismatch: " + property.prop.ToString() + " / " + save.prop.ToString());
      return;
    }

    val = save.val;
    min = property.min;
    minchange = save.minchange;
    maxchange = save.maxchange;
    Property.InvalidateCache();
  }

  /// <summary>
  /// Copies value, min, the change bounds and a deep copy of the max chain from another instance.
  /// gchar and baseprop stay as they were on this instance.
  /// </summary>
  public void CloneFrom(PropInstance from)
  {
    this.property = from.property;
    this.val = from.CloneVal();
    this.min = from.CloneMin();
    this.max = from.CloneMax();
    this.minchange = from.GetMinChange();
    this.maxchange = from.GetMaxChange();
    Property.InvalidateCache();
  }

  public bool IsPropList(List<Prop> propList)
  {
    return property.IsPropList(propList);
  }

  // Sample computed base property
  private int GetBase()
  {
    // Fast path. It returns the cached base only when boost is on, a cache was marked, and the
    // instance is not tied to a character.
    if (Property.boost && cached && gchar == null)
      return cacheBase;

    depth++;
    if (depth > MAX_DEPTH)
      Game.Exception("Property base depth overflow " + GetName());

    // Non-computed props fall straight through and return the stored val. Computed props overwrite
    // val on each call, so their stored val is only the last computed result.
    if (property.computedBase)
    {
      Caravan caravan = Game.game.caravan;
      Camp camp = Game.game.camp;
      CrewCombat crewCombat = Game.game.crewCombat;

      switch (property.prop)
      {
        // This extra compute values
        case Prop.VoraxDLC: val = (Game.HasDLC(DLCVersion.VoraxDLC) || Game.HasDLC(DLCVersion.EmperorsPass)) ? 1 : 0; break;
        case Prop.Demo: val = Game.IsDemo() ? 1 : 0; break;
        
        case Prop.ActMove: val = caravan.GetActMoveBase(); break;
        case Prop.ActMarch: val = caravan.GetActMarchBase(); break;
        case Prop.MaxMove: val = caravan.GetMaxMoveBase(); break;
        case Prop.MaxMarch: val = caravan.GetMaxMarchBase(); break;

        // Changer, Lyrg and Bross are views of Money at divisors 1, 10 and 100, with integer
        // division truncating. For example, Money 257 reads as 257, 25 and 2. Set and Add multiply
        // back by the same factors.
        case Prop.Changer: val = caravan.GetProperty(Prop.Money, false); break;
        case Prop.Lyrg: val = caravan.GetProperty(Prop.Money, false) / 10; break;
        case Prop.Bross: val = caravan.GetProperty(Prop.Money, false) / 100; break;
        case Prop.Days: val = Game.game.calendar.GetDayCount(); break;
        case Prop.UnpaidDays: val = camp.GetUnpaidDays(); break;
        case Prop.BeastMammal: val = (caravan.GetBeastType() == BeastType.Mammal ? 1 : 0); break;
        case Prop.BeastReptile: val = (caravan.GetBeastType() == BeastType.Reptile ? 1 : 0); break;
        case Prop.BeastInsectoid: val = (caravan.GetBeastType() == BeastType.Insectoid ? 1 : 0); break;

        case Prop.Stash: val = caravan.cargo.GetStashSlotsBase(); break;
        case Prop.Cargo: val = caravan.cargo.GetAvailableCargo(); break;
        case Prop.FreeCargoSlots: val = caravan.cargo.GetFreeSlots(); break;
        case Prop.WorkerCargo: 
        case Prop.SlaveCargo:
        case Prop.FighterCargo: 
        case Prop.ScoutCargo: 
        case Prop.MountCargo:
        // Each crew-cargo prop is mapped back to its crew prop, and the per-unit cargo size for
        // that crew is read.
        case Prop.BeastCargo: val = caravan.cargo.GetSingleCrewCargoSizeBase(Property.FromCargo(property.prop)); break; 
        // An outrider occupies a mount's cargo size plus its own, so both sizes are added.
        case Prop.OutriderCargo: val = caravan.cargo.GetSingleCrewCargoSizeBase(Property.FromCargo(Prop.MountCargo)) + caravan.cargo.GetSingleCrewCargoSizeBase(Property.FromCargo(property.prop)); break;
        case Prop.Items: val = caravan.itemHolder.GetSlots().Count; break;
        case Prop.Equipments: val = caravan.equipmentHolder.GetSlots().Count; break;
        // Supply is counted in whole stacks, rounded up. For example, with a stack size of 10, a
        // Supply of 25 gives 3.
        case Prop.Supplies: val = Mathf.CeilToInt((float)caravan.GetProperty(Prop.Supply) / (float)Goods.StackOfSupply); break;

        case Prop.CrewArmedOutpost:
        case Prop.CrewWorkingOutpost:
        case Prop.CrewTotalOutpost:
        case Prop.Crew: 
        case Prop.CrewWOSlave: 
        case Prop.CrewMountBeast:
        case Prop.CrewArmed: 
        case Prop.CrewGuard:
        case Prop.CrewWorking: 
        case Prop.CrewWOOutrider:
        case Prop.CrewOutriderSplitTotal: 
        case Prop.CrewCompanion:
        case Prop.CrewOutriderSplitCompanionTotal: 
        case Prop.CrewCompanionPassenger:
        case Prop.CrewOutriderSplitCompanionPassengerTotal: 
        // Each crew aggregate sums the caravan values of every prop in its list. An empty list
        // yields 0.
        case Prop.CrewArmedCompanion: val = GetCrewListQtyBase(Property.ToPropList(property.prop)); break;

        // The plain total props reuse the outrider-split lists, so an outrider is counted through
        // those lists rather than through its own group.
        case Prop.CrewTotal: val = GetCrewListQtyBase(Property.ToPropList(Prop.CrewOutriderSplitTotal)); break;
        case Prop.CrewCompanionTotal: val = GetCrewListQtyBase(Property.ToPropList(Prop.CrewOutriderSplitCompanionTotal)); break;
        case Prop.CrewCompanionPassengerTotal: val = GetCrewListQtyBase(Property.ToPropList(Prop.CrewOutriderSplitCompanionPassengerTotal)); break;

        case Prop.FighterOPDiffToOpt:
        case Prop.ScoutOPDiffToOpt:
        case Prop.CrewWorkingOPDiffToOpt:
        case Prop.MountOPDiffToOpt:
        case Prop.BeastOPDiffToOpt: val = Game.game.caravan.GetOutpostCrewDifference(property.prop); break;
        case Prop.TotalOPDiffToOpt:
        // Both totals share one caravan call. The flag asks for the imbalance form when the prop
        // is TotalOPCrewImbalance.
        case Prop.TotalOPCrewImbalance: val = Game.game.caravan.GetTotalOutpostCrewDifference(property.prop == Prop.TotalOPCrewImbalance); break;
        // Mounts left free after riders are seated. Under the all-mounted status, one mount plus
        // one per companion or passenger is taken; otherwise one per outrider. The result is
        // floored at 0. For example, 10 mounts and 4 outriders give 6.
        case Prop.FreeMount: val = Mathf.Max(0, caravan.GetProperty(Prop.Mount) - 
          (Game.game.caravan.HasStatus(Property.GetAllMounted()) ? 1 + caravan.GetProperty(Prop.CrewCompanionPassenger) : caravan.GetProperty(Prop.Outrider))); break;

        // Camp properties
        case Prop.PromiseDouble: val = camp.GetPromiseDouble(); break;
        case Prop.ConsumptionRation: val = camp.GetConsumptionRation(); break;

        case Prop.FighterConsumption:
        case Prop.OutriderConsumption:
        case Prop.CrewGuardConsumption:
        case Prop.ScoutConsumption:
        case Prop.BeastConsumption:
        case Prop.WorkerConsumption:
        case Prop.SlaveConsumption:
        case Prop.MountConsumption:
        case Prop.HeroConsumption:
        // Per-group consumption comes from the caravan for the crew prop that FromConsumption maps
        // to.
        case Prop.PassengerConsumption: val = caravan.GetConsumptionBase(Property.FromConsumption(property.prop), true); break;    
        case Prop.TotalConsumption: val = GetTotalConsumptionBase(); break;

        case Prop.FighterUpkeep:
        case Prop.OutriderUpkeep:
        case Prop.CrewGuardUpkeep:
        case Prop.ScoutUpkeep:
        case Prop.BeastUpkeep:
        case Prop.WorkerUpkeep:
        case Prop.SlaveUpkeep:
        case Prop.MountUpkeep:
        case Prop.HeroUpkeep:
        // Per-group upkeep is resolved the same way, through FromUpkeep.
        case Prop.PassengerUpkeep: val = caravan.GetUpkeepBase(Property.FromUpkeep(property.prop), true); break;
        case Prop.TotalUpkeep: val = GetTotalUpkeepBase(); break;

        case Prop.FighterWorkforceNeed:
        case Prop.OutriderWorkforceNeed:
        case Prop.ScoutWorkforceNeed:
        case Prop.BeastWorkforceNeed:
        case Prop.WorkerWorkforceNeed:
        case Prop.SlaveWorkforceNeed:
        case Prop.MountWorkforceNeed:
        case Prop.HeroWorkforceNeed:
        case Prop.PassengerWorkforceNeed: val = caravan.GetWorkForceNeedBase(Property.FromWorkforceNeed(property.prop)); break;
        // Guards have no workforce need, so this case bypasses the caravan lookup and returns 0.
        case Prop.CrewGuardWorkforceNeed: val = 0; break;
        case Prop.TotalWorkforceNeedOutpost:
        // One helper serves both totals. The flag selects the outpost formula.
        case Prop.TotalWorkforceNeed: val = GetTotalWorkForceNeedBase(property.prop == Prop.TotalWorkforceNeedOutpost); break;

        case Prop.WorkerWorkforce:
        case Prop.SlaveWorkforce:
        case Prop.FighterWorkforce:
        case Prop.ScoutWorkforce:
        case Prop.PassengerWorkforce: val = GetWorkForceBase(Property.FromWorkforce(property.prop)); break;
        case Prop.CrewWorkforce: val = GetCrewWorkForceBase(); break;
        case Prop.TotalWorkforceOutpost:
        case Prop.TotalWorkforce: val = GetTotalWorkForceBase(property.prop == Prop.TotalWorkforceOutpost); break;

        // Cargo and equipment are valued at local prices. Items below are valued at base price.
        case Prop.CargoWorth: val = caravan.cargo.GetTotalWorth(PriceMode.Local); break;
        case Prop.CargoWorthWOStash: val = caravan.cargo.GetTotalWorth(PriceMode.Local, false); break;
        case Prop.EquipmentWorth: val = caravan.equipmentHolder.GetTotalWorth(PriceMode.Local); break;
        case Prop.ItemWorth: val = caravan.itemHolder.GetTotalWorth(PriceMode.Base); break;

        case Prop.ComitatusWorth: val = GetComitatusWorthBase(); break;
        // Same formula as ComitatusWorth, but with the worth of task cargo subtracted.
        case Prop.ComitatusWorthWOTasks: val = GetComitatusWorthBase(1f, false); break;
        case Prop.SupplyEquivalent: val = GetSupplyEquivalentBase(); break;

        case Prop.Crave: val = crewCombat.GetCraveBaseRate(); break;
        // Crave and CraveEnemy read the same base rate. Any difference between them comes only
        // from their effects.
        case Prop.CraveEnemy: val = crewCombat.GetCraveBaseRate(); break;

        case Prop.CombatStrength: val = crewCombat.GetCombatStrengthBase(CrewSide.Player); break;
        case Prop.CombatStrengthFightingCrew: val = crewCombat.GetCombatStrengthBase(CrewSide.Player, false, true); break;
        case Prop.EnchantedStrength: val = crewCombat.GetCombatStrengthBase(CrewSide.Player, true); break;
        case Prop.EnchantedStrengthEnemy: val = crewCombat.GetCombatStrengthBase(CrewSide.Enemy, true); break;
        case Prop.ImperviousDefense: val = crewCombat.GetDefenseBase(CrewSide.Player, true); break;
        case Prop.ImperviousDefenseEnemy: val = crewCombat.GetDefenseBase(CrewSide.Enemy, true); break;
        case Prop.CombatStrengthEnemy: val = crewCombat.GetCombatStrengthBase(CrewSide.Enemy); break;
        case Prop.Defense: val = crewCombat.GetDefenseBase(CrewSide.Player); break;
        case Prop.DefenseFightingCrew: val = crewCombat.GetDefenseBase(CrewSide.Player, false, true); break;
        case Prop.DefenseEnemy: val = crewCombat.GetDefenseBase(CrewSide.Enemy); break;
        
        // CS plus DEF is built from the caravan's effect-applied values of the two props, not from
        // their bases.
        case Prop.CSplusDEF: val = caravan.GetProperty(Prop.CombatStrength) + caravan.GetProperty(Prop.Defense); break;
        case Prop.CSplusDEFFightingCrew: val = caravan.GetProperty(Prop.CombatStrengthFightingCrew) + caravan.GetProperty(Prop.DefenseFightingCrew); break;
        // The factor is a percentage of combat strength. For example, a factor of 50 with CS 120
        // gives 60 base damage. The ward lines below scale defense the same way.
        case Prop.PlayerBaseDMG: val = Mathf.RoundToInt(caravan.GetProperty(Prop.DamageCSFactor) / 100f * caravan.GetProperty(Prop.CombatStrength)); break;
        case Prop.EnemyBaseDMG: val = Mathf.RoundToInt(caravan.GetProperty(Prop.DamageCSFactorEnemy) / 100f * caravan.GetProperty(Prop.CombatStrengthEnemy)); break;
        case Prop.PlayerBaseWard: val = Mathf.RoundToInt(caravan.GetProperty(Prop.WardDefFactor) / 100f * caravan.GetProperty(Prop.Defense)); break;
        case Prop.EnemyBaseWard: val = Mathf.RoundToInt(caravan.GetProperty(Prop.WardDefFactorEnemy) / 100f * caravan.GetProperty(Prop.DefenseEnemy)); break;

        case Prop.WorthEnemy: val = crewCombat.GetWorthEnemyBaseRate(); break;
        case Prop.PlayerIsAttacker: val = (crewCombat.IsPlayerAttacker() ? 1 : 0); break;
        // Defender is the inverse of attacker, so exactly one of the two reads 1.
        case Prop.PlayerIsDefender: val = (crewCombat.IsPlayerAttacker() ? 0 : 1); break;

        case Prop.FighterCS:
        case Prop.ScoutCS:
        case Prop.OutriderCS:
        case Prop.WorkerCS:
        case Prop.SlaveCS:
        case Prop.MountCS:
        // Per-unit crew stats are looked up through the static helpers below, which count an
        // outrider as mount plus fighter.
        case Prop.BeastCS: val = GetCrewCSBase(Property.FromCSDef(property.prop)); break;
        case Prop.FighterDef:
        case Prop.ScoutDef:
        case Prop.OutriderDef:
        case Prop.WorkerDef:
        case Prop.SlaveDef:
        case Prop.MountDef:
        case Prop.BeastDef: val = GetCrewDefBase(Property.FromCSDef(property.prop)); break;

        case Prop.DamageCSFactor:
        // Combat constants come straight from CrewCombatTweak. Player and enemy variants share one
        // starting value, and their effects can differ.
        case Prop.DamageCSFactorEnemy: val = CrewCombatTweak.DamageCSFactor; break;
        case Prop.WardDefFactor:
        case Prop.WardDefFactorEnemy: val = CrewCombatTweak.WardDefFactor; break;
        case Prop.CritFailMargin:
        case Prop.CritSuccessMargin: val = CrewCombatTweak.CritialMarginFight; break;

        case Prop.Ambush: val = crewCombat.GetAmbushBase(CrewSide.Player); break;
        case Prop.AmbushEnemy: val = crewCombat.GetAmbushBase(CrewSide.Enemy); break;
        case Prop.Vigilance: val = crewCombat.GetVigilanceBase(CrewSide.Player); break;
        case Prop.VigilanceEnemy: val = crewCombat.GetVigilanceBase(CrewSide.Enemy); break;
        case Prop.Flee: val = crewCombat.GetFleeBase(CrewSide.Player); break;
        case Prop.FleeEnemy: val = crewCombat.GetFleeBase(CrewSide.Enemy); break;
        case Prop.Chase: val = crewCombat.GetChaseBase(CrewSide.Player); break;
        case Prop.ChaseEnemy: val = crewCombat.GetChaseBase(CrewSide.Enemy); break;
        case Prop.Settle: val = crewCombat.GetSettleBase(); break;
        case Prop.Pacify: val = crewCombat.GetPacifyBase(); break;
        case Prop.StrengthRate: val = crewCombat.GetEnemyStrengthRateBase(); break;
        case Prop.PlayerStrengthRate: val = crewCombat.GetPlayerStrengthRateBase(); break;

        // Special behaviours
        case Prop.GeneralCamp: val = camp.generalDefenceMode; break;
        case Prop.SettlementCamp: val = camp.settlementDefenceMode; break;
        case Prop.Companion: val = caravan.characters.Count; break;
        case Prop.DeployableCompanion: val = caravan.GetDepoyableCompanions(); break;
        case Prop.Heroselect: val = caravan.heroselects.Count; break;
        case Prop.Passenger: val = caravan.passengerHolder.CountPassengers(); break;
        case Prop.Deputies: val = caravan.role.GetCount(); break;
        case Prop.CCDeputies: val = caravan.role.GetCCCount(); break;
        case Prop.DisciplineModifier: val = 0; break;
        // This case reads the owning character's Loyalty, so it requires gchar to be set.
        case Prop.LoyaltyTier: val = TweakFunctions.GetLoyaltyTier(gchar.GetProperty(Prop.Loyalty)); break;

        default:
          // Any computed-base prop without a case here raises an exception instead of returning a
          // stale val.
          Game.Exception("Missing case for ComputedBase property: " + property.prop);
          break;
      }
    }

    // The decrement balances the increment at the top. The result is stored as the cached base for
    // the boost fast path.
    depth--;
    cacheBase = val;
    return val;
  }

  /// <summary>
  /// Sums the caravan's value for each listed prop. An empty list gives 0.
  /// </summary>
  private int GetCrewListQtyBase(List<Prop> props)
  {
    int qty = 0;
    foreach (Prop prop in props)
      qty += Game.game.caravan.GetProperty(prop);
    return qty;
  }

  /// <summary>
  /// Adds the consumption prop of every group in CrewCompanionPassengerTotal, each read from the
  /// caravan.
  /// </summary>
  private int GetTotalConsumptionBase()
  {
    int total = 0;
    foreach (Prop prop in PropList.CrewCompanionPassengerTotal)
      total += Game.game.caravan.GetProperty(Property.ToConsumption(prop));
    return total;
  }

  /// <summary>
  /// Adds the upkeep prop of every group in CrewCompanionPassenger, each read from the caravan.
  /// </summary>
  private int GetTotalUpkeepBase()
  {
    int total = 0;
    foreach (Prop prop in PropList.CrewCompanionPassenger)
      total += Game.game.caravan.GetProperty(Property.ToUpkeep(prop));
    return total;
  }

  /// <summary>
  /// Passengers are delegated to passengerHolder, and a missing holder gives 0. Other groups give 0
  /// when no Crew matches. Otherwise workforce is stored in hundredths: 100 × crew.workforce ×
  /// headcount, rounded. For example, 0.75 per worker with 4 workers gives 300. With multiply
  /// false, the per-unit value is returned.
  /// </summary>
  private int GetWorkForceBase(Prop prop, bool multiply = true)
  {
    if (prop == Prop.Passenger)
    {
      if (Game.game.caravan.passengerHolder != null)
          return Game.game.caravan.passengerHolder.GetWorkforce();
      else
          return 0;
    }


    Crew crew = Crew.FindByProperty(prop);
    if (!crew)
    {
      return 0;
    }

    int number = multiply ? Game.game.caravan.GetProperty(prop) : 1;
    return Mathf.RoundToInt(100 * crew.workforce * number);
  }

  private int GetTotalWorkForceBase(bool outpost = false)
  {
    int total = 0;

    // Outpost workforce scales working outpost crew by 0.5 + productivity/50. Productivity 0
    // halves it, and 25 leaves it unchanged. For example, 8 crew at productivity 25 give 8.
    // Otherwise the workforce props of the CrewTotalWorkforce groups are summed.
    if (outpost)
      total = Mathf.RoundToInt(Game.game.caravan.GetProperty(Prop.CrewWorkingOutpost) * (0.5f + Game.game.caravan.GetProperty(Prop.OutpostProductivity) / 50f));
    else
      foreach (Prop prop in PropList.CrewTotalWorkforce)
        total += Game.game.caravan.GetProperty(Property.ToWorkforce(prop));

    return total;
  }

  /// <summary>
  /// Sums the hundredths-scaled workforce of working crews and converts it back to whole units with
  /// rounding. For example, 340 becomes 3.
  /// </summary>
  private int GetCrewWorkForceBase()
  {
    int total = 0;

    foreach (Prop prop in PropList.CrewWorking)
      total += Game.game.caravan.GetProperty(Property.ToWorkforce(prop));

    total = Mathf.RoundToInt(total / 100f);
    return total;
  }

  private int GetTotalWorkForceNeedBase(bool outpost = false)
  {
    int total = 0;
    foreach (Prop prop in outpost ? PropList.CrewTotalOutpost : PropList.CrewCompanionPassengerTotal)
    {
      // In outpost mode, each term is per-unit need × headcount / 100 in integer math, so
      // fractions are truncated per group before summing. Otherwise the workforce-need props are
      // summed.
      if (outpost)
        total += Game.game.caravan.GetWorkForceNeedBase(Property.ToComitatusCrew(prop), false) * Game.game.caravan.GetProperty(prop) / 100;
      else
        total += Game.game.caravan.GetProperty(Property.ToWorkforceNeed(prop));
    }

    return total;
  }

  /// <summary>
  /// A weighted valuation of the caravan: 20% of money, cargo worth with or without the stash, 50%
  /// of equipment, 25% of base price per beast, mount and slave, 20% of items and 25% of gear. Task
  /// cargo is optionally subtracted, and the sum is scaled by discount and floored at 0. For
  /// example, 1000 money and nothing else gives 200.
  /// </summary>
  private int GetComitatusWorthBase(float discount = 1f, bool taskCargoIncluded = true, bool stashIncluded = false)
  {
    // A zero discount is treated as no discount, so the result is never forced to 0 by it.
    if (discount == 0f) discount = 1f;

    float worth = 0; 
    worth += Game.game.caravan.GetProperty(Prop.Money) * 0.2f;
    if (stashIncluded)
      worth += Game.game.caravan.GetProperty(Prop.CargoWorth);
    else
      worth += Game.game.caravan.GetProperty(Prop.CargoWorthWOStash);

    worth += Game.game.caravan.GetProperty(Prop.EquipmentWorth) * 0.5f;

    List<Prop> mountableProps = new List<Prop>();
    mountableProps.Add(Prop.Beast); mountableProps.Add(Prop.Mount); mountableProps.Add(Prop.Slave);
    foreach (Prop prop in mountableProps)
      worth += Game.game.caravan.GetProperty(prop) * Crew.FindByProperty(prop).GetPrice(PriceMode.Base) * 0.25f;

    worth += Game.game.caravan.itemHolder.GetTotalWorth(PriceMode.Base) * 0.2f;
    worth += Game.game.caravan.gearHolder.GetTotalWorth(PriceMode.Base) * 0.25f;

    if (!taskCargoIncluded)
      worth -= Game.game.caravan.taskHolder.GetTaskCargoWorth(true);

    return Mathf.Max(0, Mathf.RoundToInt(worth * discount));
  }

  /// <summary>
  /// Each group in CrewTotal adds headcount × the middle of its crew's supply-equivalent range. The
  /// cargo's own supply equivalent is added last.
  /// </summary>
  private int GetSupplyEquivalentBase()
  {
    int supply = 0;

    foreach (Prop prop in PropList.CrewTotal)
        supply += Game.game.caravan.GetProperty(prop) * Crew.FindByProperty(prop).supplyEquivalent.GetMiddleInt();

    supply += Game.game.caravan.cargo.GetCargoSupplyEquivalent();
    return supply;
  }

  /// <summary>
  /// Static, so it uses no instance state. An outrider is counted as one mount plus one fighter:
  /// with mount CS 3 and fighter CS 5 it yields 8. A missing mount crew returns 0, and a missing
  /// fighter leaves the mount value alone.
  /// </summary>
  public static int GetCrewCSBase(Prop prop)
  {
    int cs = 0;
    // All done to allow outrider prop to use the mount crew cs object
    Prop crewprop = prop;
    if (crewprop == Prop.Outrider)
      crewprop = Prop.Mount;

    Crew crew = Crew.FindByProperty(crewprop);
    if (!crew) return 0;
    cs = crew.combatStrength;

    if (prop == Prop.Outrider)
    {
      crewprop = Prop.Fighter;
      crew = Crew.FindByProperty(crewprop);
      if (crew)
        cs += crew.combatStrength;
    }

    return cs;
  }


  /// <summary>
  /// Defense counterpart of GetCrewCSBase, with the same outrider rule and the same fallbacks when
  /// a crew is missing.
  /// </summary>
  public static int GetCrewDefBase(Prop prop)
  {
    int def = 0;
    Prop crewprop = prop;
    if (crewprop == Prop.Outrider)
      crewprop = Prop.Mount;

    Crew crew = Crew.FindByProperty(crewprop);
    if (!crew) return 0;
    def = crew.defense;

    if (prop == Prop.Outrider)
    {
      crewprop = Prop.Fighter;
      crew = Crew.FindByProperty(crewprop);
      if (crew)
        def += crew.defense;
    }

    return def;
  }

  //# General functions #################################################################################
  public int Get(bool total = true)
  {
    // Fast path, using the same conditions as in GetBase. The total argument picks which cached
    // figure is returned.
    if(Property.boost && cached && gchar == null)
    {
      if (!total) return cacheBase;
      return cacheTotal;
    }
    
    int output = GetBase();
    cacheBase = output;

    // Effects apply only to the total and only when the property accepts them. Get(false)
    // therefore returns the clamped stored or computed base.
    if (total && property.effectAccess)
      ApplyEffects(ref output);

    cacheTotal = output;
    // When Get(false) is called on an effect-bearing property, cacheTotal now holds the base, so
    // the instance stays unmarked. Otherwise a later Get(true) could be served the value without
    // effects.
    if(Property.enableBoost)
      if(total || !property.effectAccess)
        cached = true;   // Did not called ApplyEffects, we can cache Get(false) result
    
    return output;
  }

  // Calculate and return the modifier to the property base value
  private int GetMod()
  {
    // The difference between the total and the base is the net change from effects and clamping.
    // For computed props, both calls recompute.
    return Get(true) - GetBase();
  }

  public string FormatMod()
  {
    // A non-negative change gets an explicit plus sign, so 5 shows as "+5" and 0 as "+0".
    // Negatives keep their own minus.
    int m = GetMod();
    if (m >= 0)
      return "+" + m.ToString();

    return m.ToString();
  }

  // Erase effect sources from caravan commit their data to game leader
  public static void RemoveEffectSources()
  {
    // Clears each holder that GetEffectSources reads from: equipment, leader perks, roles,
    // property statuses, statuses with effects and gear. Null holders are skipped. The cache is
    // invalidated last so no total computed from the old effects is kept.
    if (Game.game.caravan.equipmentHolder != null)
      Game.game.caravan.equipmentHolder.Reset(); // Erase attributes and gear slot bonus

    if(Game.game.leader.perks != null)
      Game.game.leader.perks.RemoveAll();

    if (Game.game.caravan.role != null)
      Game.game.caravan.role.RemoveAll();

    Game.game.caravan.propertyStatusList.Clear();

    Game.game.caravan.statusesWithEffects.Clear();

    if (Game.game.caravan.gearHolder != null)
      Game.game.caravan.gearHolder.EraseAll();

    Property.InvalidateCache(); // Invalidate cache for cache level resolution
  }

  // Search and merge effect sources
  private List<EffectSource> GetEffectSources()
  {
    // Builds a new list on every call, so effects added or removed anywhere are picked up without
    // re-registering. Sources are appended in the order below.
    List<EffectSource> effectSources = new List<EffectSource>();
    CrewCombat crewCombat = Game.game.crewCombat;

    if (Game.game.caravan.equipmentHolder != null)
    {
      List<EffectSource> equipmentEffctSources = Game.game.caravan.equipmentHolder.GetEffectSourcesForProp(property.prop);
      if (equipmentEffctSources != null) effectSources.AddRange(equipmentEffctSources);
    }

    if (Game.game.leader.perks != null)
    {
      List<EffectSource> leaderEffectSources = Game.game.leader.perks.GetEffectSourcesForProp(property.prop);
      if (leaderEffectSources != null) effectSources.AddRange(leaderEffectSources);
    }

    if (Game.game.caravan.characters.Count > 0)
    {
      // Every companion's perks are scanned, not just the owner's, so a companion perk can affect
      // caravan-level props.
      foreach (GameCharacter gchar in Game.game.caravan.characters)
      {
        List<EffectSource> gcharEffectSources = gchar.perks.GetEffectSourcesForProp(property.prop);
        if (gcharEffectSources != null) effectSources.AddRange(gcharEffectSources);
      }
    }

    if (Game.game.caravan.role != null)
    {
      List<EffectSource> roleEffectSources = Game.game.caravan.role.GetEffectSourcesForProp(property.prop);
      if (roleEffectSources != null) effectSources.AddRange(roleEffectSources);
    }

    List<EffectSource> propertyStatusSources = Game.game.caravan.GetStatusEffectSourcesForProp(property.prop);
    if (propertyStatusSources != null) 
      effectSources.AddRange(propertyStatusSources);

    // Gear mounted on the owning character is scanned directly. This applies only to
    // character-bound instances.
    if (Game.game.caravan.gearHolder != null && gchar != null)
    {
      List<UniGear> gears = Game.game.caravan.gearHolder.GetMountGears(gchar.character);

      foreach (UniGear gear in gears)
      {
        IReadOnlyList<Effect> effects = gear.gear.effects;
        foreach (Effect effect in effects)
          if (effect.property != null && effect.property.prop == property.prop)
            effectSources.Add(new EffectSource(effect, gear.gear.GetName()));
      }
    }

    // Companion-target props skip the status-level scan below.
    if (property.target != PropertyTarget.Companion)
    {
      if (Game.game.caravan.properties.Count > 0)
      {
        IReadOnlyList<Status> statusPool = Status.GetPool(false);
        foreach (Status status in statusPool)
        {
          // A status counts only when its level equals the caravan's base value of its own
          // property. Statuses of this same prop are skipped. For example, a property sitting at 3
          // brings in the effects of its level-3 status on other props.
          if (status.property && status.property.prop != property.prop && status.level == Game.game.caravan.GetProperty(status.property.prop, false))
          {
            IReadOnlyList<Effect> effects = status.effects;
            foreach (Effect effect in effects)
              if (effect.property != null && effect.property.prop == property.prop)
                effectSources.Add(new EffectSource(effect, status.property.GetTitle() + " (" + status.level.ToString() + ")"));
          }
        }
      }
    }

    // Combat attribute, active and action effects are included only while a fight is running.
    if (crewCombat.IsRunning())
    {
      List<EffectSource> combatAttrEffectSources = crewCombat.GetAttrEffectSourcesForProp(property.prop);
      if (combatAttrEffectSources != null) effectSources.AddRange(combatAttrEffectSources);

      List<EffectSource> combatActiveEffectSources = crewCombat.GetActiveEffectSourcesForProp(property.prop);
      if (combatActiveEffectSources != null) effectSources.AddRange(combatActiveEffectSources);

      List<EffectSource> combatActionEffectSources = crewCombat.GetActionEffectSourcesForProp(property.prop);
      if (combatActionEffectSources != null) effectSources.AddRange(combatActionEffectSources);
    }

    return effectSources;
  }


  // Generic function managing effects, bubbling back made complex to support many different computation mode and configurable sequential/recursive property computed value
  private bool ApplyEffects(ref int v)
  {
    // ApplyEffects can re-enter itself through GetMax, because a bound max instance runs its own
    // Get(true), and effect conditions may read other props. The depth guard covers this path.
    depth++;
    if (depth > MAX_DEPTH)
      Game.Exception("Property depth overflow " + GetName());

    bool results = ApplyChain(GetEffectSources(), ref v, GetMin(), GetMax());
    // A false result means at least one enabled effect was of an unsupported type. ApplyChain
    // skips such effects, and this raises an exception.
    if (!results)
      Game.Exception("Cannot apply effects on property " + GetName());
    depth--;
    return results;
  }

  // Subfunction for sub-recursion of effect chain computation
  private bool ApplyChain(List<EffectSource> effectSources, ref int input, int min = int.MinValue, int max = int.MaxValue, bool calcPercentFirst = true)
  {
    int percentValue = 0;
    int addValue = 0;
    // Sentinels that mean no SetValue effect was seen. The checks below compare against these
    // exact values.
    int minSetValue = int.MaxValue;
    int maxSetValue = -1;
    bool optimize = true;

    foreach (EffectSource effectSource in effectSources)
    {
      Effect effect = effectSource.effect;
      if (effect.IsEnabled(gchar))
        if (effect.mod.type == ModType.Function || effect.mod.type == ModType.TargetValue)
          optimize = false;
        else
        {
          // Each effect is weighted by the count of its source. For example, +10% from a source
          // with qty 2 gives +20%.
          int val = effect.mod.value * effectSource.qty;

          if (effect.mod.type == ModType.AddPercent)
            percentValue += val;
          else if (effect.mod.type == ModType.AddValue)
            addValue += val;
          else if (effect.mod.type == ModType.SetValue)
          {
            if (val < minSetValue) minSetValue = val;
            if (val > maxSetValue) maxSetValue = val;
          }
        }
    }

    // The order changes the rounding base. Input 100 with +20% and +5 gives 125 when the
    // percentage is applied first, and 105 + 21 = 126 when the addition is applied first.
    if (calcPercentFirst)
    {
      input += Mathf.RoundToInt(input * percentValue / 100f);
      input += addValue;
    }
    else
    {
      input += addValue;
      input += Mathf.RoundToInt(input * percentValue / 100f);
    }

    if (maxSetValue != -1)
      input = maxSetValue;

    // The minimum is assigned after the maximum, so when several SetValue effects apply, the
    // lowest value wins. For example, set values of 5 and 8 leave 5.
    if (minSetValue != int.MaxValue)
      input = minSetValue;

    // Clamping runs last, so effects can never push the value outside GetMin and GetMax.
    input = Mathf.Clamp(input, min, max);

    return optimize;
  }

  //# Save and Load #################################################################################
  public int CloneVal()
  {
    return val;
  }

  public int CloneMin()
  {
    return min;
  }

  /// <summary>
  /// Deep-copies the max chain. The constructor builds a fresh instance, and CloneFrom then copies
  /// the bound max's fields, recursing through any further max it has.
  /// </summary>
  public PropInstance CloneMax()
  {
    if (max == null)
      return null;

    PropInstance clone = new PropInstance(property);
    clone.CloneFrom(max);

    return clone;
  }

  /// <summary>
  /// Raw write used when loading. It does not clamp, log or call OnChange.
  /// </summary>
  public void Load(int val)
  {
    this.val = val;
    Property.InvalidateCache();
  }


  //# Setter/getter #################################################################################
  public bool Set(int val, bool simulate = false)
  {
    Caravan caravan = Game.game.caravan;
    Camp camp = Game.game.camp;
    CrewCombat crewCombat = Game.game.crewCombat;


    // Read-only bases refuse writes. Collection properties refuse quietly, and any other property
    // raises an exception before returning false.
    if (property.readOnlyBase)
    {
      if (!property.collection) Game.Exception(property.prop.ToString() + " base is read-only");
      return false;
    }

    if (simulate)
    {
      // Simulation only checks that the requested value is within bounds and writes nothing.
      if (val < GetMin() || val > GetMax()) return false;
    }
    else
    {
      int previous = this.val;
      this.val = val;
      Clamp();
      Property.InvalidateCache();

      // Logs the requested value, not the clamped one. Logging is skipped while a save is loading
      // or before the caravan is loaded.
      if (previous != val)
        if (!Game.game.saveGame.IsLoading())
          if (caravan.loaded)
            Console.Debug(property.prop + "=" + previous + " (" + val + ") " + (gchar != null ? " @" + gchar.GetName() : ""), 0);

    }

    // Writes to Supply are mirrored into the caravan's supply store from the clamped base.
    if (property.prop == Prop.Supply)
      Game.game.caravan.SetSupply(GetBase(), false, false);

    bool ok = true;

    if (property.computedBase)
    {
      int money = 1;

      switch (property.prop)
      {
        // For these computed props, the write goes to the system that owns the value, because
        // GetBase would overwrite val on the next read.
        case Prop.Days: if (!simulate) Game.game.calendar.SetDayCount(val); else { } break;
        case Prop.UnpaidDays: if (!simulate) camp.SetUnpaidDays(val); else { } break;
        case Prop.BeastMammal: if (!simulate) caravan.SetBeastType(BeastType.Mammal); else { } break;
        case Prop.BeastReptile: if (!simulate) caravan.SetBeastType(BeastType.Reptile); else { } break;
        case Prop.BeastInsectoid: if (!simulate) caravan.SetBeastType(BeastType.Insectoid); else { } break;
        case Prop.Changer: money = 1; break;
        case Prop.Lyrg: money = 10; break;
        case Prop.Bross: money = 100; break;
        case Prop.Tests: break;

        default:
          break;
      }

      Prop prop = property.prop;
      if (prop == Prop.Changer || prop == Prop.Lyrg || prop == Prop.Bross)
      {
        int cash = caravan.GetProperty(Prop.Money);
        // A denomination write replaces the whole money amount with val × factor. For example,
        // setting Lyrg to 3 sets Money to 30. The result of Money.Set becomes this call's result.
        ok = caravan.FindProperty(Prop.Money).Set(money * val, simulate);
        if (!simulate)
        {
          // The coin sound plays only when Money actually changed, so a refused or clamped-away
          // write stays silent.
          if (cash != caravan.GetProperty(Prop.Money))
            Game.game.sound.CoinSfx();
        }
      }

    }


    // Change listeners fire only for real writes, and they still fire when the value is unchanged.
    if (!simulate)
      property.OnChange();

    return ok;
  }

  public void SetToMax()
  {
    // Writes directly, so no logging, OnChange or supply sync happens.
    val = GetMax();
    Property.InvalidateCache();
  }


  public void SetToInitial()
  {
    // Writes the definition's initial value without clamping it or calling OnChange.
    val = property.initial;
    Property.InvalidateCache();
  }

  public void SetToMin()
  {
    // Writes the current minimum directly, without OnChange.
    val = GetMin();
    Property.InvalidateCache();
  }

  public int GetMin()
  {
    return min;
  }

  public void SetMin(int minvalue)
  {
    // Re-clamping after the change keeps the stored value inside the new lower bound right away.
    min = minvalue;
    Clamp();
    Property.InvalidateCache();
  }

  public int GetMax()
  {
    // A bound max instance is evaluated with its effects. Unbound max props for Nutrition, Vigor,
    // Obedience and Morale fall back to the status system's top level, and everything else is
    // unbounded.
    if (max != null) 
      return max.Get(true);
    else
      if (IsMaxProperty())
      {
        // Workaround for non-binded max property
        if (property.prop == Prop.MaxNutrition) return Status.GetMaxLevel(Prop.Nutrition);
        if (property.prop == Prop.MaxVigor) return Status.GetMaxLevel(Prop.Vigor);
        if (property.prop == Prop.MaxObedience) return Status.GetMaxLevel(Prop.Obedience);
        if (property.prop == Prop.MaxMorale) return Status.GetMaxLevel(Prop.Morale);
      }
    return int.MaxValue;
  }

  public void SetMax(int maxvalue)
    {
    // A max can only be written through a bound max instance. Without one, this raises an
    // exception and changes nothing.
    if (max == null)
    {
      Game.Exception(property.prop + " missing max property");
      return;
    }

    // Goes through the max instance's own Set, so its read-only rule and OnChange apply. This
    // instance is then re-clamped to the new bound.
    max.Set(maxvalue);
    Clamp();
    Property.InvalidateCache();
  }

  public void SetMinMax(int _min, int _max)
    {
    // Min is applied first. The first clamp therefore runs against the old max, and the second
    // against the new one.
    SetMin(_min);
    SetMax(_max);
  }

  public int GetMaxChange()
  {
    return maxchange;
  }

  public int GetMinChange()
  {
    return minchange;
  }

  /// <summary>
  /// Only bounds future Add steps. The stored value is not touched, so no clamp or cache
  /// invalidation is needed.
  /// </summary>
  public void SetMinMaxChange(int minchange, int maxchange)
  {
    this.minchange = minchange;
    this.maxchange = maxchange;
  }

  public void ResetMinMaxChange()
  {
    minchange = 0;
    maxchange = int.MaxValue;
  }

  public bool Add(int num, bool simulate = false)
  {
    Caravan caravan = Game.game.caravan;
    Camp camp = Game.game.camp;
    CrewCombat crewCombat = Game.game.crewCombat;

    // The cache is invalidated before the read-only check, so even a refused non-simulated Add
    // clears it.
    if (!simulate) Property.InvalidateCache();

    if (property.readOnlyBase)
    {
      if (!property.collection) Game.Exception(property.prop.ToString() + " base is read-only");
      return false;
    }

    // Snaps the step into the allowed magnitude range. With minchange 2 and maxchange 5, a step of
    // 1 becomes 2, 9 becomes 5, -1 becomes -2 and -9 becomes -5.
    int remains = num;
    if (remains > 0)
    {
      if (remains < minchange) remains = minchange;
      else if (remains > maxchange) remains = maxchange;
    }
    else
    {
      if (remains > -minchange) remains = -minchange;
      else if (remains < -maxchange) remains = -maxchange;
    }

    if (simulate)
    {
      // Simulation checks the would-be value against the bounds and writes nothing.
      int input = GetBase() + remains;
      if (input < GetMin() || input > GetMax()) return false;
    }
    else
    {
      // The new value starts from GetBase rather than the stored val, so computed props add to
      // their live value. Clamping may still absorb part of the step.
      val = GetBase() + remains;

      Clamp();

      if (remains != 0)
        if (!Game.game.saveGame.IsLoading())
          if (caravan.loaded)
            Console.Debug(String.Sign(remains) + " " + property.prop + " (" + val + ") " + (gchar != null ? " @" + gchar.GetName() : ""), 0);
    }

    if (property.prop == Prop.Supply)
      caravan.SetSupply(GetBase(), false, false);

    bool ok = true;

    if (property.computedBase)
    {
      int money = 1;

      switch (property.prop)
      {
        // Adding days runs camp days for the step, instead of only setting a counter.
        case Prop.Days: if (!simulate) camp.CampDays(remains); else { } break;
        case Prop.UnpaidDays: if (!simulate) camp.AddUnpaidDays(remains); else { } break;
        case Prop.BeastMammal: if (!simulate) caravan.SetBeastType(BeastType.Mammal); else { } break;
        case Prop.BeastReptile: if (!simulate) caravan.SetBeastType(BeastType.Reptile); else { } break;
        case Prop.BeastInsectoid: if (!simulate) caravan.SetBeastType(BeastType.Insectoid); else { } break;
        case Prop.Changer: money = 1; break;
        case Prop.Lyrg: money = 10; break;
        case Prop.Bross: money = 100; break;
        case Prop.Tests: break;

        default:
          break;
      }

      Prop prop = property.prop;
      if (prop == Prop.Changer || prop == Prop.Lyrg || prop == Prop.Bross)
      {
        int cash = caravan.GetProperty(Prop.Money);
        // Denominations convert the step into money. For example, adding 2 Bross adds 200 Money.
        // The result of Money.Add becomes this call's result.
        ok = caravan.FindProperty(Prop.Money).Add(money * remains, simulate);
        if (!simulate)
        {
          if (cash != caravan.GetProperty(Prop.Money))
            Game.game.sound.CoinSfx();
        }
      }
    }

    if (!simulate)
    {
      switch (property.prop)
      {
        // A change to any of the four status properties re-clamps all of them together through
        // Property.ClampStatusProperties.
        case Prop.Morale:
        case Prop.Nutrition:
        case Prop.Obedience:
        case Prop.Vigor:
          Property.ClampStatusProperties();
          break;
      }

      property.OnChange();
    }

    return ok;
  }

  public bool AddPercent(int percent, bool simulate = false)
    {
    // A zero percentage succeeds immediately without invalidating or notifying.
    if (percent == 0) return true;

    // The percentage is taken of the stored val, not the computed base. The step then goes through
    // Add, so change bounds and clamping still apply.
    return Add(Game.GetPercentOfValue(val, percent), simulate);
  }

  public bool IsMaxProperty()
  {
    return property.IsMaxProperty();
  }

  public Prop GetMaxProp()
  {
    // Returns the prop of the definition's max property, or Prop.None when there is none.
    if (property.max)
      return property.max.prop;

    return Prop.None;
  }

  public Property GetMaxProperty()
  {
    if (property.max)
      return property.max;

    return null;
  }

  public string GetName()
  {
    return property.GetName();
  }

  public string Format(string separator = " ")
  {
    // Joins the name and the effect-applied total, for example "Morale 5" with the default
    // separator.
    return GetName() + separator + Get();
  }

  /// <summary>
  /// Debug summary that omits parts at their defaults: min 0, max int.MaxValue and a zero mod. A
  /// base of 3 with a total of 5 gives "name val=5 base=3 mod=2". It can then list each enabled
  /// effect with its source.
  /// </summary>
  public string FormatFull(bool listEffects = true)
  {
    int min = GetMin();
    int max = GetMax();
    string v = Get() == GetBase() ? " " + Get() : " val=" + Get();
    string b = Get() == GetBase() ? "" : " base=" + GetBase();
    string mi = (min == 0) ? "" : " min=" + min;
    string ma = (max == int.MaxValue) ? "" : " max=" + max;
    string m = GetMod() == 0 ? "" : " mod=" + GetMod();

    string e = "";

    if (listEffects)
    {
      List<EffectSource> effectSources = GetEffectSources();
      foreach (EffectSource effectSource in effectSources)
      {
        Effect effect = effectSource.effect;
        if (effect.IsEnabled(gchar))

          if (effect.mod.type == ModType.Function || effect.mod.type == ModType.TargetValue)
            Debug.LogWarning("effect " + effect.GetID() + " type does not supported for property: " + GetName());
          else
            e += "\n" + String.FormatEffect(effect, effectSource.qty, Colorize.None) + " " + effectSource.source;
      }
    }

    return GetName() + (gchar != null ? " @" + gchar.GetName() : "") + v + b + m + mi + ma + e;
  }

  public string GetDescription()
  {
    return property.GetDescription();
  }

  public string GetSimpleDescription()
  {
    return property.GetSimpleDescription();
  }

  /// <summary>
  /// Rich-text tooltip. A header carries the title, an optional sprite icon, the total and a %
  /// suffix for percentage props. Test builds also show base and mod. Effect lines follow, one per
  /// source or grouped by source name.
  /// </summary>
  public string GetTooltip(int iconidx = 0, bool rightAlign = false, bool onlyEffects = false, bool summed = false)
  {
    int baseValue = GetBase();
    int val = Get();
    string t = "";

    if (!onlyEffects)
    {
      string ia = rightAlign ? "<indent=80%>" : "";
      string ib = rightAlign ? "</indent>" : "";

      string sa = iconidx > 0 ? "<sprite=\"icon_collector\" index=" + iconidx + ">" : "";

      t += "<b><size=" + VisualTweak.TooltipHeaderSize + "%>" + GetTitle() + " "
        + ia + sa + val
        + (property.IsPercentage() ? "%" : "")
        + ((Game.IsTest() && property.effectAccess) ? " <color=#f66>(" + baseValue + FormatMod() + ")</color>" : "")
        + ib + "</size></b>\n";
    }

    Dictionary<string, int> sources = null;
    Dictionary<string, ModValue> values = null;

    if (summed)
    {
      sources = new Dictionary<string, int>();
      values = new Dictionary<string, ModValue>();
    }

    List<EffectSource> effectSources = GetEffectSources();
    foreach (EffectSource effectSource in effectSources)
    {
      Effect effect = effectSource.effect;
      // Effects that are disabled for the owning character are left out of the tooltip entirely.
      if (effect.IsEnabled(gchar))

        if (effect.mod.type == ModType.Function || effect.mod.type == ModType.TargetValue)
          Debug.LogWarning("effect " + effect.GetID() + " type does not supported for property: " + GetName());

        else
        {
          if (summed)
          {
            // In summed mode, quantities with the same source name are added together. The mod of
            // the first effect seen for that name is used for the combined line.
            if (sources.ContainsKey(effectSource.source))
              sources[effectSource.source] += effectSource.qty;
            else
            {
              sources[effectSource.source] = effectSource.qty;
              values[effectSource.source] = effect.mod;
            }
          }
          else
            t += String.FormatEffect(effect, effectSource.qty, Colorize.Tooltip) + " " + effectSource.source + "\n";
        }
    }

    if (summed)
    {
      foreach (string src in sources.Keys)
        t += String.FormatModValue(values[src], sources[src], Colorize.Tooltip) + " " + src + "\n";
    }

    return t;
  }

  public string GetTitle(bool plural = false)
  {
    return property.GetTitle(plural);
  }

  public void Clamp()
  {
    // Keeps val within the current min and max. When a bound max exists, its effect-applied value
    // is computed here.
    val = Mathf.Clamp(val, GetMin(), GetMax());

    // When this instance is a max with a linked base, the base is re-clamped too, so lowering a
    // max pulls its base value down.
    if (IsMaxProperty() && baseprop != null)
      baseprop.Clamp();
  }

  private bool HasMax()
    {
    return (max != null);
  }
}
