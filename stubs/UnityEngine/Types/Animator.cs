// Stand-in for the Unity engine: Animator. No controller data is here: it holds its parameters, and a played state plays a blank clip named after it.
using System;
using System.Collections.Generic;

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
		public void SetInteger(string name, int value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is true;

		public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
			clip = new AnimationClip { name = stateName };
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
