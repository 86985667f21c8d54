using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// リザルト画面関係通知 全滅 仕様書では、未使用になっていた。
	/// </summary>
	[Serializable]
	public class QuestAllDeadMessage : FixedCommandMassage
	{
		/// <summary>続行可能なリザルト画面に進むまでの時間</summary>
		public float secondsRemaining;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestAllDeadMessage() { }
		/// <summary>
		/// The time in seconds before moving to the result screen where the party can continue.
		/// </summary>
		public QuestAllDeadMessage( float secondsRemaining ) {
			this.secondsRemaining = secondsRemaining;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				return Command.QuestAllDead;
			}
			set {
			}
		}
	}
}
