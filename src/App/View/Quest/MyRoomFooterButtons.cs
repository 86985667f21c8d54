/*
 * Drives the room footer whose buttons open entrance dialogs. UpdateView shows lock overlays for
 * multiplayer and guild. The first time it runs, it also shows a guild online-count badge for five
 * seconds. Most click handlers do nothing during a tutorial or while a dialog loads. Multiplayer
 * and guild read their lock overlay's activeSelf: an active overlay shows a confirm message and an
 * inactive one opens the dialog. This makes UpdateView the source of the lock state that clicks
 * read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using App.Util;
using App.Controller;

namespace App.View.Quest
{
	public class MyRoomFooterButtons : ViewBase
	{
		[SerializeField]
		private GameObject friendButton;
		[SerializeField]
		private GameObject multiPlayLock;
		[SerializeField]
		private GameObject guildLock;
		[SerializeField]
		private Common.Button.ButtonBase guildMemberCount;

		private void Awake ()
		{
			// The button's enabled flag doubles as a once-only marker for the badge; it is cleared
			// here and again in OnDestroy.
			guildMemberCount.enabled = false;
		}

		public override void UpdateView ()
		{
			multiPlayLock.SetActive (!Global.UserService.OwnUser.CanOpenInviteTab ());
			guildLock.SetActive (!CanOpenGuildTab ());

			// After the first UpdateView the badge is never shown again while this object lives.
			if (guildMemberCount.enabled) {
				return;
			}
			guildMemberCount.gameObject.SetActive (true);
			guildMemberCount.enabled = true;

			// 通算ギルドイベントアクティブ人数
			int guildActiveNum = Global.UserService.OwnUser.arrival_counts.guildActiveNum;
			// The badge appears only for more than one active member; a count of 1 or 0 hides it
			// at once.
			if (guildActiveNum > 1) {
				guildMemberCount.Text = Localization.Get ("Online") + string.Format (Localization.Get ("GuildEventChallengeNumLabel"), guildActiveNum);
				// Started by name so OnDestroy can stop it by the same name.
				StartCoroutine ("guildActiveNumHide");
			} else {
				guildMemberCount.gameObject.SetActive (false);
			}
		}

		public void UpdateGuildLock ()
		{
			// The lock is re-evaluated only while it is visible, so once it is hidden here it
			// stays hidden until UpdateView runs.
			if (guildLock.activeInHierarchy) {
				guildLock.SetActive (!CanOpenGuildTab ());
			}
		}

		private IEnumerator guildActiveNumHide ()
		{
			yield return new WaitForSeconds (5);
			guildMemberCount.gameObject.SetActive (false);
		}

		public override void OnDestroy ()
		{
			StopCoroutine ("guildActiveNumHide");
			guildMemberCount.enabled = false;
			base.OnDestroy ();
		}

		public void AdventureButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (SceneManager.Prefabs.AdventureEntranceDialog)
			);
		}

		public void MultiPlayButtonClick ()
		{
			if (TutorialManager.Instance.IsTutorialRunning) {
				return;
			}
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			// The overlay's state, set by UpdateView, decides between the lock message and the
			// dialog.
			if (multiPlayLock.activeSelf) {
				string body = string.Format (Localization.Get ("LessLevelToMultiPlayButtonMessage"), 8);
				CoroutineWrapper.BeginCoroutine (
					SySingleton<ConfirmDialogManager>.Instance.ShowDialog (body, "OK")
				);
			} else {
				CoroutineWrapper.BeginCoroutine (
					Global.SceneManager.ShowDialog (SceneManager.Prefabs.MultiPlayEntranceDialog)
				);
			}
		}

		public void GuildButtonClick ()
		{
			if (TutorialManager.Instance.IsTutorialRunning) {
				return;
			}

			if (Global.SceneManager.dialogLoading) {
				return;
			}

			if (guildLock.activeSelf) {
				string body = string.Format (Localization.Get ("Release_Guild_Message"), 3);
				CoroutineWrapper.BeginCoroutine (
					SySingleton<ConfirmDialogManager>.Instance.ShowDialog (body, "OK")
				);
			} else {
				CoroutineWrapper.BeginCoroutine (
					Global.SceneManager.ShowDialog (SceneManager.Prefabs.GuildEntranceDialog)
				);
			}
		}

		public void OnClickFriendButton ()
		{
			if (TutorialManager.Instance.IsTutorialRunning) {
				return;
			}

			if (Global.SceneManager.dialogLoading) {
				return;
			}

			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (SceneManager.Prefabs.FriendEntranceDialog)
			);
		}

		/// <summary>
		/// A coroutine: the caller must run it. An open WebView dialog plays its unload animation
		/// to the end before the FAQ page opens.
		/// </summary>
		public IEnumerator FirstMeetingClick ()
		{
			if (TutorialManager.Instance.IsTutorialRunning) {
				yield break;
			}
			if (Global.SceneManager.dialogLoading) {
				yield break;
			}
			var currentDialog = Global.SceneManager.FindDialog (SceneManager.Prefabs.WebViewDialog);
			if (currentDialog != null) {
				yield return CoroutineWrapper.BeginCoroutine (
					currentDialog.UnloadAnimationRoutine ()
				);
			}

			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (
					SceneManager.Prefabs.WebViewDialog,
					ControllerRequest.Create ("url", "faq/list?id=804")
				),
				this
			);
		}

		public void QuestButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (SceneManager.Prefabs.QuestEntranceDialog)
			);
		}

		public void ItemButtonClick ()
		{
			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (SceneManager.Prefabs.PropertyEntranceDialog)
			);
		}

		public void GuildMemberButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (SceneManager.Prefabs.GuildMemberDialog, ControllerRequest.Create ("guild", Global.UserService.OwnGuild))
			);
		}

		private bool CanOpenGuildTab ()
		{
			// Guild unlocks when contents_lock is off, or otherwise when world 4 exists and is not
			// closed.
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld (4);
		}

		private bool CanGoWorld (int id)
		{
			// Worlds not yet loaded count as closed.
			if (Global.QuestService.worlds == null) {
				return false;
			}

			var target = System.Array.Find (Global.QuestService.worlds, a => a.world_id == id);
			if (target == null || target.status == App.Model.Quest.World.WorldStatusType.closed) {
				return false;
			}

			return true;
		}
	}
}
