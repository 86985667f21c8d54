using System;

namespace BattleServer.Shared.Message
{
    /// <summary>
	/// チャットメッセージ
    /// </summary>
	[Serializable]
    public class ChatMessage : FixedCommandMassage
    {
		/// <summary> ユーザーID </summary>
		public int userID { get; set; }

		/// <summary> 発言内容 </summary>
		public string message { get; set; }

		/// <summary> 途中経過を送るか </summary>
		public bool isInputStart;

		/// <summary> 自動送信 </summary>
		public bool isAutoTalk;

		/// <summary> めさまや送信 </summary>
		public bool isMarkyMessage;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ChatMessage() { }
		/// <summary>
		/// isInputStart marks an in-progress typing update rather than a finished message. Both
		/// automatic flags default to false for normal player chat.
		/// </summary>
		public ChatMessage(int userID, string message, bool isInputStart, bool isAutoTalk = false, bool isMarkyMessage = false)
		{
			this.userID = userID;
			this.message = message;
			this.isInputStart = isInputStart;
			this.isAutoTalk = isAutoTalk;
			this.isMarkyMessage = isMarkyMessage;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			// Commands.Cast decodes Command.Chat into this type.
			get
			{
				return Command.Chat;
			}
			set
			{
			}
		}

    }
}
