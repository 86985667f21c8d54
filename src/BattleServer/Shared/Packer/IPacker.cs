/*
 * Converts messages to byte arrays and back, untyped or as a requested message type.
 */
using BattleServer.Shared.Message;

namespace BattleServer.Shared.Packer
{
	public interface IPacker
	{
		byte[] Pack(IMessage msg);
		IMessage Unpack(byte[] buf);
		T UnpackToMsg<T>(byte[] buf) where T : IMessage;
	}
}
