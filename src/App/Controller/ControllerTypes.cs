/*
 * Declares the controller contracts and their enums. IController has load, reload and unload
 * steps, with the animation steps kept separate, and all of them except Reload return a Unity
 * YieldInstruction that a coroutine can yield on. AnimationComplete also returns an IEnumerator,
 * so it can be run as a coroutine. The file also holds enums for ticker kinds, quest lobby
 * buttons, quest phases, and salon and shop options, plus IQuestProvider, which receives stage
 * choices and the lobby request.
 */
using System.Collections;
using UnityEngine;

namespace App.Controller
{
    public delegate IEnumerator AnimationComplete();

    public interface IController
    {
        App.View.Dispatcher Dispatcher { get; }

        /// <summary>
        /// Reload returns nothing, unlike Load, so a caller cannot yield until it finishes; both
        /// default to a null request with pushHistory true.
        /// </summary>
        void Reload(ControllerRequest request = null, bool pushHistory = true);

        YieldInstruction Load(ControllerRequest request = null, bool pushHistory = true);

        YieldInstruction LoadAnimation();

        YieldInstruction Unload();

        YieldInstruction UnloadAnimation();
    }

    public enum TickerType
    {
        Chat,
        InviteGroup,
        BecomeFriend,
        InviteParty,
        Gacha,
        News,
        Event,
        Activity
    }
}

namespace App.Controller.Quest
{
    public enum QuestLobbyPlayerButtonType
    {
        CallMember,
        AskToBeMyFriend,
        CancelCalling,
        Calling,
        ReadyToBattle
    }
}

namespace App.Controller.Quest.Phase
{
    public enum QuestPhase
    {
        None,
        QuestStart,
        Move,
        Battle,
        BattleResult,
        QuestClear,
        GameOver,
        EndWait,
        Annihilation,
        ConnectionLost
    }
}

namespace App.Controller.Salon
{
    public enum SalonType
    {
        hair,
        hair_color,
        skin_color,
        eye,
        eye_color,
        mouth,
        voice
    }
}

namespace App.Controller.Shop
{
    public enum ShopDialogFlag
    {
        orb,
        item,
        premium,
        guild,
        token
    }
}

namespace App.Controller.WorldMap
{
    public interface IQuestProvider
    {
        void OnSelectStage(App.Model.Master.Stage stage);

        void OnSelectStage(App.Model.Master.Stage stage, int[] helpers, int mapId);

        void OnGoToLobby();
    }
}
