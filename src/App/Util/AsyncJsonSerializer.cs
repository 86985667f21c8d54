/*
 * Runs message unpacking, or a pack-then-unpack copy, on a background task one request at a time.
 * Results are handed back on the main thread in request order. Requests wait in a shared queue,
 * and each completion dequeues its item and starts the next.
 */
using System;
using System.Collections.Generic;

using BattleServer.Shared.Message;
using BattleServer.Shared.Packer;
using BattleServer.Shared.UnityWrap;

using U3D.Threading.Tasks;

namespace App.Util
{
	public class AsyncJsonSerializer 
	{		
		private class QueueDeserializeItem{
			public IMessage message;
			public byte[] bytes;
			public Action<IMessage> callback;
		}
		private static Queue<QueueDeserializeItem> queue = new Queue<QueueDeserializeItem>();

        public static void DuplicateMessageAsync(IMessage message, Action<IMessage> callback) {
            MessageAsync(message, null, callback);
        }

		public static void DeserializeMessageAsync(byte[] bytes, Action<IMessage> callback) {
            MessageAsync(null, bytes, callback);
		}

        public static void MessageAsync(IMessage message, byte[] bytes, Action<IMessage> callback, bool inQueue = false) {
			if (!inQueue) {
				queue.Enqueue(new QueueDeserializeItem { message = message, bytes = bytes, callback = callback });
			}

			// A new request starts only when it is alone in the queue; with three quick calls, the
			// first runs and the other two are started in turn by completions.
			if (queue.Count == 0 || (!inQueue && queue.Count > 1)) return;

			Task.Run (() => {
				IMessage copy = null;
				bool unpacked = false;
				try {
                if(message != null && bytes == null) {
                    bytes = PackerManager.Pack(message);
                }
				copy = PackerManager.Unpack(bytes);
				unpacked = true;
				} catch (Exception) {
				}
				Task.RunInMainThread(() => {
					if (unpacked) {
						callback(copy);
					}
					queue.Dequeue();
					if(queue.Count > 0) {
						var next = queue.Peek ();
						MessageAsync(next.message, next.bytes, next.callback, true);
					}
				});
			});
		}
	}
}
