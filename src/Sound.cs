/*
 * Plays interface sound effects from pools and one music track, and turns linear volumes and mute
 * flags into AudioMixer decibel parameters. Awake adds the music AudioSource, loads the mixer and
 * selects the fast fade, and Start fills the effect pools unless the game says sounds are not
 * needed. Named helpers such as ClickSfx go through the string PlaySfx, which debounces repeats
 * and finds the pool, while the AudioSource overloads handle sources the caller owns. Music
 * changes are queued: a zero target volume is set, and Update fades the track and starts the next
 * clip once it is nearly silent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Sound : MonoBehaviour
{
	private void Awake()
	{
		this.music.audioSource = base.gameObject.AddComponent<AudioSource>();
		this.mixer = Resources.Load<AudioMixer>("AudioMixer");
		// Starts with the fast fade time; MusicSetFastFade(false) switches to the slow one.
		this.MusicSetFastFade(true);
	}

	private void Start()
	{
		this.LoadSounds();
	}

	private void LoadSounds()
	{
		// The list is created even when sounds are skipped, so GetSfxPool then returns null
		// instead of failing. Every named sound is then dropped, with a warning only when
		// audiowarning is set.
		this.sfxPoolList = new List<SfxPool>();
		if (!Game.IsNeedLoadSounds())
		{
			return;
		}
		foreach (SfxAsset folder in new SfxAsset[]
		{
			SfxAsset.Coins,
			SfxAsset.Click,
			SfxAsset.CaravanMove,
			SfxAsset.CloseBook,
			SfxAsset.DragDrop,
			SfxAsset.Error,
			SfxAsset.Mount,
			SfxAsset.Paper,
			SfxAsset.Paging,
			SfxAsset.NodeClick,
			SfxAsset.MarketUI,
			SfxAsset.FactionUI,
			SfxAsset.StoryUI,
			SfxAsset.MansioUI,
			SfxAsset.DeputyAssign,
			SfxAsset.GeneralCamp,
			SfxAsset.SettlementCamp,
			SfxAsset.LeaveSettlement,
			SfxAsset.EventHover
		})
		{
			// Every pool is created with root UI and category None, which is the category PlaySfx
			// and EventHoverSfx look up.
			this.sfxPoolList.Add(new SfxPool(SfxRoot.UI, SfxCategory.None, folder));
		}
	}

	/// <summary>
	/// A linear search in which the first pool with the same category and folder wins. Before Start
	/// creates the list, the result is null.
	/// </summary>
	private SfxPool GetSfxPool(SfxCategory category, string asset)
	{
		if (this.sfxPoolList == null)
		{
			return null;
		}
		foreach (SfxPool sfxPool in this.sfxPoolList)
		{
			if (sfxPool.category == category && sfxPool.folder == asset)
			{
				return sfxPool;
			}
		}
		return null;
	}

	/// <summary>
	/// Converts a linear 0..1 volume to decibels: 1 gives 0 dB and 0.5 gives about -6.02 dB.
	/// Exactly 0 maps to -80 dB, the floor the mute methods also use, because the logarithm of 0 is
	/// negative infinity.
	/// </summary>
	public static float VolumeToDecibel(float volume)
	{
		if (volume == 0f)
		{
			return -80f;
		}
		return 20f * Mathf.Log10(volume);
	}

	/// <summary>
	/// The inverse of VolumeToDecibel: -6.02 dB gives about 0.5, and anything at or below -80 dB
	/// gives 0.
	/// </summary>
	public static float DecibelToVolume(float decibel)
	{
		if (decibel <= -80f)
		{
			return 0f;
		}
		return Mathf.Pow(10f, decibel / 20f);
	}

	/// <summary>
	/// Needs the static game and its settings to be set. Each call also writes the matching mixer
	/// parameter.
	/// </summary>
	public void LoadSettings()
	{
		this.MuteMaster(Sound.game.settings.pubSettings.muteMaster);
		this.MuteMusic(Sound.game.settings.pubSettings.muteMusic);
		this.MuteSfx(Sound.game.settings.pubSettings.muteSfx);
		this.MuteAmbient(Sound.game.settings.pubSettings.muteAmbient);
		this.MuteNarration(Sound.game.settings.pubSettings.muteNarration);
		this.SetMasterVolume(Sound.game.settings.pubSettings.masterVolume);
		this.SetMusicVolume(Sound.game.settings.pubSettings.musicVolume);
		this.SetSfxVolume(Sound.game.settings.pubSettings.sfxVolume);
		this.SetAmbientVolume(Sound.game.settings.pubSettings.ambientVolume);
		this.SetNarrationVolume(Sound.game.settings.pubSettings.narrationVolume);
	}

	/// <summary>
	/// Keeps the linear value for unmuting and for final-volume math, then writes its decibel form.
	/// The effects parameter in the mixer is named SoundVolume.
	/// </summary>
	public void SetSfxVolume(float volume)
	{
		this.sfxVolume = volume;
		this.mixer.SetFloat("SoundVolume", Sound.VolumeToDecibel(volume));
	}

	public void SetMusicVolume(float volume)
	{
		this.musicVolume = volume;
		this.mixer.SetFloat("MusicVolume", Sound.VolumeToDecibel(volume));
	}

	public void SetMasterVolume(float volume)
	{
		this.masterVolume = volume;
		this.mixer.SetFloat("MasterVolume", Sound.VolumeToDecibel(volume));
	}

	public void SetAmbientVolume(float volume)
	{
		this.ambientVolume = volume;
		this.mixer.SetFloat("AmbientVolume", Sound.VolumeToDecibel(volume));
	}

	public void SetNarrationVolume(float volume)
	{
		this.narrationVolume = volume;
		this.mixer.SetFloat("NarrationVolume", Sound.VolumeToDecibel(volume));
	}

	public float GetAmbientVolume()
	{
		return this.ambientVolume;
	}

	public float GetNarrationVolume()
	{
		return this.narrationVolume;
	}

	public float GetSfxVolume()
	{
		return this.sfxVolume;
	}

	public float GetMusicVolume()
	{
		return this.musicVolume;
	}

	public float GetMasterVolume()
	{
		return this.masterVolume;
	}

	/// <summary>
	/// Squares the product of the three factors and clamps it to 0..1. Example: volume 1, group 0.5
	/// and master 1 give 0.5, then 0.25.
	/// </summary>
	public float GetFinalSfxVolume(float volume, float groupVolume)
	{
		float linearVolume = volume * groupVolume * this.masterVolume;
		return Mathf.Clamp(linearVolume * linearVolume, 0f, 1f);
	}

	public float GetFinalMusicVolume(float volume)
	{
		float linearVolume = volume * this.musicVolume * this.masterVolume;
		return Mathf.Clamp(linearVolume * linearVolume, 0f, 1f);
	}

	/// <summary>
	/// Only Sound and Ambience have a stored group volume; every other group, Narration included,
	/// gets 1.
	/// </summary>
	public float GetGroupVolume(AudioGroup group)
	{
		if (group != AudioGroup.Sound)
		{
			if (group == AudioGroup.Ambience)
			{
				return this.ambientVolume;
			}
		}
		else
		{
			return this.sfxVolume;
		}
		return 1f;
	}

	/// <summary>
	/// Ignores the same asset requested again within 0.25 s. Example: Click at 10.0 s plays, Click
	/// at 10.2 s returns null and Click at 10.3 s plays. A different asset in between clears the
	/// block.
	/// </summary>
	public AudioSource PlaySfx(string asset, AudioGroup group = AudioGroup.Sound, float delay = 0f, bool loop = false, float volume = 1f)
	{
		if (asset == this.lastPlayAsset && Time.time < this.lastPlayTime + 0.25f)
		{
			return null;
		}
		// The time is recorded before the pool lookup, so a missing asset also blocks itself for
		// 0.25 s.
		this.lastPlayAsset = asset;
		this.lastPlayTime = Time.time;
		SfxPool sfxPool = this.GetSfxPool(SfxCategory.None, asset);
		if (sfxPool == null)
		{
			if (Sound.audiowarning)
			{
				Debug.LogWarning("UI sfx not asset found: " + asset);
			}
			return null;
		}
		return sfxPool.PlaySfx(group, delay, loop, volume);
	}

	/// <summary>
	/// Adds a new AudioSource to this GameObject on every call; the caller owns it and should
	/// release it with DestroySfx. A resource that is missing or not an AudioClip leaves clip null.
	/// </summary>
	public AudioSource LoadSfx(string asset)
	{
		AudioSource audioSource = base.gameObject.AddComponent<AudioSource>();
		audioSource.clip = (Resources.Load("Big/Sound/" + asset) as AudioClip);
		return audioSource;
	}

	public AudioSource LoadSfx(AudioClip clip)
	{
		AudioSource audioSource = base.gameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		return audioSource;
	}

	/// <summary>
	/// After this call, callers must drop their own reference, because a destroyed component
	/// compares as false.
	/// </summary>
	public void DestroySfx(AudioSource audioSource)
	{
		if (!audioSource)
		{
			return;
		}
		this.StopSfx(audioSource);
		UnityEngine.Object.Destroy(audioSource);
		audioSource = null;
	}

	/// <summary>
	/// Does nothing while master or the source's group is muted, so a sound asked for during a mute
	/// does not start later. A source that is already playing is paused first, which lets the next
	/// check pass, so it is reconfigured and played again.
	/// </summary>
	public void PlaySfx(AudioSource audioSource, AudioGroup group = AudioGroup.Sound, float delay = 0f, bool loop = false, float volume = 1f, float pan = 0f)
	{
		if (this.muteMaster)
		{
			return;
		}
		if (group == AudioGroup.Sound && this.muteSfx)
		{
			return;
		}
		if (group == AudioGroup.Narration && this.muteNarration)
		{
			return;
		}
		if (group == AudioGroup.Ambience && this.muteAmbient)
		{
			return;
		}
		if (audioSource && audioSource.isPlaying)
		{
			audioSource.Pause();
		}
		if (!(audioSource && !audioSource.isPlaying))
		{
			return;
		}
		// Routes the source to the first mixer group whose path matches the AudioGroup name.
		audioSource.outputAudioMixerGroup = this.mixer.FindMatchingGroups(group.ToString())[0];
		audioSource.loop = loop;
		audioSource.volume = volume;
		audioSource.panStereo = pan;
		if (delay > 0f)
		{
			audioSource.PlayDelayed(delay);
			return;
		}
		audioSource.Play();
	}

	/// <summary>
	/// The mute checks mirror PlaySfx, so sources in a muted group are left as they are.
	/// </summary>
	public void PauseSfx(AudioSource audioSource, AudioGroup group = AudioGroup.Sound)
	{
		if (this.muteMaster)
		{
			return;
		}
		if (group == AudioGroup.Sound && this.muteSfx)
		{
			return;
		}
		if (group == AudioGroup.Narration && this.muteNarration)
		{
			return;
		}
		if (group == AudioGroup.Ambience && this.muteAmbient)
		{
			return;
		}
		if (!audioSource || !audioSource.isPlaying)
		{
			return;
		}
		audioSource.Pause();
	}

	/// <summary>
	/// Only a non-null source that is not playing is unpaused.
	/// </summary>
	public void ContinueSfx(AudioSource audioSource, AudioGroup group = AudioGroup.Sound)
	{
		if (this.muteMaster)
		{
			return;
		}
		if (group == AudioGroup.Sound && this.muteSfx)
		{
			return;
		}
		if (group == AudioGroup.Narration && this.muteNarration)
		{
			return;
		}
		if (group == AudioGroup.Ambience && this.muteAmbient)
		{
			return;
		}
		if (!audioSource || audioSource.isPlaying)
		{
			return;
		}
		audioSource.UnPause();
	}

	public void StopSfx(AudioSource audioSource)
	{
		if (!audioSource || !audioSource.isPlaying)
		{
			return;
		}
		audioSource.Stop();
	}

	/// <summary>
	/// Returns the clip's own length in seconds, ignoring loop and delay, and assumes clip is set.
	/// </summary>
	public float GetSfxLength(AudioSource audioSource)
	{
		if (audioSource)
		{
			return audioSource.clip.length;
		}
		return 0f;
	}

	/// <summary>
	/// Forces the mixer to the -80 dB floor but keeps the stored volume, so unmuting restores the
	/// earlier level.
	/// </summary>
	public void MuteMaster(bool mute)
	{
		this.muteMaster = mute;
		this.mixer.SetFloat("MasterVolume", mute ? -80f : Sound.VolumeToDecibel(this.masterVolume));
	}

	public void MuteMusic(bool mute)
	{
		this.muteMusic = mute;
		this.mixer.SetFloat("MusicVolume", mute ? -80f : Sound.VolumeToDecibel(this.musicVolume));
	}

	public void MuteSfx(bool mute)
	{
		this.muteSfx = mute;
		this.mixer.SetFloat("SoundVolume", mute ? -80f : Sound.VolumeToDecibel(this.sfxVolume));
	}

	public void MuteAmbient(bool mute)
	{
		this.muteAmbient = mute;
		this.mixer.SetFloat("AmbientVolume", mute ? -80f : Sound.VolumeToDecibel(this.ambientVolume));
	}

	public void MuteNarration(bool mute)
	{
		this.muteNarration = mute;
		this.mixer.SetFloat("NarrationVolume", mute ? -80f : Sound.VolumeToDecibel(this.narrationVolume));
	}

	public bool IsMasterMuted()
	{
		return this.muteMaster;
	}

	public bool IsMusicMuted()
	{
		return this.muteMusic;
	}

	public bool IsSfxMuted()
	{
		return this.muteSfx;
	}

	public bool IsAmbientMuted()
	{
		return this.muteAmbient;
	}

	public bool IsNarrationMuted()
	{
		return this.muteNarration;
	}

	public void MusicSetFastFade(bool fast)
	{
		if (fast)
		{
			this.music.volumeFadeTime = this.music.volumeFastFadeTime;
			return;
		}
		this.music.volumeFadeTime = this.music.volumeSlowFadeTime;
	}

	public float MusicGetFadeTime()
	{
		return this.music.volumeFadeTime;
	}

	/// <summary>
	/// A null clip reports true. Otherwise this compares with the last requested clip, which may
	/// still be waiting for the current track to fade out.
	/// </summary>
	public bool IsMusicPlaying(AudioClip audioClip)
	{
		return !audioClip || this.music.playAudioClip == audioClip;
	}

	public void PlayMusic(AudioClip audioClip, bool loop = true, float volume = 1f, bool randomPosition = false)
	{
		if (!Game.IsNeedPlayMusic())
		{
			return;
		}
		// Asking for the clip that is already playing does nothing, so the track is not restarted.
		if (!audioClip || (this.music.audioSource.isPlaying && this.music.playAudioClip == audioClip))
		{
			return;
		}
		this.music.playAudioClip = audioClip;
		this.music.playVolume = volume;
		this.music.playLoop = loop;
		this.music.playRandomPosition = randomPosition;
		// The new clip waits while the current one fades to zero, and Update calls PlayNextMusic
		// once it is nearly silent.
		if (this.music.audioSource.isPlaying)
		{
			this.music.fadeOut = true;
			this.SetMusicTargetVolume(0f, false);
			return;
		}
		this.PlayNextMusic();
	}

	/// <summary>
	/// Starts the queued clip at zero volume and fades it up to its requested volume. With no
	/// queued clip, as after StopMusic, it only stops the source.
	/// </summary>
	private void PlayNextMusic()
	{
		this.music.fadeOut = false;
		if (this.music.audioSource.isPlaying)
		{
			this.music.audioSource.Stop();
		}
		this.music.curVolume = 0f;
		if (this.music.playAudioClip)
		{
			this.music.audioSource.clip = this.music.playAudioClip;
			this.music.audioSource.loop = this.music.playLoop;
			if (this.music.playRandomPosition)
			{
				// A random start is picked only within the first half of the clip.
				this.music.audioSource.time = UnityEngine.Random.Range(0f, 0.5f * this.music.playAudioClip.length);
			}
			this.music.audioSource.Play();
			this.SetMusicTargetVolume(this.music.playVolume, false);
		}
	}

	/// <summary>
	/// Clearing playAudioClip makes the fade-out end in silence instead of starting a new track.
	/// </summary>
	public void StopMusic()
	{
		if (this.music.audioSource.isPlaying)
		{
			this.music.fadeOut = true;
			this.SetMusicTargetVolume(0f, false);
		}
		this.music.playAudioClip = null;
	}

	/// <summary>
	/// Fades back toward the current track's requested volume.
	/// </summary>
	public void SetMusicTargetVolume() => SetMusicTargetVolume(this.music.playVolume);

	/// <summary>
	/// With instant, curVolume also jumps to the target; otherwise Update moves toward it over the
	/// fade time.
	/// </summary>
	public void SetMusicTargetVolume(float volume, bool instant = false)
	{
		this.music.volumeTarget = volume;
		if (instant)
		{
			this.music.curVolume = volume;
		}
	}

	/// <summary>
	/// While muted, the source is silenced and curVolume is frozen, so a pending fade-out or track
	/// change waits until unmute.
	/// </summary>
	private void Update()
	{
		if (this.muteMusic || this.muteMaster)
		{
			this.music.audioSource.volume = 0f;
			return;
		}
		// Fades in square-root space. Example: curVolume 0.25 gives root 0.5; with target 1, a
		// fade time of 2 s and a 0.1 s frame, root moves 0.05 to 0.55, so curVolume becomes
		// 0.3025.
		float rootVolume = (this.music.curVolume <= 0f) ? 0f : Mathf.Sqrt(this.music.curVolume);
		rootVolume = Mathf.MoveTowards(rootVolume, Mathf.Sqrt(this.music.volumeTarget), 1f / this.music.volumeFadeTime * Time.deltaTime);
		this.music.curVolume = rootVolume * rootVolume;
		// Below 0.01, with root under 0.1, a fade-out counts as finished and the queued clip
		// starts.
		if (this.music.fadeOut && this.music.curVolume < 0.01f)
		{
			this.PlayNextMusic();
		}
		this.music.audioSource.volume = this.GetFinalMusicVolume(this.music.curVolume);
	}

	public void LeaveSettlementSfx()
	{
		this.PlaySfx("LeaveSettlement", AudioGroup.Ambience, 0f, false, 1f);
	}

	public void CaravanMoveSfx()
	{
		this.PlaySfx("CaravanMove", AudioGroup.Sound, 0f, false, 1f);
	}

	public void CloseBookSfx()
	{
		this.PlaySfx("CloseBook", AudioGroup.Sound, 0f, false, 1f);
	}

	public void DragDropSfx()
	{
		this.PlaySfx("DragDrop", AudioGroup.Sound, 0f, false, 1f);
	}

	public void MountSfx()
	{
		this.PlaySfx("Mount", AudioGroup.Sound, 0f, false, 1f);
	}

	public void NodeClickSfx()
	{
		this.PlaySfx("NodeClick", AudioGroup.Sound, 0f, false, 1f);
	}

	public void PagingSfx()
	{
		this.PlaySfx("Paging", AudioGroup.Sound, 0f, false, 1f);
	}

	public void PaperSfx()
	{
		this.PlaySfx("Paper", AudioGroup.Sound, 0f, false, 1f);
	}

	/// <summary>
	/// The source is kept so StopStoryUISFx can stop it. If the debounce or a missing pool returned
	/// null, that stop does nothing.
	/// </summary>
	public void StoryUISFx()
	{
		this.storySfx = this.PlaySfx("StoryUI", AudioGroup.Ambience, 0f, false, 1f);
	}

	public void StopStoryUISFx()
	{
		this.StopSfx(this.storySfx);
	}

	public void MansioUISFx()
	{
		this.mansioSfx = this.PlaySfx("MansioUI", AudioGroup.Ambience, 0f, false, 1f);
	}

	public void StopMansioUISFx()
	{
		this.StopSfx(this.mansioSfx);
	}

	public void MarketUISFx()
	{
		this.marketSfx = this.PlaySfx("MarketUI", AudioGroup.Ambience, 0f, false, 1f);
	}

	public void FactionUISfx()
	{
		this.factionSfx = this.PlaySfx("FactionUI", AudioGroup.Ambience, 0f, false, 1f);
	}

	public void StopMarketUISFx()
	{
		this.StopSfx(this.marketSfx);
	}

	public void StopFactionUISfx()
	{
		this.StopSfx(this.factionSfx);
	}

	public void CompanionCircleDropSfx()
	{
		this.PlaySfx("DeputyAssign", AudioGroup.Sound, 0f, false, 1f);
	}

	public AudioSource GeneralCampSfx()
	{
		this.generalCampSfx = this.PlaySfx("GeneralCamp", AudioGroup.Ambience, 0f, false, 1f);
		return this.generalCampSfx;
	}

	public void StopGeneralCampSfx()
	{
		this.StopSfx(this.generalCampSfx);
	}

	public AudioSource SettlementCampSfx()
	{
		this.settlementCampSfx = this.PlaySfx("SettlementCamp", AudioGroup.Ambience, 0f, false, 1f);
		return this.settlementCampSfx;
	}

	public void StopSettlementCampSfx()
	{
		this.StopSfx(this.settlementCampSfx);
	}

	public void ClickSfx()
	{
		this.PlaySfx("Click", AudioGroup.Sound, 0f, false, 1f);
	}

	public void ErrorSfx()
	{
		this.PlaySfx("Error", AudioGroup.Sound, 0f, false, 1f);
	}

	public void CoinSfx()
	{
		this.PlaySfx("Coins", AudioGroup.Sound, 0f, false, 1f);
	}

	/// <summary>
	/// Caches the pool on first use and skips the string PlaySfx, so hovers are not debounced and
	/// play at half volume. While the pool is missing, the lookup and the warning repeat on every
	/// call.
	/// </summary>
	public void EventHoverSfx()
	{
		if (this.eventHoverPool == null)
		{
			string asset = "EventHover";
			this.eventHoverPool = this.GetSfxPool(SfxCategory.None, asset);
			if (this.eventHoverPool == null && Sound.audiowarning)
			{
				Debug.LogWarning("UI sfx not asset found: " + asset);
			}
		}
		SfxPool sfxPool = this.eventHoverPool;
		if (sfxPool == null)
		{
			return;
		}
		sfxPool.PlaySfx(AudioGroup.Sound, 0f, false, 0.5f);
	}

	public static Game game;

	private AudioSource generalCampSfx;

	private AudioSource settlementCampSfx;

	private AudioSource storySfx;

	private AudioSource mansioSfx;

	private AudioSource marketSfx;

	private AudioSource factionSfx;

	private float sfxVolume = 1f;

	private float musicVolume = 1f;

	private float masterVolume = 1f;

	private float ambientVolume = 1f;

	private float narrationVolume = 1f;

	private bool muteMaster;

	private bool muteMusic;

	private bool muteSfx;

	private bool muteAmbient;

	private bool muteNarration;

	private List<SfxPool> sfxPoolList;

	private Music music = new Music();

	/// <summary>
	/// Together with lastPlayTime, this is the debounce state for the string PlaySfx.
	/// </summary>
	private string lastPlayAsset;

	private float lastPlayTime;

	private AudioMixer mixer;

	/// <summary>
	/// When set, missing effect assets are logged as warnings.
	/// </summary>
	public static bool audiowarning;

	private SfxPool eventHoverPool;
}
