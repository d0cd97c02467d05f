/*
 * Holds static tuning values and formulas for task generation and rewards. The flags turn task
 * kinds and debug logging on or off. The numeric fields set limits, cooldowns and bonuses. Each
 * expire-days function hands out a randomFactor through an out parameter, and the matching
 * commission function takes it as input and inverts it, so a smaller factor means fewer days and
 * higher pay. Other helpers turn delivery timing into days and pay factors, pick a strength icon
 * and color from the caravan's fighting crew, and check the leader for deputy perks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskTweak
{
	public static bool MercenaryTaskTesting = false;

	public static bool TradeTasks = true;

	public static bool TradeTaskTesting = false;

	public static bool MercenaryTasks = true;

	public static bool ExplorationTasks = false;

	public static int MaxFactTasksPerSettlement = 5;

	public static int MaximumLevel = 5;

	public static int MaxDifferentKindOfGoods = 3;

	public static float PenaltyMultiplier = 1.5f;

	public static float RepuRecoveryRate = 0.8f;

	public static int RegenerateTaskAfterDays = 30;

	public static int MinimumTasksOnSettlement = 3;

	public static int MaximumTasksOnSettlement = 6;

	public static int CommonCoolDownDays = 30;

	public static int RareCoolDownDays = 90;

	public static int VeryRareCoolDownDays = 180;

	public static int DeputyRoleBonus = 3;

	public static float CallingTaskCommissionBonus = 0.2f;

	public static List<TaskCard> GetTaskCardList()
	{
		List<TaskCard> list = new List<TaskCard>();
		list.Add(TaskCard.CargoSlots);
		list.Add(TaskCard.Time);
		list.Add(TaskCard.Risk);
		list.Add(TaskCard.CargoMissing);
		list.Add(TaskCard.LateDelivery);
		list.Add(TaskCard.Penalty);
		list.Add(TaskCard.DefendTime);
		list.Add(TaskCard.Encounter);
		list.Add(TaskCard.Strength);
		list.Add(TaskCard.EnemyType);
		list.Add(TaskCard.Opponent);
		list.Add(TaskCard.DefendTime);
		list.Add(TaskCard.Passengers);
		list.Add(TaskCard.Fighters);
		list.Add(TaskCard.Consumption);
		list.Add(TaskCard.Workforce);
		list.Add(TaskCard.WorkforceNeed);
		return list;
	}

	public static int GetFactionBottomIconIndex(TaskInstance taskInstance, out string color, bool tooltip = false)
	{
		// Passenger, trade and exploration tasks get fixed icons and keep the black color. Other
		// tasks compare CS+DEF against the task's inclusive range: below it gives 53 (red), inside
		// it gives 54 (orange), above it gives 55 (green). The tooltip flag picks which palette
		// the color comes from.
		color = VisualTweak.Black;
		if (taskInstance.IsPassengerTask())
		{
			return 0;
		}
		if (taskInstance.IsTradeTask())
		{
			return 56;
		}
		if (taskInstance.IsExplorationTask())
		{
			return 58;
		}
		if (taskInstance == null || null == taskInstance.csDefRange)
		{
			return 0;
		}
		int rangeMin;
		int rangeMax;
		taskInstance.csDefRange.GetIntRange(out rangeMin, out rangeMax);
		int property = Game.game.caravan.GetProperty(Prop.CSplusDEFFightingCrew, true);
		if (property < rangeMin)
		{
			color = (tooltip ? VisualTweak.Red : Tooltip.red);
			return 53;
		}
		if (property >= rangeMin && property <= rangeMax)
		{
			color = (tooltip ? VisualTweak.Orange : Tooltip.orange);
			return 54;
		}
		color = (tooltip ? VisualTweak.Green : Tooltip.green);
		return 55;
	}

	public static int GetDeliverDays(DeliverTime deliverTime, int expireDays)
	{
		// Mathf.RoundToInt rounds halves to the even integer. With expireDays 7, Fast gives 4,
		// Ontime 7, Late 10 and Failed 11, which is always one day past Late.
		int result = 0;
		switch (deliverTime)
		{
		case DeliverTime.Fast:
			result = Mathf.RoundToInt((float)expireDays / 2f);
			break;
		case DeliverTime.Ontime:
			result = expireDays;
			break;
		case DeliverTime.Late:
			result = Mathf.RoundToInt((float)expireDays * 1.5f);
			break;
		case DeliverTime.Failed:
			result = Mathf.RoundToInt((float)expireDays * 1.5f) + 1;
			break;
		}
		return result;
	}

	public static float GetDeliverDateFactor(DeliverTime deliverTime)
	{
		// Fast doubles the reward, Ontime keeps it, and Late and Failed give nothing; any other
		// value gives 1.
		float result = 1f;
		switch (deliverTime)
		{
		case DeliverTime.Fast:
			result = 2f;
			break;
		case DeliverTime.Ontime:
			result = 1f;
			break;
		case DeliverTime.Late:
			result = 0f;
			break;
		case DeliverTime.Failed:
			result = 0f;
			break;
		}
		return result;
	}

	public static int MaxActiveTasksForFaction(Faction faction)
	{
		// A faction with tier 0 or less still allows one active task.
		return Mathf.Max(faction.GetTier(), 1);
	}

	public static bool HasTaskRelatedDeputy()
	{
		// True if the leader has any of the three deputy role perks above level 0.
		return Game.game.leader.GetPerkLevel(Role.ToPerk(RoleType.SuperCargo), false, false, false, true, true, false) > 0 || Game.game.leader.GetPerkLevel(Role.ToPerk(RoleType.MarauderPrime), false, false, false, true, true, false) > 0 || Game.game.leader.GetPerkLevel(Role.ToPerk(RoleType.TreasureHunter), false, false, false, true, true, false) > 0;
	}

	public static int GetMercenaryTaskExpireDays(int taskLevel, int distance, float encounterAVG, out float randomFactor)
	{
		// The random part is drawn from 0 to taskLevel+2 and divided by 5. For level 3 the factor
		// falls between 1.5 and 2.5, so higher levels can give tighter deadlines.
		randomFactor = 2.5f - Game.GetFloatRandom(0f, (float)(taskLevel + 2)) / 5f;
		// Each unit of encounter average adds 5 days on top of the distance-based travel time.
		int expireDays = Mathf.RoundToInt(2f * Mathf.Pow((float)distance + 2f, 1.02f) * randomFactor / (float)MarketTweak.MovementPointPerDays + encounterAVG * 5f);
		if (Game.build.IsDebug() && TaskTweak.MercenaryTaskTesting)
		{
			Debug.Log("expireDays=" + expireDays + " randomFactor=" + randomFactor + " distance=" + distance + "  Mathf.Pow((float)distance+2f, 1.02f) / MarketTweak.MovementPointPerDays=" + (Mathf.Pow((float)distance + 2f, 1.02f) / (float)MarketTweak.MovementPointPerDays) + " encounterAVG*5=" + (encounterAVG * 5f));
		}
		return expireDays;
	}

	public static int GetMercenaryTaskCommission(Faction faction, int taskLevel, float encounterAVG, int distance, int csDef, float randomFactor, bool contraband, int passengerCost = 0)
	{
		faction.GetTier();
		Game.game.calendar.GetDayCount(0, 0);
		// Easy mode raises the base level, and a learning curve factor below 1 scales (baseLevel −
		// taskLevel) by up to 2x.
		float baseLevel = Game.IsEasyMode() ? 45f : 20f;
		float learningCurveFactor = GeneralSettings.GetLearningCurveFactor(1f, false);
		// This inverts the expiry factor: 1.5 becomes 0.95–1.15 and 2.5 becomes 0.85–1.05, so
		// tighter deadlines pay more.
		randomFactor = (12f - randomFactor + Game.GetFloatRandom(-1f, 1f)) / 10f;
		// Normal mode, level 3, learning factor 1 or above: (70 + 17) / 20 = 4.35.
		float profitMultiplier = (70f + (baseLevel - (float)taskLevel) * ((learningCurveFactor < 1f) ? (1f + Mathf.Clamp(learningCurveFactor, 0f, 1f)) : 1f)) / 20f;
		profitMultiplier *= (contraband || faction.IsAbolitionists()) ? 1.15f : 1f;
		profitMultiplier *= GeneralSettings.GetTaskCommissionBonusFactor(TaskType.Mercenary, learningCurveFactor);
		// The level term is 10.5 − (level+2) above level 1, so level 1 gives 9.5 and level 2 gives
		// 6.5. Passenger cost × 1.2 is added before the total is rounded to the nearest 100.
		int payment = Mathf.RoundToInt((profitMultiplier * randomFactor * (10.5f - ((taskLevel > 1) ? ((float)(taskLevel + 2)) : ((float)taskLevel))) * (Mathf.Pow((float)csDef, 0.7f) * (0.7f + encounterAVG / 7f)) * (Mathf.Pow(((float)distance - 5f) * 0.8f, 1.01f) / (float)MarketTweak.MovementPointPerDays) + (float)passengerCost * 1.2f) / 100f) * 100;
		// In test builds, a warning is logged when the payment exceeds (level+1) × 3500, for
		// example 10500 at level 2.
		if (Game.IsTest() && (payment > (taskLevel + 1) * 3500 || (Game.build.IsDebug() && TaskTweak.MercenaryTaskTesting)))
		{
			Debug.LogWarning("payment=" + payment + " for " + faction.GetName(false) + " profitMultiplier=" + profitMultiplier + " randomFactor=" + randomFactor + " csDef=" + csDef + " encounterAVG=" + encounterAVG + " (Mathf.Pow(csDef,0.7f) * (0.7f+encounterAVG/7f)=" + (Mathf.Pow((float)csDef, 0.7f) * (0.7f + encounterAVG / 7f)) + " distance=" + distance + "\nMathf.Pow((float)distance*0.8f, 1.01f) / MarketTweak.MovementPointPerDays=" + (Mathf.Pow((float)distance * 0.8f, 1.01f) / (float)MarketTweak.MovementPointPerDays) + "  passengerCost*1.2=" + ((float)passengerCost * 1.2f));
		}
		return payment;
	}

	public static int GetTradeTaskExpireDays(int taskLevel, int distance, out float randomFactor)
	{
		randomFactor = 2.5f - Game.GetFloatRandom(0f, (float)(taskLevel + 2)) / 5f;
		// Days grow a little faster than linearly with (distance − 2), scaled by the random factor
		// and divided by movement points per day.
		return Mathf.RoundToInt(Mathf.Pow((float)distance - 2f, 1.05f) * randomFactor / (float)MarketTweak.MovementPointPerDays);
	}

	public static int GetTradeTaskCommission(Faction faction, int taskLevel, int numberOfStacks, int distance, int shipmentWorth, float randomFactor, bool contraband)
	{
		faction.GetTier();
		Game.game.calendar.GetDayCount(0, 0);
		float baseLevel = Game.IsEasyMode() ? 15f : 8f;
		float learningCurveFactor = GeneralSettings.GetLearningCurveFactor(1f, false);
		// Contraband's 1.3 takes precedence over the Abolitionists' 1.1, and the two never stack;
		// the mercenary formula applies one shared 1.15.
		float profitMultiplier = (55f + (baseLevel - (float)taskLevel) * ((learningCurveFactor < 1f) ? (1f + Mathf.Clamp(learningCurveFactor, 0f, 1f)) : 1f)) * (contraband ? 1.3f : (faction.IsAbolitionists() ? 1.1f : 1f)) * GeneralSettings.GetTaskCommissionBonusFactor(TaskType.Trade, learningCurveFactor);
		randomFactor = (12f - randomFactor + Game.GetFloatRandom(-1f, 1f)) / 10f;
		// One stack counts as 1.3, and two stacks count as 2.82^0.85 ≈ 2.41. Shipment worth barely
		// matters, since 10000^0.019 ≈ 1.19. The result is rounded to the nearest 10.
		return Mathf.RoundToInt(profitMultiplier * randomFactor * Mathf.Pow((float)shipmentWorth, 0.019f) * (((numberOfStacks == 1) ? 1.3f : Mathf.Pow((float)numberOfStacks + 0.82f, 0.85f)) * Mathf.Pow((float)distance - 2f, 1.02f) / (float)MarketTweak.MovementPointPerDays) / 10f) * 10;
	}
}
