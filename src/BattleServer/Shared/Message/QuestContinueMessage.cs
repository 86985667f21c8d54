using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエスト続行関係通知 
	/// </summary>
	[Serializable]
	public class QuestContinueMessage : FixedCommandMassage
	{
		/// <summary>
		/// クエスト続行関係通知のタイプ 
		/// </summary>
		public enum ContinueType
		{
			/// <summary>オーブ/PP</summary>
			ORB = 0,
            /// <summary>アイテム</summary>
            ITEM = 1,
        }
        
		/// <summary>続行タイプ</summary>
		public ContinueType continueType;

		/// <summary>対象者のuid</summary>
		public int targetUid;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestContinueMessage() { }
		/// <summary>
		/// continueType and targetUid are assigned after construction. ORB is 0, so it is the
		/// default.
		/// </summary>
		public override Command command
		{
			get {
				return Command.QuestContinue;
			}
			set {
			}
		}
	}
}
