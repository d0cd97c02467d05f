// Stand-in for the Unity engine: Time on a fixed frame step, and what a coroutine can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// Each frame is a fixed thirtieth of a second, where Unity measures real frame time.
		/// </summary>
		const double Step = 1.0 / 30.0;
		static double t, ut;

		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime => (float)Step;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time => (float)t;
		public static float unscaledTime => (float)ut;
		/// <summary>
		/// This advances with frames only, like unscaledTime, and not with wall-clock time as in
		/// Unity.
		/// </summary>
		public static float realtimeSinceStartup => (float)ut;
		public static int frameCount { get; private set; }
		internal static float fixedTime;

		internal static void Advance()
		{
			frameCount++;
			deltaTime = (float)(Step * timeScale);
			t += deltaTime;
			ut += Step;
		}

		internal static void Reset()
		{
			t = ut = 0;
			fixedTime = deltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
		internal Coroutine(MonoBehaviour owner) { this.owner = owner; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Run as a nested routine that yields a frame while keepWaiting holds.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public virtual bool isDone => done;
		/// <summary>
		/// This is only 0 or 1; Unity also reports values in between while an operation loads.
		/// </summary>
		public virtual float progress => isDone ? 1f : 0f;
	}
}
