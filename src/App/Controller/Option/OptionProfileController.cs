/*
 * Edits the user's own profile: nickname, comment, guild comment and the invite toggle. Loading
 * fills the fields from the user, shows length hints from client config and shows guild widgets
 * only for guild members. It also wires focus colours and disables the save button. OnTextChange
 * enables the button when any value differs from the stored user. OnUpdatedInfo strips line breaks
 * and validates before ChangeInfo sends the update, reloads the user, refreshes the top panel and
 * closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using App.Util;
using App.View.Common;
using App.Model;
using App.Model.Master;
using App.View.Common.Button;
using App.NGUI;
using App.View.Actor;
using BattleServer.Shared.Logic;


namespace App.Controller.Option
{
    public class OptionProfileController : DialogController
	{
		[SerializeField]
		private TextView profileNameMax = null;
		[SerializeField]
		private TextView profileMessageMax = null;
		[SerializeField]
		private UIInput nickNameField = null;
		[SerializeField]
		private UIInput commentField = null;
		[SerializeField]
		private TextView guildCommentTextView = null;
		[SerializeField]
		private GameObject[] guildObjects = null;
		[SerializeField]
		private ButtonBase button = null;
		[SerializeField]
		private ToggleSwitchButton enableInviteToggleButton = null;
		[SerializeField]
		private NGUIUIInput[] inputs = null;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// Length hints come from client config; the comment limit is also enforced in
			// OnUpdatedInfo.
			profileNameMax.text = string.Format(Localization.Get("OptionProfileNameMaxText"), SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.constant.nickname.max);
			profileMessageMax.text = string.Format(Localization.Get("OptionProfileMessageMaxText"), SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.constant.comment.max);

			nickNameField.value = Global.UserService.OwnUser.nickname;
			nickNameField.label.text = Global.UserService.OwnUser.nickname;
			guildCommentTextView.text = Global.UserService.OwnUser.status.guild_comment;

			enableInviteToggleButton.SetToggleButton(Global.UserService.OwnUser.status.enable_invite);

			// The comment field is filled only when a comment exists; otherwise it keeps its
			// default content.
			if (Global.UserService.OwnUser.status.comment != null && Global.UserService.OwnUser.status.comment.Length > 0)
			{
				commentField.value = Global.UserService.OwnUser.status.comment;
				commentField.label.text = Global.UserService.OwnUser.status.comment;
			}

			foreach (var obj in guildObjects)
			{
				// Guild widgets show only when the user's own guild id is nonzero.
				obj.SetActive(!(Global.UserService.OwnGuild.id == 0));
			}

			foreach (var input in inputs)
			{
				input.OnFocusIn = OnFocusIn;
				input.OnFocusOut = OnFocusOut;
			}

			// Save stays disabled until OnTextChange finds a difference.
			button.buttonEnabledStatus = false;

			yield break;
		}

		private void OnFocusIn(NGUIUIInput input)
		{
			input.label.SetTextColor(TextViewSetting.FontColor.White);
		}

		private void OnFocusOut(NGUIUIInput input)
		{
			// An empty input is dimmed when focus leaves, and any text stays white.
			if (input.value.Length == 0)
				input.label.SetTextColor(TextViewSetting.FontColor.DimGray);
			else
				input.label.SetTextColor(TextViewSetting.FontColor.White);

		}

		public void OnTextChange()
		{
			// Checks stop at the first difference, and the button is disabled only when all four
			// match. The guild comment is trimmed first, so trailing spaces alone are not a
			// change.
			if (nickNameField.value != Global.UserService.OwnUser.nickname)
			{
				button.buttonEnabledStatus = true;
				return;
			}

			if (commentField.value != Global.UserService.OwnUser.status.comment)
			{
				button.buttonEnabledStatus = true;
				return;
			}

			if (guildCommentTextView.text.Trim() != Global.UserService.OwnUser.status.guild_comment)
			{
				button.buttonEnabledStatus = true;
				return;
			}

			if (enableInviteToggleButton.IsSwitchEnabled() != Global.UserService.OwnUser.status.enable_invite)
			{
				button.buttonEnabledStatus = true;
				return;
			}

			button.buttonEnabledStatus = false;
		}

		public void OnUpdatedInfo()
		{
			// Removes real CR and LF characters as well as the literal two-character sequences
			// backslash-n and backslash-r. For example, a backslash followed by n between "a" and
			// "b" becomes "ab".
			nickNameField.value = nickNameField.value.Replace("\n", string.Empty).Replace("\\n", string.Empty).Replace("\r", string.Empty).Replace("\\r", string.Empty);
			commentField.value = commentField.value.Replace("\n", string.Empty).Replace("\\n", string.Empty).Replace("\r", string.Empty).Replace("\\r", string.Empty);

			//名前のvalidate
			string errorMessage;
			// On failure the validator's message is shown and nothing is sent.
			if (!Model.User.ValidateNickname(nickNameField.value, out errorMessage))
			{
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "Close"));
				return;
			}

			//コメントのvalidate
			if (commentField.value.Length > SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.constant.comment.max)
			{
				// A comment over the configured maximum stops here, before any request.
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(("CommentLengthError"), "Close"));
				return;
			}

			CoroutineWrapper.BeginCoroutine(ChangeInfo());
		}

		public IEnumerator ChangeInfo()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestChangeAvatar(
				nickNameField.value, commentField.value, Global.UserService.OwnUser.avatar, guildCommentTextView.text.Trim(), enableInviteToggleButton.IsSwitchEnabled()));

			// The local guild comment is set right after the request and before the own-user
			// reload.
			Global.UserService.OwnUser.status.guild_comment = guildCommentTextView.text.Trim();

			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));

			// The top panel's dispatcher gets the reloaded user, and its async notify is awaited
			// before the dialog closes.
			var topPanelController = Global.SceneManager.GetCurrentPanel() as Quest.QuestTopPanelController;
			topPanelController.Dispatcher.Set("user", Global.UserService.OwnUser);
			yield return CoroutineWrapper.BeginCoroutine(topPanelController.Dispatcher.NotifyAsync());

			Close();
		}
	}
}
