/*
 * Handles the reward button of a guild organizing mission detail and builds its colored progress
 * text. Tapping the reward creates the guild, refreshes the user and header, swaps the organize
 * dialog for the initial guild info dialog, and then updates the channel list.
 */
using System.Collections;
using UnityEngine;
using App.Controller;
using App.Controller.Guild;
using App.Service;
using App.Util;
using App.View.Common;

using Button = App.View.Common.Button;
using Guild = App.Model.Guild;
using SceneManager = App.Util.SceneManager;
using BindSingleView = App.View.Common.Bind.BindSingleView;

using LetterMission = App.Model.LetterMission;

namespace App.View.Guild
{
    public class OrganizeDetailView : BindSingleView
    {
        [SerializeField] private TextView level;
        [SerializeField] private TextView title;
        [SerializeField] private TextView description;
        [SerializeField] private TextView degreeOfProgress;
        [SerializeField] private Button.ButtonBase rewardButton;
        [SerializeField] private UnityEngine.GameObject disableView;

        public override void UpdateView() { }

        /// <summary>
        /// The user is reloaded after the create request so that the header notification reflects
        /// the new state.
        /// </summary>
        public IEnumerator OnClickRewardButton()
        {
            var service = new GuildService();
            yield return CoroutineWrapper.BeginCoroutine(service.RequestCreate());
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));
            App.Util.HeaderManager.DispatcherNotify();
            var controller = Global.SceneManager.FindDialog(SceneManager.Prefabs.OrganizeGuildDialog) as OrganizeGuildDialogController;
            Global.SceneManager.CloseDialog(controller);
            // This dialog is started without waiting for it, so the channel-list update below runs
            // while it opens.
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.InitializeGuildInfoDialog));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));
        }

        /// <summary>
        /// Builds NGUI color markup with the current count in one color and "/target" in another.
        /// For example, 3 of 10 gives "[c1]3[-][c2]/10[-]", where c1 and c2 are the two converted
        /// color codes.
        /// </summary>
        private string FormatProgressText(LetterMission item)
        {
            string currentColor = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeOrange1));
            string fixedColor = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.DimGray));
            return string.Format("[{0}]{1}[-][{2}]/{3}[-]", currentColor, item.current_quantity, fixedColor, item.arrival_quantity);
        }
    }
}
