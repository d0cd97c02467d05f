/*
 * Converts the outcome of a crew combat into loot factors and applies them to the enemy side's
 * loot. GetLootScenario reduces the outcome to a scenario number using who attacked, victory, and
 * any abort with its side and reason. GetLootFactorByCategory turns a scenario and a loot category
 * into a factor capped at 1, built from the enemy killed rate, a perk-based factor, the caravan's
 * chase property and scenario multipliers. GenerateExtraLoot adds scheduled crew, collects what
 * dead enemy characters carried, passes each category's factor to the enemy combat properties and
 * logs the result. All three read the wrapped CrewCombat's shared state, so abort, units and
 * victory must be settled before loot is generated.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrewCombatLoot
{
  /// <summary>
  /// The combat that every method reads: its abort, units, loot schedule and enemy properties. It
  /// is set only by the constructor.
  /// </summary>
  private CrewCombat cc;

  public CrewCombatLoot(CrewCombat crewCombat) => this.cc = crewCombat;

  /// <summary>
  /// Scenario codes are 1 for a defending player who won or whose enemy retreated or was destroyed,
  /// and 2 for a defending player who lost or whose enemy disengaged or was satisfied. Codes 3 to 5
  /// are for an attacking player: 3 for defeat or a player disengage, 4 for victory or an enemy
  /// flee, 5 for an enemy surrender or destruction. Any other combination returns 0.
  /// </summary>
  private int GetLootScenario()
  {
    if (this.cc.IsPlayerDefender())
    {
      if (this.cc.abort == null)
      {
        // With no abort, the result of IsVictory alone decides between scenarios 1 and 2.
        return this.cc.IsVictory() ? 1 : 2;
      }
      if (this.cc.abort.side == CrewSide.Enemy)
      {
        switch (this.cc.abort.reason)
        {
          case AbortReason.Retreat:
          case AbortReason.Destroyed:
            return 1;
          case AbortReason.Disengage:
          case AbortReason.Satisfied:
            return 2;
        }
      }
    }
    if (this.cc.IsPlayerAttacker())
    {
      if (this.cc.abort == null)
      {
        // An attacker's plain victory shares scenario 4 with an enemy flee. GetLootVariable then
        // adds its extra victory multiplier only when there is no abort.
        return this.cc.IsVictory() ? 4 : 3;
      }
      if (this.cc.abort.side == CrewSide.Player)
      {
        if (this.cc.abort.reason == AbortReason.Disengage)
          return 3;
      }
      else if (this.cc.abort.side == CrewSide.Enemy)
      {
        switch (this.cc.abort.reason)
        {
          case AbortReason.Surrender:
          case AbortReason.Destroyed:
            return 5;
          case AbortReason.Flee:
            return 4;
        }
      }
    }
    // GetLootFactorByCategory has no case for 0, so every category's factor stays 0 in this
    // scenario.
    return 0;
  }

  /// <summary>
  /// In the killed-rate example, with 6 of 8 enemies alive, GetCharactersAliveRate gives 0.75, so
  /// killedRate is 0.25. The scenario is computed twice, once for lootVariable and once for the
  /// switch. Categories with no case in the chosen scenario keep factor 0.
  /// </summary>
  private float GetLootFactorByCategory(LootCat cat)
  {
    float killedRate = 1f - this.cc.GetCombatProp(CrewSide.Enemy).GetCharactersAliveRate();
    float baseOnPerks = CrewCombatTweak.GetFactorBasedOnPerks();
    // These guarded copies are used only in scenario 2: when the enemy has this attribute, item,
    // money and extracted loot all drop to 0.
    float guardedKilledRate = this.cc.HasEnemyAttribute("recfM5a1jsyqiVZgR") ? 0.0f : killedRate;
    float guardedPerkFactor = this.cc.HasEnemyAttribute("recfM5a1jsyqiVZgR") ? 0.0f : baseOnPerks;
    // Only scenario 4 uses lootVariable. GetLootVariable returns 1 for every other scenario.
    float lootVariable = CrewCombatTweak.GetLootVariable(cat, this.cc.abort, this.GetLootScenario(), this.cc.IsVictory());
    float factor = 0.0f;
    switch (this.GetLootScenario())
    {
      case 1:
        switch (cat)
        {
          case LootCat.Item:
            factor = killedRate;
            break;
          case LootCat.Money:
            factor = killedRate;
            break;
          case LootCat.Extracted:
            factor = baseOnPerks;
            break;
          case LootCat.ReclaimedMount:
            // With HuntingBase 0, baseOnPerks is 25/100*2 = 0.5. With Chase 20, this gives 0.5 +
            // 0.5 + 0.2 = 1.2, which the final Mathf.Min cuts to 1.
            factor = 0.5f + baseOnPerks + (float) ((double) Game.game.caravan.GetProperty(Prop.Chase) / 100.0);
            break;
        }
        break;
      case 2:
        switch (cat)
        {
          case LootCat.Item:
            factor = guardedKilledRate;
            break;
          case LootCat.Money:
            factor = guardedKilledRate;
            break;
          case LootCat.Extracted:
            factor = guardedPerkFactor;
            break;
          case LootCat.ReclaimedMount:
            // The same formula as scenario 1, except a second enemy attribute removes the flat 0.5
            // base.
            factor = (this.cc.HasEnemyAttribute("recpjS1O15WGBP6gI") ? 0.0f : 0.5f) + baseOnPerks + (float) ((double) Game.game.caravan.GetProperty(Prop.Chase) / 100.0);
            break;
        }
        break;
      case 3:
        // Scenario 3 yields only reclaimed mounts; every other category gets 0.
        factor = cat == LootCat.ReclaimedMount ? (this.cc.HasEnemyAttribute("recpjS1O15WGBP6gI") ? 0.0f : 0.5f) + baseOnPerks + (float) ((double) Game.game.caravan.GetProperty(Prop.Chase) / 100.0) : 0.0f;
        break;
      case 4:
        switch (cat)
        {
          case LootCat.Goods:
          case LootCat.Item:
          case LootCat.Mount:
          case LootCat.Beast:
          case LootCat.Slave:
          case LootCat.Money:
            // In the killed-rate example, killedRate 0.4 for Goods after a plain victory (variable
            // 2 × 1.5 = 3) gives 1.2, which is capped to 1.
            factor = killedRate * lootVariable;
            break;
          case LootCat.Extracted:
            factor = baseOnPerks;
            break;
          case LootCat.ReclaimedMount:
            factor = 1f;
            break;
        }
        break;
      case 5:
        switch (cat)
        {
          case LootCat.Goods:
          case LootCat.Item:
          case LootCat.Mount:
          case LootCat.Beast:
          case LootCat.Slave:
          case LootCat.Money:
            factor = 1f;
            break;
          case LootCat.Extracted:
            factor = baseOnPerks;
            break;
          case LootCat.ReclaimedMount:
            factor = 0.5f + baseOnPerks + (float) ((double) Game.game.caravan.GetProperty(Prop.Chase) / 100.0);
            break;
        }
        break;
    }
    // Mathf.Min only caps the factor at 1; it sets no lower bound.
    return Mathf.Min(1f, factor);
  }

  /// <summary>
  /// The scheduled crew from lootSchedule is added to the caravan first. Then the ccLoot containers
  /// of dead enemy characters are merged into one goods list and one item list; the Add helpers
  /// combine repeats of the same entry. The Extracted factor is doubled after its cap, so extracted
  /// loot can use up to 2, e.g. perk factor 0.5 becomes 1.0.
  /// </summary>
  public void GenerateExtraLoot()
  {
    foreach (PropQty propQty in this.cc.lootSchedule)
      Game.game.caravan.AddCrew(propQty.prop, propQty.qty, false, false, 0, 0, false);
    List<GoodsQty> goodsList = new List<GoodsQty>();
    List<ItemQty> itemList = new List<ItemQty>();
    foreach (CrewCombatUnit unit in this.cc.units)
    {
      if (unit.side == CrewSide.Enemy && unit.IsDead() && unit.IsCharacter())
      {
        foreach (Container container in unit.gchar.character.ccLoot)
        {
          if (container.IsGoods())
            GoodsQty.Add(ref goodsList, container);
          else if (container.IsItem())
            ItemQty.Add(ref itemList, container);
        }
      }
    }
    // Debug trace of the attacker, the scenario, and either the abort side and reason or victory
    // or defeat.
    Console.Debug("Attacker is " + (this.cc.IsPlayerAttacker() ? " Player" : "Enemy") + " with LootScenario: " + this.GetLootScenario().ToString() + (this.cc.abort != null ? " Abort on " + this.cc.abort.side.ToString() + " side. Reason: " + this.cc.abort.reason.ToString() : (this.cc.IsVictory() ? " Victory" : " Defeat")), 0);
    this.cc.enemyProp.UpdateExtractedLoot(goodsList, this.GetLootFactorByCategory(LootCat.Extracted) * 2f);
    this.cc.enemyProp.UpdateExtractedLoot(itemList, this.GetLootFactorByCategory(LootCat.Extracted) * 2f);
    this.cc.enemyProp.UpdateGoodsLoot(this.GetLootFactorByCategory(LootCat.Goods));
    this.cc.enemyProp.UpdateItemLoot(this.GetLootFactorByCategory(LootCat.Item));
    this.cc.enemyProp.UpdateMountLoot(this.GetLootFactorByCategory(LootCat.Mount));
    this.cc.enemyProp.UpdateReclaimedMountLoot(this.GetLootFactorByCategory(LootCat.ReclaimedMount));
    this.cc.enemyProp.UpdateBeastLoot(this.GetLootFactorByCategory(LootCat.Beast));
    this.cc.enemyProp.UpdateSlaveLoot(this.GetLootFactorByCategory(LootCat.Slave));
    this.cc.enemyProp.UpdateMoneyLoot(this.GetLootFactorByCategory(LootCat.Money));
    // Everything from here only logs the loot that the Update calls above produced.
    Console.Debug("LOOT *********");
    if (this.cc.enemyProp.goodsExtraLoot.Count > 0)
    {
      Console.Debug("Extracted goods:");
      Console.Debug(GoodsQty.GetContent(ref this.cc.enemyProp.goodsExtraLoot));
    }
    if (this.cc.enemyProp.itemExtraLoot.Count > 0)
    {
      Console.Debug("Extracted items:");
      Console.Debug(ItemQty.GetContent(ref this.cc.enemyProp.itemExtraLoot));
    }
    if (this.cc.enemyProp.goodsLoot.Count > 0)
    {
      Console.Debug("Goods loot:");
      Console.Debug(GoodsQty.GetContent(ref this.cc.enemyProp.goodsLoot));
    }
    if (this.cc.enemyProp.itemLoot.Count > 0)
    {
      Console.Debug("Item loot:");
      Console.Debug(ItemQty.GetContent(ref this.cc.enemyProp.itemLoot));
    }
    Console.Debug("Mount Loot: " + this.cc.enemyProp.mountLoot.ToString());
    Console.Debug("Reclaimable Mount Loot: " + this.cc.enemyProp.reclaimedMountLoot.ToString());
    Console.Debug("Beast Loot: " + this.cc.enemyProp.beastLoot.ToString());
    Console.Debug("Slave Loot: " + this.cc.enemyProp.slaveLoot.ToString());
    Console.Debug("Money Loot: " + this.cc.enemyProp.moneyLoot.ToString());
  }
}
