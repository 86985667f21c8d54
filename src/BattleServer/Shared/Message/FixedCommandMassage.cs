using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// コマンド（Message.Command）が常に固定だけど、
	/// それを送信(メッセージ化)する人は知りたくないような場合に用いる
	/// </summary>
	[Serializable]
	public class FixedCommandMassage : IMessage
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FixedCommandMassage() { }

		/// <summary>
		/// 常にCommand.Noneが取得されるプロパティ
		/// setterを意図的につくって置かないことで、
		/// 関数経由で常にCommand.Noneを返却させている
		/// </summary>
		public virtual Command command { get { return Command.None; } set { } }

		/// <summary>インスタンスが存在する部屋のID</summary>
		public string roomId { get; set; }

		/// <summary>送信元のuid</summary>
		public int senderUid { get; set; }

		/// <summary>送信元がサーバーならtrue</summary>
		public bool isSentByServer { get; set; }

        /// <summary>サーバーの値の受け取り時に使用　引数で渡される。</summary>
        public QuestStatePhase phase { get; set; }
	}
}
