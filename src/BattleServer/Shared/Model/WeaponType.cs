/*
 * Weapon categories; All is 13 and COUNT, the last member, is 14.
 */
namespace BattleServer.Shared.Model
{
	public enum WeaponType
	{
		Katate,
		Tanken,
		Matou,
		Maisu,
		Muchi,
		Ryoute,
		Yari,
		Kobusi,
		Makyu,
		Sinkyu,
		Roddo,
		Gakki,
		Katate2,
		All,
		COUNT
	}
}
