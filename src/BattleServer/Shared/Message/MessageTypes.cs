/*
 * Defines the battle message contract and its enums. Every IMessage exposes a room id, a Command,
 * the sender's uid, a flag marking server-sent messages, and the QuestStatePhase it belongs to.
 * ErrorType, PartySyncState, QuestStatePhase and SkillModuleErrorType supply the error, sync,
 * phase and skill outcome values used beside it.
 */
namespace BattleServer.Shared.Message
{
    public enum Command
    {
        /// <summary>
        /// Values count from 0 in declaration order (WaveStart is 16), so adding a command anywhere
        /// but the end renumbers the later ones.
        /// </summary>
        None,
        Error,
        PartySyncStateChange,
        AutoAttackEnabled,
        SkillUse,
        HeartBeat,
        UserJoin,
        QuestContinue,
        QuestRetire,
        ChangeStage,
        ChangeQuestLobbyState,
        AssignLeader,
        GPSMatching,
        InviteJoinEnabled,
        QuestLobbyState,
        Depart,
        WaveStart,
        WaveUpdate,
        WaveResult,
        QuestResult,
        QuestAllDead,
        QuestRevive,
        SkillUseServer,
        SkillModule,
        UpdateHpServer,
        UpdateMpServer,
        UpdateAbilityServer,
        UpdateHate,
        UpdateMaxParamServer,
        UpdateSkillTokenServer,
        Chat,
        DepartPreparation,
        AttackTarget,
        MultiLinkPass,
        QuestTurbo
    }

    public enum ErrorType
    {
        /// <summary>
        /// None is 0, the default for an unset ErrorType.
        /// </summary>
        None,
        ConnectionFailed,
        CapacityOver,
        KickRoom,
        RoomClosed,
        NotJoined,
        RoomNotFound,
        QuestNotFound,
        UserNotFound,
        StageUnSelectable,
        ContinueFailed,
        Maintenance
    }

    public interface IMessage
    {
        string roomId { get; set; }

        Command command { get; set; }

        int senderUid { get; set; }

        bool isSentByServer { get; set; }

        BattleServer.Shared.Message.Phase.QuestStatePhase phase { get; set; }
    }
}

namespace BattleServer.Shared.Message.Phase
{
    public enum PartySyncState
    {
        None,
        ReadyToDepart,
        Arrival,
        GameOver,
        BackToLobby
    }

    public enum QuestStatePhase
    {
        Lobby,
        Depart,
        WaveMove,
        Wave,
        QuestEnd,
        Continue
    }
}

namespace BattleServer.Shared.Message.SkillModule
{
    public enum SkillModuleErrorType
    {
        /// <summary>
        /// Success is 0, so a default SkillModuleErrorType reads as Success.
        /// </summary>
        Success,
        MpLack,
        Death,
        Stone,
        Sleep,
        Seal,
        Paralysis,
        Stun,
        WaveMove,
        IllegalTarget,
        ArmorBreak,
        SkillTokenLack,
        Other
    }
}
