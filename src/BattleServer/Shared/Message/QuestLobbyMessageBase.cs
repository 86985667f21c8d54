using System;
using System.Collections.Generic;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエストロビー関連メッセージのベース
	/// </summary>
	[Serializable]
	public class QuestLobbyMessageBase : FixedCommandMassage
	{
		/// <summary>ユーザーごとの準備状態</summary>
		public Dictionary<string, bool> dictReady;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestLobbyMessageBase() { }
	}
}
