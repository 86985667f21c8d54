/*
 * Signals a GPS area move; it carries no fields beyond the base message.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// GPSエリア移動のイベントを通知するメッセージ
	/// 更新依頼はせず、強制的に行う
	/// </summary>
	[Serializable]
	public class GPSMatchingMessage : FixedCommandMassage
    {
        /// <summary>
        /// Parameterless constructor; only inherited properties can be set.
        /// </summary>
        public GPSMatchingMessage() { }
		public override Command command {
			get {
				return Command.GPSMatching;
			}
			set {
			}
		}
    }
}
