/*
 * Shows a guild event map and sends taps on it to the quest lobby or back to the quest top panel.
 * On load it fetches the event world for LeaderCid, then gives each area to a view cloned from one
 * template and cached by area id. Picking an area fetches that area's stages for the same cid and
 * opens the quest lobby on its first stage that is not locked. The other lobby loads pass an
 * invite cid, or a room id marked as invited, in the request; back loads the main quest panel.
 */
namespace App.Controller.Guild
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model.Feature;
    using App.Util;
    using UnityEngine;

    /// <summary>
    /// The guild event map panel ("GuildEvent"): the leader's guild event world (/maze/world) shows an area view for
    /// each area; picking an area (its stages, /maze/area) goes to the quest lobby for its first open stage; back returns to
    /// the main quest panel.
    /// </summary>
    public class GuildEventTopPanelController : PanelController
    {
        [SerializeField]
        private GameObject sideMenu;

        /// <summary>
        /// The template every area view is cloned from; each clone is activated, so the template
        /// itself may stay inactive.
        /// </summary>
        [SerializeField]
        private GuildEventAreaController areaView;

        /// <summary>
        /// Kept across loads, so a later OnLoad finds an area's existing view by id and adds the
        /// area to it again instead of cloning another.
        /// </summary>
        private readonly Dictionary<int, GuildEventAreaController> areaViews = new Dictionary<int, GuildEventAreaController>();

        private static BattleClient.Logic.Room Room { get { return BattleClient.Logic.Room.Instance; } }

        /// <summary>
        /// The room's leader in a party, else the player: the world shown is the leader's guild's.
        /// </summary>
        private static int LeaderCid
        {
            // Returns the cid of the first room user flagged as leader; with no connected room, or
            // no user flagged, it falls back to the player's own cid.
            get
            {
                if (Room.IsConnected)
                {
                    foreach (var member in Room.Users.Values)
                    {
                        if (member.is_leader) return member.status.cid;
                    }
                }
                return Global.UserService.OwnUser.cid;
            }
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // The loop below reads guildEventWorld, so it waits here until the world request has
            // finished.
            yield return CoroutineWrapper.BeginCoroutine(Global.FeatureService.RequestGuildEventWorld(LeaderCid), this);
            foreach (var area in Global.FeatureService.guildEventWorld.areas)
            {
                GuildEventAreaController view;
                if (!areaViews.TryGetValue(area.id, out view))
                {
                    view = Instantiate(areaView);
                    view.gameObject.SetActive(true);
                    areaViews[area.id] = view;
                }
                view.AddArea(area);
            }
        }

        public void CloseSideMenu()
        {
            if (sideMenu != null)
                sideMenu.SetActive(false);
        }

        public IEnumerator OnClickGuildEventArea(GuildEventArea area)
        {
            CloseSideMenu();
            yield return CoroutineWrapper.BeginCoroutine(Global.FeatureService.RequestGuildEventArea(LeaderCid, area.id, area.areaId), this);
            // Stages are searched in list order: if the first is locked and the second is not, the
            // second's stageId goes to the lobby.
            var stage = Global.FeatureService.guildEventArea.stages.Find(s => s.status != GuildEventStage.StageStatus.locked);
            var request = ControllerRequest.Create("stage_id", stage.stageId);
            request.Set("return_feature", true);
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        public void LoadQuestLobbyPanel(int inviteCid = 0)
        {
            var request = ControllerRequest.Create("inviteCid", inviteCid);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        public void InviteQuestConnectRoom(string roomId)
        {
            // An invite is ignored while the room is already connected.
            if (Room.IsConnected) return;
            var request = ControllerRequest.Create("room_id", roomId);
            request.Set("invited", true);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        public void OnClickBack()
        {
            // Back does nothing while a dialog is open.
            if (Global.SceneManager.DialogIsActive())
                return;
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel, null));
        }
    }
}
