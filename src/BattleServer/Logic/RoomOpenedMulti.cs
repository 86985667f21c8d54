/*
 * Runs an open matchmaking lobby that starts a quest either when the room fills or when a wait
 * time passes. The wait is read from client config at construction and counted from the oldest
 * timestamp in the status collection. RunUpdate checks it each tick while no quest is running and
 * the phase is neither Depart nor QuestEnd. Both paths pick the session flagged as leader and hand
 * every session's cid to EnterQuest in open mode.
 */
using System;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model;
using App.Model.Users;
using App.Model.Quest;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.Phase;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Logic
{
    /// <summary>
    /// マルチ(クエスト未実行時)
    /// </summary>
    public class RoomOpenedMulti : Room
    {
        /// <summary>
        /// Seconds, compared against the TotalSeconds of the elapsed time.
        /// </summary>
        protected readonly double matchingTimeout;

        public RoomOpenedMulti(JoinRoomProperty properties, Action<int[], IMessage> sendAction, Action<string> kickAction = null)
            : base(properties, sendAction, kickAction)
        {
            matchingTimeout = SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.battleConnection.wait_enter;
        }

        public override void RunUpdate(float deltaTime)
        {
            base.RunUpdate(deltaTime);

            if(questProcess.IsInQuest)
            {
                return;
            }
            if(questProcess.Phase == QuestStatePhase.Depart || questProcess.Phase == QuestStatePhase.QuestEnd)
            {
                return;
            }

            //プレイヤーゼロは必ず終了できるようにする
            if(dictUserStatus.Count == 0)
            {
                return;
            }

            //最初のプレイヤーが参加してからタイマーを開始
            var minTimestamp = dictUserStatus.Min(a => a.Value.timestamp);
            var elapsed = DateTime.Now - minTimestamp;
            // For example, with a wait of 30 and the earliest entry stamped 31 seconds ago, the
            // check passes and the quest starts.
            if(matchingTimeout < elapsed.TotalSeconds)
            {
                // The session whose status entry is flagged is_leader becomes the leader; the first
                // session in enumeration order is used only when none is flagged.
                var first = dictUserSession.First();
                var mapId = dictUserStatus.MapId;
                var cids = Array.ConvertAll(dictUserSession.Values.ToArray(), a => a.cid);
                var leaderCid = dictUserSession.Where(s => dictUserStatus.Any(a => a.Value.is_leader && Equals(a.Key, s.Key))).Select(s => s.Value.cid).DefaultIfEmpty(first.Value.cid).First();
                EnterQuest(QuestMode.opened, StageId, mapId, leaderCid, cids, null);
            }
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

            // The equality check fires on the join that brings the session count to exactly
            // maxUserCountInRoom, such as the fourth join when the limit is 4.
            if(dictUserSession.Count == maxUserCountInRoom)
            {
                // As with the timeout path, the session flagged is_leader leads the quest.
                var leaderCid = dictUserSession.Where(s => dictUserStatus.Any(a => a.Value.is_leader && Equals(a.Key, s.Key))).Select(s => s.Value.cid).DefaultIfEmpty(dictUserSession.First().Value.cid).First();
                var cids = Array.ConvertAll(dictUserSession.Values.ToArray(), a => a.cid);
                var mapId = dictUserStatus.MapId;
                EnterQuest(QuestMode.opened, StageId, mapId, leaderCid, cids, null);
            }
            return true;
        }
    }
}
