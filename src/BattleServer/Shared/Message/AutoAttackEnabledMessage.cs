/*
 * Toggles auto-attack on or off for the sender.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// 攻撃開始メッセージ
	/// </summary>
	[Serializable]
	public class AutoAttackEnabledMessage : FixedCommandMassage
	{
		/// <summary>true=攻撃開始、false=攻撃終了</summary>
		public bool Enabled;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AutoAttackEnabledMessage() { }
		public AutoAttackEnabledMessage(bool enabled) {
			Enabled = enabled;
		}
		/// <summary>
		/// Always AutoAttackEnabled; anything assigned through the setter is discarded.
		/// </summary>
		public override Command command {
			get {
				return Command.AutoAttackEnabled;
			}
			set {
			}
		}
	}
}
