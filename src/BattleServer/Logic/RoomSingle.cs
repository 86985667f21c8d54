/*
 * Runs a solo room: a successful join sends the user not-ready state and then enters a single-mode
 * quest with only that user's cid, the map from the join request and the requested helpers.
 */
using System;
using BattleServer.Shared.Logic;
using App.Model;
using App.Model.Users;
using App.Model.Quest;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;

namespace BattleServer.Logic
{
    /// <summary>
    /// ソロプレイ
    /// </summary>
    public class RoomSingle : Room
    {
        public RoomSingle(JoinRoomProperty properties, Action<int[], IMessage> sendAction, Action<string> kickAction = null)
            : base(properties, sendAction, kickAction)
        {
        }

        /// <summary>
        /// 参加処理
        /// </summary>
        public override bool OnJoin(JoinRoomProperty property)
        {
            if(!base.OnJoin(property))
            {
                return false;
            }

            //準備していない状態とする
            SendState(property.uid);

            // The joining user is both the leader and the only member.
            EnterQuest(QuestMode.single, StageId, property.mapId, property.cid, new[] { property.cid }, property.helpers);
            return true;
        }
    }
}
