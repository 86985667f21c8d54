/*
 * Runs a closed-party lobby before a quest starts. Joins are refused once the quest has ended.
 * Each joining or lobby-changing user is re-read from the user API, and the response updates the
 * shared status collection and pushes state to that user. Stage choices and leader changes are
 * tracked on the room, readiness goes through DepartPreparation, and the party enters a closed
 * quest as soon as the leader reports ready. SendState resets a lobby user to not-ready and
 * broadcasts the whole lobby, so most paths end in a full lobby refresh.
 */
using System;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model;
using App.Model.Users;
using App.Model.Quest;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Logic
{
    /// <summary>
    /// マルチ(クエスト未実行時)
    /// </summary>
    public class RoomClosedMulti : Room
    {
        public RoomClosedMulti(JoinRoomProperty properties, Action<int[], IMessage> sendAction, Action<string> kickAction = null)
            : base(properties, sendAction, kickAction)
        {
        }

        /// <summary>
        /// ユーザの参加
        /// </summary>
        public override bool OnJoin(JoinRoomProperty property)
        {
            // The QuestEnd check runs before base.OnJoin, so a late joiner gets a RoomClosed error
            // and is never added to the room.
            if (questProcess.Phase == QuestStatePhase.QuestEnd)
            {
                var uid = property.uid;
                SendError(uid, ErrorType.RoomClosed, "QuestEnd");
                return false;
            }

            if(!base.OnJoin(property))
            {
                return false;
            }
            //本来のマルチの参加処理はクライアントが送ってくるので、ユーザの状態をAPIから取得する
            RequestUser(property.cid, RespondUserList);
            // True is returned before the user fetch answers; the lobby state for this user is
            // sent later from RespondUserList.
            return true;
        }

        /// <summary>
        /// ステージの変更
        /// </summary>
        protected override void ChangeStage(ChangeStageMessage msg)
        {
            base.ChangeStage(msg);

            var uid = msg.senderUid;
            var mapId = msg.mapID;
            StageId = msg.stageID;
            // Feature fields are only overwritten when featureId is positive, so a message with 0
            // leaves the previous feature selection in place.
            if(0 < msg.featureId)
            {
                FeatureId = msg.featureId;
                FeatureAreaId = msg.featureAreaId;
                FeatureNodeId = msg.featureNodeId;
            }

            // The map is stored on the sender's own entry; only the leader's entry feeds
            // dictUserStatus.MapId, which is the map used at departure.
            if(dictUserStatus.ContainsKey(uid))
            {
                dictUserStatus[uid].mapId = mapId;
            }
            SendAll(msg);
        }

        /// <summary>
        /// クエストロビー状態遷移
        /// </summary>
        protected override void RecvChangeQuestLobbyState(ChangeQuestLobbyStateMessage msg)
        {
            base.RecvChangeQuestLobbyState(msg);

            var uid = msg.userID;
            if (questProcess.IsInQuest)
            {
                SendError(uid, ErrorType.RoomClosed, string.Empty);
                return;
            }
            // Fails with NotJoined when the sender has no session, since the cid needed for the
            // user fetch comes from that session.
            if(!dictUserSession.ContainsKey(uid))
            {
                SendError(uid, ErrorType.NotJoined, string.Empty);
                return;
            }
            //ユーザ情報の更新
            var cid = dictUserSession[uid].cid;
            RequestUser(cid, RespondUserList);
        }

        /// <summary>
        /// 出撃準備状態
        /// </summary>
        protected override void DepartPreparation(DepartPreparationMessage msg)
        {
            base.DepartPreparation(msg);

            if (!dictUserSession.ContainsKey(msg.UserID))    //2019.03.29 セッションがなくても動くように変更。キックユーザーのために必要。
            {
                SendAll(new DepartPreparationMessage(msg));
                return;
            }

            // Completed true marks the user ReadyToDepart and false returns them to None; the
            // ChangePlayerState override below drops only BackToLobby.
            ChangePlayerState(msg.UserID, msg.Completed ? PartySyncState.ReadyToDepart : PartySyncState.None);

            // Only the leader's readiness starts the quest, using every session's cid and the
            // leader's map, and in that branch the readiness message is not broadcast. Any other
            // ready or unready change is just relayed to all users.
            if (dictUserStatus[msg.UserID].is_leader && msg.Completed)
            {
                var leaderCid = dictUserStatus.LeaderCid;
                var cids = Array.ConvertAll(dictUserSession.Values.ToArray(), a => a.cid);
                var mapId = dictUserStatus.MapId;
                EnterQuest(QuestMode.closed, StageId, mapId, leaderCid, cids, null);
            }
            else
            {
                SendAll(new DepartPreparationMessage(msg));
            }
        }

        /// <summary>
        /// プレイヤーの状態遷移
        /// </summary>
        protected override void ChangePlayerState(int uid, PartySyncState state)
        {
            // BackToLobby is accepted only after the quest has ended; in any other phase the
            // request is logged and dropped.
            if (state == PartySyncState.BackToLobby && questProcess.Phase != QuestStatePhase.QuestEnd)
            {
                DebugWrap.Log("ChangePlayerState state=BackToLobby, but QuestStatePhase is not QuestEnd.");
                return;
            }

            base.ChangePlayerState(uid, state);
        }


        /// <summary>
        /// 隊長変更
        /// </summary>
        protected override void AssignLeader(AssignLeaderMessage msg)
        {
            base.AssignLeader(msg);

            // ChangeLeader clears is_ready on every member; if targetUid is not in the collection,
            // the first online member becomes leader instead.
            dictUserStatus.ChangeLeader(msg.targetUid);

            DeselectStage();

            // In the Lobby phase, sending state to the new leader also marks them not ready and
            // broadcasts the refreshed lobby.
            SendState(msg.targetUid);
        }
        protected override void SendState(int uid, int waveIndex = 1, QuestStatePhase phase = QuestStatePhase.Depart)
        {
            base.SendState(uid, waveIndex, phase);

            // In the lobby, the user is pushed back to not-ready. This goes through
            // DepartPreparation, so the change is broadcast.
            if(QuestStatePhase.Lobby == questProcess.Phase)
            {
                DepartPreparation(new DepartPreparationMessage { Completed = false, UserID = uid });
            }
            if(QuestStatePhase.Lobby == questProcess.Phase || QuestStatePhase.QuestEnd == questProcess.Phase)
            {
                SendQuestLobbyState(uid);
            }
        }

        /// <summary>
        /// クエストロビー状態送信
        /// </summary>
        void SendQuestLobbyState(int userId)
        {
            // Keys are converted to strings so the message carries a uid-to-status map.
            var users = dictUserStatus.ToDictionary(a => a.Key.ToString(), a => a.Value);
            // Departure is only allowed from the Lobby phase. In QuestEnd, the lobby is sent with
            // canDepart false.
            var canDepart = QuestStatePhase.Lobby == questProcess.Phase;

            SendAll(new QuestLobbyStateMessage
            {
                stageId = StageId,
                users = users,
                userId = userId,
                canDepart = canDepart,
            });
        }

        /// <summary>
        /// ユーザー情報のリクエストエラーによる切断
        /// </summary>
        void RequestUser(int cid, Action<User[]> callback)
        {
            service.RequestUserList(
            new int[] { cid },
            callback,
            (error, message) =>
            {
                // Finds the session to kick by cid; if no session has that cid, FirstOrDefault
                // yields the default pair and the uid passed on is 0.
                var uid = dictUserSession.FirstOrDefault(a => a.Value.cid == cid).Key;
                KickUser(uid.ToString());
                return;
            }
            );
        }

        /// <summary>
        /// ユーザー情報レスポンス
        /// </summary>
        void RespondUserList(User[] users)
        {
            foreach (var user in users)
            {
                if (!dictUserStatus.ContainsKey(user.uid))    //用意された部屋は既にルームは終了しているのでskipして大丈夫
                {
                    continue;
                }
                // Each returned user gets a refreshed stored status and timestamp, then receives
                // the lobby state through SendState.
                dictUserStatus.ChangeUserStatus(user.uid, user.status);
                UpdateUserInfo(user.status);

                SendState(user.uid);
            }
        }
    }
}
