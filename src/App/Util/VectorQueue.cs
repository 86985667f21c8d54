/*
 * Keeps a window of recent Vector3 samples and averages them. Enqueue drops the oldest sample once
 * the count reaches MaxCount.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.Util {
	public class VectorQueue : Queue<Vector3> {
		public int MaxCount { get; protected set; }

		public VectorQueue(int maxCount) {
			MaxCount = maxCount;
		}

		public Vector3 Average() {
			Vector3 result = Vector3.zero;
			foreach (var item in this) {
				result += item;
			}
			return result / Count;
		}

		public new void Enqueue(Vector3 item) {
			base.Enqueue(item);
			// The check runs after the add, so the queue settles at MaxCount - 1 items: MaxCount 5
			// keeps 4.
			if (MaxCount <= Count) {
				Dequeue();
			}
		}
	};
}
