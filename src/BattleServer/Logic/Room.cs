/*
 * Runs one quest room on the battle server. It keeps four linked collections: the connected user
 * ids, lobby status keyed by uid, the session cid per uid, and a per-member PlayerParameter
 * holding sync state, online flag and GPS flag. Most public entry points (OnJoin, OnRejoin,
 * OnReceive, OnDisconnect, OnClose, RunUpdate) take lockObject before touching them, and incoming
 * messages go to one handler per command. A quest runs as EnterQuest, then the web reply in
 * RespondEnterQuest, then QuestStart and a Depart message. RunUpdate ticks QuestProcessManager and
 * fires a party transition whenever every online member reports the same sync state. The finish
 * event from the quest process leads to ExitQuest and RespondExitQuest, which close the quest and
 * return the room to the lobby.
 */
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.Phase;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BattleServer.Logic
{
    /// <summary>
    /// クエストルーム.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// Per-user session data keyed by uid in dictUserSession. Leaving during a quest removes a
        /// uid from listJoinedUserId but keeps this entry, so Rejoin, Continue and LeaveRoom can
        /// still look up the cid.
        /// </summary>
        protected class UserSession
        {
            /// <summary>
            /// Character id sent with web requests (rejoin, continue, leave, exit) on the user's
            /// behalf.
            /// </summary>
            public int cid;
        }

        /// <summary>
        /// 送信アクション
        /// </summary>
        protected Action<int[], IMessage> _sendAction;

        /// <summary>
        /// 強制退出アクション
        /// </summary>
        private Action<string> _kickAction;

        /// <summary>
        /// 送信ログを出力可能なメッセージ
        /// </summary>
        private static Command[] allowedSendLogCmds = new Command[]
            {
                Command.QuestLobbyState,
                Command.DepartPreparation,
                Command.Depart,
                Command.QuestResult,
                Command.WaveStart,
                Command.WaveResult,
            };

        /// <summary>
        /// 最大人数.
        /// </summary>
        protected int maxUserCountInRoom = 4;

        /// <summary>コマンド</summary>
        private ChatCommandManager chatCommandManager;

        /// <summary>オーブでのコンティニュー要求中か.</summary>
        private bool IsOrbContinueRequest;

        /// <summary>リタイア要求済みか.</summary>
        private bool IsRetireRequest;

        /// <summary>時間調整.</summary>
        protected float timeScale = 1.0f;

        /// <summary>
        /// Protected, so rooms are built through Create. Field initializers (collections,
        /// questLogger, lockObject) have already run when this body starts, which is why SendAll
        /// and questLogger can be wired here. The logger is attached to questProcess before its
        /// RoomId is set, and QuestFinish is subscribed so the quest process can end the quest.
        /// IsSingle is decided by the runtime type, not by properties.mode.
        /// </summary>
        protected Room(JoinRoomProperty properties, Action<int[], IMessage> sendAction, Action<string> kickAction = null)
        {
            this.RoomId = properties.roomId;
            this.maxUserCountInRoom = properties.count;
            this.StageId = properties.stageId;
            this.FeatureAreaId = properties.featureAreaId;
            this.FeatureNodeId = properties.featureNodeId;
            this.FeatureId = properties.featureId;
            this._sendAction = sendAction;
            this._kickAction = kickAction;
            this.questProcess = new QuestProcessManager(this.SendAll);
            this.questProcess.Logger = this.questLogger;
            this.questProcess.Logger.RoomId = this.RoomId;
            this.questProcess.OnQuestFinish += this.QuestFinish;
            this.questProcess.IsSingle = this is RoomSingle;

            ChatCommandInitialize();
        }

        /// <summary>
        /// チャットコマンド初期化
        /// </summary>
        private void ChatCommandInitialize()
        {
            // Each callback gets the parsed command (read with GetBool as an on/off flag) and an
            // argument array. Callbacks run inside OnReceive's lock, because chat arrives through
            // HandleMessage.
            chatCommandManager = new ChatCommandManager();
            chatCommandManager.SetCallback("bigdmg", (cmd, args) =>
            {
                 // battleParty is null before a quest has started, so the command then does
                 // nothing.
                 if(questProcess.battleParty != null)
                {
                    questProcess.battleParty.ForEach(a =>
                    {
                        a.DevBigDamage = cmd.GetBool();
                    });
                }
            });


            chatCommandManager.SetCallback("nodmgp", (cmd, args) =>
            {
                if (questProcess.battleParty != null)
                {
                    questProcess.battleParty.ForEach(a =>
                    {
                        // Only characters in the player group are affected; enemies in battleParty
                        // are skipped.
                        if (a.Model.GroupID == BattleCharacter.GROUP_PLAYER)
                        {
                            a.DevNoDamage = cmd.GetBool();
                        }
                    });
                }
            });

            chatCommandManager.SetCallback("nodmge", (cmd, args) =>
            {
                // The enemy-side flag lives on questProcess rather than on each character, so it
                // also needs no party to be present.
                questProcess.DevNoDamageEnemy = cmd.GetBool();
            });

            chatCommandManager.SetCallback("alldead", (cmd, args) =>
            {
                if (questProcess.battleParty != null)
                {
                    questProcess.battleParty.ForEach(a =>
                    {
                        if (a.Model.GroupID == BattleCharacter.GROUP_PLAYER)
                        {
                            // Each player character deals damage to itself equal to its current Hp
                            // through the normal damage path, so the usual send logic runs.
                            a.ExecDamageSend(a, a.Model.Param.Hp);
                        }
                    });
                }
            });

            chatCommandManager.SetCallback("monsteralldead", (cmd, args) =>
            {
                if (questProcess.battleParty != null)
                {
                    questProcess.MonsterAllDead();
                }
            });

            chatCommandManager.SetCallback("dead", (cmd, args) =>
            {
                // At least two arguments are required because args[1] is read. If parsing fails,
                // TryParse leaves userId at 0, and only a member whose UserID is 0 would match.
                if (2 > args.Length)
                {
                    return;
                }

                if (questProcess.battleParty != null)
                {
                    int userId = 0;
                    int.TryParse(args[1],out userId);

                    questProcess.battleParty.ForEach(a =>
                    {
                        if (a.Model.Param.UserID == userId)
                        {
                            a.ExecDamageSend(a, a.Model.Param.Hp);
                        }
                    });
                }
            });

            chatCommandManager.SetCallback("turbo", (cmd, args) =>
            {
                // On means 3x speed, off means 1x. A leader's later QuestTurbo message overwrites
                // this value.
                timeScale = cmd.GetBool() ? 3.0f : 1.0f;
            });

            chatCommandManager.SetCallback("waveupdate", (cmd, args) =>
            {
                SendWaveUpdate();
            });

            // Calls OnDisconnect with args[0] as the user id. OnDisconnect locks lockObject again
            // on the same thread, which C# Monitor locks allow, so this does not deadlock.
            chatCommandManager.SetCallback("disconnect",
                                           (cmd, args) => { OnDisconnect(args[0]); });

            chatCommandManager.SetCallback("showhate", (cmd, args) =>
            {
                questProcess.IsShowHate = cmd.GetBool();
            });

            //デバッグコマンド
            chatCommandManager.SetCallback("raceoff", (cmd, args) =>
            {
                // BattleDebug is reached through its type name, so the flag is not per room.
                BattleDebug.IsRaceOff = cmd.GetBool();
            });

            chatCommandManager.SetCallback("instant", (cmd, args) =>
            {
                if (questProcess.battleParty != null)
                {
                    questProcess.battleParty.ForEach(a =>
                    {
                        // Only living player characters get the effect. The Sleep ability is added
                        // locally and then announced with OnSendAbility.
                        if (a.Model.GroupID == BattleCharacter.GROUP_PLAYER && !a.Model.IsDead())
                        {
                            a.AbilityCollection.AddAbility(StatusType.Sleep, null, 1);
                            a.OnSendAbility(a, StatusType.Sleep, AbilityKind.sleep, 1);
                        }
                    });
                }
            });
        }

        /// <summary>ポーズ有無.</summary>
        public bool PauseBattleEnabled
        {
            // Reports true whenever the battle is not running, not only after Pause(true). Setting
            // the property forwards straight to questProcess.Pause.
            get { return !questProcess.IsBattleRunning; }
            set { questProcess.Pause(value); }
        }

        /// <summary>デバッグコマンドの利用可否を返却する.</summary>
        public bool IsEnableDebugCommand { get; set; }

        /// <summary>
        /// スキルログオン.
        /// </summary>
        public bool IsEnableSkillLog
        {
            // Write-only. It sets the flag on SkillLogManager's type rather than on this room, and
            // logs the new value together with this room's id.
            set
            {
                SkillLogManager.IsDebug = value;
                DebugWrap.LogFormat("IsEnableSkillLog:{0}, RoomId:{1}",SkillLogManager.IsDebug,this.RoomId);
            }
        }

        /// <summary>
        /// クエスト進行管理.
        /// </summary>
        public QuestProcessManager questProcess { get; protected set; }
        
        /// <summary>
        /// ルーム名.
        /// </summary>
        public string RoomId { get; protected set; }

        /// <summary>
        /// コンティニューした回数
        /// </summary>
        public int ContinueCount { get; protected set; }
        
        /// <summary>
        /// 討伐地域
        /// </summary>
        public int StageId { get; protected set; }

        /// <summary>
        /// フィーチャーエリアID
        /// </summary>
        public int FeatureAreaId { get; protected set; }

        /// <summary>
        /// フィーチャーノードID
        /// </summary>
        public int FeatureNodeId { get; protected set; }

        /// <summary>
        /// フィーチャーID
        /// </summary>
        public int FeatureId { get; protected set; }


        /// <summary>
        /// GPSの立った cidリスト
        /// </summary>
        protected int[] GpsCids
        {
            // Returns the CharacterID values of party members flagged by RecvGPSMatching.
            // EnterQuest sends them as gpsCids.
            get
            {
                return partyMembers.FindAll(a => a.IsGPS == true).ConvertAll(a => a.CharacterID).ToArray();
            }
        }

        //接続ユーザーに送る直接通信用のコレクション
        private List<int> listJoinedUserId = new List<int>();

        /// <summary>ユーザー情報.</summary>
        protected RoomUserCollection dictUserStatus = new RoomUserCollection();

        /// <summary>Web通信.</summary>
        protected WebService service = new WebService();

        /// <summary>ユーザーのセッション情報.</summary>
        protected Dictionary<int, UserSession> dictUserSession = new Dictionary<int, UserSession>();

        /// <summary>ログ管理.</summary>
        protected QuestLogManager questLogger = new QuestLogManager();

        /// <summary>
        /// One PlayerParameter per party member: sync state, IsOnline and IsGPS.
        /// GetSynchronisedState and the quest process work from this list rather than from
        /// listJoinedUserId.
        /// </summary>
        private List<PlayerParameter> partyMembers = new List<PlayerParameter>();


        #region intrface

        /// <summary>
        /// Picks the subclass from properties.mode. Any other mode returns null, so callers must
        /// check the result.
        /// </summary>
        public static Room Create(JoinRoomProperty properties, Action<int[], IMessage> sendAction, Action<string> kickAction = null)
        {
            switch(properties.mode)
            {
                case QuestMode.single:
                    return new RoomSingle(properties, sendAction, kickAction);

                case QuestMode.opened:
                    return new RoomOpenedMulti(properties, sendAction, kickAction);

                case QuestMode.closed:
                    return new RoomClosedMulti(properties, sendAction, kickAction);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the timestamp stored in the lobby status for that uid.
        /// </summary>
        public DateTime UserTimeStamp(int userID)
        {
            return this.dictUserStatus[userID].timestamp;
        }

        /// <summary>
        /// 全ルームメンバーにメッセージ送信.
        /// </summary>
        /// <param name="msg">Message to submit</param>
        protected void SendAll(IMessage msg)
        {
            // Takes a snapshot of the joined list. With nobody joined this passes an empty array,
            // not null.
            Send(this.listJoinedUserId.ToArray(), msg);
        }

        /// <summary>
        /// The log line is built first, so it shows the phase before the message is stamped. Lobby
        /// messages then get dictReady filled from dictUserStatus; for example, users 101 (ready)
        /// and 102 (not ready) give {"101":true,"102":false}. Next the server flag, current phase
        /// and room id are stamped on the message, and it goes to _sendAction if one was given.
        /// </summary>
        protected virtual void Send(int[] targetUids, IMessage msg)
        {
            string     logText = string.Format("Command={0}, phase={1}, RoomId={2}, uids={3}, msg={4}",
                                               msg.command, this.questProcess.Phase, this.RoomId,
                                               targetUids == null ? "all" : string.Join(",", targetUids.Select(uid => uid.ToString()).ToArray()),
                                               msg == null ? "null" : msg.GetType().Name);
            if(msg != null && IsSendProductionLog(msg.command))
            {
                DebugWrap.LogWarning(logText);
            }
            else
            {
                DebugWrap.Log(logText);
            }
            
            if(msg is QuestLobbyMessageBase)
            {
                (msg as QuestLobbyMessageBase).dictReady
                    = this.dictUserStatus.ToDictionary(pair => pair.Key.ToString(),
                                                       pair => pair.Value.is_ready);
            }
            msg.isSentByServer = true;
            msg.phase          = this.questProcess.Phase;
            msg.roomId         = this.RoomId;
            if(this._sendAction != null)
            {
                this._sendAction(targetUids, msg);
            }
        }

        /// <summary>
        /// ユーザーを退出させる.
        /// </summary>
        /// <param name="userId">対象ユーザーID.</param>
        protected void KickUser(string userId)
        {
            // Quietly does nothing when the room was built without a kick action.
            if(this._kickAction != null)
            {
                this._kickAction(userId);
            }
        }


        /// <summary>パーティメンバー登録.</summary>
        public virtual bool OnJoin(JoinRoomProperty property)
        {
            // The checks run in order, and the first failure returns false: already joined (resend
            // state), room full, invite rules, reconnect during a quest, not in Lobby phase. Only
            // a fresh lobby join adds the user to the four collections and returns true.
            var userId   = property.uid.ToString();
            var cid      = property.cid;
            var mapId    = property.mapId;
            var motivation = property.motivation;
            DebugWrap.LogWarningFormat("OnJoin : Start : RoomId:{0}, userId:{1}", this.RoomId, userId);

            lock(this.lockObject)
            {
                var uid = int.Parse(userId);
                //！既にjoinしているはずのユーザー
                if(this.listJoinedUserId.Contains(uid))
                {
                    // SendState returns immediately outside a quest, so in the lobby this sends
                    // nothing.
                    this.SendState(uid, 0, QuestStatePhase.Lobby);
                    DebugWrap.LogWarningFormat("OnJoin : Error[target user is joined] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                    return false;
                }

                // Uses equality with the joined count. For example, with a maximum of 4 and 4
                // joined, a fifth user gets CapacityOver.
                if(this.listJoinedUserId.Count() == this.maxUserCountInRoom)
                {
                    this.SendError(uid, ErrorType.CapacityOver);
                    DebugWrap.LogWarningFormat("OnJoin : Error[target room is full] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                    return false;
                }

                if(motivation == JoinMotivation.invite)
                {
                    // Members can turn off invitations with InviteJoinEnabled. A refused invite is
                    // reported as CapacityOver, not as a separate error.
                    if(!this.CanInviteJoin)
                    {
                        this.SendError(uid, ErrorType.CapacityOver);
                        DebugWrap.LogWarningFormat("OnJoin : Error[target room is not for invitation] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                        return false;
                    }

                    // An invitation needs someone already in the room, so an invite into an empty
                    // room is answered with RoomClosed.
                    if(this.listJoinedUserId.Count == 0)
                    {
                        this.SendError(uid, ErrorType.RoomClosed);
                        DebugWrap.LogWarningFormat("OnJoin : Error[target room is empty] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                        return false;
                    }
                }

                // During a quest, a "create" join is handled as a reconnect. Only a uid that still
                // has a session from its original join can come back, and it does so through
                // Rejoin with Arrival as its sync state.
                if(this.questProcess.IsInQuest && motivation == JoinMotivation.create)
                {
                    if(this.dictUserSession.ContainsKey(int.Parse(userId)))
                    {
                        Rejoin(userId, this.questProcess.QuestId, this.questProcess.WaveIndex, this.questProcess.Phase,
                               PartySyncState.Arrival);
                        // Returns false even when the rejoin goes ahead, because the user was not
                        // added through the normal lobby path.
                        return false;
                    }
                    else
                    {
                        this.SendError(uid, ErrorType.RoomClosed);
                        DebugWrap.LogWarningFormat("OnJoin : Error[invalid situation] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                        return false;
                    }

                }


                if(this.questProcess.Phase != QuestStatePhase.Lobby)
                {
                    this.SendError(uid, ErrorType.RoomClosed);
                    DebugWrap.LogWarningFormat("OnJoin : Error[the phase is invalid] :  RoomId:{0}, userId:{1}", this.RoomId, userId);
                    return false;
                }

                // ターゲットユーザーセッションの初期化
                this.dictUserStatus.Add(uid, mapId);
                // The session stores the cid used later in web requests. All four collections are
                // filled together so that later lookups by uid succeed.
                this.dictUserSession.Add(uid, new UserSession { cid = cid });
                this.listJoinedUserId.Add(uid);
                partyMembers.Add(new PlayerParameter(uid, cid));
            }
            DebugWrap.LogWarningFormat("OnJoin : Finish : RoomId:{0}, userId:{1}, questId:{2}, IsSingle:{3}", this.RoomId, userId, this.questProcess.QuestId,this.questProcess.IsSingle);

            return true;
        }
        #endregion

        #region Rejoin

        /// <summary>
        /// Locked wrapper for Rejoin. OnJoin calls Rejoin directly because it already holds the
        /// lock.
        /// </summary>
        public void OnRejoin(string userId, int questId, int waveIndex, QuestStatePhase phase, PartySyncState syncState)
        {
            DebugWrap.LogWarningFormat("OnRejoin : Start : RoomId:{0}, userId:{1}, questId:{2}, waveIndex:{3}", this.RoomId, userId, questId,waveIndex);
            lock(this.lockObject)
            {
                Rejoin(userId, questId, waveIndex, phase, syncState);
            }
        }

        /// <summary>
        /// The checks run in order: quest id mismatch, a wave and phase the client cannot resume
        /// from, already joined, party cannot take the user. After them the uid rejoins the
        /// connected list and a web rejoin request is sent, and its success callback restores sync
        /// state and online flag and then sends the room state.
        /// </summary>
        public void Rejoin(string userId, int questId, int waveIndex, QuestStatePhase phase, PartySyncState syncState)
        {
            var uid = int.Parse(userId);

            // A questId of 0 skips the match, so a client that sends no quest id is not rejected
            // here.
            if(this.questProcess.QuestId != questId && questId != 0)
            {
                SendError(uid, ErrorType.QuestNotFound);
                DebugWrap.LogWarningFormat("RejoinError::{{\"roomId\":\"{0}\",\"uid\":{1},\"questId\":{2},\"waveIndex\":{3},\"reason\":\"{4}\"}}",
                                           this.RoomId, userId, questId, waveIndex, "closed");
                return;
            }

            // CanRejoin accepts only client positions that SendState can resume. Anything else
            // gets KickRoom.
            if(!CanRejoin(waveIndex, phase))
            {
                SendError(uid, ErrorType.KickRoom);
                DebugWrap.LogWarningFormat("RejoinError::{{\"roomId\":\"{0}\",\"uid\":{1},\"questId\":{2},\"waveIndex\":{3},\"reason\":\"{4}\"}}",
                                           this.RoomId, userId, questId, waveIndex, "invalidWave");
                return;
            }

            // A duplicate rejoin only resends the state to that user.
            if(this.listJoinedUserId.Contains(uid))
            {
                this.SendState(uid, waveIndex, phase);
                DebugWrap.LogWarningFormat("RejoinError::{{\"roomId\":\"{0}\",\"uid\":{1},\"questId\":{2},\"waveIndex\":{3},\"reason\":\"{4}\"}}",
                                           this.RoomId, userId, questId, waveIndex, "joined");
                return;
            }

            if(!IsAddableUser(userId))
            {
                return;
            }

            // The uid is added before the web request is sent, so room broadcasts reach the user
            // while the request is pending.
            this.listJoinedUserId.Add(uid);
            // The cid comes from the session recorded at the original join.
            var cid = this.dictUserSession[uid].cid;
            this.service.RequestRejoin(cid, questId, (roomId, stageId) =>
            {

                // None means the caller asked for no sync state change.
                if(syncState != PartySyncState.None)
                {
                    ChangePlayerState(uid, syncState);
                }

                // The online flag is restored only during a quest. In the lobby, membership is
                // tracked by listJoinedUserId alone.
                if (this.questProcess.IsInQuest)
                {
                    if (!ChangePlayerOnline(uid, true))
                    {
                        SendError(uid, ErrorType.NotJoined);
                        return;
                    }
                }
                this.SendState(uid, waveIndex, phase);
            }, (errcode, message) =>
            {
                SendError(uid, ErrorType.RoomNotFound, "quest/rejoin");
                DebugWrap.LogWarningFormat("Rejoin Error[Request error] : RoomId:{0}, userId:{1}, questId:{2}, waveIndex:{3}, errorConde:{4}, errorMessage:{5}",this.RoomId,userId,questId,waveIndex,errcode,message);
            });
            
            DebugWrap.LogWarningFormat("Rejoin : Finish : RoomId:{0}, userId:{1}, questId:{2}, waveIndex:{3}", this.RoomId, userId, questId, waveIndex);
        }

        #endregion
                
        #region OnReceive

        /// <summary>リクエスト受信.</summary>
        public void OnReceive(IMessage msg)
        {
            // Every client command is handled under the room lock. An unknown command throws out
            // of OnReceive after the lock is released.
            lock(this.lockObject)
            {
                this.HandleMessage(msg);
            }
        }

        private void HandleMessage(IMessage msg)
        {
            // Cases that use "as" pass null to the handler when the message type does not match,
            // while cases with a direct cast throw InvalidCastException.
            switch(msg.command)
            {
                case Command.PartySyncStateChange:
                    PhaseChangeMember(msg as PartySyncStateChangeMessage);
                    break;

                case Command.AttackTarget:
                    ChangeAttackTarget(msg as AttackTargetMessage);
                    break;
                case Command.AssignLeader:
                    AssignLeader(msg as AssignLeaderMessage);
                    break;
                case Command.AutoAttackEnabled:
                    SetAutoAttackEnabled(msg as AutoAttackEnabledMessage);
                    break;

                case Command.SkillUse:
                    UseSkill(msg as SkillUseMessage);
                    break;

                case Command.Chat:
                    ResendChatMessage(msg as ChatMessage);
                    break;
                case Command.DepartPreparation:
                    DepartPreparation(msg as DepartPreparationMessage);
                    break;

                case Command.QuestRetire:
                    Retire(msg as QuestRetireMessage);
                    break;

                case Command.QuestContinue:
                    Continue(msg as QuestContinueMessage);
                    break;

                case Command.ChangeStage:
                    ChangeStage(msg as ChangeStageMessage);
                    break;
                case Command.ChangeQuestLobbyState:
                    this.RecvChangeQuestLobbyState((ChangeQuestLobbyStateMessage)msg);
                    break;

                case Command.MultiLinkPass:
                    this.RecvMultiLinkPass((MultiLinkPassMessage)msg);
                    break;

                case Command.QuestTurbo:
                    this.RecvQuestTurbo((QuestTurboMessage)msg);
                    break;

                case Command.GPSMatching:
                    this.RecvGPSMatching((GPSMatchingMessage)msg);
                    break;

                case Command.InviteJoinEnabled:
                    this.RecvInviteJoinEnabled((InviteJoinEnabledMessage)msg);
                    break;

                default:
                    throw new Exception("Get untracked command ID :" + msg.command);
            }
        }
        #endregion

        #region Leave

        /// <summary>
        /// Removes the user under the lock and logs outside it. OnClose does the same.
        /// </summary>
        public virtual void OnDisconnect(string userId)
        {
            lock(this.lockObject)
            {
                this.Leave(userId);
            }
            var questId = this.questProcess == null ? 0 : this.questProcess.QuestId;
            DebugWrap.LogWarningFormat("OnDisconnect : RoomId:{0}, userId:{1}, questId:{2}", this.RoomId, userId, questId);
        }

        public virtual void OnClose(string userId)
        {
            lock(this.lockObject)
            {
                this.Leave(userId);
            }
            var questId = this.questProcess == null ? 0 : this.questProcess.QuestId;
            DebugWrap.LogWarningFormat("OnClose : RoomId:{0}, userId:{1}, questId:{2}", this.RoomId, userId, questId);
        }

        /// <summary>
        /// A uid that is not in the connected list gets NotJoined and nothing else changes.
        /// </summary>
        private void Leave(string userId)
        {
            int uid = int.Parse(userId);

            if(!this.listJoinedUserId.Contains(uid))
            {
                SendError(uid, ErrorType.NotJoined);
                return;
            }
            LeaveRoom(uid);
        }

        /// <summary>
        /// Used in the lobby and after a quest ends. It removes status, session and party entries
        /// for every uid no longer connected. It then drops any party member still flagged offline,
        /// which covers members whose uid never had a status entry, such as ghosts.
        /// </summary>
        private void ClearOffLineUsers()
        {
            // クエスト開始前に切断したPlayer情報を削除する
           int[] removeSets = this.dictUserStatus.Keys.Where(uid => !this.listJoinedUserId.Contains(uid)).ToArray();
            // For example, with joined [1,2] and status keys {1,2,3}, uid 3 loses its status,
            // session and party entry.
            foreach (int uid in removeSets)
            {
                this.dictUserStatus.Remove(uid);
                if (this.dictUserSession.ContainsKey(uid))
                {
                    this.dictUserSession.Remove(uid);
                }
                partyMembers.RemoveAll(member => member.UserID == uid);
            }

            partyMembers.RemoveAll(member => !member.IsOnline);
        }

        #endregion

        #region Update

        /// <summary>ルーム更新.</summary>
        public virtual void RunUpdate(float deltaTime)
        {
            lock(this.lockObject)
            {
                // If no party member is online, the quest is advanced by zero time, so it stays
                // frozen until someone reconnects.
                var isOnlineExist = partyMembers.Find(player => player.IsOnline);
                this.questProcess.Update(isOnlineExist != null ? deltaTime : 0, this.timeScale);
                // Runs after the quest update so that state changes reported during this tick can
                // trigger a transition.
                SyncAllPlayerState();
                // The heartbeat uses the real deltaTime, which is neither scaled nor frozen, so it
                // keeps running with nobody online.
                CheckServerHeartBeat(deltaTime);
            }
        }

        /// <summary>
        /// When every online member shares one non-None state, the matching transition fires once.
        /// Then every member, offline ones included, is reset to None so the same transition does
        /// not fire again on the next tick.
        /// </summary>
        protected virtual void SyncAllPlayerState()
        {
            // 同期の確認をおこなう
            var state = GetSynchronisedState();
            if (state != PartySyncState.None)
            {
                ChangeSynchronizationState(state);
                ChangeAllPlayerState(PartySyncState.None);
            }
        }

        #endregion

        #region Process

        /// <summary>
        /// Records the sender's ready flag, which Send copies into lobby messages. Senders without
        /// a status entry are ignored.
        /// </summary>
        protected virtual void DepartPreparation(DepartPreparationMessage msg)
        {
            DebugWrap.LogFormat("C->S DepartPreparation : RoomId:{0}, UserID => {1}, Completed => {2}", this.RoomId, msg.senderUid, msg.Completed);
            if (this.dictUserStatus.ContainsKey(msg.senderUid))
            {
                this.dictUserStatus[msg.senderUid].is_ready = msg.Completed;
            }
        }

        /// <summary>
        /// The base room only logs this command.
        /// </summary>
        protected virtual void ChangeStage(ChangeStageMessage msg)
        {
            DebugWrap.Log("C->S ChangeStage");
        }

        /// <summary>
        /// The base version does not change the leader; it only clears the target's ready flag.
        /// </summary>
        protected virtual void AssignLeader(AssignLeaderMessage msg)
        {
            DebugWrap.Log("C->S AssignLeader");
            if (this.dictUserStatus.ContainsKey(msg.targetUid))
            {
                DebugWrap.Log("C->S AssignLeader set is_ready off. UserId:" + msg.targetUid);
                this.dictUserStatus[msg.targetUid].is_ready = false;
            }
        }


        /// <summary>
        /// The base room only logs the request.
        /// </summary>
        protected virtual void RecvChangeQuestLobbyState(ChangeQuestLobbyStateMessage msg)
        {
            DebugWrap.Log("C->S ChangeQuestLobbyState UserId:" + msg.userID);
        }
        
        #endregion

        #region Quest

        /// <summary>
        /// The quest process gets partyMembers, as prepared by AddMembers, together with the NPC
        /// list. It also gets the current leader, which DeselectStage compares with the room's
        /// leader after the quest. Depart goes to every connected user, and both request flags are
        /// cleared for the new quest.
        /// </summary>
        public virtual void QuestStart(QuestInfo info, Dictionary<int, QuestLobbyUserStatus> users, List<QuestNpcStatus> npcs)
        {
            this.questProcess.QuestStart(info, partyMembers, npcs);
            this.questProcess.LeaderUid = dictUserStatus.LeaderUid;

            SendDepart(listJoinedUserId.ToArray(), info);

            // クエスト開始したメンバー情報をログ出力する
            string[] psInfo = this.partyMembers.ConvertAll(a => a.UserID.ToString()).ToArray();
            string   psText = psInfo == null ? "null" : string.Join(",", psInfo);
            DebugWrap.LogWarningFormat("QuestStart RoomId:{0}, questId:{1}, leaderUid:{2}, partyMemberUids:[{3}]",
                                       this.RoomId, this.questProcess.QuestId, this.dictUserStatus.LeaderUid, psText);
            this.IsRetireRequest = false;
            this.IsOrbContinueRequest = false;
        }

        /// <summary>
        /// NPC level comes from the leader's job_max_level, or from the first user in info when
        /// LeaderUid is 0. For example, if leader 12 has job_max_level 40, every NPC gets level 40.
        /// </summary>
        private void SendDepart(int[] uids, QuestInfo info)
        {
            var leaderUid = this.dictUserStatus.LeaderUid;
            var level
                = leaderUid == 0
                      ? info.users.First().job_max_level
                      : info.users.First(a => a.uid == leaderUid).job_max_level;

            // The dictionary is keyed by uid string but shares the status objects themselves. The
            // isOnline values written below therefore also land in dictUserStatus, since isOnline
            // is a field on a class (a struct copy could not be assigned here).
            var users = this.dictUserStatus.ToDictionary(a => a.Key.ToString(), a => a.Value);
            foreach(var user in users)
            {
                user.Value.isOnline = this.listJoinedUserId.Exists(a => a.ToString() == user.Key);
            }

            var msg = new DepartMessage
                          {
                              QuestId           = info.quest_id,
                              StageId           = info.stage_id,
                              FeatureId = FeatureId,
                              FeatureAreaId = FeatureAreaId,
                              FeatureNodeId = FeatureNodeId,
                              Waves             = info.waves,
                              RaidInfo          = info.raid_info,
                              users             = users,
                              Npcs              = CreateListQuestNpcStatus(info.npcs, level).ToList(),
                              IsCleared = info.cleared
                          };
            this.Send(uids, msg);
            DebugWrap.LogWarningFormat("SendDepart RoomId:{0}, QuestId:{1}, IsCleared:{2}", this.RoomId,info.quest_id,info.cleared);
        }

        /// <summary>
        /// ウェーブ情報の更新.
        /// </summary>
        /// <param name="uids"></param>
        public void SendWaveUpdate(int[] uids = null)
        {
            // Null means every connected user.
            if(uids == null)
            {
                uids = this.listJoinedUserId.ToArray();
            }
            this.Send(uids, this.questProcess.CreateWaveUpdateMessage());
            DebugWrap.LogWarningFormat("SendWaveUpdate RoomId:{0}, WaveIndex:{1}", this.RoomId,this.questProcess.WaveIndex);
        }

        /// <summary>ウェーブ開始連絡.</summary>
        public void SendWaveStart(int[] uids = null)
        {
            // Unlike SendWaveUpdate, a null uids array is passed to Send unchanged.
            this.Send(uids, this.questProcess.CreateWaveStartMessage());
            DebugWrap.LogWarningFormat("SendWaveStart RoomId:{0}", this.RoomId);
        }

        private void SendWaveResult(int[] uids, int waveIndex)
        {
            this.Send(uids, this.questProcess.CreateWaveResultMessage(waveIndex));
        }

        /// <summary>
        /// Handler for questProcess.OnQuestFinish. It builds a result only for members online at
        /// the end, keyed by their session cid, so an online member must still have a session. Raid
        /// boss damage is added only when the quest has raid_info.
        /// </summary>
        public virtual void QuestFinish(bool cleared)
        {
            var targets = partyMembers.FindAll(a => a.IsOnline).ConvertAll(a => a.UserID);
            var result =
                new QuestResultForAll(
                    targets.ToDictionary(userId => dictUserSession[userId].cid,
                        userId => this.questProcess.GetQuestResult(userId, cleared))
                    );
            var questId = this.questProcess.QuestId;

            RaidResult raidResult = null;
            if(questProcess.QuestInfo.raid_info != null)
            {
                raidResult = new RaidResult();
                raidResult.boss_dmg = questProcess.RaidBossDamage;
            }

            this.QuestFinish(questId, cleared, result, raidResult);
        }

        /// <summary>
        /// The quest log is written to file and cleared first. The exit request is sent with the
        /// cid of whichever session First() returns. RespondExitQuest, and with it the result
        /// message and offline cleanup, runs only when at least one result exists. The quest is
        /// closed, ready flags and stage choice reset, and player parameters re-initialised either
        /// way.
        /// </summary>
        public virtual void QuestFinish(int questId, bool cleared, QuestResultForAll questResult,RaidResult raidResult = null)
        {
            // ログをファイル保存
            this.questLogger.SaveToFile();
            this.questLogger.Clear();

            var first = this.dictUserSession.First();
            var cid = first.Value.cid;

            if(questResult.Count > 0)
            {
                ExitQuest(cid, questId, questResult,raidResult, cleared, this.RespondExitQuest);
            }

            this.questProcess.QuestClose();

            foreach(var status in this.dictUserStatus.Values)
            {
                status.is_ready = false;
            }

            // 選択済みのステージをリセットする
            DeselectStage();

            foreach (PlayerParameter player in this.partyMembers)
            {
                player.InitParam();
            }
        }

        /// <summary>
        /// Three separate rules. A selected map clears the stage and the map. A leader different
        /// from the one who started the quest clears the stage and all feature ids. A labyrinth
        /// stage is always cleared. For example, if the quest began under leader 10 and leader 12
        /// took over after a disconnect, all four ids become 0.
        /// </summary>
        protected void DeselectStage()
        {
            if(this.dictUserStatus.MapId != 0)
            {
                this.StageId = 0;
                this.dictUserStatus.MapId = 0;
            }

            if(questProcess.LeaderUid != dictUserStatus.LeaderUid)
            {
                this.StageId = 0;
                this.FeatureId = 0;
                this.FeatureAreaId = 0;
                this.FeatureNodeId = 0;
            }

            if(StageId != 0)
            {
                Stage stageData = MasterCacher<StageCacher, Stage>.Instance().FindFromID(StageId);

                if (stageData.area.world.IsLabyrinthWorld)
                {
                    this.StageId = 0; //ラビリンスステージの場合は無しにする
                }
            }
        }
        #endregion

        #region State

        /// <summary>ルーム状態送信.</summary>
        protected virtual void SendState(int uid)
        {
            // Uses the server's own wave and phase as the client's position.
            this.SendState(uid, questProcess.WaveIndex, questProcess.Phase);
        }

        /// <summary>
        /// Brings one client back in line with the server, based on the wave and phase the client
        /// reports. Outside a quest it sends nothing. For a uid that is no longer connected, it
        /// refreshes the remaining members with a wave update. Client phases not handled below also
        /// get nothing.
        /// </summary>
        protected virtual void SendState(int uid, int waveIndex, QuestStatePhase phase)
        {
            DebugWrap.Log(string.Format("Room.SendState: uid={0}, waveIndex={1}, phase={2}, player.state={3} questProcess.phase={4}", uid, waveIndex, phase, this.GetPlayerState(uid), this.questProcess.Phase));
            if(!this.questProcess.IsInQuest)
            {
                return;
            }

            if(!this.listJoinedUserId.Contains(uid))
            {
                if(this.listJoinedUserId.Count > 0)
                {
                    this.SendWaveUpdate();
                }

                return;
            }

            // A client that thinks it is in the lobby can only catch up while the quest is still
            // in its first wave. It gets Depart, then WaveStart if a wave is running, and the
            // other members get a wave update. Later waves get KickRoom.
            if(phase == QuestStatePhase.Lobby)
            {
                if(this.questProcess.WaveIndex > 0)
                {
                    this.SendError(uid, ErrorType.KickRoom);
                    return;
                }

                this.SendDepart(new[] { uid }, this.questProcess.QuestInfo);
                if(this.questProcess.Phase == QuestStatePhase.Wave)
                {
                    this.SendWaveStart(new[] { uid });
                }
                int[] targets = this.listJoinedUserId.Except(new[] { uid }).ToArray();
                this.SendWaveUpdate(targets);
                return;
            }
            
            // If the server is still waiting, the client needs nothing. If the server has already
            // started the wave the client was heading to, the client gets WaveStart. For example,
            // a client in WaveMove at index 1 with the server in Wave at index 2 matches
            // IsInNextWave.
            if(phase == QuestStatePhase.Depart || phase == QuestStatePhase.WaveMove)
            {
                if(this.IsWaitingFirstWave(waveIndex, phase) || this.IsWaitingNextWave(waveIndex, phase))
                {
                    return;
                }

                if(this.IsInFirstWave(waveIndex, phase) || this.IsInNextWave(waveIndex, phase))
                {
                    this.SendWaveStart(new[] { uid });
                    int[] targets = this.listJoinedUserId.Except(new[] { uid }).ToArray();
                    this.SendWaveUpdate(targets);
                }
                else
                {
                    this.SendError(uid, ErrorType.KickRoom);
                }

                return;
            }

            // A client mid-wave must be in the same wave as the server. It gets a full wave
            // update, plus the all-dead notice with the seconds left to continue when the server
            // is in the Continue phase.
            if(phase == QuestStatePhase.Wave || phase == QuestStatePhase.Continue)
            {
                if(this.IsWaitingNextWave(waveIndex, phase))
                {
                    return;
                }

                if(!this.IsInWave(waveIndex, phase))
                {
                    this.SendError(uid, ErrorType.KickRoom);
                    return;
                }

                this.SendWaveUpdate();
                if(this.questProcess.Phase == QuestStatePhase.Continue)
                {
                    var secondsRemainingContinueCount = this.questProcess.SecondsRemainingContinueCount;
                    this.Send(new[] { uid }, new QuestAllDeadMessage(secondsRemainingContinueCount));
                }
                return;
            }
        }

         /// <summary>
         /// True if any of the five wave checks holds, which are the positions SendState can
         /// resume. Any other position gets KickRoom.
         /// </summary>
         private bool CanRejoin(int waveIndex, QuestStatePhase phase)
        {
            if(this.IsWaitingFirstWave(waveIndex, phase))
            {
                return true;
            }

            if(this.IsInWave(waveIndex, phase))
            {
                return true;
            }

            if(this.IsInNextWave(waveIndex, phase))
            {
                return true;
            }

            if(this.IsInFirstWave(waveIndex, phase))
            {
                return true;
            }

            if(this.IsWaitingNextWave(waveIndex, phase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The server is in WaveMove with WaveIndex already advanced, and the client is one index
        /// behind in WaveMove or Wave. For example, server WaveMove at 3 and client Wave at 2 gives
        /// true.
        /// </summary>
        private bool IsWaitingNextWave(int waveIndex, QuestStatePhase phase)
        {
            return this.questProcess.Phase == QuestStatePhase.WaveMove
                   && (phase == QuestStatePhase.WaveMove || phase == QuestStatePhase.Wave)
                   && this.questProcess.WaveIndex - 1 == waveIndex;
        }

        /// <summary>
        /// The server and the client are both in Depart before wave 0.
        /// </summary>
        private bool IsWaitingFirstWave(int waveIndex, QuestStatePhase phase)
        {
            return this.questProcess.Phase == QuestStatePhase.Depart
                   && phase == QuestStatePhase.Depart
                   && this.questProcess.WaveIndex == 0
                   && waveIndex == 0;
        }

        /// <summary>
        /// The server has entered wave 0 while the client is still in Depart.
        /// </summary>
        private bool IsInFirstWave(int waveIndex, QuestStatePhase phase)
        {
            return this.questProcess.Phase == QuestStatePhase.Wave
                   && phase == QuestStatePhase.Depart
                   && this.questProcess.WaveIndex == 0
                   && waveIndex == 0;
        }

        /// <summary>
        /// The server is in Wave n while the client is still moving from wave n-1.
        /// </summary>
        private bool IsInNextWave(int waveIndex, QuestStatePhase phase)
        {
            return this.questProcess.Phase == QuestStatePhase.Wave
                   && phase == QuestStatePhase.WaveMove
                   && this.questProcess.WaveIndex - 1 == waveIndex;
        }

        /// <summary>
        /// Same wave index, the server reports it is in a wave, and the client is in Depart, Wave
        /// or Continue.
        /// </summary>
        private bool IsInWave(int waveIndex, QuestStatePhase phase)
        {
            return this.questProcess.WaveIndex == waveIndex
                    && this.questProcess.IsInWave
                    && (phase == QuestStatePhase.Depart || phase == QuestStatePhase.Wave || phase == QuestStatePhase.Continue);
        }
        #endregion

        #region Update

        /// <summary>
        /// Clears status, sessions and the connected list, but leaves partyMembers untouched.
        /// </summary>
        protected void ClearAllUser()
        {
            this.dictUserStatus.Clear();
            this.dictUserSession.Clear();
            this.listJoinedUserId.Clear();
        }

        /// <summary>
        /// Seconds since the last heartbeat, accumulated from unscaled deltaTime.
        /// </summary>
        protected float serverHeartBeatCount = 0.0f;

        protected void CheckServerHeartBeat(float deltaTime)
        {
            this.serverHeartBeatCount += deltaTime;
            // The counter is reset to zero rather than reduced, so any overshoot is dropped. At
            // deltaTime 0.016 the 313th tick reaches about 5.008 and sends the heartbeat.
            if(this.serverHeartBeatCount > 5.0f)
            {
                this.serverHeartBeatCount = 0.0f;
                this.SendAll(new HeartBeatMessage());
            }
        }

        #endregion

        #region ProcessRun

        /// <summary>
        /// 状態の変更を行う
        /// </summary>
        /// <param name="msg">状態変更通知メッセージ</param>
        private void PhaseChangeMember(PartySyncStateChangeMessage msg)
        {
            // Only records the sender's state. The transition fires in RunUpdate once every online
            // member agrees.
            DebugWrap.LogFormat("C->S OnPhase : RoomId => {0}, User => {1}, Phase => {2}, NewState => {3}", this.RoomId, msg.senderUid, msg.phase, msg.NewState);
            ChangePlayerState(msg.senderUid, msg.NewState);
        }

        /// <summary>
        /// Not in a quest gives QuestNotFound. While an orb continue is pending the request is
        /// ignored. A retire from the continue screen moves everyone to GameOver, and the next
        /// RunUpdate then calls questProcess.GameOver. Otherwise the sender alone leaves the quest
        /// as retired.
        /// </summary>
        private void Retire(QuestRetireMessage msg)
        {
            var uid = msg.senderUid;

            if (!this.questProcess.IsInQuest)
            {
                SendError(uid, ErrorType.QuestNotFound);
                return;
            }

            if (this.IsOrbContinueRequest)
            {
                return;
            }

            if (msg.IsContinue)
            {
                // Only when the battle is stopped, for example at the all-dead continue prompt.
                // While the battle runs, this kind of request has no effect.
                if (!questProcess.IsBattleRunning)
                {
                    this.partyMembers.ForEach(a => ChangePlayerState(a.UserID, PartySyncState.GameOver));
                    this.IsRetireRequest = true;
                }
            }
            else
            {
                LeaveRoom(uid, true);
            }
        }

        private void Continue(QuestContinueMessage msg)
        {
            int userId = msg.senderUid;
            // The session is looked up before the quest check, so the sender must have a session.
            int cid = this.dictUserSession[userId].cid;

            if(!this.questProcess.IsInQuest)
            {
                this.SendError(userId, ErrorType.QuestNotFound);
                return;
            }

            Stage stageData = MasterCacher<StageCacher, Stage>.Instance().FindFromID(this.StageId);

            // Continues are refused silently while another orb request is pending or after a
            // party-wide retire.
            if(!this.questProcess.CanContinue || this.IsOrbContinueRequest || this.IsRetireRequest)
            {
                return;
            }

            if(msg.continueType == QuestContinueMessage.ContinueType.ORB)
            {
                this.IsOrbContinueRequest = true;

                // A stage with continueCount 2 refuses a third orb continue once ContinueCount is
                // 2. A stage that is not found has no limit.
                if(stageData != null && stageData.continueCount <= this.ContinueCount)
                {
                    this.IsOrbContinueRequest = false;
                    this.SendError(userId, ErrorType.ContinueFailed, "this stage can not continue.");
                    return;
                }

                service.RequestContinueCount(cid, this.questProcess.QuestId,
                    (count) =>
                    {
                        this.IsOrbContinueRequest = false;

                        // The server must report exactly one more continue than this room counted.
                        // For example, local 1 with server 2 is accepted, while server 3 means
                        // another device continued too, and only the requester gets an error.
                        int _continueCount = this.ContinueCount + 1;
                        if (_continueCount != count)
                        {
                            // 複数端末でコンティニューできた場合は、コンティニューしていたユーザーだけ通知してコンティニューは知らせない
                            this.SendError(userId, ErrorType.ContinueFailed, string.Format("continue count not equal. {0}, {1}", _continueCount, count));
                            return;
                        }
                        
                        this.ContinueCount = _continueCount;

                        // ContinueCount is increased before this call, so it stays increased even
                        // when no dead player is found.
                        if (!this.questProcess.Continue(userId, this.ContinueCount))
                        {
                            this.SendError(userId, ErrorType.ContinueFailed, "not exists dead players");
                            return;
                        }
                    },
                    (errcode, message) =>
                    {
                        // On a failed request the flag is cleared and the user's state is resent,
                        // so the client can recover its screen.
                        this.IsOrbContinueRequest = false;
                        DebugWrap.Log("User not joined. uid=" + userId);
                        SendState(userId, this.questProcess.WaveIndex, this.questProcess.Phase);
                    });

            }
            else if(msg.continueType == QuestContinueMessage.ContinueType.ITEM)
            {
                // An item continue needs no web request and is handed straight to the quest
                // process with the chosen target.
                this.questProcess.UseReviveItem(userId, msg.targetUid);
            }
        }

        private void ChangeAttackTarget(AttackTargetMessage msg)
        {
            DebugWrap.Log("C->S AttackTarget");
            this.questProcess.ChangeAttackTarget(msg.senderUid, msg.TargetUserID);
            // The change is echoed to every connected user, the sender included.
            this.SendAll(new AttackTargetMessage(msg.senderUid, msg.TargetUserID));
        }

        private void SetAutoAttackEnabled(AutoAttackEnabledMessage msg)
        {
            DebugWrap.Log("C->S AutoAttackEnabled");
            // Applied to the quest process only; nothing is broadcast here.
            questProcess.SetAutoAttackEnabled(msg.senderUid, msg.Enabled);
        }

        private void UseSkill(SkillUseMessage msg)
        {
            DebugWrap.Log("C->S UseSkill");

            bool isSuccess = false;
            if(this.questProcess != null)
            {
                // Treated as a failure when there is no quest process.
                isSuccess = this.questProcess.UseSkill(msg.senderUid, msg.TargetUserID, msg.SkillID);
            }

            //スキルの使用が失敗した場合、失敗通知を送る.
            if(!isSuccess)
            {
                // Only failures are announced from here, to every connected user.
                var lMsg = new SkillUseServerMessage();
                lMsg.SkillID        = msg.SkillID;
                lMsg.TargetUserID   = msg.TargetUserID;
                lMsg.SourceUserID   = msg.senderUid;
                lMsg.IsSuccess      = isSuccess;
                this.SendAll(lMsg);
            }
        }

        private void RecvMultiLinkPass(MultiLinkPassMessage msg)
        {
            DebugWrap.Log("C->S MultiLinkPass");

            this.questProcess.MultiLinkPass(msg.senderUid, msg.PassedUserID);
        }
        private void RecvQuestTurbo(QuestTurboMessage msg)
        {
            DebugWrap.Log("C->S QuestTurbo "+ msg.TimeScale);

            // Only the current leader may change speed. Other senders are ignored without a reply.
            if(msg.senderUid == this.dictUserStatus.LeaderUid)
            {
                this.timeScale = msg.TimeScale;
                SendAll(new QuestTurboMessage() { TimeScale = this.timeScale });
            }
        }

        private void RecvGPSMatching(GPSMatchingMessage msg)
        {
            // The flag later feeds GpsCids in EnterQuest. LeftRoom clears it when only one GPS
            // member remains.
            PlayerParameter param = FindPlayerParameter(msg.senderUid);
            if (param != null)
            {
                param.IsGPS = true;
            }
        }

        /// <summary>
        /// メンバー勧誘許可状況受信.
        /// </summary>
        /// <param name="msg">受信メッセージ.</param>
        private void RecvInviteJoinEnabled(InviteJoinEnabledMessage msg)
        {
            // Any member can toggle this. OnJoin checks it only for invitation joins.
            this.CanInviteJoin = msg.Enabled;
        }

        #endregion

        #region Service

        /// <summary>
        /// Invitations are allowed until a member sends InviteJoinEnabled false.
        /// </summary>
        private bool CanInviteJoin = true;

        /// <summary>
        /// Outside a quest, leaving is immediate. During a quest, the user's result so far (as not
        /// cleared) is sent to the web service first. Success completes the leave through LeftRoom;
        /// failure resends the state and the user stays connected.
        /// </summary>
        private void LeaveRoom(int userId, bool isRetire = false)
        {
            if(!questProcess.IsInQuest)
            {
                LeftRoom(userId);
                return;
            }

            var cid = this.dictUserSession[userId].cid;
            var result = this.questProcess.GetQuestResult(userId, false);
            string resultJson = JsonFx.JsonWriter.Serialize(result);
            var questId = this.questProcess.QuestId;

            DebugWrap.LogWarningFormat("LeaveRoom::{{\"cid\":{0},\"userId\":{1},\"questId\":{2},\"isRetire\":\"{3}\"}}",
                                       cid, userId, questId, isRetire);
            this.service.RequestLeaveRoom(cid, questId, this.RoomId, resultJson, isRetire, () => { this.LeftRoom(userId, isRetire); },
                                          (errcode, message) =>
                                          {
                                              DebugWrap.Log("User not joined. uid=" + userId);
                                              this.SendState(userId, this.questProcess.WaveIndex, this.questProcess.Phase);
                                          });
        }

        /// <summary>
        /// Retiring is applied to the quest first. The uid is then disconnected. During a quest
        /// only the online flag changes, and losing the leader reassigns it. In the lobby, a
        /// leaving leader resets the stage choice and offline entries are purged. The final
        /// SendState, for a uid no longer connected, refreshes the remaining members with a wave
        /// update during a quest.
        /// </summary>
        private void LeftRoom(int userId, bool isRetired = false)
        {
            // リタイアの場合はクエストからリタイアさせる
            if(isRetired)
            {
                this.questProcess.Retire(userId);
            }

            this.listJoinedUserId.Remove(userId);

            // クエスト開始後の場合は、オンライン状況だけ切り替える
            if(this.questProcess.IsInQuest)
            {
                if (!ChangePlayerOnline(userId, false))
                {
                    SendError(userId, ErrorType.NotJoined);
                    return;
                }
            }
            else
            {
                if(this.dictUserStatus.LeaderUid == userId)
                {
                    //リーダー抜けた場合の処理
                    this.DeselectStage();
                }
                this.ClearOffLineUsers();
                
                // GPSに立っていたプレイヤーが退出した場合の処理
                var gpsPlayers = this.partyMembers.FindAll(a => a.IsGPS);
                // Runs after any lobby leave, even when the leaver had no GPS flag. For example,
                // if A and B were both GPS-flagged and B leaves, A's flag is cleared because one
                // alone remains.
                if (gpsPlayers.Count == 1)
                {
                    gpsPlayers[0].IsGPS = false;
                }
            }

            this.SendState(userId, this.questProcess.WaveIndex, this.questProcess.Phase);
        }

        #region EnterQuest

        /// <summary>
        /// クエスト開始をリクエスト
        /// </summary>
        /// <param name="mode">クエストモード</param>
        /// <param name="stageId">クエストを開始するステージ</param>
        /// <param name="mapId">クエストを開始するマップ</param>
        /// <param name="leaderCid">リーダーのcid</param>
        /// <param name="onlineCids">クエスト開始参加メンバー</param>
        /// <param name="helperCids">クエスト開始ヘルプメンバー</param>
        protected virtual void EnterQuest(QuestMode mode, int stageId, int mapId, int leaderCid, int[] onlineCids, int[] helperCids = null)
        {
            // The quest process enters Depart before the web request, so OnJoin rejects new lobby
            // joins while the request is pending.
            this.questProcess.ChangeDepartPhase();
            WebService.RequestParameterEnterQuest parameter = new WebService.RequestParameterEnterQuest
                                                                  {
                                                                      roomId = RoomId,
                                                                      mode = mode,
                                                                      stageId = stageId,
                                                                      mapId = mapId,
                                                                      leaderCid = leaderCid,
                                                                      onlineCids = onlineCids,
                                                                      helperCids = helperCids,
                                                                      gpsCids = this.GpsCids,
                                                                      featureId = this.FeatureId,
                                                        featureAreaId = this.FeatureAreaId,
                                                        featureNodeId = this.FeatureNodeId
                                                                  };
            EnterQuest(parameter);
        }

        /// <summary>
        /// クエストを開始するリクエスト
        /// </summary>
        /// <param name="parameter">リクエストデータ</param>
        protected virtual void EnterQuest(WebService.RequestParameterEnterQuest parameter)
        {
            // A failed request is broadcast as UserNotFound, because SendError without a uid
            // targets nobody in particular.
            this.service.RequestEnterQuest(parameter, this.RespondEnterQuest, (errcode, message) =>
            {
                this.SendError(ErrorType.UserNotFound, message);
                var psInfo = this.partyMembers.ConvertAll(a => a.UserID.ToString()).ToArray();
                var psText = psInfo == null ? "null" : string.Join(",", psInfo);
                DebugWrap.LogWarningFormat("EnterQuest : Error : RoomId:{0}, questId:{1}, stageId:{2}, leaderCid:{3}, partyMemberUids:[{4}], errconde:{5}, errMessage:{6}",
                                           this.RoomId, this.questProcess.QuestId, parameter.stageId, parameter.leaderCid, psText,
                                           errcode, message);
            });
        }

        protected void RespondEnterQuest(bool completed, QuestInfo info, string message)
        {
            // A refusal from the server is broadcast as StageUnSelectable.
            if(!completed)
            {
                this.SendError(ErrorType.StageUnSelectable, message);
                return;
            }
            
            // The stage id and continue counter are reset before the leader check, so they change
            // even when the leader check below fails.
            this.StageId        = info.stage_id;
            ContinueCount    = 0;

            var leaderUid = this.dictUserStatus.LeaderUid;
            var mapId     = this.dictUserStatus.MapId;
            // The leader must appear in the server's user list. Otherwise UserNotFound is
            // broadcast and the quest does not start.
            if(!info.users.Any(status => status.uid == leaderUid))
            {
                this.SendError(ErrorType.UserNotFound);
                return;
            }

            var level
                = info.users.First(status => status.uid == leaderUid).job_max_level;

            // The lobby status is rebuilt from the server's list, keeping the current leader and
            // map.
            this.dictUserStatus = new RoomUserCollection(info, leaderUid, mapId);
            var npcs            = new List<QuestNpcStatus>(CreateListQuestNpcStatus(info.npcs, level));

            // Members are registered before QuestStart, because QuestStart passes partyMembers to
            // the quest process.
            AddMembers(this.dictUserStatus, info.ghost_cids);
            this.QuestStart(info, this.dictUserStatus, npcs);
        }

        /// <summary>
        /// For each user, the PlayerParameter is refreshed from the server status. The user is
        /// marked online unless their cid is in ghostCids (all online when it is null), and set to
        /// ReadyToDepart. On a later RunUpdate, a party that is all ReadyToDepart hits no
        /// transition case and is simply reset to None.
        /// </summary>
        private void AddMembers(Dictionary<int, QuestLobbyUserStatus> users,int[] ghostCids)
        {
            foreach (var pair in users)
            {
                var isOnline = true;
                if (ghostCids != null)
                {
                    isOnline = !Array.Exists(ghostCids, cid => cid == pair.Value.status.cid);
                }
 
                UpdateUserInfo(pair.Value.status);
                ChangePlayerOnline(pair.Key, isOnline);
                ChangePlayerState(pair.Key, PartySyncState.ReadyToDepart);
            }
        }

        /// <summary>
        /// QuestNpcStatusClassのListを作成する
        /// </summary>
        /// <param name="npcs">NpcId配列</param>
        /// <returns>QuestNpcStatusClass配列</returns>
        public static QuestNpcStatus[] CreateListQuestNpcStatus(int[] npcs, int level)
        {
            // Null gives an empty array. Each NPC uses the negated npc id as its user id, so npc
            // 305 becomes user -305, and is stamped with the local time.
            if(npcs == null)
            {
                return new QuestNpcStatus[] { }; 
            }

            return
                npcs.Select(
                    npcId =>
                    new QuestNpcStatus
                        {
                            npcId = npcId,
                            userId = -npcId,
                            level = level,
                            timestamp = DateTime.Now
                        })
                    .ToArray();
        }
        #endregion

        /// <summary>
        /// 討伐終了の報告
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="questId">クエストID</param>
        /// <param name="questResult">クエスト結果</param>
        /// <param name="raidResult">レイド結果</param>
        /// <param name="cleared">クリアしたか</param>
        /// <param name="completed">完了通知</param>
        protected virtual void ExitQuest(int cid, int questId, QuestResultForAll questResult, RaidResult raidResult, bool cleared, Action<bool> completed)
        {
            // The raid result is serialised only when present, and null is passed otherwise.
            string resultstr = JsonFx.JsonWriter.Serialize(questResult);
            string raidResultstr = raidResult != null ? JsonFx.JsonWriter.Serialize(raidResult) : null;
            
            this.service.RequestExitQuest(cid, questId, resultstr, raidResultstr,
                () =>
                {
                    // Here completed is RespondExitQuest, so the result message follows a
                    // successful exit report.
                    if(completed != null)
                    {
                        completed(cleared);
                    }
                },
                (errcode, message) =>
                {
                    // Any exit failure is broadcast as RoomClosed to no specific user.
                    this.SendError(ErrorType.RoomClosed);
                });
        }

        protected void RespondExitQuest(bool isClear)
        {
            // Offline members are purged before the result goes out, so the next lobby only has
            // connected users.
            this.ClearOffLineUsers();

            this.SendAll(new QuestResultMessage { IsSuccess = isClear });
        }

        /// <summary>エラー送信.</summary>
        protected void SendError(ErrorType type,string text = "")
        {

            // Uid 0 means no specific target, and SendError then passes null targets to Send.
            this.SendError(0, type, text);
        }

        protected void SendError(int uid, ErrorType type, string text = "")
        {
            var msg = new ErrorMessage { errorType = type, targetUid = uid, message = text};
            DebugWrap.Log(string.Format("SendError errorType={0}, targetUid={1}, message={2}", msg.errorType, msg.targetUid, msg.message));
            // For example, uid 0 gives null targets, while uid 7 gives { 7 }.
            var uids = uid == 0 ? null : new[] { uid };
            this.Send(uids, msg);
        }

        /// <summary>チャットメッセージ送信.</summary>
        private void ResendChatMessage(ChatMessage msg)
        {
            // A chat with a null message is dropped and not relayed.
            if(msg.message == null)
            {
                return;
            }

            string newMessage = msg.message;
            QuestLobbyUserStatus userStatus;
            if (this.dictUserStatus.TryGetValue(msg.senderUid, out userStatus) 
                && userStatus != null 
                && userStatus.status != null)
            {
                // Command parsing needs a known sender with status. The returned text replaces the
                // original message, and the other chat flags are passed through unchanged.
                newMessage = this.chatCommandManager.ParseAndExecute(userStatus.status.is_gm ? ChatCommandManager.AdminLevel.GM : ChatCommandManager.AdminLevel.User, newMessage);
                DebugWrap.Log("ChatCommand new message :" + newMessage);
            }

            this.SendAll(new ChatMessage(msg.senderUid, newMessage, msg.isInputStart, msg.isAutoTalk, msg.isMarkyMessage));
        }
               
        private bool IsAddableUser(string userId)
        {

            // A uid already in the party is always addable, which lets quest members reconnect in
            // any phase.
            var player = partyMembers.Exists(param => param.UserID.ToString() == userId);

            if(player)
            {
                return true;
            }

            if (this.questProcess.Phase != QuestStatePhase.Lobby)
            {
                // New users are refused outside the lobby. The error is broadcast to every
                // connected user, with targetUid naming the refused user.
                this.SendAll(new ErrorMessage() { errorType = ErrorType.RoomClosed, targetUid = int.Parse(userId) });
                DebugWrap.LogWarningFormat("IsAddableUser Error[invalid phase] : RoomId:{0}, userId:{1}, questId:{2}, phase:{3}", this.RoomId, userId, this.questProcess.QuestId, this.questProcess.Phase);
                return false;
            }

            // Capacity is measured by partyMembers here, which can include offline members, while
            // OnJoin counts connected users.
            if (partyMembers.Count >= this.maxUserCountInRoom)
            {
                this.SendAll(new ErrorMessage() { errorType = ErrorType.CapacityOver, targetUid = int.Parse(userId) });
                DebugWrap.LogWarningFormat("IsAddableUser Error[the room is full] : RoomId:{0}, userId:{1}, questId:{2}", this.RoomId, userId, this.questProcess.QuestId);
                return false;
            }

            return true;
        }

        #region PlayerParameters

        public PlayerParameter UpdateUserInfo(App.Model.Users.UserStatus status)
        {
            // Builds a fresh parameter from the server status and carries over sync state and GPS
            // flag from the old one. IsOnline is not carried over, so callers such as AddMembers
            // set it afterwards. The old entry is replaced in partyMembers.
            PlayerParameter param = new PlayerParameter(status);
            
            var oldParameter = FindPlayerParameter(status.uid);
            if (oldParameter != null)
            {
                param.state = oldParameter.state;
                param.IsGPS = oldParameter.IsGPS;
                if (this.partyMembers.Contains(oldParameter))
                {
                    this.partyMembers.Remove(oldParameter);
                    DebugWrap.Log("Remove oldParameter. userId:" + status.uid);
                }
            }
            if (!this.partyMembers.Contains(param))
            {
                this.partyMembers.Add(param);
                DebugWrap.Log("Add newParameter. userId:" + status.uid);
            }
            return param;
        }
        
        private PlayerParameter FindPlayerParameter(int uid)
        {
            return this.partyMembers.Find(a => a.UserID == uid);
        }

        /// <summary>
        /// オンライン状態をセットする
        /// </summary>
        /// <param name="userId">ユーザーID</param>
        /// <param name="isOnline">オンラインフラグ</param>
        /// <returns></returns>
        private bool ChangePlayerOnline(int userId, bool isOnline)
        {
            // Returns false for a uid that is not a party member. The flag is kept on both the
            // party parameter and the lobby status.
            var param = this.partyMembers.Find(a => a.UserID == userId);
            if (param == null)
            {
                DebugWrap.LogWarningFormat("ChangePlayerOnline Error[user not found] : RoomId:{0}, userId:{1}", this.RoomId, userId);
                return false;
            }

            param.IsOnline = isOnline;

            if(this.dictUserStatus.ContainsKey(userId))
            {
                this.dictUserStatus[userId].isOnline = isOnline;
            }

            // リーダーが退出した際にリーダーを変更する
            if (!isOnline && dictUserStatus.LeaderUid == userId)
            {
                // The uid that went offline is saved, ChangeLeader(0) is called, and whatever
                // LeaderUid becomes is broadcast along with the disconnected uid.
                var uid = dictUserStatus.LeaderUid;
                dictUserStatus.ChangeLeader(0);

                SendAll(new AssignLeaderMessage() { targetUid = dictUserStatus.LeaderUid, disconnectUid = uid, showBalloon = true});
            }
            return true;
        }

        protected PartySyncState GetPlayerState(int uid)
        {
            // An unknown uid reads as None.
            var param = FindPlayerParameter(uid);
            if (param == null)
            {
                return PartySyncState.None;
            }
            return param.state;
        }

        protected virtual void ChangePlayerState(int uid, PartySyncState state)
        {
            // An unknown uid or an ignored state changes nothing. Otherwise the state is stored
            // and the whole party is logged as uid, state and online flag.
            var param = FindPlayerParameter(uid);
            if (param == null)
            {
                DebugWrap.Log(string.Format("ChangePlayerState PlayerParameter is nothing:uid={0}, state={1}", uid, state));
                return;
            }

            if(IsIgnorePlayerState(state))
            {
                DebugWrap.Log(string.Format("Ignored ChangePlayerState uid={0}, state={1}, phase={2}", uid, state, questProcess.Phase));
                return;
            }

            param.state = state;
            string logText = string.Format("ChangePlayerState RoomId:{0}, TargetUid:{1}, TargetState:{2} ", this.RoomId, uid, state);
            var log = this.partyMembers.Aggregate(logText, (str, member) => str + string.Format("[uid={0} state={1} isOnline={2}], ", member.UserID, member.state, member.IsOnline));
            DebugWrap.LogWarning(log);
        }

        /// <summary>
        /// Only Arrival is ignored, and only while a wave is running. A late Arrival, for example
        /// from a rejoin, therefore cannot start a transition mid-wave.
        /// </summary>
        private bool IsIgnorePlayerState(PartySyncState state)
        {
            switch(state)
            {
                case PartySyncState.Arrival:
                    if(questProcess.IsInWave)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// Sets every member, online or not, to the given state.
        /// </summary>
        private void ChangeAllPlayerState(PartySyncState state)
        {
            foreach (PlayerParameter player in this.partyMembers)
            {
                player.state = state;
            }
        }

        /// <summary>
        /// パーティー全員が同じ状態になっているか確認する、同じ状態ならその状態を返却する
        /// </summary>
        /// <returns>同期している状態か None</returns>
        private PartySyncState GetSynchronisedState()
        {
            // For example, online members at Arrival and Arrival with an offline member at None
            // give Arrival. Arrival and GameOver give None. With nobody online, the result is
            // BackToLobby only when the quest has ended.
            var onlineParameters = this.partyMembers.FindAll(player => player.IsOnline);
            //ログインしている者がいないならNoneを返す
            if (onlineParameters.Count == 0)
            {
                if (this.questProcess.Phase == QuestStatePhase.QuestEnd)
                {
                    // 全員が退出してクエストが終わってるなら戻るにしたほうがいい.
                    DebugWrap.Log("Force Change PartySyncState.BackToLobby");
                    return PartySyncState.BackToLobby;
                }
                else
                {
                    return PartySyncState.None;
                }
            }

            //None状態の者がいればNoneを返す
            if (onlineParameters.Exists(player => player.state == PartySyncState.None))
            {
                return PartySyncState.None;
            }

            //パーティメンバーを走査し状態をチェックする
            PartySyncState sameState = PartySyncState.None;
            foreach (var player in onlineParameters)
            {
                //初回なら状態を保存して次へ
                if (sameState == PartySyncState.None)
                {
                    sameState = player.state;
                    continue;
                }

                //保存してある状態と異なってたらNoneを返す
                if (player.state != sameState)
                {
                    return PartySyncState.None;
                }

            }

            return sameState;
        }

        /// <summary>
        /// パーティー状態を変更する
        /// </summary>
        /// <param name="state">パーティー状態</param>
        private void ChangeSynchronizationState(PartySyncState state)
        {
            DebugWrap.LogFormat("QuestProgress RoomId:{0} Location Change => {1}", this.RoomId,state);

            // Arrival, GameOver and BackToLobby call the matching quest process step. Other agreed
            // states, such as ReadyToDepart, are only logged, and SyncAllPlayerState then resets
            // them.
            switch (state)
            {
                case PartySyncState.Arrival:
                    if (this.questProcess != null)
                    {
                        this.questProcess.Arrival();

                    }
                    break;
                case PartySyncState.GameOver:
                    if (this.questProcess != null)
                    {
                        this.questProcess.GameOver();
                    }
                    break;
                case PartySyncState.BackToLobby:
                    if (this.questProcess != null)
                    {
                        this.questProcess.BackToLobby();
                    }
                    this.SendState(dictUserStatus.LeaderUid); // 未クリアのクエストIDが残るので状態を送信する
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region QuestLog
        private bool IsSendProductionLog(Command cmd)
        {
            // Only multiplayer rooms, and only the commands in allowedSendLogCmds, get
            // warning-level send logs.
            return !(this is RoomSingle) && allowedSendLogCmds.Contains(cmd);
        }
        #endregion

        #endregion

        /// <summary>
        /// Guards all four member collections and the quest process calls made from the public
        /// entry points. Its field initializer runs before the constructor body, even though it is
        /// declared last.
        /// </summary>
        private object lockObject = new object();
    }
}
