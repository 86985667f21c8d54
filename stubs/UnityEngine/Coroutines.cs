// Stands in for the Unity engine's coroutines and yield instructions. Engine.Frame resumes them after Update
// (and WaitForEndOfFrame after LateUpdate). A coroutine stops with its MonoBehaviour (disabled GameObject, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Func<bool> ready;
		internal bool endOfFrame, done, stepping;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Step has no case for this type, so it is handled like any other yielded value: the coroutine
	/// resumes after Update in the next frame. Unity resumes it after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal volatile bool done = true;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress here is only 0 or 1, and priority and allowSceneActivation change nothing.
		/// Unity reports fractional progress and holds a scene load at 0.9 while
		/// allowSceneActivation is false.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObjectValue.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.done || co.stepping) return;
			co.stepping = true;
			co.ready = null;
			co.endOfFrame = false;
			try
			{
				while (!co.done)
				{
					IEnumerator top = co.stack.Peek();
					bool moved;
					try { moved = top.MoveNext(); }
					catch (Exception e)
					{
						Debug.LogException(e);
						Finish(co, false);
						return;
					}
					if (co.done) return;
					if (!moved)
					{
						co.stack.Pop();
						if (co.stack.Count == 0) { Finish(co, true); return; }
						continue;
					}
					object current = top.Current;
					int frame = Time.frameCount;
					switch (current)
					{
						case IEnumerator nested:
							co.stack.Push(nested);
							continue;
						case Coroutine child:
							if (child.done) continue;
							child.waiters.Add(co);
							co.ready = () => child.done;
							return;
						case WaitForSeconds wait:
							float until = Time.time + wait.seconds;
							co.ready = () => Time.frameCount > frame && Time.time >= until;
							return;
						case WaitForEndOfFrame _:
							co.endOfFrame = true;
							return;
						case AsyncOperation op:
							co.ready = () => op.isDone;
							return;
						default:
							co.ready = () => Time.frameCount > frame;
							return;
					}
				}
			}
			finally { co.stepping = false; }
		}

		static void Finish(Coroutine co, bool resumeWaiters)
		{
			co.done = true;
			running.Remove(co);
			if (!resumeWaiters) return;
			foreach (Coroutine w in co.waiters.ToArray())
				if (!w.done && w.ready != null && w.ready()) Step(w);
			co.waiters.Clear();
		}

		internal static void ResumeFrame()
		{
			foreach (Coroutine co in running.ToArray())
				if (!co.done && !co.endOfFrame && co.ready != null && co.ready()) Step(co);
		}

		/// <summary>Those waiting then; one that waits for the end of frame again waits for the next frame's.</summary>
		internal static void ResumeEndOfFrame()
		{
			foreach (Coroutine co in running.Where(c => !c.done && c.endOfFrame).ToArray())
				if (!co.done && co.endOfFrame) Step(co);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in running.Where(c => c.owner == (object)owner && c.root == routine).ToArray()) Finish(co, false);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.owner == (object)owner) Finish(routine, false);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in running.Where(c => c.owner == (object)owner && c.methodName == methodName).ToArray()) Finish(co, false);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in running.Where(c => c.owner == (object)owner).ToArray()) Finish(co, false);
		}

		internal static void Clear() { running.Clear(); }
	}
}
