/*
 * Holds playback state for one AudioSource: the clip with its volume, loop and random-position
 * options, plus current and target volumes and fade timings.
 */
using UnityEngine;

public class Music
{
	public AudioSource audioSource;
	public float volumeTarget = 1;
	public float curVolume = 1;
	public AudioClip playAudioClip;
	public float playVolume;
	public bool playLoop;
	public bool playRandomPosition;
	public bool fadeOut;
	public float volumeFastFadeTime = 0.7f;
	public float volumeSlowFadeTime = 5;

	public float linearVolume = 1;
	public float volumeFadeTime = 0;

}
