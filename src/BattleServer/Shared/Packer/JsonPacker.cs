/*
 * Converts messages to and from UTF-8 JSON bytes using JsonFx.
 */
using System;
using System.Linq;
using System.Text;
using BattleServer.Shared.Message;
using JsonFx;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Packer
{
	/// <summary>
	/// JSON Packer
	/// </summary>
	public class JsonPacker : IPacker
	{
		public JsonPacker(){}

        private string currentJson;
		/// <summary>
		/// Pack to byte[].
		/// </summary>
		/// <param name="msg">Message.</param>
		public byte[] Pack(IMessage msg)
		{
			string ret = JsonWriter.Serialize(msg);
			return Encoding.UTF8.GetBytes(ret);
		}

		/// <summary>
		/// Unpack to IMessage.
		/// </summary>
		/// <param name="buf">Buffer.</param>
		public IMessage Unpack(byte[] buf)
		{
            // Deserializes the buffer once as XMessage only to read its command. Commands.Cast
            // then decodes the same buffer again into the type for that command.
            var _command = UnpackToMsg<XMessage>(buf).command;
            return Commands.Cast(this, _command, buf);
		}

		public T UnpackToMsg<T>(byte[] buf) where T:IMessage
		{
            return UnpackToType<T>(buf);
		}

        /// <summary>
        /// Unlike UnpackToMsg, this accepts any type, not only IMessage types.
        /// </summary>
        public T UnpackToType<T>(byte[] buf)
        {
            var json = Encoding.UTF8.GetString(buf);
			return JsonSerializer.Deserialize<T>(json);
        }
	}
}
