using System.Collections.Generic;

public class CombatTweak
{
    public static int BoostResourceFulnessCost = 1;
    public static int AidResourceFulnessCost = 1;
    public static int EmpowerResourceFulnessCost = 1;
    public static int InspireResourceFulnessCost = 2;
    public static int PrepareResourceFulnessCost = 1;

    public static int BoostMaxUsagePerRound = 1;
    public static int AidMaxUsagePerRound = 1;
    public static int EmpowerMaxUsagePerRound = 1;
    public static int InspireMaxUsagePerRound = 1;
    public static int PrepareMaxUsagePerRound = 1;

    // Armor added by cover and by a block; the anti-defenses of a skill lower it (not below 0)
    public static int ArmorCoverBonus = 2;
    public static int ArmorBlockBonus = 2;
    public static int ArmorPiercing = -3;
    public static int Crushing = -5;
    public static int Shattering = -10;

    // Percent taken off evade by an Accurate skill, and off block by an Overwhelming one
    public static int AccuratePercent = -25;
    public static int OverwhelmingPercent = -25;

    // Percent added to a resist when the attack was blocked
    public static int ImpedimentResistBonus = 25;
    public static int MagicResistBonus = 25;
    public static int BleedResistBonus = 25;
    public static int PoisonResistBonus = 25;
    public static int FireResistBonus = 25;
    public static int ColdResistBonus = 25;
    public static int ElectricResistBonus = 25;
    public static int MindResistBonus = 25;

    public static List<EffectResistType> NonMagicalImmunityResists = new List<EffectResistType> { EffectResistType.Physical, EffectResistType.Bleed, EffectResistType.Impediment };

    public static float CriticalDamageRate = 1.5f;

    public static float HurtMaxVitalityRate = 0.75f;
    public static float WoundedMaxVitalityRate = 0.5f;
    public static float SeverelyWoundedMaxVitalityRate = 0.25f;
    public static float DownedVitalityRate = 0.5f;
    public static float WakeVitalityRate = 0.25f;

    // Chance in percent that the survival perk revives a character, with this share of its max vitality
    public static int DiehardChance = 50;
    public static float DiehardVitRate = 0.25f;

    public static int IniMinRandom = 0;
    public static int IniMaxRandom = 3;

    public static bool EndCombatWhenAllDowned = true;
    // Seconds before a side that cannot act fails
    public static float AutofailDelay = 2f;

    public static bool PrioritizeKillingDowned = false;
    public static bool PrioritizeDowningOpponent = true;

    public static bool ToggleSkillSelection = true;
    public static bool ConfirmMoveSkill = true;

    // Rows kept in the combat log; 0 keeps all
    public static int MaxLogRows = 200;

    public static float LoadingScreenDelay = 0.5f;
    public static float LoadingScreenDuration = 2f;

    public static float CriticalSoundDelay = 0.1f;
    public static float BloodSoundDelay = 0.15f;
    public static float GroanSoundDelay = 0.3f;
    public static float CheerSoundDelay = 0.5f;

    // Music: Big/Music/Combat/<index>/loop<index>
    public static int FirstTutorialCombatMusic = 1;
    public static int SecondTutorialCombatMusic = 2;
    public static List<int> AvailableRandomMusicIndices = new List<int> { 1, 2, 3, 4 };

    // Test builds: the background of a combat that has none, and the templates "LOAD TPL" reads
    public static string TestBackground = "Road";
    public static string LoadTemplate = "Party Bandits";
}
