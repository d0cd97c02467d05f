// Stand-in for the Unity engine: UnityEvent and UnityAction, a list of listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> calls = new List<Delegate>();
		/// <summary>
		/// This stub has no persistent listeners, so this clears every one. Unity's version keeps
		/// the listeners set up in the editor.
		/// </summary>
		public void RemoveAllListeners() => calls.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c.Equals(call));
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(c => c.Equals(call));
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}
