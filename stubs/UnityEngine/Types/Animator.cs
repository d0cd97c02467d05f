// Stand-in for the Unity engine: Animator. It holds its parameters, and a played state plays a blank clip named after it. The prefabs' controllers are not here: those the code waits on ship as Resources/Animators/<name>.json ({"parameter", "states": [{"value", "name", "length", "event"}]}); setting the parameter to a state's value plays it, and at its end its animation event is sent to the scripts of the animator's object and its parents (a placeholder holds the animator on a child of the prefab's root).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state = "";
		AnimationClip clip;

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name) => parameters[name] = true;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
			JToken s = Controllers().FirstOrDefault(c => (string)c["parameter"] == name)?["states"]?.FirstOrDefault(x => (int)x["value"] == value);
			if (s == null) return;
			Play((string)s["name"], 0);
			clip.length = (float?)s["length"] ?? 1f;
			pendingEvent = (string)s["event"];
			elapsed = 0f;
			if (!playing.Contains(this)) playing.Add(this);
		}

		static JObject[] controllers;
		static JObject[] Controllers() { if (controllers == null) controllers = Resources.LoadAll("Animators", typeof(TextAsset)).Select(t => JObject.Parse(((TextAsset)t).text)).ToArray(); return controllers; }

		// The animators playing a state with an event at its end; the player loop moves them on game time each frame, after the scripts' Update.
		static readonly List<Animator> playing = new List<Animator>();
		string pendingEvent;
		float elapsed;

		internal static void Advance()
		{
			playing.RemoveAll(a => !a || a.pendingEvent == null);
			foreach (Animator a in playing.ToArray())
			{
				if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
				a.elapsed += Time.deltaTime * a.speed;
				if (a.elapsed < a.clip.length) continue;
				string e = a.pendingEvent;
				a.pendingEvent = null;
				for (Transform t = a.transform; t != null; t = t.parent)
					foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
						if (Player.FindMethod(mb.GetType(), e) is System.Reflection.MethodInfo m)
							try { m.Invoke(mb, null); }
							catch (System.Reflection.TargetInvocationException x) { Debug.LogException(x.InnerException); }
			}
		}
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is true;

		public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
			clip = new AnimationClip { name = stateName };
			pendingEvent = null;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, clip != null ? clip.length : 0f);
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => clip != null ? new[] { new AnimatorClipInfo(clip) } : Array.Empty<AnimatorClipInfo>();
	}

	public struct AnimatorStateInfo
	{
		readonly string name;
		internal AnimatorStateInfo(string name, float length) { this.name = name; this.length = length; }
		public bool IsName(string name) => !string.IsNullOrEmpty(this.name) && (name == this.name || name == "Base Layer." + this.name);
		public float length { get; }
	}

	public struct AnimatorClipInfo
	{
		internal AnimatorClipInfo(AnimationClip clip) { this.clip = clip; }
		public AnimationClip clip { get; }
	}
}
