/*
 * Drives the slide-in invite menu in the quest lobby. One toggle, Trigger, plays the Animator's
 * Open or Close state, hides or restores the header side menu and talk log, and reports the state
 * from before the toggle through OnTriggerAction. Both invite actions go through that toggle, so
 * choosing one also closes the menu. Inviting friends collects the cids of everyone in the lobby
 * and passes them to the party-invite dialog. Sending an invite message opens the chat dialog on
 * its invite channel, or shows a level notice when the own user may not open that tab.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

using BattleClient.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Logic;

using App.Model;
using App.Model.Chat;
using App.Service;
using App.Util;
using App.View;
using static App.Model.Guild;
using GlobalRoot = App;
using App.View.Common.Button;
namespace App.Controller.Quest
{
    public class InviteMenuController : DialogController
    {
        [SerializeField]
        private GameObject inviteMenuDialog;

        [SerializeField]
        private ButtonBase inviteFriendButton;

        [SerializeField]
        private ButtonBase sendInviteMessageButton;

        [SerializeField]
        private GameObject gpsButton;

        [SerializeField]
        private GameObject gpsMessage;

        [SerializeField]
        private GameObject headerSideMenu;

        [SerializeField]
        private GameObject talkLog;

        /// <summary>
        /// Called on each toggle with the open state from before the toggle, so true means the menu
        /// is about to close.
        /// </summary>
        public System.Action<bool> OnTriggerAction;
        /// <summary>
        /// Show and Hide check this flag and ignore repeat calls, so Open or Close never replays on
        /// a menu that is already in that state.
        /// </summary>
        private bool isOpened = false;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // Each load starts with the menu counted as closed, so the first toggle opens it.
            isOpened = false;
            yield return 0;
        }
        public bool IsOpen
        {
            get
            {
                return isOpened;
            }
        }
        /// 募集
        public void EnableInvite()
        {
            // Turns both invite buttons on together; DisableInvite is the exact inverse, and
            // neither touches the open state.
            inviteFriendButton.buttonEnabled = true;
            sendInviteMessageButton.buttonEnabled = true;
        }
        public void DisableInvite()
        {
            inviteFriendButton.buttonEnabled = false;
            sendInviteMessageButton.buttonEnabled = false;
        }

        public void Show()
        {
            if (isOpened)
                return;

            // While the battle tutorial runs the menu stays shut and isOpened stays false, so
            // later toggles keep trying to open it.
            if (TutorialManager.Instance.BattleTutorialEnabled)
                return;

            base.gameObject.GetComponent<Animator>().Play("Open");
            base.gameObject.GetComponent<Animator>();

            isOpened = true;

            // The header side menu and talk log are hidden while the menu is open and restored
            // only by Hide, so the two calls must stay paired.
            headerSideMenu.SetActive(false);
            talkLog.SetActive(false);

        }

        public void Hide()
        {
            if (!isOpened)
                return;

            base.gameObject.GetComponent<Animator>().Play("Close");
            headerSideMenu.SetActive(true);
            talkLog.SetActive(true);
            isOpened = false;
        }

        private void Trigger()
        {
            // Without a lobby user list the toggle does nothing at all: no sound, no callback and
            // no state change.
            if (Room.Instance.Users == null)
                return;

            Sy.Util.SyAudio.PlaySE("sys_balloon");

            if (OnTriggerAction != null)
            {
                // Fired before the state flips, so the argument is the state being left.
                OnTriggerAction(isOpened);
            }

            // SpTextを押した時に開いたらcloseすると同じ動きをするために
            if (isOpened)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void ClickInviteMenuOpenButton()
        {
            Trigger();
        }
        
        public void OnClickInviteFriend()
        {
            // Toggling first closes the side menu before the dialog opens; with no lobby user
            // list there is nothing to invite into, so nothing further happens.
            Trigger();
            if (Room.Instance.Users == null)
                return;
            // Collects the cid of every lobby member so the invite dialog can leave them out of
            // its lists.
            List<int> cids = new List<int>();
            foreach (QuestLobbyUserStatus ret in Room.Instance.Users.Values)
            {
                cids.Add(ret.status.cid);
            }

            CoroutineWrapper.BeginCoroutine(
                GlobalRoot.Global.SceneManager.ShowDialog(
                    App.Util.SceneManager.Prefabs.InvitePartyMemberDialog,
                    ControllerRequest.Create("cids", cids),
                    true
                ),
                null
            );
        }
        public void OnClickSendInvite()
        {
            // The invite chat tab is gated by a check on the own user; in both branches the dialog
            // coroutine starts first and the menu is toggled afterwards.
            if (GlobalRoot.Global.UserService.OwnUser.CanOpenInviteTab())
            {
                ControllerRequest req = new ControllerRequest();
                req.Set("channel", ChannelType.invite);

                CoroutineWrapper.BeginCoroutine(
                    GlobalRoot.Global.SceneManager.ShowDialog(
                        // chatDialogで渡して欲しいパラメータ
                        App.Util.SceneManager.Prefabs.ChatDialog,
                        req,
                        true
                    ),
                    null
                );
                Trigger();
            }
            else
            {
                // Shown through the shared confirm dialog with a single OK button and no callback;
                // the localized message receives the literal 8 as its format argument.
                CoroutineWrapper.BeginCoroutine(
                    ConfirmDialogManager.Instance.ShowDialog(
                        string.Format(
                            Localization.Get("LessLevelToOpenInviteTabMessage"),
                            8
                        ),
                        "OK",
                        null
                    ),
                    null
                );
                Trigger();
            }
        }

    }
}
