/*
 * Runs the onLongPress delegates once a press has been held for CallFrame fixed steps without a
 * drag. Counting happens in FixedUpdate between OnPress(true) and the release.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.View.Common.Button{
	public class LongPress : ButtonBase {
		public List<EventDelegate> onLongPress = new List<EventDelegate>();
		private bool isStarted = false;
		private bool isRunning = false;
		private int flame = 0;
		public int CallFrame = 15;

		void Reset() {
			this.isStarted = false;
			this.isRunning = false;
			flame = 0;
		}

		void FixedUpdate() {
			if(this.isStarted) {
				if(this.isRunning) {
					// The first fixed step after the press only sets isRunning, so with CallFrame
					// 15 the delegates run on the 16th step. Reset runs before them, so they fire
					// once per press.
					flame ++;
					if(flame >= CallFrame) {
						this.Reset();
						EventDelegate.Execute(this.onLongPress);
					}
				} else {
					this.isRunning = true;
				}
			}
		}

		public void OnPress(bool isPress) {
			this.isStarted = isPress;
			if(isPress) {
			} else {
				this.Reset();
			}
		}
		
		public void OnDrag() {
			// A drag stops the counting but keeps the count; OnPress(false) on release clears it.
			this.isStarted = false;
		}

		public void AddOnLongPress(MonoBehaviour com, string methodName) {
			EventDelegate e = new EventDelegate(com, methodName);
			this.onLongPress.Add(e);
		}
	}
}
