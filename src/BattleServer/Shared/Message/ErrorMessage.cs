/*
 * Reports an error of a given type, optionally aimed at one user and carrying text.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// エラーが発生したことを伝えるメッセージ
	/// </summary>
	[Serializable]
	public class ErrorMessage : FixedCommandMassage
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ErrorMessage() { }
		/// <summary>
		/// targetUid defaults to 0 and message defaults to null when they are left out.
		/// </summary>
		public ErrorMessage(ErrorType errorType, int targetUid = 0, string message = null)
		{
			this.errorType = errorType;
			this.message = message;
            this.targetUid = targetUid;
		}

		/// <summary>エラー種別</summary>
		public ErrorType errorType { get; set; }

		/// <summary>エラーメッセージ</summary>
		public string message { get; set; }

        /// <summary>
        /// User the error concerns, 0 when not given.
        /// </summary>
        public int targetUid { get; set; }

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command { get { return Command.Error; } set { } }
	}
}
