using BattleServer.Shared.Model;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	/// <summary>
	/// ワールドキャッシャー
	/// </summary>
	public class WorldCacher : MasterCacher<WorldCacher, World>
	{

	}
}
