/*
 * Static entry point for packing and unpacking that routes every call to one shared JsonPacker.
 */
using BattleServer.Shared.Message;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace BattleServer.Shared.Packer
{
	public static class PackerManager
	{
        /// <summary>
        /// Pre-filled with an empty list for every Command value, so _UnpackDebug can add timings
        /// without checking for the key first.
        /// </summary>
        private static Dictionary<Command, List<int>> messages = Enum.GetValues(typeof(Command)).Cast<Command>().ToDictionary(command => command, command => new List<int>());

        public static Dictionary<Command, List<int>> Messages
        {
            get
            {
                return messages;
            }
        }

		private static IPacker packer = new JsonPacker();

		static PackerManager()
		{
		}

        public static IMessage Unpack(byte[] bytes)
        {
			return _Unpack(bytes);
        }

        /// <summary>
        /// Gives the same result as Unpack, but also records the elapsed Environment.TickCount
        /// milliseconds under the message's command.
        /// </summary>
        public static IMessage _UnpackDebug(byte[] bytes)
        {
            var s = System.Environment.TickCount;

            var result = _Unpack(bytes);

            var times = System.Environment.TickCount - s;
            messages[result.command].Add(times);
            return result;
        }

        public static IMessage _Unpack(byte[] bytes)
        {
            return packer.Unpack(bytes);
        }

		public static byte[] Pack(IMessage msg)
		{
			return packer.Pack(msg);
		}
	}
}
