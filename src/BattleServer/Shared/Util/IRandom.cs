/*
 * Random source giving a double and an integer between min and max.
 */
namespace BattleServer.Shared.Util
{
	internal interface IRandom
	{
		double NextDouble();
		int Next(int min, int max);
	}
}
