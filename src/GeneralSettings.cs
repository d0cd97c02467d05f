using System;
using System.Collections.Generic;
using UnityEngine;
#if STEAMWORKS_WIN || STEAMWORKS_OSX || STEAMWORKS_LIN_OSX
using Steamworks;
#endif

public class ReadOnlyAttribute : PropertyAttribute { }

public class GeneralSettings {
    public static int BuildVersion = 1121;
    public static int SaveVersion = 23;
    public static bool SaveLoadEnabled = true;

    public static float NarrationDelay = 1f;
    public static float NarrationMusicVolume = 0.7f;
    public static float KeyHoldingDelay = 0.75f;
    public static bool AutoMinimizeTutorial = false;

    // Game Settings
    public static int MaxGameLogDays = 7;
    public static int MaxNoteEntriesPerPOI = 5;
    public static int NodeChanceRecalculationInterval = 3;

    public static int MinimumMusicLoopDelay = 0;
    public static int DefaultMusicLoopDelay = 2;
    public static int MaximumMusicLoopDelay = 15;

    public static int MinimumGfxLevel = 1;
    public static int DefaultGfxLevel = 3;
    public static int MaximumGfxLevel = 3;

    public static int GeneralCampVigorCost = 1;

    // Relations
    public static int FactionsFactorLimit = 15;
    public static int AlliesFactionsFactor = 30;
    public static int AssociatesFactionsFactor = 15;
    public static int OpponentsFactionsFactor = -15;
    public static int AdversariesFactionsFactor = -30;

    public static int[] LoyaltyAltruistic = new int[] { 10, 5, 0, 0, -5, -10, -10, -20 };
    public static int[] LoyaltyKind = new int[] { 5, 5, 2, 0, 0, -2, -5, -10 };
    public static int[] LoyaltyCruel = new int[] { -10, -5, -2, 0, 0, 2, 5, 10 };
    public static int[] LoyaltyMalevolent = new int[] { -20, -10, -10, 0, -5, 0, 5, 5 };

	// Tutorial tweaks
    public static int Faction_StartDayCountVanilla = 4;
    public static int WastelandLearningCurvePeriod = 1000;
    public static int DissonanceLearningCurvePeriod = 3600;

    public static float DefaultTooltipDelay = 0.05f;
    public static float MaximumTooltipDelay = 1.5f;
    public static int DefaultFontSize = 36;
    public static int MinFontSize = 36;
    public static int MaxFontSize = 56;

    // Ease and Flow Settings
    public static float EaseDefaultSpeed = 0.12f;
    public static float EaseMinSpeed = 0.08f;
    public static float EaseMaxSpeed = 0.16f;

    public static int MinimumLoyalty = -1000;
    public static int MaximumLoyalty = 1000;

    public static int Conditions_StartDayCountVanilla = 2880;
    public static int Conditions_StartDayCountPrologue = 360;

    public static bool PrologueManualSave = false;

    public static int TutorialReminderTime = 60;

    public static int MaximumUnrest = 99;

    public static int MaxHeroSelect = 6;

    public static string RoleDisabled = "You can only assign deputies during camp or rest.";
    public static int DeputyUpkeepBonus = 5;

    public static int InsightForCodexCount = 10;
    public static int InsightAwardForCodexGroup = 2;
    public static int InsightAwardForPOI = 1;
    public static int InsightAwardForRegion = 1;

    public static int RegionDefaultEventDensity = 3;
    public static int RegionDefaultCCDensity = 3;
    public static int RegionDefaultForagingFactor = 2;
    public static int RegionDefaultHuntingFactor = 2;

    public static int HFChanceSuccessRange = 3;
    public static int HFChanceFailRange = 9;

    public const int PathFindingMaximumNodes = 9;
    public const int FogOfWarMaximumNodes = 9;

    public static int MaximumResourcefulness = 12;

    public static float DefaultMasterVolume = 0.5f;
    public static float DefaultSfxVolume = 0.75f;
    public static float DefaultMusicVolume = 0.75f;
    public static float DefaultAmbientVolume = 0.5f;
    public static float DefaultNarrationVolume = 0.75f;

    public static int DemoDayLimit = 25;
    public static int HFRadialThreshold = 0;

    public const float LoadingScreenDelay = 1.75f;

#if STEAMWORKS_WIN || STEAMWORKS_OSX || STEAMWORKS_LIN_OSX
    /// <summary>
    /// Fetch Steam Application ID based on the build id we are currently running
    /// </summary>
    public static uint SteamAppId() {
        uint appId = 0;
        var bid = Game.build.GetBuildPlatform();
        switch (bid) {
        case BuildPlatform.SteamMainAPP:
            appId = 909660;
            break;
        case BuildPlatform.SteamMainAPPDemo:
            appId = 1322690;
            break;
        case BuildPlatform.SteamPrologueLive:
            appId = 1304660;
            break;
        }
        return appId;
    }
#endif
    public static void GetGogClientIdentifiers(BuildPlatform buildPlatform, ref string GOG_ClientID, ref string GOG_ClientSecret) {
        switch (buildPlatform) {
        // GOG Game
        case BuildPlatform.GogMainAPP:
            GOG_ClientID = "YOUR_GOG_MAIN_CLIENT_ID";
            GOG_ClientSecret = "YOUR_GOG_MAIN_CLIENT_SECRET";
            break;
        // Prologue
        case BuildPlatform.GogPrologue:
            GOG_ClientID = "YOUR_GOG_PROLOGUE_CLIENT_ID";
            GOG_ClientSecret = "YOUR_GOG_PROLOGUE_CLIENT_SECRET";
            break;
        default:
            break;
        }
    }

    public static ulong DLCToGOGApp(DLCVersion dlc) {
        if (dlc == DLCVersion.SupporterPack) return 1643223654;
        if (dlc == DLCVersion.EmperorsPass) return 1762467533;
        if (dlc == DLCVersion.SeasonPass2) return 0;
        if (dlc == DLCVersion.CosmeticsPack) return 1185185292;
        if (dlc == DLCVersion.Soundtracks) return 1720836282;
        if (dlc == DLCVersion.VoraxDLC) return 1686743803;
        return 0;
    }

#if STEAMWORKS_WIN || STEAMWORKS_OSX || STEAMWORKS_LIN_OSX
    public static AppId DLCToSteamApp(DLCVersion dlc) {
        if (dlc == DLCVersion.SupporterPack) return (AppId)1761710;
        if (dlc == DLCVersion.EmperorsPass) return (AppId)1762030;
        if (dlc == DLCVersion.SeasonPass2) return (AppId)1762031;
        if (dlc == DLCVersion.CosmeticsPack) return (AppId)1762170;
        if (dlc == DLCVersion.Soundtracks) return (AppId)0;
        if (dlc == DLCVersion.VoraxDLC) return (AppId)1979380;
        return (AppId)0;
    }
#endif

    public static string DataRoot() {
        if (Application.isEditor) return "";
        string folder = "";
        folder = Application.persistentDataPath + "/Data/";
        var bid = Game.build.GetBuildPlatform();
        switch (bid) {
        case BuildPlatform.Default:
        case BuildPlatform.Discord:
            if (Game.build.IsDemo())
                folder += "Prologue/";
            else
                folder += "Vanilla/";
            break;
        case BuildPlatform.SteamMainAPP:
        case BuildPlatform.GogMainAPP:
            folder += "Vanilla/";
            break;
        case BuildPlatform.SteamMainAPPDemo:
        case BuildPlatform.SteamPrologueLive:
        case BuildPlatform.GogPrologue:
            folder += "Prologue/";
            break;
        }
        return folder;
    }

    public static bool IsFullEpilogueEnabled() {
        return true;
    }

    public static int GetLearningCurvePeriod() {
        var learningCurvePeriod = Game.IsEasyMode() ? DissonanceLearningCurvePeriod : WastelandLearningCurvePeriod;
        return learningCurvePeriod;
    }

    public static float GetLearningCurveFactor(float lcpMultiplier = 1f, bool inverse = false) {
        var learningCurvePeriod = GetLearningCurvePeriod() * lcpMultiplier;
        int curDayCount = Game.game.calendar.GetDayCount(0, 0);
        if (curDayCount > learningCurvePeriod || learningCurvePeriod == 0f) {
            if (inverse) return 1f;
            else return 0f;
        }

        float factor = (learningCurvePeriod - curDayCount) / learningCurvePeriod;
        if (inverse) return 1f - factor;
        else return factor;
    }

    // Player commissions from tasks are boosted in the early game etc, per calling type
    public static float GetTaskCommissionBonusFactor(TaskType taskType, float learningCF) {
        float factor = 1f;
        if (learningCF < 1f) {
            switch (Game.game.leader.GetCallingType()) {
            case CallingType.Mercenary:
                if (taskType == TaskType.Mercenary) factor = 1f + Mathf.Clamp(learningCF, 0f, 1f) * TaskTweak.CallingTaskCommissionBonus;
                break;
            case CallingType.Trader:
                if (taskType == TaskType.Trade) factor = 1f + Mathf.Clamp(learningCF, 0f, 1f) * TaskTweak.CallingTaskCommissionBonus;
                break;
            case CallingType.Explorer:
                // calling bonus to all commissions, but lower than merc/trader bonus
                if (taskType == TaskType.Mercenary || taskType == TaskType.Trade) factor = 1f + Mathf.Clamp(learningCF, 0f, 1f) * TaskTweak.CallingTaskCommissionBonus * 0.4f;
                break;
            }
        }
        return factor;
    }

    public static bool IsInLearningCurvePeriod(int daystamp = 0) {
        var learningCurvePeriod = GetLearningCurvePeriod();
        return learningCurvePeriod >= Game.game.calendar.GetDayCount(daystamp, 0);
    }

    public static int CC_StartDayCountVanilla() {
        var dayCount = Game.IsEasyMode() ? 100 : 50;
        return dayCount;
    }

    public static int CC_StartDayCountPrologue() {
        var dayCount = Game.IsEasyMode() ? 100 : 25;
        return dayCount;
    }

    /// <returns>Build version formatted with one digit per part, the last two digits joined</returns>
    public static string FormatBuildVersion() {
        int bver = BuildVersion;
        List<int> vers = new List<int>();
        for (int i = bver; i > 0; i /= 10) vers.Add(i % 10);
        if(vers.Count < 4) vers.Add(0); // for win standalone gold it's 4 numbers
        string s = "";
        for (int i = vers.Count - 1; i >= 0; --i) {
            int v = vers[i];
            if (s.Length > 0 && i > 0) s += ".";
            s += v.ToString();
        }
        return s;
    }
}
