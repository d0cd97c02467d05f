// Stand-in for the Unity engine: AudioSource and the audio mixer. Nothing is heard: a source plays its clip silently on game time.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		AudioClip clipValue;
		bool running, paused;
		float startPos, startTime;

		public float volume { get; set; } = 1f;
		public float panStereo { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public AudioClip clip { get => clipValue; set { Stop(); clipValue = value; } }

		float Elapsed => startPos + Mathf.Max(0f, Time.time - startTime);

		public float time
		{
			get
			{
				if (!running) return startPos;
				float len = clipValue != null ? clipValue.length : 0f;
				return len <= 0f ? 0f : loop ? Elapsed % len : Mathf.Min(Elapsed, len);
			}
			set { startPos = value; startTime = Time.time; }
		}

		public bool isPlaying => running && clipValue != null && (loop || Elapsed < clipValue.length);

		public void Play() => PlayDelayed(0f);
		public void PlayDelayed(float delay)
		{
			if (running) startPos = 0f;
			running = true;
			paused = false;
			startTime = Time.time + delay;
		}
		public void Pause()
		{
			if (!isPlaying) return;
			startPos = time;
			running = false;
			paused = true;
		}
		public void UnPause()
		{
			if (!paused) return;
			paused = false;
			running = true;
			startTime = Time.time;
		}
		public void Stop() { running = paused = false; startPos = 0f; }
	}
}

namespace UnityEngine.Audio
{
	// A blank mixer: groups and snapshots are there under any name asked for.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
		internal AudioMixerSnapshot currentSnapshot;

		/// <summary>
		/// Any name is stored and true returned, where Unity returns false for a name that is not
		/// an exposed parameter.
		/// </summary>
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			List<AudioMixerGroup> found = groups.FindAll(g => g.name.Contains(subPath));
			if (found.Count == 0) { found.Add(new AudioMixerGroup { name = subPath, audioMixer = this }); groups.Add(found[0]); }
			return found.ToArray();
		}

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			if (!snapshots.TryGetValue(name, out AudioMixerSnapshot s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
			return s;
		}
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixer audioMixer;
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixer audioMixer;
		/// <summary>
		/// The snapshot switches at once and timeToReach is ignored, where Unity blends to it over
		/// that many seconds.
		/// </summary>
		public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
	}
}
