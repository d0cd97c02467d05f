/*
 * Persists player options and developer options as two files under GeneralSettings.DataRoot(),
 * each one the JsonUtility form of its object wrapped in Base64. The constructor creates default
 * objects and then Load replaces them with whatever is on disk, so callers get usable objects even
 * when no file exists. Every setter changes one field and immediately calls Save, which rewrites
 * the whole file. The developer file is read and written only when a confirmation file exists and
 * the build allows test mode. A leftover file under the old developer name is deleted on load.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Settings
{
	public Settings()
	{
		this.devSettings = new DevSettings();
		this.pubSettings = new PubSettings();
		// Load must come after both objects are created, so that a missing file leaves the
		// defaults in place.
		this.Load();
	}

	private string GetPubFileName()
	{
		// DataRoot and the file name are joined by plain concatenation, with no separator added
		// here.
		return GeneralSettings.DataRoot() + Settings.pubFileName;
	}

	private string GetOldDevFileName()
	{
		return GeneralSettings.DataRoot() + Settings.oldDevFileName;
	}

	private string GetDevFileName()
	{
		return GeneralSettings.DataRoot() + Settings.devFileName;
	}

	private string GetTestConfirmFileName()
	{
		return GeneralSettings.DataRoot() + Settings.testConfirmFileName;
	}

	public void SetConsoleRows(List<string> consoleRows)
	{
		this.Save();
	}

	public void SetMasterMute(bool muteMaster)
	{
		this.pubSettings.muteMaster = muteMaster;
		this.Save();
	}

	public void SetMusicMute(bool muteMusic)
	{
		this.pubSettings.muteMusic = muteMusic;
		this.Save();
	}

	public void SetSfxMute(bool muteSfx)
	{
		this.pubSettings.muteSfx = muteSfx;
		this.Save();
	}

	public void SetAmbientMute(bool muteAmbient)
	{
		this.pubSettings.muteAmbient = muteAmbient;
		this.Save();
	}

	public void SetNarrationMute(bool muteNarration)
	{
		this.pubSettings.muteNarration = muteNarration;
		this.Save();
	}

	public void SetMasterVolume(float volume)
	{
		this.pubSettings.masterVolume = volume;
		this.Save();
	}

	public void SetMusicVolume(float volume)
	{
		this.pubSettings.musicVolume = volume;
		this.Save();
	}

	public void SetSfxVolume(float volume)
	{
		this.pubSettings.sfxVolume = volume;
		this.Save();
	}

	public void SetAmbientVolume(float volume)
	{
		this.pubSettings.ambientVolume = volume;
		this.Save();
	}

	public void SetNarrationVolume(float volume)
	{
		this.pubSettings.narrationVolume = volume;
		this.Save();
	}

	public void SetTooltipDelay(float delay)
	{
		this.pubSettings.tooltipDelay = delay;
		this.Save();
	}

	public void SetEaseSpeed(float spd)
	{
		this.pubSettings.easeSpeed = spd;
		this.Save();
	}

	public void SetScrollSpeed(float spd)
	{
		this.pubSettings.scrollSpeed = spd;
		this.Save();
	}

	public void SetCameraSpeed(float spd)
	{
		this.pubSettings.cameraSpeed = spd;
		this.Save();
	}

	public void SetMusicLoopDelay(float delay)
	{
		this.pubSettings.musicLoopDelay = delay;
		this.Save();
	}

	public void SetGfxLevel(float level)
	{
		this.pubSettings.gfxLevel = level;
		this.Save();
	}

	public void SetFontScale(float scale)
	{
		this.pubSettings.fontScale = scale;
		this.Save();
	}

	public void SetTooltipShow(bool show)
	{
		this.pubSettings.tooltipShow = show;
		this.Save();
	}

	public void SetCustomCursor(bool customCursor)
	{
		this.pubSettings.customCursor = customCursor;
		this.Save();
	}

	public void SetNodeTracking(bool nodeTracking)
	{
		this.pubSettings.nodeTracking = nodeTracking;
		this.Save();
	}

	public void SetInstantMarch(bool instantMarch)
	{
		this.pubSettings.instantMarch = instantMarch;
		this.Save();
	}

	public void SetQuickCamp(bool quickCamp)
	{
		this.pubSettings.quickCamp = quickCamp;
		this.Save();
	}

	public void SetEnableOpenWorldTutorials(bool enable)
	{
		this.pubSettings.enableOpenWorldTutorials = enable;
		this.Save();
	}

	public void SetCoCAnimation(bool animation)
	{
		this.pubSettings.animationCoC = animation;
		this.Save();
	}

	public void SetCrCAnimation(bool animation)
	{
		this.pubSettings.animationCrC = animation;
		this.Save();
	}

	public void SetVSync(bool vsync)
	{
		this.pubSettings.vsync = vsync;
		this.Save();
	}

	public void SetEaseScroll(bool easeScroll)
	{
		this.pubSettings.easeScroll = easeScroll;
		this.Save();
	}

	public void SetEventToggleAll(bool toggleAll)
	{
		this.pubSettings.eventToggleAll = toggleAll;
		this.Save();
	}

	public void SetEventIllustrationCamera(int idx)
	{
		this.pubSettings.eventIllustrationCamera = idx;
		this.Save();
	}

	public void SetEventScrollPages(bool isOn)
	{
		this.pubSettings.eventScrollPages = isOn;
		this.Save();
	}

	/// <summary>
	/// Also pushes the value into HeroCombat.CombatSpeed, so the change takes effect at once and
	/// not only in the saved file.
	/// </summary>
	public void SetCombatClashSpeed(float value)
	{
		HeroCombat.CombatSpeed = value;
		this.pubSettings.combatClashSpeed = value;
		this.Save();
	}

	public void SetCombatRoundAnnouncement(bool value)
	{
		this.pubSettings.combatRoundAnnouncement = value;
		this.Save();
	}

	public void SetCombatAutoTarget(bool value)
	{
		this.pubSettings.combatAutoTarget = value;
		this.Save();
	}

	/// <summary>
	/// Pushes the value into HeroCombat immediately, as Load does at startup.
	/// </summary>
	public void SetCombatAreaTarget(bool value)
	{
		HeroCombat.UseAreaTargeting = value;
		this.pubSettings.combatAreaTarget = value;
		this.Save();
	}

	public void SetHideBaseFrames(bool value)
	{
		this.pubSettings.hideBaseFrames = value;
		this.Save();
	}

	public void SetAutoSkipTurn(bool value)
	{
		this.pubSettings.autoSkipTurn = value;
		this.Save();
	}

	public void SetCombatHoverSelect(bool value)
	{
		this.pubSettings.combatHoverSelect = value;
		this.Save();
	}

	public void SetCombatOneClick(bool value)
	{
		this.pubSettings.combatOneClick = value;
		this.Save();
	}

	/// <summary>
	/// Takes a fresh snapshot from Keybinding instead of a passed value, so call it after the
	/// bindings have changed.
	/// </summary>
	public void SaveKeybinding()
	{
		this.pubSettings.keybindings = Keybinding.GetKeybindingSave();
		this.Save();
	}

	public void SetTest(bool test)
	{
		this.devSettings.test = test;
		this.Save();
	}

	public void ShowFps(bool showfps)
	{
		this.devSettings.showfps = showfps;
		this.Save();
	}

	public void SetTutorial(bool tutorial)
	{
		this.devSettings.tutorial = tutorial;
		this.Save();
	}

	public void SetDayEvents(bool dayevents)
	{
		this.devSettings.dayevents = dayevents;
		this.Save();
	}

	public void SetFreeMove(bool freemove)
	{
		this.devSettings.freemove = freemove;
		this.Save();
	}

	public void SetAllSkill(bool allskill)
	{
		this.devSettings.allskill = allskill;
		this.Save();
	}

	public void SetFreeRF(bool freeRF)
	{
		this.devSettings.freeRF = freeRF;
		this.Save();
	}

	public void SetSingleCoin(bool singlecoin)
	{
		this.devSettings.singlecoin = singlecoin;
		this.Save();
	}

	public void SetUIScale(float UIScale)
	{
		this.devSettings.UIScale = UIScale;
		this.Save();
	}

	/// <summary>
	/// Writes only when a LoadingScreen exists and its index differs from the stored one, so an
	/// unchanged index costs no file write.
	/// </summary>
	public void UpdateLoadingTipIndex()
	{
		if (LoadingScreen.Instance != null && this.pubSettings.loadingTipIndex != LoadingScreen.LoadingTipIndex)
		{
			this.pubSettings.loadingTipIndex = LoadingScreen.LoadingTipIndex;
			this.Save();
		}
	}

	/// <summary>
	/// All three restart values are stored before the single Save.
	/// </summary>
	public void SetRestartResolution(int width, int height, int refresh)
	{
		this.pubSettings.restartScreenWidth = width;
		this.pubSettings.restartScreenHeight = height;
		this.pubSettings.restartScreenRefresh = refresh;
		this.Save();
	}

	public void SetRestartMode(int mode)
	{
		this.pubSettings.restartScreenMode = mode;
		this.Save();
	}

	public void SetShowVersion(bool enable)
	{
		this.pubSettings.showVersion = enable;
		this.Save();
	}

	/// <summary>
	/// The player file is written every time. The developer file also needs the confirmation file,
	/// a non-null Game.build and test mode enabled. Exceptions from File.WriteAllText are not
	/// caught here, so they reach whichever setter called Save.
	/// </summary>
	private void Save()
	{
		File.WriteAllText(this.GetPubFileName(), Crypto.Base64Encode(JsonUtility.ToJson(this.pubSettings)));
		if (File.Exists(this.GetTestConfirmFileName()) && Game.build != null && Game.build.IsTestEnabled())
		{
			File.WriteAllText(this.GetDevFileName(), Crypto.Base64Encode(JsonUtility.ToJson(this.devSettings)));
		}
	}

	private void Load()
	{
		// With no player file, the constructor's default PubSettings stays.
		if (File.Exists(this.GetPubFileName()))
		{
			this.pubSettings = JsonUtility.FromJson<PubSettings>(Crypto.Base64Decode(File.ReadAllText(this.GetPubFileName())));
		}
		// The old developer file is deleted and never read.
		if (File.Exists(this.GetOldDevFileName()))
		{
			File.Delete(this.GetOldDevFileName());
		}
		// Unlike Save, this also accepts a null Game.build, so developer settings can load before
		// the build object exists. Both the confirmation file and the developer file must be
		// present.
		if (File.Exists(this.GetTestConfirmFileName()) && File.Exists(this.GetDevFileName()) && (Game.build == null || Game.build.IsTestEnabled()))
		{
			this.devSettings = JsonUtility.FromJson<DevSettings>(Crypto.Base64Decode(File.ReadAllText(this.GetDevFileName())));
		}
		// Applies the saved area-targeting choice to HeroCombat as soon as settings load.
		HeroCombat.UseAreaTargeting = this.pubSettings.combatAreaTarget;
	}

	private const string oldDevFileName = "settings.json";

	private const string devFileName = "settings";

	private const string testConfirmFileName = "surgav";

	private static string pubFileName = "config";

	public DevSettings devSettings;

	public PubSettings pubSettings;
}
