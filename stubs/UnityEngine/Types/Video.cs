// Stand-in for the Unity engine: VideoPlayer. Nothing is shown: a video plays silently on game time and ends after its length.
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler prepareCompleted;
		public event EventHandler loopPointReached;

		// The file is not read: every video lasts this long.
		const double Length = 3.0;
		bool preparing, prepared, playing;
		readonly Dictionary<ushort, AudioSource> targetAudioSources = new Dictionary<ushort, AudioSource>();
		readonly Dictionary<ushort, bool> audioTracksEnabled = new Dictionary<ushort, bool>();

		public string url { get; set; } = "";
		public bool playOnAwake { get; set; } = true;
		public bool isLooping { get; set; }
		public float targetCameraAlpha { get; set; } = 1f;
		public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public ushort controlledAudioTrackCount { get; set; }
		public double time { get; set; }

		public void EnableAudioTrack(ushort trackIndex, bool enabled) => audioTracksEnabled[trackIndex] = enabled;
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targetAudioSources[trackIndex] = source;

		public void Prepare() { if (!prepared) { preparing = true; Tick(); } }
		public void Play() { Prepare(); playing = true; Tick(); }
		public void Stop() { preparing = prepared = playing = false; time = 0; }

		// The players being prepared or played; the player loop moves them on each frame, after the scripts' Update.
		static readonly List<VideoPlayer> busy = new List<VideoPlayer>();
		void Tick() { if (!busy.Contains(this)) busy.Add(this); }

		internal static void Advance()
		{
			busy.RemoveAll(v => !v || !(v.preparing || v.playing));
			foreach (VideoPlayer v in busy.ToArray())
			{
				if (!v.enabled || !v.gameObject.activeInHierarchy) continue;
				if (v.preparing)
				{
					v.preparing = false;
					v.prepared = true;
					v.prepareCompleted?.Invoke(v);
					continue;
				}
				if (!v.playing) continue;
				v.time += Time.deltaTime;
				if (v.time < Length) continue;
				if (v.isLooping) v.time %= Length;
				else v.playing = false;
				v.loopPointReached?.Invoke(v);
			}
		}
	}
}
