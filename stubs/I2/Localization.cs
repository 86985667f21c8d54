// Stand-in for the I2 Localization plug-in (namespace I2.Loc): Get looks the key up in the game's own
// Localization table. It refers to that game class, so it compiles with the game (src/Game.csproj).
namespace I2.Loc
{
	public static class Localization
	{
		public static string Get(string key)
		{
			return global::Localization.Get(key);
		}
	}
}
