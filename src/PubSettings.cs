/*
 * Serializable record of the player's options: audio mutes and volumes, interface, event and
 * combat preferences, key bindings and the restartScreen values. Each field starts from a
 * GeneralSettings default or a fixed value.
 */
using System;

/// <summary>
/// The player's options, saved in the file "config". Defaults are the game's general settings.
/// </summary>
[Serializable]
public class PubSettings
{
	/// <summary>
	/// Mute flags are held apart from the volume levels below.
	/// </summary>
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
	// Slider options hold the slider's position (0..1): a default value is placed on its range.
	public float musicLoopDelay = (float)(GeneralSettings.DefaultMusicLoopDelay - GeneralSettings.MinimumMusicLoopDelay) / (GeneralSettings.MaximumMusicLoopDelay - GeneralSettings.MinimumMusicLoopDelay);

	public float tooltipDelay = GeneralSettings.DefaultTooltipDelay;
	public bool tooltipShow = true;
	public float easeSpeed = (GeneralSettings.EaseDefaultSpeed - GeneralSettings.EaseMinSpeed) / (GeneralSettings.EaseMaxSpeed - GeneralSettings.EaseMinSpeed);
	public bool easeScroll = true;
	public float scrollSpeed = 0.5f;
	public float cameraSpeed = 0.5f;
	/// <summary>
	/// The float cast makes the division floating-point, e.g. a default of 4 on a range 2..10 is
	/// stored as (4-2)/(10-2) = 0.25; with integer constants, dividing without the cast would
	/// truncate such a position to 0.
	/// </summary>
	public float gfxLevel = (float)(GeneralSettings.DefaultGfxLevel - GeneralSettings.MinimumGfxLevel) / (GeneralSettings.MaximumGfxLevel - GeneralSettings.MinimumGfxLevel);
	public float fontScale = (float)(GeneralSettings.DefaultFontSize - GeneralSettings.MinFontSize) / (GeneralSettings.MaxFontSize - GeneralSettings.MinFontSize);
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

	/// <summary>
	/// Key bindings are serialized as a nested object within these options.
	/// </summary>
	public KeybindingSave keybindings = new KeybindingSave();

	public int loadingTipIndex;

	/// <summary>
	/// Each defaults to -1 rather than a real screen size, refresh rate or mode.
	/// </summary>
	public int restartScreenWidth = -1;
	public int restartScreenHeight = -1;
	public int restartScreenRefresh = -1;
	public int restartScreenMode = -1;
}
