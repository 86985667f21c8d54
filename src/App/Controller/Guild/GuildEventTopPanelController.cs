namespace App.Controller.Guild
{
    using System.Collections;
    using App.Model.Feature;
    using App.Util;
    using UnityEngine;

    /// <summary>
    /// The guild event map panel ("GuildEvent"): picking an area goes to the quest lobby for it;
    /// back returns to the main quest panel.
    /// </summary>
    public class GuildEventTopPanelController : PanelController
    {
        [SerializeField]
        private GameObject sideMenu;

        private static BattleClient.Logic.Room Room { get { return BattleClient.Logic.Room.Instance; } }

        public void CloseSideMenu()
        {
            if (sideMenu != null)
                sideMenu.SetActive(false);
        }

        public IEnumerator OnClickGuildEventArea(GuildEventArea area)
        {
            CloseSideMenu();
            var request = ControllerRequest.Create("stage_id", area.id);
            request.Set("return_feature", true);
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        public void LoadQuestLobbyPanel(int inviteCid = 0)
        {
            var request = ControllerRequest.Create("inviteCid", inviteCid);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        /// <summary>
        /// Ignored while already in a room, so an invite never replaces the current connection.
        /// </summary>
        public void InviteQuestConnectRoom(string roomId)
        {
            if (Room.IsConnected) return;
            var request = ControllerRequest.Create("room_id", roomId);
            request.Set("invited", true);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        public void OnClickBack()
        {
            if (Global.SceneManager.DialogIsActive())
                return;
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel, null));
        }
    }
}
