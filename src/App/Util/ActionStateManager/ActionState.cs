/*
 * Base class for per-owner states that schedule callbacks to run after a delay, measured on an
 * internal clock that only Update advances. The wait calls queue entries stamped with the current
 * clock. Each Update adds the frame delta and then fires and removes every entry whose fire time
 * has been passed. Keyed entries can be cancelled by key, and ClearAction drops them all.
 */
using App.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util.ActionStateManager
{
	public abstract class ActionState<T>
	{
		protected class DelayAction
		{
			public string key;
			public float currentTime;
			public float fireTime;
			public Action action;

			public DelayAction(string key, float currentTime, float fireTime, Action action)
			{
				this.key = key;
				this.currentTime = currentTime;
				this.fireTime = fireTime;
				this.action = action;
			}
		}

		protected T owner;
		/// <summary>
		/// Seconds accumulated from Update deltas since the state was created. It is never reset
		/// here.
		/// </summary>
		protected float currentTime = 0;

		protected List<DelayAction> actions = new List<DelayAction>();

		public ActionState()
		{
		}

		public ActionState(T owner)
		{
			SetOwner(owner);
		}

		public void SetOwner(T owner)
		{
			this.owner = owner;
		}

		public virtual void Update(float aDeltaTime)
		{
			currentTime += aDeltaTime;
			ExecuteDelayActions();
		}

		protected void WaitAction(float duration, Action action)
		{
			// Unkeyed actions all share string.Empty as their key, so removing by that key cancels
			// every one of them.
			actions.Add(new DelayAction(string.Empty, currentTime, currentTime + duration, action));
		}

		protected void WaitActionKey(string key, float duration, Action action)
		{
			actions.Add(new DelayAction(key, currentTime, currentTime + duration, action));
		}

		public void ClearAction()
		{
			actions.Clear();
		}

		public bool RemoveWaitActionKey(string key)
		{
			// Returns true when at least one entry with that key was removed, and removes every
			// duplicate key at once.
			return actions.RemoveAll(a => a.key == key) > 0;
		}

		protected void ExecuteDelayActions()
		{
			// Matches are copied first so that callbacks can queue new actions without changing
			// the list being iterated. The test is less-than, so an action queued at time 0 with
			// duration 1 fires on the first Update that takes the clock past 1.
			var execList = actions.FindAll(action => action.fireTime < currentTime);
			foreach (var exe in execList)
			{
				exe.action();
				actions.Remove(exe);
			}
		}
	}
}
