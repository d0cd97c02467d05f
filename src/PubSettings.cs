using System;

/// <summary>
/// The player's options, saved in the file "config". Defaults are the game's general settings.
/// </summary>
[Serializable]
public class PubSettings
{
	public bool muteMaster;
	public bool muteMusic;
	public bool muteSfx;
	public bool muteAmbient;
	public bool muteNarration;
	public float masterVolume = GeneralSettings.DefaultMasterVolume;
	public float musicVolume = GeneralSettings.DefaultMusicVolume;
	public float sfxVolume = GeneralSettings.DefaultSfxVolume;
	public float ambientVolume = GeneralSettings.DefaultAmbientVolume;
	public float narrationVolume = GeneralSettings.DefaultNarrationVolume;
	public float musicLoopDelay = GeneralSettings.DefaultMusicLoopDelay;

	public float tooltipDelay = GeneralSettings.DefaultTooltipDelay;
	public bool tooltipShow = true;
	public float easeSpeed = GeneralSettings.EaseDefaultSpeed;
	public bool easeScroll = true;
	public float scrollSpeed = 50f;
	public float cameraSpeed = 50f;
	public float gfxLevel = GeneralSettings.DefaultGfxLevel;
	public float fontScale = GeneralSettings.DefaultFontSize;
	public bool customCursor = true;
	public bool nodeTracking = true;
	public bool instantMarch;
	public bool quickCamp;
	public bool enableOpenWorldTutorials = true;
	public bool vsync = true;
	public bool showVersion = true;

	public bool animationCoC = true;
	public bool animationCrC = true;
	public bool eventToggleAll;
	public int eventIllustrationCamera = 2;
	public bool eventScrollPages;

	public float combatClashSpeed = 1.5f;
	public bool combatRoundAnnouncement = true;
	public bool combatAutoTarget;
	public bool combatAreaTarget;
	public bool hideBaseFrames;
	public bool autoSkipTurn;
	public bool combatHoverSelect;
	public bool combatOneClick;

	public KeybindingSave keybindings = new KeybindingSave();

	public int loadingTipIndex;

	public int restartScreenWidth = -1;
	public int restartScreenHeight = -1;
	public int restartScreenRefresh = -1;
	public int restartScreenMode = -1;
}
