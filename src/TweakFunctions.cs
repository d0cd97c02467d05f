/*
 * Static game-rule helpers for the caravan: value clamps and an unpaid penalty, yes/no condition
 * checks that read Game.game state (crew, beasts, journals, equipment, combat), camp guard and
 * cost formulas, reputation and loyalty tier lookups, and camp actions on slaves and beasts. The
 * class holds no fields, so every result is computed from Game.game, Faction, Node and similar
 * lookups at call time. Guard checks chain GetGeneralDefenceRate into GetGuardCrewForRate, which
 * turns a percentage into a guard headcount. LiberateSlaves, DisciplineSlaves and Butcher each
 * call their matching Get... calculator before changing caravan properties, so each calculator
 * sees the usage counters as they were before the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vagrus.Data;
using UnityEngine;

public class TweakFunctions
{
	// General Tweak Functions
	public static void Min (ref int input, int value)
	{
		// Raises input to at least value, so with input 3 and value 5 input becomes 5.
		if (input < value) input = value;
	}

	public static void Max (ref int input, int value)
	{
		// Lowers input to at most value, so it acts as a ceiling.
		if (input > value) input = value;
	}

	public static void Unpaid (ref int input, int UnpaidDays) {
		// Vagrus resolves it with a char, but we'll do a formula
		// Let's calculate unpaid penalty. After 10 days -- we get losses
		input -= (int)Mathf.Pow (1.111f, UnpaidDays) - 1;
	}

	// Status Methods
	public static void TestMethod1 (bool added, Property status)
	{
		if (status == null) return;
		if (Game.build.IsDebug()) Debug.Log ("TestMethod1 added=" + added.ToString() + " status=" + status.GetName());
	}

	public static void TestMethod2 (bool added, Property status)
	{
		if (status == null) return;
		if (Game.build.IsDebug()) Debug.Log ("TestMethod1 added=" + added.ToString() + " status=" + status.GetName());
	}

	public static void RandomProp (Prop prop, int chance, int qty = 1, string statusText = "due to a status") {
		// Test games add 50 points before clamping, and the clamp to 1..100 keeps any roll
		// possible.
		chance = Mathf.Clamp (chance + (Game.IsTest() ? 50 : 0), 1, 100);

		bool valued = Game.Test (chance);
		if (valued) {
			Game.game.caravan.AddProperty (prop, qty);

			var logString = TextTemplate.GetText (TextTemplateType.GameLog, "RandomProp");
			string qtycolor = VisualTweak.Black;
			// A qty of 0 takes the else branch and shows red, like a negative amount.
			if (qty > 0) qtycolor = VisualTweak.VagrusGreen;
			else qtycolor = VisualTweak.VagrusRed;
			logString = logString.Replace ("%quantity%", "<color=" + qtycolor + ">" + qty.ToString () + "</color>");
			logString = logString.Replace ("%property%", prop.ToString());
			logString = logString.Replace ("%statustext%", statusText); 
			GameLogUI.Add (GameLogType.People, logString, "crew");
		}

		// The debug line is written whether or not the roll succeeded.
		if (Game.build.IsDebug()) Debug.Log ("Property added=" + prop.ToString() + " istest (+50% chance)=" + Game.IsTest().ToString() + " chance=" + chance.ToString () + qty.Sign(true) + " " + prop.ToString() + " added=" + valued.ToString()); 
	}

	public static bool NoSlaves()
	{
		// Returns true when the caravan holds at least one slave.
		return Game.game.caravan.GetProperty (Prop.Slave, true) > 0;
	}

    public static bool GorGoroRecruitment()
	{
        // Recruitment is offered only if the character is absent, none of the three journals is
        // available, and no global event variable marks the recruit as done.
        if (Game.game.caravan.HasCharacter(Character.FindByUID("rec7Bqsvv8jVYpUHN"))) return false; //GOR BIG PIT
        var journal = AirTableItem<Journal>.FindByUID("ytR3NaUR3FBKPMzU"); //BIG PIT
        if (journal && journal.IsAvailable()) return false;
        journal = AirTableItem<Journal>.FindByUID("R8k3Ncg1vSnK2JtZ"); //INFERRED PIT
        if (journal && journal.IsAvailable()) return false;
        journal = AirTableItem<Journal>.FindByUID("q963NdAJxRq9Db4n"); //GRALFAG
        if (journal && journal.IsAvailable()) return false;
        foreach (EventVar ev in GameEvent.globalVars)
            if (ev.prop == "GorGoroRecruit" && ev.val == "1") return false;
		return true;
	}

    public static bool CriftaaRecruitment()
    {
        if (Game.game.caravan.HasCharacter(Character.FindByUID("rec2ot5Asw7c0Wjo1"))) return false; //CRISTAA BADGER
        var journal = AirTableItem<Journal>.FindByUID("");
        if (journal && journal.IsAvailable()) return false;
        return true;
    }

    public static bool GarrikRecruitment()
	{
        // The character is found by name, not by UID as in the other recruitment checks.
        if (Game.game.caravan.HasCharacter(Character.FindByName("Garrik"))) return false; //Garrik
        var journal = AirTableItem<Journal>.FindByUID("otb3NaUKqFBKPMzT"); //A NEW RECRUE
        if (journal && journal.IsAvailable()) return false;
        foreach (EventVar ev in GameEvent.globalVars)
            if (ev.prop == "GarrikRecruited" && ev.val == "1") return false;
        return true;
    }

    public static bool Caepasius()
	{
        var journal = AirTableItem<Journal>.FindByUID("7X53MLGgeaqf2WG6"); //A SLIM CHANCE
        if (journal && journal.IsAvailable()) return false;
        journal = AirTableItem<Journal>.FindByUID("fiL3MLKN9aqf2B9M"); //ON GUARD
        if (journal && journal.IsAvailable()) return false;
        return true;
    }

	// Just say "DONT COMBINE WHEELS"
    public static bool SingleWheelEquipment() => SingleEquipment (new string[] {"recjkSRY3ZkxkMvJG", "recquAu9SMfdFuTtU"}); //modern coach wheel, perfect coach wheel
	// Just say "DONT COMBINE GLASSES"
    public static bool SingleGlassEquipment() => SingleEquipment (new string[] {"recKfnQ2pQxDNUJks", "recpTIjv7hdZq4yTF"}); //spectacles, spectroglass

	/// <summary>
	/// Returns false only when every listed item is mounted; with one of two wheels mounted, 1 &lt;
	/// 2 gives true, and an empty list gives 0 &lt; 0, which is false.
	/// </summary>
	public static bool SingleEquipment (params string[] uids) {
		int alreadyMounted = 0;
		foreach (string uid in uids)
        {
			Equipment equipment = Equipment.FindByUID (uid);
			if (Game.game.caravan.equipmentHolder.IsMounted(equipment)) alreadyMounted ++;
        }
		return (alreadyMounted < uids.Length);
	}

    public static bool MoreCrewThanMounts()
    {
        var mount = Game.game.caravan.GetProperty(Prop.Mount, true);
        // One is added to the crew, companion and passenger count before comparing it with mounts.
        var crew = Game.game.caravan.GetProperty(Prop.CrewCompanionPassenger, true) + 1;
        if (crew > 0) return mount < crew;
        return false;
    }

    public static bool BeastTypeMatch(BeastType beastType) => Game.game.caravan.GetBeastType() == beastType;

    public static bool DuringCamping() {
		// Settlement camps are excluded, so this is true only for a camp opened outside a
		// settlement.
		if (Game.game.caravan.IsOpenCampUI()) return !Game.game.camp.IsSettlementCamp ();
		return false;
	}

	/// <summary>
	/// Tries the strictest defence level first: meeting level 3 returns 0, level 2 returns 1, level
	/// 1 returns 2, none returns 3. With 20 non-guard companions the needs are 9, 6 and 4 guards,
	/// so 5 guards gives 2.
	/// </summary>
	public static int GetUnDefendedLevel( bool vigorBoost = false ) {
		int guardCrewCount = Game.game.caravan.GetProperty (Prop.CrewGuard, true);
		for (int i = 3; i > 0; i--) {
			if (guardCrewCount >= TweakFunctions.GetGuardCrewForRate (TweakFunctions.GetGeneralDefenceRate (i, false)))
				return 3 - i;
		}
		return 3;
	}
	public static bool UnDefendedCheck1() => TweakFunctions.GetUnDefendedLevel (false) == 1;
	public static bool UnDefendedCheck2() => TweakFunctions.GetUnDefendedLevel (false) == 2;
	public static bool UnDefendedCheck3() => TweakFunctions.GetUnDefendedLevel (false) == 3;

	public static bool UndeadCheck()
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			// Both undead checks test the same enemy attribute UID; with no combat running they
			// return false.
			if (combat.HasEnemyAttribute("recJkbi93ymTdNY48")) return true;
		}
		return false;
	}

	public static bool AgainstUndead()
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			if (combat.HasEnemyAttribute("recJkbi93ymTdNY48")) return true;
		}
		return false;
	}

	public static bool AgainstBeasts()
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			if (combat.HasEnemyAttribute("recnAcHsmQshE5uCC")) return true;

		}
		return false;
	}

	public static bool CCFirstRound()
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			// Only round 1 counts, and only for a fight or a flee fight.
			if (combat.GetRound() != 1) return false;
			if (combat.IsFight() || combat.IsFleeFight())
			{
				return true;
			}
		}
		return false;
	}

	public static bool HasCommand()
	{
		// The second argument 1 is passed to HasPerk with the perk from Perk.GetCommand.
		if (Game.game.leader.HasPerk(Perk.GetCommand(), 1))
		{
		return true;
		}
		return false;
	}
	
	public static bool NotFleeing(CrewSide side)
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			// True when the side has no attribute from select group 4; with no combat the result
			// is false.
			if (combat.HasAttributeFromSelectGroup(4, side) == false) return true;
		}
		return false;
	}
	
	public static bool SlaverOrPoacher(CrewSide side)
	{
		var combat = Game.game.crewCombat;
		if (combat != null)
		{
			// The unbraced nested ifs bind each attribute test to its own side only.
			if (side == CrewSide.Player)
			if (combat.HasPlayerAttribute ("recyXqWtN2agsAZbC") || combat.HasPlayerAttribute ("recpjS1O15WGBP6gI")) return true; //slaver //poacher
			if (side == CrewSide.Enemy)
			if (combat.HasEnemyAttribute ("recyXqWtN2agsAZbC") || combat.HasEnemyAttribute ("recpjS1O15WGBP6gI")) return true; //slaver //poacher
		}
		return false;
	}

	public static bool UnderStaffedCheck1()
	{
		float current = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforce, true);
		float req = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforceNeed, true);
		// Float division, so a zero workforce need gives Infinity or NaN instead of throwing.
		float part = current/req;
		MinMax range = new MinMax (0.5f, 1f);
		if (Game.IsEasyMode())
			range = new MinMax (0.35f, 1f);
		// Each band defers to the next, lower band, so only one of the three checks is true for a
		// given ratio. Outside easy mode a ratio of 0.3 fails check 1, passes check 2, and check 3
		// (0.3 < 0.12) is false, so check 2 is the one that holds.
		if (range.TestRangeFloat(part, false))
		return (!UnderStaffedCheck2());
		return false;
	}

	public static bool UnderStaffedCheck2()
	{
		float current = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforce, true);
		float req = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforceNeed, true);
		float part = current/req;
		MinMax range = new MinMax (0.12f, 0.5f);
		if (Game.IsEasyMode())
			range = new MinMax (0.05f, 0.35f);
		if (range.TestRangeFloat(part, true))
			return (!UnderStaffedCheck3());
		return false;
	}

	public static bool UnderStaffedCheck3()
	{
		float current = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforce, true);
		float req = (float)Game.game.caravan.GetProperty(Prop.TotalWorkforceNeed, true);
		float part = current/req;
		float threshold = 0.12f;
		if (Game.IsEasyMode())
			threshold = 0.05f;
		// Lowest band: below 12% of the needed workforce, or 5% in easy mode.
		return (part < threshold);
	}

	public static bool HasAtLeastOneBeastCheck()
	{
		int beasts = Game.game.caravan.GetProperty(Prop.Beast, true);
		// The five beast checks differ only in the minimum count they require.
		return beasts >= 1;
	}

	public static bool HasAtLeastTwoBeastCheck()
	{
		int beasts = Game.game.caravan.GetProperty(Prop.Beast, true);
		return beasts >= 2;
	}

	public static bool HasAtLeastThreeBeastCheck()
	{
		int beasts = Game.game.caravan.GetProperty(Prop.Beast, true);
		return beasts >= 3;
	}

	public static bool HasAtLeastFourBeastCheck()
	{
		int beasts = Game.game.caravan.GetProperty(Prop.Beast, true);
		return beasts >= 4;
	}

	public static bool HasAtLeastFiveBeastCheck()
	{
		int beasts = Game.game.caravan.GetProperty(Prop.Beast, true);
		return beasts >= 5;
	}

	/// <summary>
	/// Always returns false.
	/// </summary>
	public static bool CasualtyCalculation() => false;

	//These conditions let players use each camping
	public static bool IsRestAllDay (int RemainMove, int RemainMarch) =>
		RemainMove > 50;

	/// <summary>
	/// Each camping option is gated on one value only; the other parameter is not read.
	/// </summary>
	public static bool IsEarlyCamp (int RemainMove, int RemainMarch) =>
		RemainMove >= 30;

	public static bool IsUsedUp (int RemainMove, int RemainMarch) =>
		RemainMarch < 95;

	public static bool IsLightForcedMarch (int RemainMove, int RemainMarch) =>
		RemainMarch < 70;

	public static bool IsHeavyForcedMarch (int RemainMove, int RemainMarch) =>
		RemainMarch <= 35;

	/// <summary>
	/// A boosted request uses the rate of the level below, e.g. level 3 with boost gives 30. Levels
	/// outside 1..3 give 0, and easy mode then takes 15 off, so such a level yields -15.
	/// </summary>
	public static int GetGeneralDefenceRate( int defenseLevel, bool vigorBoost = false ) {
		// boost의 경우 한단계 낮은 것에 해당 - boost는 1부터 시작.
		if( vigorBoost ) defenseLevel--;

		int rate = 0;
		switch( defenseLevel ) {
			case 1: rate = 20; break;
			case 2: rate = 30; break;
			case 3: rate = 45; break;
		}
		if (Game.IsEasyMode())
			rate = rate - 15;
		return rate;
	}

	public static int GetGeneralCampRequiredGuardRate( int defencemode, bool vigorBoost = false ) {
		switch( defencemode ) {
			// Mode 1 needs no guards, so GetGuardCrewForRate(0) returns 0 and the check passes.
			case 1: return 0;
			case 2: case 3: return GetGeneralDefenceRate( defencemode, vigorBoost );
		}
		return 0;
	}

	public static bool IsGeneralCampEnabled( int defencemode, bool vigorBoost = false ) {
		int guardRate = Game.game.caravan.GetProperty( Prop.CrewGuard, true );
		// The boost applies only when requested and vigor is strictly above the camp vigor cost.
		bool costEnough = vigorBoost && Game.game.caravan.GetProperty( Prop.Vigor, true ) > GeneralSettings.GeneralCampVigorCost;
		return guardRate >= GetGuardCrewForRate( GetGeneralCampRequiredGuardRate( defencemode, costEnough ) );
	}

	// 현재 경호원 비율에 따른 필요 경호원 수.
	public static int GetGuardCrewForRate( int ratePercent ) {
		// Guards are subtracted from the companion count, so the rate applies to the people being
		// guarded. With 20 others and 30%, ceil(6.0) gives 6.
		float rate = ratePercent / 100f;
		int companionCount = Game.game.caravan.GetProperty( Prop.CrewCompanionPassenger, true ) - Game.game.caravan.GetProperty( Prop.CrewGuard, true );
		return Mathf.CeilToInt( rate * companionCount );
	}

	// 현재 비율과 경호원 수에 따른 요구 경호원 비율.
	public static int GetGuardCrewRequiredRate( int _ratePercent ) {
		float rate = _ratePercent / 100f;
		int companionCount = Game.game.caravan.GetProperty( Prop.CrewCompanionPassenger, true ) - Game.game.caravan.GetProperty( Prop.CrewGuard, true );
		// The 1.1 power makes the required rate grow with party size: 30% of 20 is 6, 6^1.1 ≈
		// 7.18, and 7.18 / 20 * 100 ≈ 35.9 rounds up to 36.
		return Mathf.CeilToInt( Mathf.Pow( rate * companionCount, 1.1f ) / companionCount * 100 );
	}

	// 정착지 캠핑의 경우 음식의 0%~300%를 소비합니다.
	public static int SettlementCampCost( int consumption, int defenceIndex ) {
		switch( defenceIndex ) {
			// The casts truncate; any index other than 1..3 costs nothing.
			case 1: return (int)( 0.0f * consumption );
			case 2: return (int)( 2.0f * consumption );
			case 3: return (int)( 3.0f * consumption );
		}
		return 0;
	}

	// 일반 캠핑의 경우 경계상태에 따른 캠핑비용은 사라집니다.
	public static int GeneralCampCost( int consumption, int defenceIndex ) {
		// Returns 0 for every input.
		return 0;
	}

	/// <summary>
	/// Each call builds a new array, so callers cannot change shared tier data. The leading zeros
	/// in 090 are plain decimal in C#.
	/// </summary>
	private static int[] GetAbsTierTable() => new[] { 0, 090, 220, 400, 620, 900 };
	private static int[] GetFullTierTable() => new[] { -900, -620, -400, -220, -090, +090, +220, +400, +620, +900 };

	public static int GetMinimumReputationForTier( int tier ) {
		int[] tierTable = GetAbsTierTable();
		int _tier = Mathf.Abs( tier );
		// Tiers beyond the table are clamped to the top entry: tier 7 gives 900 and tier -3 gives
		// -400.
		if( _tier >= tierTable.Length ) _tier = tierTable.Length - 1;
		int _reputation = tierTable[_tier];
		if( tier < 0 ) _reputation *= -1;
		return _reputation;
	}

	public static int GetFactionTier( int reputation, out int prevLevelReputation, out int nextLevelReputation ) {
		prevLevelReputation = 0;
		nextLevelReputation = 0;
		int[] tierTable = GetAbsTierTable();
		int _reputation = Mathf.Abs( reputation );
		int reputationDir = reputation >= 0 ? 1 : -1;
		for( int i = 0; i < tierTable.Length; i++ ) {
			int min = tierTable[i];
			int max = i < tierTable.Length - 1 ? tierTable[i + 1] : Faction.MaxReputation + 1;
			// Positive values include the lower bound, negative values include the upper one, so
			// -220 falls in tier -1 (prev -90, next -220) while +220 is tier 2 (prev 220, next
			// 400). Zero is tier 0.
			if(
				reputationDir == 1 && _reputation >= min && _reputation < max ||
				reputationDir == -1 && _reputation > min && _reputation <= max
			) {
				prevLevelReputation = min * reputationDir;
				nextLevelReputation = max * reputationDir;
				return i * reputationDir;
			}
		}
		// Reached only if the absolute reputation exceeds Faction.MaxReputation; the outputs then
		// stay 0.
		return 0;
	}

	public static int GetFactionFullTier( int reputation, out int prevLevelReputation, out int nextLevelReputation ) {
		prevLevelReputation = 0;
		nextLevelReputation = 0;
		int[] tierTable = GetFullTierTable();
		// Index -1 is a band below the table's first entry, bounded below by Faction.MinReputation
		// - 1. The table index is shifted by Faction.MaxTier - 1 to give the signed tier;
		// reputation 100 sits at index 5 (90 to 220).
		for( int i = -1; i < tierTable.Length; i++ ) {
			int min = i >= 0 ? tierTable[i] : Faction.MinReputation - 1;
			int max = i < tierTable.Length - 1 ? tierTable[i + 1] : Faction.MaxReputation + 1;
			if( reputation >= min && reputation < max ) {
				prevLevelReputation = min;
				nextLevelReputation = max;
				return i - ( Faction.MaxTier - 1 );
			}
		}
		return 0;
	}

	private static int[] GetLoyaltyTierTable() => new[] {
		-100,
		  -25,
		    0,
		   80,
		  200,
		  400,
		  750
	};

	public static int GetLoyaltyTier( int loyalty ) {
		int[] tierTable = GetLoyaltyTierTable();
		for( int i = 0; i < tierTable.Length; i++ ) {
			int min = tierTable[i];
			int max = i < tierTable.Length - 1 ? tierTable[i + 1] : int.MaxValue;
			// Tiers run from -2 to 4: 80 gives 1, -25 gives -1 and 0 gives 0; anything below -100
			// falls through to -3.
			if( loyalty >= min && loyalty < max ) return i - 2;
		}
		return -3;
	}

	public static int GetSettlementRestLevel( Node node ) {
		// Mansio levels 5 and 6 share rest level 3, and 2 and 3 share level 1; unlisted levels
		// give 0.
		switch( node.GetMansioLevel() ) {
			case 6: return 3;
			case 5: return 3;
			case 4: return 2;
			case 3: return 1;
			case 2: return 1;
			case 1: return 0;
		}
		return 0;
	}

	#region _Tweak Functions

	public static void GetObedienceForLiberate( int slaves, out int val ) {
		var caravan = Game.game.caravan;
		// Clamps slaves minus earlier liberations to 0..3; 5 slaves with 3 already used gives 2.
		val = Mathf.Min( Mathf.Max( slaves - caravan.GetProperty( Prop.LiberateUsed, true ), 0 ), 3 );
	}

	public static void GetObedienceForDiscipline( int slaves, out int min, out int max ) {
		var caravan = Game.game.caravan;
		// Dividing by the total slave count gives the share being disciplined; a zero total makes
		// this Infinity or NaN.
		float rate = (float)slaves / (float)caravan.GetProperty( Prop.Slave, true );
		float val = .37f + rate + caravan.GetProperty( Prop.DisciplineModifier, true ) / 100f;
		// Past use lowers both bounds. For 4 of 8 slaves, modifier 0 and 1 prior use: val 0.87,
		// min rounds -0.13 to 0, max rounds min(1.74, 4) to 2.
		min = Mathf.RoundToInt( Mathf.Min( val - Mathf.Min( 5, caravan.GetProperty( Prop.DisciplineUsed, true ) ), 3 ) );
		max = Mathf.RoundToInt( Mathf.Max( Mathf.Min( 2 * val, 5 - Mathf.RoundToInt( caravan.GetProperty( Prop.DisciplineUsed, true ) ) ), 0 ) );
	}

	public static void GetSupplyForButcher( Prop prop, int qty, out int min, out int max ) {
		var caravan = Game.game.caravan;
		int _min, _max;
		// The supply range comes from the crew definition for the property, not from caravan
		// counts.
		Crew.FindByProperty( prop, BeastType.Unknown ).supplyEquivalent.GetIntRange( out _min, out _max );
		float rate = 1.0f;
		// Both roles stack multiplicatively to 1.32.
		if( caravan.role.HasRole( RoleType.Venatoris ) ) rate *= 1.2f;
		if( caravan.role.HasRole( RoleType.ChiefHandler ) ) rate *= 1.1f;
		// Dividing by the stack size and truncating gives whole stacks; Butcher multiplies the
		// rolled value back by the stack size.
		min = (int)( _min * qty * rate / Goods.StackOfSupply );
		max = (int)( _max * qty * rate / Goods.StackOfSupply );
	}

	public static void LiberateSlaves( int slaves ) {
		var camp = Game.game.camp;
		var caravan = Game.game.caravan;

		// 노예 해방.
		caravan.AddProperty( Prop.Slave, -slaves );
		caravan.AddProperty( Prop.Worker, slaves );
		// 야영이 아닐 경우 이동 소모.
		if( !camp.IsCamping() )
			caravan.SubtractMovementPoints( 1 );

		// 노예 순응도 가중치 계산.
		int value;
		// Runs before LiberateUsed is raised below, so the current liberation's count is not yet
		// included.
		GetObedienceForLiberate( slaves, out value );
		caravan.AddProperty( Prop.Obedience, value );
		// Each liberation adds slaves / 1.95 rounded, e.g. 5 slaves adds 3.
		caravan.AddProperty( Prop.LiberateUsed, Mathf.RoundToInt( slaves / 1.95f ) );

		// 노예제 관련 진영 평판 조정.
		Faction faction = Faction.FindByUID( "rec3V8PqyNH08aZpA" );
		// The gain shrinks with the faction's tier and is floored at 0: tier 2 with 5 slaves gives
		// (9 - 4) * 5^0.8 ≈ 18.1, rounded to 18; tier 5 or higher gives 0.
		if( faction ) faction.AddReputation( Mathf.Max( 0, Mathf.RoundToInt( ( 9 - ( 2 * faction.GetTier() ) ) * Mathf.Pow( slaves, 0.8f ) ) ) );

		// 해방의 경우 도덕심 소모가 낮음.
		if( slaves >= 05 ) caravan.RunMoralityAction( ChoiceAttribute.Altruistic );
		else if( slaves >= 03 ) caravan.RunMoralityAction( ChoiceAttribute.Kind );
	}

	public static void DisciplineSlaves( int slaves ) {
		var camp = Game.game.camp;
		var caravan = Game.game.caravan;

		// 야영이 아닐 경우 이동 소모.
		if( !camp.IsCamping() )
			caravan.SubtractMovementPoints( 1 );

		// 노예 순응도 가중치 계산.
		int min, max;
		// Reads DisciplineUsed before it is raised on the next lines; the slave count is not
		// changed by discipline.
		GetObedienceForDiscipline( slaves, out min, out max );
		caravan.AddProperty( Prop.Obedience, Game.GetRandomIncludeMax( min, max ) );
		// Usage grows by the rounded square root, so 9 slaves adds 3.
		caravan.AddProperty( Prop.DisciplineUsed, Mathf.RoundToInt( Mathf.Sqrt( slaves ) ) );

		// 노예제 관련 진영 평판 조정.
		Faction faction = Faction.FindByUID("rec3V8PqyNH08aZpA");
		// Reputation drops by one point per slave disciplined.
		if( faction ) faction.AddReputation( -1 * slaves );

		// 훈육은 도덕심 소모가 높음.
		if( slaves >= 10 ) caravan.RunMoralityAction( ChoiceAttribute.Malevolent );
		else if( slaves >= 03 ) caravan.RunMoralityAction( ChoiceAttribute.Cruel );
	}

	public static void Butcher( Prop prop, int qty ) {
		var camp = Game.game.camp;
		var caravan = Game.game.caravan;

		// 동물 도축.
		caravan.AddCrew( prop, -qty );
		// 야영이 아닐 경우 이동 소모.
		if( !camp.IsCamping() )
			caravan.SubtractMovementPoints( 1 );

		// 동물 보급치 계산
		int min, max;
		// The calculation does not depend on the crew just removed, so the earlier removal does
		// not change the result.
		GetSupplyForButcher( prop, qty, out min, out max );
		caravan.AddProperty( Prop.Supply, Game.GetRandomIncludeMax( min, max ) * Goods.StackOfSupply );

		// 이날라 도덕심 증감
		GameCharacter companion = Game.game.caravan.GetGameCharacter( Character.FindByName( "Eylani" ) );
		if( companion != null ) {
			// Butchering a beast costs 5 loyalty, anything else 3, and each case writes a dislike
			// entry to the people log.
			companion.AddLoyalty( prop == Prop.Beast ? -5 : -3 );
			GameLogUI.Add( GameLogType.People, TextTemplate.GetText( TextTemplateType.GameLog, "MoralityDislike" ).Replace( "%characters%", companion.GameName() ), "companion_" + companion.character.airtableUID );
		}
	}

	//CAMP//

	public static List<CampFireStep> GetCampFireScript ()
	{
		// Each choice string names another step in this list, so a renamed step needs its
		// references renamed as well. StartGame also passes a second list with one entry per
		// choice.
		var script = new List<CampFireStep>();

		script.Add (new CampFireStep ("StartGame",
			"CampFireText1",
			new List<string>() {"CampFireChoice1", "CampFireChoice2"},
			new List<string>() {"true", "IsVanilla" }));

		script.Add (new CampFireStep ("EndVagrusCreation",
			"CampFireText5",
			new List<string>() {"CampFireChoice5"}));

		script.Add (new CampFireStep ("EndGamePotW",
			"CampFireText3",
			new List<string>() {"CampFireChoice4"}));

		script.Add (new CampFireStep ("CampFireChoice1",
			"CampFireText2",
			new List<string>() {"CampFireChoice3"}));

		script.Add (new CampFireStep ("CampFireChoice2",
			"CampFireText4",
			new List<string>() {"CampFireChoice4"}));

		script.Add (new CampFireStep ("CampFireChoice3",
			":StartPotW"));

		script.Add (new CampFireStep ("CampFireChoice4",
			":VagrusCreation"));

		script.Add (new CampFireStep ("CampFireChoice5",
			":StartVanilla"));

		return script;
	}

	/// <summary>
	/// The name uses the calendar day count from GetDayCount(0, 0).
	/// </summary>
	public static string GetDefaultSaveFileName() => "Save day " + Game.game.calendar.GetDayCount(0, 0);

	public static void ExecuteCustomAction( string method, string value ) {
		// Only the "factionpresence" method is handled; any other name does nothing.
		if( method == "factionpresence" ) ExecuteFactionPresenceAction( value );
	}

	private static void ExecuteFactionPresenceAction( string value ) {
		// The value must be level_faction_node, such as "2_abc_xyz", so an ID containing an
		// underscore breaks the three-part split.
		string[] parts = value.Split( '_' );
		if( parts.Length != 3 ) {
			Debug.LogWarning( "Invalid custom factionpresence action: " + value );
			return;
		}

		var levelString = parts[0];
		var factionID = parts[1];
		var nodeID = parts[2];

		int level;
		// An unparseable level becomes -1; it triggers the warning below but is still passed to
		// the override when faction and node are found.
		if( !int.TryParse( levelString, out level ) ) level = -1;

		// Lookups try the asset reference or cut name first and fall back to the UID.
		var faction = Faction.FindByAssetref( factionID );
		if( !faction ) faction = Faction.FindByUID( factionID );

		var node = Node.FindByCutName( nodeID );
		if( !node ) node = Node.FindByUID( nodeID );

		if( !faction ) Debug.LogWarning( "factionpresence faction not found: " + factionID );
		if( !node ) Debug.LogWarning( "factionpresence node not found: " + nodeID );
		if( level > 5 || level < 0 ) Debug.LogWarning( "factionpresence invalid level" );

		if( faction && node ) {
			faction.OverrideLocationLevel( node, level );
			// New tasks are generated right after the override, so the node's tasks reflect the
			// new presence level.
			node.GenerateNewTasks();
		}
	}

	public static bool PropertyHasEffectOnAnyStatus( Property property ) {
		// Returns true for any property.
		return true;
	}

	#endregion

	#region _Convenience Functions
	/// <summary>
	/// Returns false only while a combat exists and is running.
	/// </summary>
	public static bool IsEnabledAutoLinkDependencies () {
		CrewCombat combat = Game.game.crewCombat;
		// A null crewCombat means no combat, as in the combat checks above.
		if (combat != null && combat.IsRunning())
			return false;
		return true;
	}
	#endregion

	#region Deputy Functions

	public static EquipmentCategory GetDeputyEquipmentUnlock( RoleType type ) {
		// Several roles share a category, e.g. ChiefHandler and Venatoris both unlock Animals;
		// unlisted roles return Unknown.
		switch( type ) {
			case RoleType.GuardCaptain:
				return EquipmentCategory.Defense;
			case RoleType.Scoutmaster:
				return EquipmentCategory.Navigation;
			case RoleType.ChiefHandler:
				return EquipmentCategory.Animals;
			case RoleType.SlaveDriver:
				return EquipmentCategory.Miscellaneous;
			case RoleType.MarauderPrime:
				return EquipmentCategory.Offense;
			case RoleType.SuperCargo:
				return EquipmentCategory.Miscellaneous;
			case RoleType.Venatoris:
				return EquipmentCategory.Animals;
			case RoleType.TreasureHunter:
				return EquipmentCategory.Navigation;
			case RoleType.Spellweaver:
				return EquipmentCategory.Sorcery;
			default:
				return EquipmentCategory.Unknown;
		}
	}

	#endregion

	#region Authority functions

	/// <summary>
	/// The subtraction is integer, then divided as float: authority 1 gives 1.0, 6 gives 0.5, 11
	/// gives 0, and higher values go negative.
	/// </summary>
	public static float GetAuthorityImpact() => ( 11 - Game.game.caravan.GetProperty( Prop.Authority, true ) ) / 10f;

	#endregion
}
