// Stand-in for the U3D.Threading.Tasks plug-in: Task.Run runs work on the thread pool, and
// Task.RunInMainThread queues work that a hidden engine object runs on the main thread in the next
// frames, in the order it was queued.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace U3D.Threading.Tasks
{
	public class Task
	{
		static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
		static MainThreadRunner runner;

		public static void Run(Action action)
		{
			EnsureRunner();
			System.Threading.Tasks.Task.Run(action);
		}

		public static void RunInMainThread(Action action)
		{
			mainThreadQueue.Enqueue(action);
		}

		static void EnsureRunner()
		{
			// The runner is an engine object, so it is made on the main thread only: by Run, which is
			// called from there (RunInMainThread is called from the workers).
			if (runner == null)
			{
				var go = new GameObject("U3D.Threading.Tasks");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<MainThreadRunner>();
			}
		}

		class MainThreadRunner : MonoBehaviour
		{
			void Update()
			{
				// Work queued while running waits for the next frame.
				int count = mainThreadQueue.Count;
				Action action;
				while (count-- > 0 && mainThreadQueue.TryDequeue(out action))
				{
					action();
				}
			}
		}
	}
}
