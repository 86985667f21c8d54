/*
 * Fetches the push notification options and sets one toggle switch from each int flag, treating
 * any nonzero value as on. On save, it writes back only the flags whose toggle disagrees. If any
 * changed, it sends the options, fetches them again and closes; otherwise it closes with no
 * request. The treasure box object is hidden when config marks that button closed. After the load
 * animation, device token and permission are requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.View.Common;
using App.Model;
using App.View.Common.Button;
using BattleServer.Shared.Logic;
using App.Model.Master;
using UnityEngine;
using Sy.Util;

namespace App.Controller.Option
{
    public class OptionNoticeController : DialogController
    {
        /// <summary>
        /// Each serialized toggle pairs with one field of optionSettings; OnLoad and SaveSettings
        /// must use the same pairing.
        /// </summary>
        [SerializeField]
        private ToggleSwitchButton APFullNotification = null;
        [SerializeField]
        private ToggleSwitchButton friendInviteNotification = null;
        [SerializeField]
        private ToggleSwitchButton channelInviteNotification = null;
        [SerializeField]
        private ToggleSwitchButton partyInviteNotification = null;
        [SerializeField]
        private ToggleSwitchButton guildInviteNotification = null;
        [SerializeField]
        private ToggleSwitchButton requestGuildNotification = null;
        [SerializeField]
        private ToggleSwitchButton joinGuildNotification = null;
        [SerializeField]
        private ToggleSwitchButton leaderGuildNotification = null;
        [SerializeField]
        private ToggleSwitchButton subleaderGuildNotification = null;
        [SerializeField]
        private ToggleSwitchButton boxNotification = null;
        /// <summary>
        /// Holds the options read in OnLoad; SaveSettings changes its fields and SetPushOptions
        /// sends it.
        /// </summary>
        private Service.OptionService.OptionContent optionSettings = null;
        private GameObject BoxObject;
        /// <summary>
        /// OptionNoticeController
        /// </summary>
        public OptionNoticeController()
            : base()
        {

        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.OptionService.RequestGetPushOptions(), this);
            optionSettings = Global.OptionService.Options;
            // GameObject.Find only finds active objects by name, so the null check covers a box
            // object that is missing or already hidden.
            if (!sdkpellarel.GetConfigOpen(sdkpellarel.ButtonTreasurebox))
            {
                BoxObject = GameObject.Find("BoxObject");
                if (BoxObject != null)
                {
                    BoxObject.gameObject.SetActive(false);
                }
            }
            // Registered so the device token and permission request runs after the dialog
            // animation, not during loading.
            this.loadAnimationCompleted = OnLoadAnimationCompleted;

            // Convert.ToBoolean on an int is true for any nonzero value, so stored values such as
            // 2 show as on.
            friendInviteNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_friend_request));
            channelInviteNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_invite_channel));
            APFullNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_ap_max));

            partyInviteNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_invite_party));
            guildInviteNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_guild_invite));
            requestGuildNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_guild_request));
            joinGuildNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_guild_join));
            leaderGuildNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_guild_leader));
            subleaderGuildNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_guild_subleader));

            boxNotification.SetToggleButton(Convert.ToBoolean(optionSettings.push_chest));
            yield return 0;
        }
        private IEnumerator OnLoadAnimationCompleted()
        {
            yield return CoroutineWrapper.BeginCoroutine(GrowthbeatManager.GetInstance().RequestDeviceTokenAndPermission(false), this);
        }
        public void SaveSettings()
        {
            // Combined with |=, which does not short-circuit, so every pair is checked and updated
            // even after the first change is found.
            bool changes = false;

            changes |= SaveAsNeeded(ref optionSettings.push_friend_request, friendInviteNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_invite_channel, channelInviteNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_ap_max, APFullNotification);

            changes |= SaveAsNeeded(ref optionSettings.push_invite_party, partyInviteNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_guild_invite, guildInviteNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_guild_request, requestGuildNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_guild_join, joinGuildNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_guild_leader, leaderGuildNotification);
            changes |= SaveAsNeeded(ref optionSettings.push_guild_subleader, subleaderGuildNotification);

            // The chest flag compares against exactly 1 or 0. A stored 2 with the toggle on
            // therefore counts as a change and is rewritten to 1, while SaveAsNeeded would leave
            // it alone.
            if (optionSettings.push_chest != (boxNotification.IsSwitchEnabled() ? 1 : 0))
            {
                optionSettings.push_chest = boxNotification.IsSwitchEnabled() ? 1 : 0;
                changes = true;
            }

            // With no differences the dialog closes without any server call.
            if (!changes)
            {
                //ズレが無かったらKILL
                this.Close();
                return;
            }

            CoroutineWrapper.BeginCoroutine(SetPushOptions());
        }

        /// <summary>
        /// Treats any nonzero field as on. For example, field 2 with the toggle on returns false
        /// and keeps 2, while field 0 with the toggle on sets 1 and returns true.
        /// </summary>
        private static bool SaveAsNeeded(ref int field, ToggleSwitchButton toggleSwitchButton)
        {
            if (
                (field == 0 && toggleSwitchButton.IsSwitchEnabled()) ||
                (field != 0 && !toggleSwitchButton.IsSwitchEnabled())
            )
            {
                //値が違ったら
                field = toggleSwitchButton.IsSwitchEnabled() ? 1 : 0;
                return true;
            }

            return false;
        }

        public IEnumerator SetPushOptions()
        {
            // The get after the set refreshes Options from the server, and the dialog closes only
            // after both requests finish.
            yield return CoroutineWrapper.BeginCoroutine(Global.OptionService.RequestSetPushOptions(optionSettings));
            yield return CoroutineWrapper.BeginCoroutine(Global.OptionService.RequestGetPushOptions());
            this.Close();
        }
    }
}
