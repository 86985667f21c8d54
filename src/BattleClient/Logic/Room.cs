/*
 * Keeps the client side of a multiplayer battle room: it binds to a connection handler, sends
 * player commands to the battle server and turns server messages into changes to the party,
 * enemies, stats and lobby users, then raises callbacks. Outgoing messages are queued while the
 * client is not in the room and are flushed once a join succeeds. Incoming messages are queued
 * until the client is both in the room and CanRecieveMessage is true; after that they go through a
 * command-to-handler table to the Recv methods. The Connect and Reconnect coroutines must be
 * iterated every frame for the join to finish. The last known phase, sync state, quest and wave
 * are sent with each join so that a reconnect can resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleClient.Connection;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.Phase;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleClient.Logic.Event;

namespace BattleClient.Logic {
    public class Room : IDisposable{
		#region static member
		/// <summary>
		/// Maps error types to localization keys for alert bodies. Only the listed types have an
		/// entry, so callers reading through the indexer get a KeyNotFoundException for any other
		/// type.
		/// </summary>
		public static Dictionary<ErrorType, string> ErrorTypeToLocalizeKey = new Dictionary<ErrorType, string> {
			{ ErrorType.ConnectionFailed,  "QuestAlertErrorBodyConnectionFailed"},
			{ ErrorType.CapacityOver,      "QuestAlertErrorBodyCapacityOver"},
			{ ErrorType.KickRoom,          "QuestAlertErrorBodyKickRoom"},
			{ ErrorType.RoomClosed,        "QuestAlertErrorBodyRoomClosed"},
			{ ErrorType.NotJoined,         "QuestAlertErrorBodyNotJoined"},
			{ ErrorType.RoomNotFound,      "QuestAlertErrorBodyRoomNotFound"},
			{ ErrorType.QuestNotFound,     "QuestAlertErrorBodyQuestNotFound"},
			{ ErrorType.UserNotFound,      "QuestAlertErrorBodyUserNotFound"},
			{ ErrorType.StageUnSelectable, "QuestAlertErrorBodyStageUnSelectable"},
			{ ErrorType.Maintenance,       "QuestAlertErrorBodyMaintenance"},
			{ ErrorType.ContinueFailed,    "QuestAlertErrorBodyContinueFailed"}
		};
		#endregion

		/// <summary>
		/// Shared fallback handler used when a Room is built without one, including the singleton
		/// built by Instance; it is set through the ConnectionHandler setter.
		/// </summary>
		static IConnectionHandler defaultHandler;

        /// <summary>
        /// Callbacks are raised from the handler events and the Recv methods, each after the room
        /// state for that message has been updated, so subscribers already see the new values.
        /// </summary>
        public System.Action OnUpdateQuestState;
        public System.Action<int,int> OnUpdateQuestLobbyState;
        public System.Action<int,bool> OnPhaseChange;
        public System.Action<DepartMessage> OnDepart;
        public System.Action OnWaveStart;
        public System.Action OnWaveUpdate;
        public System.Action OnRetired;
        public System.Action<WaveResultMessage> OnWaveResult;
        public System.Action<bool> OnQuestResult;
        public System.Action<BattleCharacter,BattleSkill> OnSkillUseResult;
        public System.Action<ChatMessage> OnChatMessage;
        public System.Action<int> OnChangeStage;
        public System.Action<ErrorMessage> OnError;
        public System.Action OnConnect;
        public System.Action<bool> OnDisconnect;
		public System.Action<SkillModuleMessage,Action> OnExecuteSkill;
		public System.Action<float> OnQuestAllDead;
        public System.Action<int> OnQuestRevive;
		public System.Action<BattleCharacter, BattleCharacter, bool, int[]> OnPassPlasma;  // 液体引き継ぎ
		public System.Action<BattleCharacter> OnMaxParamUpdate; // 最大値の更新通知

        /// <summary>
        /// シングルトンです。ConnectionHandlerを設定してから初期化しないといけない。バトルクライアント基本使いまわすので
        /// </summary>
        private static Room instance;
        /// <summary>
        /// Users is keyed by the user id as a string, so lookups in this class use
        /// OwnUserId.ToString().
        /// </summary>
        public int OwnUserId { get; protected set; }
        public Dictionary<string, QuestLobbyUserStatus> Users { get; protected set; }

        /// <summary>
        /// Own player parameters taken from the latest wave start; IsRetired reads and writes
        /// through this, so it stays false before the first wave.
        /// </summary>
        private PlayerParameter PlayerCharacter;  // 受信用
        private int[] Helpers;
        
        /* バトルに参加するキャラクター */
        public List<BattleCharacter> PartyBattleCharacters { get; protected set; }
        /* バトルに参加するすべてのメンバ */
        public List<BattleCharacter> AllBattleMembers { get; protected set; }
        /// <summary>
        /// Builds a new list on each read, filtering AllBattleMembers by the monster group id.
        /// UpdateWave gives enemies that group, while players and NPC allies get the player group.
        /// </summary>
        public List<BattleCharacter> Enemies
        {
            get
            {
                if (AllBattleMembers == null)
                {
                    return new List<BattleCharacter>();
                }

                return AllBattleMembers.FindAll(member => member.Model.GroupID == BattleServer.Shared.Logic.Const.MonsterGroupID);
            }
        }
        public BattleCharacter PlayerBattleCharacter { get; protected set; }
        public string RoomID { get; protected set; }
        public QuestMode Mode { get; protected set; }
        public int StageId { get; protected set; }
        public int FeatureId { get; protected set; }
        public int FeatureAreaId { get; protected set; }
        public int FeatureNodeId { get; protected set; }
        public int QuestID { get; protected set; }
        public int WaveIndex { get; protected set; }
        /// <summary>
        /// Sent in the join property; only the Connect overload that takes a map id sets it.
        /// </summary>
        private int MapId;
        private int Cid = 0;
        public RaidInfo RaidInfo { get; protected set; }
        public DateTime WaveStartTime { get; protected set; }

        private string _talkLog = string.Empty;

        public string TalkLog
        {
            get {
                return _talkLog;
            }
            set {
                _talkLog = value;
            }
        }
        public StageEnvironment StageEnvironmentStatus { get; protected set; }

        /// <summary>
        /// Sent with every join, including joins made by Reconnect.
        /// </summary>
        private JoinMotivation joinMotivation;
        private int MaxUserCount;
        public bool CanDepart { get; protected set; }

        /// <summary>
        /// Set by OnConnectionFail, or by RecvError while not in the room; the wait loops in Join
        /// and Disconnect stop once it is non-empty. Connect and Reconnect clear it first so that
        /// an earlier failure cannot end the next wait at once.
        /// </summary>
        private string ConnectionFailMessage;
        /// <summary>
        /// Dispatch table from command to typed handler. Each entry casts the message to the type
        /// its command carries.
        /// </summary>
        private Dictionary<Command, Action<IMessage>> dictCommandToHandler;

        IConnectionHandler _handler;

        /// <summary>
        /// Own reward for each wave, keyed by wave index; RecvDepart starts a new dictionary for
        /// each quest.
        /// </summary>
        Dictionary<int, WaveReward> WaveRewards;
        /// <summary>
        /// Messages sent while not in the room wait here in FIFO order until Join flushes them
        /// after entering.
        /// </summary>
        Queue<IMessage> sendMessageQueue = new Queue<IMessage>();
        /// <summary>
        /// Server messages that arrive while not in the room or while CanRecieveMessage is false
        /// wait here and are handled in arrival order.
        /// </summary>
        Queue<IMessage> recvMessageQueue = new Queue<IMessage>();
        /// <summary>
        /// Last phase seen on a server message; when a message carries a different phase,
        /// HandleMessage resets syncState to None.
        /// </summary>
        QuestStatePhase phase;
        PartySyncState syncState;
        bool canRecieveMessage;
        /// <summary>
        /// The handler argument wins over the static default; with both null the Room is built
        /// unbound, and later calls that touch _handler need one bound through ConnectionHandler.
        /// </summary>
        public Room( IConnectionHandler handler )
        {
            BindHandler( handler ?? defaultHandler );
            PartyBattleCharacters = new List<BattleCharacter>();
            AllBattleMembers = new List<BattleCharacter>();
            StageEnvironmentStatus = new StageEnvironment();
            WaveRewards = new Dictionary<int, WaveReward>();
            RoomID = string.Empty;
            QuestID = 0;
            dictCommandToHandler = CreateDictionaryCommandToHandler();
            
        }
        /// <summary>
        /// Used by the Instance accessor, so the singleton always starts with defaultHandler.
        /// </summary>
        Room():this(null)
        {
        }

        /// <summary>
        /// Leaves the server room only when a room id is set, and detaches all handler events so a
        /// later Room bound to the same handler does not receive callbacks twice. Clearing the
        /// static instance makes the next Instance read build a fresh Room.
        /// </summary>
        public void Dispose()
        {
            if( !string.IsNullOrEmpty( RoomID ) )
            {
                _handler.LeaveRoom();
                RoomID = null;
            }
            UnbindHandler();
            instance = null;
        }


        public bool InRoom
        {
            get
            {
                return _handler.InRoom;
            }
        }

        public bool IsConnected
        {
            get
            {
                return _handler.IsConnected;
            }
        }

        /// <summary>
        /// クエスト中.WaveResultが来てから、QuestResultが来た場合disconnectするまでFalseになる
        /// </summary>
        public bool IsInQuest { get; protected set; }

        /// <summary>
        /// リタイアしているか
        /// </summary>
        /// <value><c>true</c> if is retired; otherwise, <c>false</c>.</value>
        public bool IsRetired
        {
            get {
                return PlayerCharacter != null ? PlayerCharacter.IsRetired : false;
            }
            private set
            {
                if( PlayerCharacter == null )
                    return;
                PlayerCharacter.IsRetired = value;
            }
        }

        /// <summary>
        /// 死亡しているメンバー数
        /// </summary>
        public int PlayerDeadCount {
            get {
                return PartyBattleCharacters.FindAll(a => a.Model.IsDead()).Count;
            } 
        }
         
        /// <summary>
        /// 戦闘可能なプレイヤー数
        /// </summary>
        public int PlayerCanBattleCount { 
            get
            {
                return PartyBattleCharacters.FindAll(a => a.Model.CanBattle()).Count;
            }
        }

        /// <summary>
        /// モンスター生存数
        /// </summary>
        public int MonsterAliveCount
        {
            get
            {
                return Enemies.FindAll(a => !a.Model.IsDead()).Count;
            }
        }

        /// <summary>
        /// Returns false when Users is not yet filled or the own user is absent from it.
        /// </summary>
        public bool IsLeader
        {
            get
            {
                if (Users != null)
                {
                    if (Users.ContainsKey(OwnUserId.ToString()))
                    {
                        return Users[OwnUserId.ToString()].is_leader;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Enumerable.First throws InvalidOperationException when no user has is_leader set, and a
        /// null Users throws as well, so read this only while a lobby state with a leader is held.
        /// </summary>
        public int LeaderCid
        {
            get
            {
                var leader = System.Linq.Enumerable.First(Users.Values, (QuestLobbyUserStatus user) => user.is_leader);
                return leader.status.cid;
            }
        }

        /// <summary>
        /// Returns null only when Users is missing; when Users is present but lacks the own id, the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public QuestLobbyUserStatus PlayerUserStatus
        {
            get
            {
                if (Users == null)
                {
                    return null;
                }
                return Users[OwnUserId.ToString()];
            }
        }

        /// <summary>
        /// Searches every battle member, monsters included, and returns null when no member has
        /// that user id.
        /// </summary>
        public BattleCharacter FindFromUserID(int userID)
        {
            return AllBattleMembers.Find(bc => bc.Model.Param.UserID == userID);
        }

        public int ContinueCount { get; protected set; }

        /// <summary>
        /// Also changes the static default, so Rooms created later, including a new singleton after
        /// Dispose, use this handler too.
        /// </summary>
        public IConnectionHandler ConnectionHandler
        {
            set
            {
                defaultHandler = value;
                BindHandler(value);
            }
        }

        #region static accessor
        /// <summary>
        /// singleton accessor
        /// <seealso cref="ConnectionHandler"/>
        /// </summary>
        public static Room Instance
        {
            // Builds the singleton lazily with the default handler, so ConnectionHandler should be
            // set before the first read.
            get {
                if (instance == null)
                { 
					instance = new Room( );
                }
                return instance;
            }
        }

        /// <summary>
        /// singletonが初期化しているかどうか
        /// </summary>
        public bool IsInitialized
        {
            // Checks the static singleton rather than this object, so every Room reports the same
            // value.
            get
            {
                return instance != null;
            }
        }

        /// <summary>
        /// サーバーから送られてきたメッセージの処理可能(画面遷移的な意味で)
        /// </summary>
        public bool CanRecieveMessage
        {
            get
            {
                return canRecieveMessage;
            }
            // Turning this on while in the room drains the receive queue at once, so messages held
            // during a screen change are handled before any new one.
            set
            {
                canRecieveMessage = value;
                if (canRecieveMessage && this.InRoom)
                {
                    HandleQueueMessage();
                }
            }
        }
        #endregion

        /// <summary>
        /// Unbinds the previous handler first, so rebinding never leaves a handler with this Room's
        /// callbacks attached twice.
        /// </summary>
        void BindHandler( IConnectionHandler handler )
        {
            UnbindHandler();
            _handler = handler;
            if( _handler == null )
                return;
            _handler.Connected += OnConnected;
            _handler.Disconnected += OnDisconnected;
            _handler.ConnectionFail += OnConnectionFail;
            _handler.Receive += HandleMessage;
        }
        
        void UnbindHandler()
        {
            if( _handler == null )
                return;
            _handler.Connected -= OnConnected;
            _handler.Disconnected -= OnDisconnected;
            _handler.ConnectionFail -= OnConnectionFail;
            _handler.Receive -= HandleMessage;
        }

        public void SetUid(int uid)
        {
            OwnUserId = uid;
        }

        /// <summary>
        /// Stores the join parameters and clears both queues so nothing from an earlier room leaks
        /// into the new one, then yields whatever Join yields. The caller must keep stepping the
        /// coroutine until it ends.
        /// </summary>
        public IEnumerator Connect(int uid, int cid, string roomID, QuestMode mode, int stageId, int count, int mapId = 0, int[] helpers = null, JoinMotivation motivation = 0)
        {
            OwnUserId = uid;
            Cid = cid;
            RoomID = roomID;
            Mode = mode;
            MaxUserCount = count;
            MapId = mapId;
            Helpers = helpers;
            StageId = stageId;
            joinMotivation = motivation;
            // バグ修正 connect２回連続で失敗すると残ってしまうので初期化しておく
            ConnectionFailMessage = null;

            recvMessageQueue.Clear();
            sendMessageQueue.Clear();
            var join = Join();
            while (join.MoveNext())
            {
                yield return join.Current;
            }
        }

        /// <summary>
        /// Same flow as the map overload, but it carries feature, area and node ids and leaves
        /// MapId as it was.
        /// </summary>
        public IEnumerator Connect(int uid, int cid, string roomID, QuestMode mode, int stageId, int count, int featureId, int featureAreaId, int featureNodeId, int[] helpers = null, JoinMotivation motivation = 0)
        {
            OwnUserId = uid;
            Cid = cid;
            RoomID = roomID;
            Mode = mode;
            MaxUserCount = count;
            Helpers = helpers;
            StageId = stageId;
            FeatureId = featureId;
            FeatureAreaId = featureAreaId;
            FeatureNodeId = featureNodeId;
            joinMotivation = motivation;
            // バグ修正 connect２回連続で失敗すると残ってしまうので初期化しておく
            ConnectionFailMessage = null;

            recvMessageQueue.Clear();
            sendMessageQueue.Clear();
            var join = Join();
            while (join.MoveNext())
            {
                yield return join.Current;
            }
        }

        /// <summary>
        /// Unlike Connect, this keeps both queues and the stored quest, wave, phase and sync state.
        /// Commands issued while disconnected are therefore sent after rejoining, and the server
        /// receives the saved state.
        /// </summary>
        public IEnumerator Reconnect(){
            ConnectionFailMessage = null;
            var join = Join();
            while (join.MoveNext())
            {
                yield return join.Current;
            }
        }

        /// <summary>
        /// Sends a join with all the current state, then yields one frame at a time until the
        /// handler reports InRoom or a failure message is stored. On success it flushes queued
        /// sends in order and, if allowed, handles queued received messages. If the client is
        /// already connected, it raises ConnectionFailed and does nothing else.
        /// </summary>
        IEnumerator Join(){
            if( IsConnected ){
                OnError(new ErrorMessage{ errorType = ErrorType.ConnectionFailed } );
                yield break;
            }

            var property = new JoinRoomProperty{
                uid = OwnUserId,
                cid = Cid,
                roomId = RoomID,
                mode = Mode,
                stageId = StageId,
                count = MaxUserCount,
                mapId = MapId,
                questId = QuestID,
                helpers = Helpers,
                waveIndex = WaveIndex,
                phase = phase,
                syncState = syncState,
                featureId = FeatureId,
                featureAreaId = FeatureAreaId,
                featureNodeId = FeatureNodeId,
                motivation = this.joinMotivation,
            };
            _handler.JoinRoom( property );

            while( !InRoom ){
                if( !string.IsNullOrEmpty( ConnectionFailMessage ) ){
                    break;
                }
                yield return 0;
            }

            if( InRoom )
            {
                // SendMessage is safe here because InRoom is true, so each message goes straight
                // to the handler instead of back into the queue.
                while( sendMessageQueue.Count > 0 )
                {
                    var msg = sendMessageQueue.Dequeue();
                    SendMessage( msg );
                }
                if( CanRecieveMessage )
                {
                    HandleQueueMessage( );
                }
            }
            else
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogWarning( "Connection Failed." );
            }
        }


        /// <summary>
        /// Requests leaving the room and waits each frame until the handler reports disconnected or
        /// a failure message is stored.
        /// </summary>
        public IEnumerator Disconnect(){
            if( !IsConnected ){
                DebugWrap.LogWarning( "Not connected" );
                yield break;
            }

            _handler.LeaveRoom();

            while( IsConnected ){
                if( !string.IsNullOrEmpty( ConnectionFailMessage ) ){
                    break;
                }
                yield return 0;
            }
        }

        public void DepartPreparation(bool completed){
            SendMessage( new DepartPreparationMessage( OwnUserId, completed ) );
        }

        public void AssignLeader(int userId){
            SendMessage( new AssignLeaderMessage( OwnUserId, userId ) );
        }

        public void ChangeStage(int stageID, int mapId = 0){
            // The trailing zeros leave the feature, area and node ids unset for a map-based
            // change.
            SendMessage( new ChangeStageMessage( stageID, mapId, 0, 0, 0 ) );
        }

        public void ChangeStage(int stageId, int featureId, int featureAreaId, int featureNodeId)
        {
            //mapIdはFieldLobby用なので、今回使用しない
            SendMessage(new ChangeStageMessage(stageId, 0, featureId, featureAreaId, featureNodeId));
        }

        public void SendGPSMatching(){
            SendMessage( new GPSMatchingMessage( ) );
        }

        public void SendCanInviteJoin( bool enabled ){
            SendMessage( new InviteJoinEnabledMessage( ) { Enabled = enabled } );
        }

        public void Arrival(){
            ChangePhase( PartySyncState.Arrival );
        }

        /// <summary>
        /// Clears all quest and battle state so the next departure starts fresh, then tells the
        /// server this client is back in the lobby. If the stage is in a weekly world whose area is
        /// not in today's area set for the server time, the stage selection is dropped to 0.
        /// </summary>
        public void BackToLobby(){
            QuestID = 0;
            WaveIndex = 0;
            PartyBattleCharacters.Clear( );
            AllBattleMembers.Clear( );
            PlayerBattleCharacter = null;
            ContinueCount = 0;

            // 風土ワールドのArea選択解除
            var serverTime = App.Service.HttpClient.ServerTimeNow;
            if (StageId != 0) {
                var currentStage = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.StageCacher, App.Model.Master.Stage>.Instance().FindFromID(StageId);
                var area = currentStage.area;
                if (area.world.IsWeekWorld)
                {
                    var weekAreaDict = App.Model.Master.WeeklyQuest.GetTodayArea(serverTime);
                    if (!weekAreaDict.ContainsKey(area.id))
                    {
                        //unselect
                        StageId = 0;
                    }
                }
            }
            ChangePhase( PartySyncState.BackToLobby );
        }

        public void GameOver(){
            ChangePhase( PartySyncState.GameOver );
        }

        public void UseSkill(int targetUserID, int skillID){
            var msg = new SkillUseMessage(targetUserID, skillID);
            SendMessage(msg);
        }

        public void ChangeAttackTarget(BattleCharacter character, BattleCharacter target)
        {
            var msg = new AttackTargetMessage(character.Model.Param.UserID, target.Model.Param.UserID);
            SendMessage(msg);
        }

		public void SetAutoAttackEnabled(bool enabled)
		{
			var msg = new AutoAttackEnabledMessage(enabled);
			SendMessage(msg);
		}

		/// <summary>
		/// The third ChatMessage argument is false here; SendChatInputStart uses it with an empty
		/// text to signal that typing has started or stopped.
		/// </summary>
		public void SendChat( string message, bool isAutoTalk = false, bool isMarkyMessage = false){
            ChatMessage msg = new ChatMessage( OwnUserId, message , false, isAutoTalk, isMarkyMessage);
            SendMessage( msg );
        }

        public void SendChatInputStart( bool isStart = true){
            ChatMessage msg = new ChatMessage( OwnUserId, string.Empty, isStart, false, false );
            SendMessage( msg );
        }
        /// <summary>
        /// Retire the specified isContinue.
        /// リタイアするかコンティニューするか、討伐中にセットします
        /// </summary>
        /// <param name="isContinue">If set to <c>true</c> is continue.</param>
        public void Retire(bool isContinue)
        {
            // Only a plain retire marks the local player retired, and that takes effect only once
            // a wave has set PlayerCharacter. After that, HandleMessage drops every server message
            // except QuestRetire and Error.
            if (isContinue == false)
            {
                IsRetired = true;
            }
            var message = new QuestRetireMessage() { IsContinue = isContinue };
            SendMessage(message);
        }
        /// <summary>
        /// 討伐失敗時：コンティニューする
        /// </summary>
        public void ContinueQuest()
        {
            var message = new QuestContinueMessage();
            // Both continue paths send QuestContinueMessage; this one uses the ORB type with no
            // target, and UseReviveItem uses ITEM with a target user.
            message.continueType = QuestContinueMessage.ContinueType.ORB;
            SendMessage(message);
        }
        /// <summary>
        /// 討伐失敗時：リザレクションオーブを使用
        /// </summary>
        public void UseReviveItem(int target) {
            var message = new QuestContinueMessage(){ continueType = QuestContinueMessage.ContinueType.ITEM, targetUid = target }; 
            SendMessage(message);
        }

        public void ChangePlayerLobbyStatus()
        {
            SendMessage(new ChangeQuestLobbyStateMessage(OwnUserId));
        }

        /// <summary>
        /// Records the state locally before sending, so a join made before the server replies still
        /// reports it in the join property.
        /// </summary>
        void ChangePhase( PartySyncState newState )
        {
            syncState = newState;
            var msg = new PartySyncStateChangeMessage( OwnUserId, newState );
            SendMessage( msg );
        }

        /// <summary>
        /// Sends with the flag false; the overload with an explicit sender sends it true.
        /// </summary>
        public void PassMultiLinkPoint(int toUserID)
        {
            var msg = new MultiLinkPassMessage(OwnUserId, toUserID, false);
            SendMessage(msg);
        }

        /// <summary>
        /// サーバーに送信コール
        /// </summary>
        /// <param name="fromUserId">From user identifier.</param>
        /// <param name="toUserID">To user I.</param>
        public void PassMultiLinkPoint(int fromUserId, int toUserID)
        {
            var msg = new MultiLinkPassMessage(fromUserId, toUserID, true);
            SendMessage(msg);
        }

		/// <summary>
		/// Sets the turbo speed.
		/// SetTurboSpeed()するとターボ解除するまでターボ
		/// </summary>
		public void SetTurboSpeed(float timeScale) 
		{
            // Only the leader sends the time scale. The server's QuestTurbo reply is what applies
            // it locally, through RecvQuestTurbo.
            if (!this.IsLeader)
                return;

			var msg = new QuestTurboMessage() {TimeScale = timeScale};
			SendMessage(msg);
		}

        #region message callback
        void OnConnected()
        {
            DebugWrap.Log("OnConnected");
            if( OnConnect != null )
                OnConnect();
        }

        void OnDisconnected( bool timeout )
        {
            DebugWrap.Log( "OnDisconnected:timeout=" + timeout );
            if( OnDisconnect != null )
                OnDisconnect( timeout );
        }

        void OnConnectionFail( string errMessage )
        {
            DebugWrap.LogWarning( "OnConnectionFail:errMessage=" + errMessage );
            ConnectionFailMessage = errMessage;
            if( OnError != null )
                OnError( new ErrorMessage{ errorType = ErrorType.ConnectionFailed } );
        }

        #endregion

        Dictionary<Command, Action<IMessage>> CreateDictionaryCommandToHandler()
        {
            return new Dictionary<Command, Action<IMessage>>{
                { Command.DepartPreparation,        (a) => RecvDepartPreparation( (DepartPreparationMessage)a ) },
                { Command.QuestLobbyState,        (a) => RecvQuestLobbyStateMessage( (QuestLobbyStateMessage)a ) },
                { Command.AssignLeader,             (a) => RecvAssignLeaderMessage( (AssignLeaderMessage)a ) },
                { Command.WaveStart,                (a) => RecvWaveStartMessage( (WaveStartMessage)a ) },
                { Command.WaveUpdate,               (a) => RecvWaveUpdateMessage( (WaveUpdateMessage)a ) },
                { Command.WaveResult,               (a) => RecvWaveResultMessage( (WaveResultMessage)a ) },
                { Command.QuestResult,              (a) => RecvQuestResultMessage( (QuestResultMessage)a ) },
                { Command.QuestRevive,              (a) => RecvQuestRevive( (QuestReviveMessage)a)},
                { Command.QuestRetire,              (a) => RecvQuestRetire( (QuestRetireMessage)a ) },
                { Command.QuestAllDead,             (a) => RecvQuestAllDead( (QuestAllDeadMessage)a ) },
                { Command.SkillModule,              (a) => RecvSkillModule( (SkillModuleMessage)a ) },
                { Command.SkillUseServer,           (a) => SkillUseResult( (SkillUseServerMessage)a ) },
                { Command.UpdateHpServer,           (a) => UpdateHpResult( (UpdateHpServerMessage)a ) },
                { Command.UpdateMpServer,           (a) => UpdateMpResult( (UpdateMpServerMessage)a ) },
                { Command.UpdateAbilityServer,      (a) => UpdateAbilityResult( (UpdateAbilityServerMessage)a ) },
                { Command.Depart,                   (a) => RecvDepart( (DepartMessage)a ) },
                { Command.Chat,                     (a) => RecvChat( (ChatMessage)a ) },
                { Command.ChangeStage,              (a) => RecvChangeStage( (ChangeStageMessage)a ) },
                { Command.AttackTarget,             (a) => RecvAttackTargetMessage( (AttackTargetMessage)a ) },
                { Command.MultiLinkPass,            (a) => RecvMultiLinkPass( (MultiLinkPassMessage)a ) },
                { Command.QuestTurbo,               (a) => RecvQuestTurbo( (QuestTurboMessage)a ) },
                { Command.HeartBeat,                (a) => RecvHeartBeat( (HeartBeatMessage)a ) },
                { Command.Error,                    (a) => RecvError( (ErrorMessage)a ) },
                { Command.UpdateHate,               (a) => RecvUpdateHate( (UpdateHateMessage)a) },
                { Command.UpdateMaxParamServer,     (a) => UpdateMaxParamResult( (UpdateMaxParamServerMessage)a ) },
                { Command.UpdateSkillTokenServer,   (a) => UpdateSkillToken( (UpdateSkillTokenServerMessage)a ) },
            };
        }


        /// <summary>
        /// Entry point for every message from the handler. It drops non-server messages, tracks the
        /// phase and resets syncState when the phase changes, and drops everything except
        /// QuestRetire and Error while retired. Dropped messages are never queued. A command
        /// missing from the dispatch table throws KeyNotFoundException.
        /// </summary>
        void HandleMessage(IMessage msg)
        {
			DebugWrap.Log("S->C uid=" + OwnUserId + ", command=" + msg.command
			              + ", isSentByServer=" + msg.isSentByServer + ", waveindex=" + WaveIndex
			              + ", phase=" + msg.phase + ", syncState=" + syncState + ", questid=" + QuestID
                          + ", DateTime=" + DateTime.Now );

            if (msg.isSentByServer == false)
            {
                // server message only
                return;
            }

            if (phase != msg.phase)
            {
                syncState = PartySyncState.None;
                phase = msg.phase;
            }

            if (IsRetired
                && msg.command != Command.QuestRetire
                && msg.command != Command.Error
                )
            {
                // Retire時はWAVE_UPDATE/WAVE_RESULT/APP_PUSHは要らないので無視する
                return;
            }

            if (InRoom 
                && CanRecieveMessage
                )
            {
                // Drains older queued messages before handling this one, which keeps arrival order
                // across the queue.
                HandleQueueMessage( );
                dictCommandToHandler[msg.command]( msg );
            }
            else
            {
                recvMessageQueue.Enqueue(msg);
            }
        }

        void HandleQueueMessage( )
        {
            while( recvMessageQueue.Count  > 0)
            {
                var msg = recvMessageQueue.Dequeue( );
                dictCommandToHandler[msg.command]( msg );
            }
        }

        /// <summary>
        /// While outside the room the message is queued rather than sent; Join flushes it after the
        /// next successful entry.
        /// </summary>
        void SendMessage( IMessage msg )
        {
			DebugWrap.Log("C->S command=" + msg.command
			              + ", isSentByServer=" + msg.isSentByServer + ", waveindex=" + WaveIndex
			              + ", phase=" + phase + ", questid=" + QuestID
                          + ", DateTime=" + DateTime.Now );

            if( InRoom )
            {
                _handler.Send( msg );
            }
            else
            {
                sendMessageQueue.Enqueue( msg );
            }
        }

        /// <summary>
        /// Copies ready flags from the message onto the known users; keys not in Users are skipped,
        /// and nothing happens before Users has been set.
        /// </summary>
        void SyncReadyStatus(QuestLobbyMessageBase msg)
        {
            if (Users == null) return;

            foreach (var user in msg.dictReady)
            {
                if (Users.ContainsKey(user.Key))
                {
                    Users[user.Key].is_ready = user.Value;
                }
            }
        } 

        #region Receive Message
        /// <summary>
        /// Starts a quest: it stores the server's stage and feature ids, builds the stage
        /// environment from the message, resets wave rewards, replaces Users and marks the client
        /// in quest before notifying.
        /// </summary>
        void RecvDepart( DepartMessage msg ){
            QuestID = msg.QuestId;
            StageId = msg.StageId;
			FeatureId = msg.FeatureId;
			FeatureAreaId = msg.FeatureAreaId;
			FeatureNodeId = msg.FeatureNodeId;

            StageEnvironmentStatus = StageEnvironment.Create(msg);
            WaveRewards = new Dictionary<int, WaveReward>( );
            Users = msg.users;
            IsInQuest = true;
            RaidInfo = msg.RaidInfo;
            if( OnDepart != null )
                OnDepart( msg );
        }

        void RecvChat(ChatMessage msg)
        {
            if( OnChatMessage != null )
                OnChatMessage( msg );
        }

        void RecvDepartPreparation(DepartPreparationMessage msg)
        {
            SyncReadyStatus(msg);
            if( OnPhaseChange != null )
                OnPhaseChange(msg.UserID, msg.Completed);
        }

        /// <summary>
        /// Replaces the whole user table, then overlays the ready flags carried in the same
        /// message.
        /// </summary>
        void RecvQuestLobbyStateMessage(QuestLobbyStateMessage msg)
        {
            Users = msg.users;
            StageId = msg.stageId;
            CanDepart = msg.canDepart;
            SyncReadyStatus(msg);
            if( OnUpdateQuestLobbyState != null )
                OnUpdateQuestLobbyState(msg.userId, msg.stageId);
        }

        /// <summary>
        /// Sets is_leader true only on the user whose uid matches and false on all others, so at
        /// most one leader remains. The disconnected user, if still a battle member, gets a
        /// disconnect event.
        /// </summary>
        void RecvAssignLeaderMessage( AssignLeaderMessage msg ){
            if( Users == null ) return;
            foreach( var userStatus in Users.Values ){
                userStatus.is_leader = userStatus.status.uid == msg.targetUid;
            }

            PartyBattleCharacters.ForEach( a => a.SendEvent(null, CharacterEvent.OnChangeLeader, msg));

            var disconnect = FindFromUserID(msg.disconnectUid);
            if (disconnect != null)
            {
                //disconnectを立ち絵に
                disconnect.SendEvent(null, CharacterEvent.OnDisconnect, null);
            }
        }

        /// <summary>
        /// The dispatch table passes a WaveUpdateMessage here, so it is handled through
        /// WaveStartMessage and rebuilds the characters the same way as a wave start, without
        /// touching WaveStartTime.
        /// </summary>
        void RecvWaveUpdateMessage(WaveStartMessage msg)
        {
            UpdateWave(msg);
            if (OnWaveUpdate != null)
                OnWaveUpdate();
        }

        void RecvWaveResultMessage(WaveResultMessage msg)
        {
            // リザレクションオーブで回復する人はWaveResultで強制的に終わらせる
            // CharacterDeadの時に死亡した時は止まらず死にモーションを行う事で仕様としている
            // それをWaveResultで来た時には強制的に止まらせるようにしている
            AllBattleMembers.ForEach( bc => bc.CancelSkill( true ) );

            // A missing own entry stores a null reward. A repeated wave index logs an error and
            // keeps the first reward.
            string userId = OwnUserId.ToString();
			WaveReward reward = msg.rewards.ContainsKey(userId) ? msg.rewards[userId] : null;
            if( !WaveRewards.ContainsKey( msg.WaveIndex ) )
            {
                WaveRewards.Add( msg.WaveIndex, reward );
            }
            else
            {
                DebugWrap.LogError( "WaveRewards element key already exists :" + msg.WaveIndex );
            }

            if( OnWaveResult != null )
                OnWaveResult( msg );
        }

        void RecvQuestResultMessage( QuestResultMessage msg )
        {
            IsInQuest = false;
            if( OnQuestResult != null )
                OnQuestResult( msg.IsSuccess );
        }

        void RecvQuestRevive(QuestReviveMessage msg)
        {
            ContinueCount = msg.ContinueCount;
            if( OnQuestRevive != null )
                OnQuestRevive( msg.UserID );
        }

        /// <summary>
        /// The own retire goes to the OnRetired callback. Another user's retire becomes an event on
        /// that character, and is skipped when no battle member has that id.
        /// </summary>
        void RecvQuestRetire(QuestRetireMessage msg)
        {
			if (msg.UserID == OwnUserId)
			{
				// リタイア停止処理
				OnRetired();
			}
			else
			{
				var character = FindFromUserID(msg.UserID);
				if (character != null)
				{
					character.SendEvent(null, CharacterEvent.OnRetire, null);
                }
			}
		}

        void RecvQuestAllDead(QuestAllDeadMessage msg)
		{
			if (OnQuestAllDead != null)
				OnQuestAllDead(msg.secondsRemaining);
		}

        /// <summary>
        /// WaveStartTime takes the server's time from the message, not the local clock.
        /// </summary>
        void RecvWaveStartMessage(WaveStartMessage msg)
        {
            WaveStartTime = msg.Now;
            UpdateWave(msg);
            if (OnWaveStart != null)
                OnWaveStart();
        }

        void RecvChangeStage(ChangeStageMessage msg)
        {
            StageId = msg.stageID;
			SyncReadyStatus(msg);
            if (OnChangeStage != null)
                OnChangeStage(msg.stageID);
        }

        /// <summary>
        /// Does nothing when the source user is not a battle member. On success with an unknown
        /// skill id it returns before updating the character or notifying.
        /// </summary>
        void SkillUseResult(SkillUseServerMessage msg)
        {
            var character = FindFromUserID(msg.SourceUserID);
            if (character != null)
            {
                if( msg.IsSuccess )
                {
                    var skill = character.GetSkill(msg.SkillID);
                    if( skill == null )
                        return;
                    DebugWrap.Log("UserID[" + msg.SourceUserID + "] is Use [" + skill.Model.Data.name + "]");
                    character.RecvUseSkill(skill, true);
                    character.SendEvent(skill, CharacterEvent.OnSelectCommand, null);

                    if( OnSkillUseResult != null )
                        OnSkillUseResult( character, skill );
                }
                else
                {
                    character.RecvUseSkill( null, false );
                }
            }
        }

        /// <summary>
        /// RecvCastSkill runs even when the skill id is unknown. Use count, plasma birth and plasma
        /// consumption apply only when the skill exists and the module reports Success.
        /// OnExecuteSkill fires for every module message, with an empty completion action.
        /// </summary>
        void RecvSkillModule(SkillModuleMessage msg)
        {
            var character = FindFromUserID(msg.UserID);
            if (character != null)
            {
                var skill = character.GetSkill(msg.SkillID);
                character.RecvCastSkill( skill );

                if( skill != null && msg.ErrorType == BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success )
                {
                    skill.Model.UseCount++;
                    if (msg.BirthPlasma != PlasmaType.None)
                    {
                        var plasma = character.Model.BirthPlasma(msg.BirthPlasma);
                        character.SendEvent(skill, CharacterEvent.OnPlasmaBirth, plasma);
                    }

                    if (msg.ConsumePlasmas != null && msg.ConsumePlasmas.Count > 0)
                    {
                        foreach (var type in msg.ConsumePlasmas)
                        {
                            var plasma = character.Model.FindPassedPlasma(type);
                            if (plasma != null)
                            {
			                    character.SendEvent(null, CharacterEvent.OnPlasmaDead, plasma);
                            }
                        }
                    }
                }
            }

            if (OnExecuteSkill != null)
                OnExecuteSkill(msg, () => { });
        }

        /// <summary>
        /// Damage sign picks the event: for example, Damage 30 raises OnDamage with 30, Damage -30
        /// raises OnHeal with 30, and 0 raises neither. Both carry the HP after ChangeHP.
        /// </summary>
        void UpdateHpResult(UpdateHpServerMessage msg)
        {
            var character = FindFromUserID(msg.targetUserID);
            if( character != null )
            {
                // Attackerが自身であればtrue
				bool isAttacker = msg.sourceUserID == OwnUserId;
				// Targetが自身であればtrue
				bool isTarget = msg.targetUserID == OwnUserId;
				character.ChangeHP(msg.Hp, msg.UpdateTicks);
                if (msg.Damage > 0 )
                {
					character.SendEvent(null, CharacterEvent.OnDamage, new BattleDamageParam(msg.Damage, character.Model.Param.Hp, isAttacker, isTarget, false, DamageCommandType.DamageOfTime));
                }
                else if( msg.Damage < 0)
                {
					character.SendEvent(null, CharacterEvent.OnHeal, new BattleDamageParam(-msg.Damage, character.Model.Param.Hp, isAttacker, isTarget, false, DamageCommandType.HealthHeal));
                }
                // At zero HP or below, the character gets the Death status and a dead event, then
                // the own character re-checks its target against all members.
                if (character.Model.Param.Hp <= 0)
                {
                    character.AbilityCollection.AddAbility(StatusType.Death, null);
					character.SendEvent(null, CharacterEvent.OnDead, null);
                    PlayerBattleCharacter.CheckTargetAiming(AllBattleMembers);
                }
            }
        }

        /// <summary>
        /// Same sign rule as HP: positive values raise OnDamageMP and negative ones OnHealMP with
        /// the amount negated, against the MP after ChangeMP.
        /// </summary>
        void UpdateMpResult( UpdateMpServerMessage msg )
        {
            var character = FindFromUserID(msg.targetUserID);
            if( character != null )
            {
				// Attackerが自身であればtrue
				bool isAttacker = msg.sourceUserID == OwnUserId;
				// Targetが自身であればtrue
				bool isTarget = msg.targetUserID == OwnUserId;
                character.ChangeMP(msg.Mp, msg.UpdateTicks);
				if (msg.Damage > 0)
				{
					character.SendEvent(null, CharacterEvent.OnDamageMP, new BattleDamageParam(msg.Damage, character.Model.Param.Mp, isAttacker, isTarget, false, DamageCommandType.MagicDamage));
                }
                else if (msg.Damage < 0)
				{
					character.SendEvent(null, CharacterEvent.OnHealMP, new BattleDamageParam(-msg.Damage, character.Model.Param.Mp, isAttacker, isTarget, false, DamageCommandType.MagicHeal));
                }
            }
        }

        /// <summary>
        /// The server value is passed both as the flag value == 0 and as two value arguments.
        /// </summary>
        void UpdateAbilityResult(UpdateAbilityServerMessage msg)
        {
            var character = FindFromUserID(msg.UserID);
            if (character != null)
            {
                character.ChangeStatus(OwnUserId, msg.Type, msg.groupId, msg.UpdateTicks, msg.value == 0, msg.value, msg.value, 0f, null);
            }
        }

        /// <summary>
        /// Every target change raises an event, but only the own character stores the new target.
        /// The target may be null when its id is not a member.
        /// </summary>
        void RecvAttackTargetMessage(AttackTargetMessage msg)
        {
            var character = FindFromUserID(msg.UserID);
            var target = FindFromUserID(msg.TargetUserID);
            if (character == null)
                return;
            if (character.Model.Param.UserID == OwnUserId)
            {
                character.SetTargetingCharacter(target);
            }
			character.SendEvent(null, CharacterEvent.OnTargetChange, target);
        }

        /// <summary>
        /// Moves the sender's own plasma object from its list to the receiver's list; nothing
        /// happens when either user or the plasma is missing.
        /// </summary>
        void RecvMultiLinkPass(MultiLinkPassMessage msg)
        {
            var fromPlayer = FindFromUserID(msg.PassUserID);
            var toPlayer = FindFromUserID(msg.PassedUserID);
            if (fromPlayer == null || toPlayer == null)
                return;
            var plasma = fromPlayer.Model.MyPlasma;
            if (plasma != null)
            {
                fromPlayer.Model.PlasmaList.Remove( plasma );
                toPlayer.Model.PlasmaList.Add( plasma );

                // 伝播アニメーションは見せたいので(ピンと行くアニメーションは後から合わさせればいい)
                if (OnPassPlasma != null)
                    OnPassPlasma(fromPlayer, toPlayer, msg.IsAnimation, msg.Values);
            }
        }

        /// <summary>
        /// Sets Unity's global time scale within 1 to 6; for example, 10 becomes 6 and 0.5 becomes
        /// 1.
        /// </summary>
        void RecvQuestTurbo(QuestTurboMessage msg)
        {
            UnityEngine.Time.timeScale = UnityEngine.Mathf.Clamp(msg.TimeScale, 1f, 6f);
        }

        void RecvHeartBeat(HeartBeatMessage msg)
        {
        }

        /// <summary>
        /// A non-zero target uid for another user is ignored; 0 reaches every client. While outside
        /// the room the message text is stored, so a pending Join or Disconnect wait stops.
        /// </summary>
        void RecvError(ErrorMessage msg)
        {
            DebugWrap.Log(msg.errorType + " " + msg.message);
            if( msg.targetUid != 0 && msg.targetUid != OwnUserId )
            {
                return;
            }
            if( !InRoom )
            {
                ConnectionFailMessage = msg.message;
            }
            if( OnError != null )
                OnError( msg );
        }

        void RecvUpdateHate(UpdateHateMessage msg)
        {
            var character = FindFromUserID(msg.UserId);
            if (character != null)
            {
				character.SendEvent(null, CharacterEvent.OnUpdateHate, msg);
            }
        }

		/// <summary>
		/// Maximums are written before the current values, and the callback is raised afterwards.
		/// </summary>
		void UpdateMaxParamResult( UpdateMaxParamServerMessage msg)
		{
			var character = FindFromUserID(msg.targetUserID);
			if (character != null)
			{
				character.Model.Param.MaxHp = msg.maxHp;
				character.Model.Param.MaxMp = msg.maxMp;
				character.Model.Param.Hp = msg.hp;
				character.Model.Param.Mp = msg.mp;
				OnMaxParamUpdate(character);
			}
		}

        #endregion


        /// <summary>
        /// Rebuilds every battle character from a wave message. The own player parameter is moved
        /// to the front; for example, [uid 5, uid 7] with own uid 7 becomes [7, 5]. Players take
        /// sequence ids 0 and 1, and NPC allies continue from 2. Monsters get the monster group
        /// with their own index from 0. AllBattleMembers ends as party first, then monsters.
        /// </summary>
        void UpdateWave(WaveStartMessage msg)
        {
            // キャラクターの更新

            WaveIndex = msg.WaveIndex;
			// パッシブスキルなどのセットアップ
			msg.PlayerParameters.ForEach(a => a.SetupPassiveSkills());
			// プレイヤーキャラクターは一番最初にセットする
			PlayerCharacter = msg.PlayerParameters.Find(a => a.UserID == OwnUserId );
			// Remove returns false when the own user is absent, so nothing is inserted and no null
			// enters the list.
			if( msg.PlayerParameters.Remove( PlayerCharacter ) )
				msg.PlayerParameters.Insert( 0 , PlayerCharacter);

			AllBattleMembers.Clear( );
            List<BattleCharacter> battleCharacters = new List<BattleCharacter>();
            AddBattleCharacterList( battleCharacters , msg.PlayerParameters , msg.Statuses );
			PlayerBattleCharacter = battleCharacters.Find(a => a.Model.Param.UserID == OwnUserId);

            // This must run before PartyBattleCharacters is replaced, because both overloads
            // search the previous wave's party to restore characters.
            AddBattleCharacterList( battleCharacters , msg.NpcParameters , msg.Statuses );
            
			PartyBattleCharacters = battleCharacters;
            
            //自分のキャラクターを先頭に持ってくる
            PartyBattleCharacters = PartyBattleCharacters
                .OrderBy( a=>a.Model.Param.UserID == OwnUserId ? -1 : 0).ToList();

            // バトルキャラクターは戦闘順にするためにPartyBattleCharacters + EnemyBattleCharacters
            AllBattleMembers.AddRange(PartyBattleCharacters);
            if (msg.EnemyMonsters == null) {
                return;
            }
            int groupCharacterIndex = 0;
            foreach (var monster in msg.EnemyMonsters )
            {
                var monsterCharacter = new BattleCharacter(monster, BattleServer.Shared.Logic.Const.MonsterGroupID, groupCharacterIndex, null);
                if (msg.Statuses != null) {
                    var status = msg.Statuses.Find(a => a.userId == monster.UserID);
                    if (status != null) {
                        monsterCharacter.SetAbilities(status.abilities);
                    }
                }
                AllBattleMembers.Add(monsterCharacter);
                groupCharacterIndex++;
            }
        }

        /// <summary>
        /// Sequence ids continue from the list's current count. A character from the previous wave
        /// is passed in to be restored. The auto-attack counter is always taken from the status,
        /// while abilities are applied only to new characters, so restored ones keep theirs.
        /// UseSkill is handed to players as a callback.
        /// </summary>
        void AddBattleCharacterList(List<BattleCharacter> characters, List<PlayerParameter> parameters, List<WaveStartMessage.UserStatus> statuses)
        {
            int sequenceId = characters.Count;
            foreach( var parameter in parameters )
            {
                // 前回のキャラクター情報が作ってある
                var restoreChara = PartyBattleCharacters.Find( a => a.Model.Param.UserID == parameter.UserID );
                // 今回はPartyBattleCharactersに格納するのは上と仕様が逆(前と後ろが逆になる)
                var character = new BattleCharacter( parameter , BattleServer.Shared.Logic.Const.PlayerGroupID , sequenceId , restoreChara, UseSkill);
                sequenceId++;
                if (statuses != null)
                {
                    var status = statuses.Find(a => a.userId == parameter.UserID);
                    if (status != null)
                    {
                        character.Model.AutoAttackCounter = status.InitialAutoAttackCounter;
                        if (restoreChara == null) {
                            character.SetAbilities(status.abilities);
                        }
                    }
                }
                characters.Add(character);
            }
        }

        /// <summary>
        /// NPC allies are placed in the player group, are built without the skill callback, and get
        /// abilities only when no previous character exists.
        /// </summary>
        void AddBattleCharacterList(List<BattleCharacter> characters, List<MonsterParameter> parameters, List<WaveStartMessage.UserStatus> statuses)
        {
            int index = 0;
            int sequenceId = characters.Count;
            foreach (var parameter in parameters)
            {
                var restoreChara = PartyBattleCharacters.Find( a => a.Model.Param.UserID == parameter.UserID );
                var character = new BattleCharacter( parameter, BattleServer.Shared.Logic.Const.PlayerGroupID, sequenceId, restoreChara);
                sequenceId++;
                if (restoreChara == null && statuses != null)
                {
                    var status = statuses.Find(a => a.userId == parameter.UserID);
                    if (status != null)
                    {
                        character.SetAbilities(status.abilities);
                    }
                }
                characters.Add(character);
                index++;
            }
        }

        /// <summary>
        /// スキルのダブルウェポンの見た目反映
        /// </summary>
        /// <returns><c>true</c> if is dual weapon module view the specified userId skillId; otherwise, <c>false</c>.</returns>
        /// <param name="userId">User I.</param>
        /// <param name="skillId">Skill I.</param>
        public bool IsDualWeaponModuleView(int userId, int skillId)
        {
            // Requires a known user with status, a party character that is not an anima unless
            // stealth, and an attack skill whose id matches; only then does the user's dual-weapon
            // equipment decide the result.
            if (IsInitialized == false)
                return false;

            var player = Users.FirstOrDefault(a => a.Value != null && a.Value.status != null && a.Value.status.uid == userId);
            if (player.Equals(null))
            {
                return false;
            }
            
            if (player.Value == null || player.Value.status == null)
            {
                return false;
            }

            var battleChar = PartyBattleCharacters.FirstOrDefault(a => a.Model != null && a.Model.Param != null && a.Model.Param.UserID == userId);
            if (battleChar == null || ( battleChar.Model.Param.IsAnima && !battleChar.Model.Param.IsAnimaStealth )) {
                return false;
            }
            if (battleChar.AttackSkill == null || battleChar.AttackSkill.Model == null || battleChar.AttackSkill.Model.Data.id != skillId) {
                return false;
            }
            return player.Value.status.IsEquipDualWeapon();
        }

        /// <summary>
        /// A positive value adds a token at the index; zero or below removes it.
        /// </summary>
        void UpdateSkillToken(UpdateSkillTokenServerMessage msg)
        {
            var character = FindFromUserID(msg.UserID);
            if (character != null)
            {
                if (msg.Value > 0)
                {
                    character.AddSkillToken(msg.Index, 0f, msg.UpdateTicks, 0);
                }
                else
                {
                    character.RemoveSkillToken(msg.Index, msg.UpdateTicks, 0);
                }
            }
        }
    }
}
