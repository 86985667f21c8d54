using JsonFx;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// 他プレーヤーのステータスが同期する為のメッセージ
	/// </summary>
	public class MultiLinkPassMessage : FixedCommandMassage
    {
		/// <summary> クエスト中で他プレーヤの状況を閲覧する時に 本来のプレーヤがマルチジンクガン示す為に使用される 渡すUID </summary>
		public int PassUserID;
        
		/// <summary> クエスト中で他プレーヤの状況を閲覧する時に 本来のプレーヤがマルチジンクガン示す為に使用される 渡されたUID </summary>
		public int PassedUserID;

        /// <summary> クエスト中で他プレーヤの状況を閲覧する時に 本来のプレーヤがマルチジンクガン示す為に使用される エフェクトO/X </summary>
        public bool IsAnimation;

        /// <summary> クエスト中で他プレーヤの状況を閲覧する時に 本来のプレーヤがマルチジンクガン示す為に使用される 渡すPlayerStatus </summary>
        public int[] Values;


        /// <summary>
        /// The parameterless constructor is needed for unpacking.
        /// </summary>
        public MultiLinkPassMessage() { }

		/// <summary>
		/// Values is not set here. It is filled in separately when status values are sent.
		/// </summary>
		public MultiLinkPassMessage(int passUserId, int passedUserId, bool animation)
		{
			this.PassUserID = passUserId;
            this.PassedUserID = passedUserId;
            this.IsAnimation = animation;
        }

		public override Command command {
			get {
				return Command.MultiLinkPass;
			}
			set {
			}
		}
	}
}
