/*
 * Implements IPacker explicitly, so calls need an IPacker reference; every method returns null or
 * default.
 */
using BattleServer.Shared.Message;
using JsonFx;

namespace BattleServer.Shared.Packer
{
	public class BinaryStreamPacker : IPacker
	{
		byte[] IPacker.Pack(IMessage msg)
		{
			return null;
		}
		IMessage IPacker.Unpack(byte[] buf)
		{
			return null;
		}
		T IPacker.UnpackToMsg<T>(byte[] buf)
		{
			return default(T);
		}
    }
}
