/*
 * Final step of character creation. It validates the nickname, shows a confirmation dialog, and on
 * approval runs Save. Save asks for a battle effect mode and waits for that dialog to close. It
 * then sends the chosen avatar and nickname to the server, refreshes the user, frees tutorial
 * assets and loads the quest top panel. isLocked keeps repeated taps from opening several dialogs.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.View.Common;

namespace App.Controller.CharaMake
{
	public class ConfirmCharaTabController : TabController
	{
		[SerializeField] UIInput input;
		[SerializeField] SelectFaceTabController selectFaceTab;
		
		CharaMakeTopPanelController controller;
		/// <summary>
		/// Set while a validation error or confirmation dialog is pending; OnClickSubmit ignores
		/// taps while it is true.
		/// </summary>
		bool isLocked = false;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// The parent panel holds the gender and built avatars that Confirm and Save read.
			controller = GetParentController<CharaMakeTopPanelController>();
			controller.FadeIn();
			yield return 0;
		}
		
		public void OnClickBack()
		{
            controller.FadeOut(selectFaceTab);
		}
		
		public void OnClickSubmit () {
			if(input == null || isLocked) {
				return;
			}
			
			isLocked = true;
			
			string error;
			
			if (!App.Model.User.ValidateNickname(input.label.text, out error)) {
				// Unlock is the error dialog's callback, so submitting works again once the error
				// is dismissed.
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(error, "Close", Unlock, true, true), this);
			} else {
				CoroutineWrapper.BeginCoroutine(Confirm(), this);
			}
		}

		public System.Collections.IEnumerator Save()
		{
			// 戦闘エフェクトのON/OFF
			System.Func<System.Collections.IEnumerator> onOk = () => {
				Global.SceneManager.FindDialog(App.Util.SceneManager.Prefabs.BattleEffectCutConfirmDialog).Close();
				return new System.Collections.ArrayList().GetEnumerator();
			};

			// Cut mode sets every effect-cut preference to true and flushes them. It then turns
			// high-fps mode off, since IsFrameRateCut now reads true.
			System.Func<System.Collections.IEnumerator> onCancel = () => {				
				PreviewLabs.PlayerPrefs.SetBool("IsSkillEffectCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsMonsterAppearCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsMonsterDisappearCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsPlayCriticalCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsPlasmaAuraCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsLobbyAvatarAnimCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsQuestTopAvatarCut", true);
				PreviewLabs.PlayerPrefs.SetBool("IsFrameRateCut", true);
				
				PreviewLabs.PlayerPrefs.Flush();
				App.Util.UnityUtil.ChangeHighFpsMode(!PreviewLabs.PlayerPrefs.GetBool("IsFrameRateCut"));

				Global.SceneManager.FindDialog(App.Util.SceneManager.Prefabs.BattleEffectCutConfirmDialog).Close();
				return new System.Collections.ArrayList().GetEnumerator();
			};
			
			// With "CloseDialog" set to false, the dialog does not close itself, which is why each
			// callback calls Close.
			ControllerRequest Request = ControllerRequest.Create(
				"TitleText", string.Empty,
				"ConfirmText", "BattleEffectCutConfirmMessage",
				"YesButtonText", "BattleEffectNormalMode",
				"NoButtonText", "BattleEffectCutMode",
				
				"onOk", onOk,
				"onCancel", onCancel,
				"CloseDialog", false
			);

			yield return CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.BattleEffectCutConfirmDialog ,Request)
			);
			// Polls once per frame until the effect dialog is gone, so the avatar is saved only
			// after a mode is chosen.
			while (Global.SceneManager.DialogIsActive(App.Util.SceneManager.Prefabs.BattleEffectCutConfirmDialog))
			{
				yield return 0;
			}

			// キャラクター作成
			App.Model.Avatar avatar = controller.avatars[controller.gender].avatar;
    		// Sends the avatar built for the chosen gender, the nickname from the input label and
    		// the localized default profile text.
    		yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestChangeAvatar(input.label.text, Localization.Get("DefaultProfile"), avatar, string.Empty, true));

			// キャッシュに残っている他ユーザのアウトゲームアバターをゴミ処理
			yield return CoroutineWrapper.BeginCoroutine(View.Actor.AvatarCache.Instance.FreeAllAvatar());
			
			// ステータスリクエスト
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));

			// タグを送信
			Global.UserService.SetFixedPushTags();
			
			GrowthbeatManager.GetInstance().TrackEvent(PushEvent.MakeCharacter);
			
            // チュートリアル用のキャッシュを破棄
            SySingleton<SyResourcesSlot>.Instance.Voice.Destroy("audio/voice/charamake");
            // The tutorial voice and gacha resources are destroyed first, so unloading unused
            // assets and collecting garbage can free them before the panel changes.
            SySingleton<SyResourcesSlot>.Instance.Gacha.Destroy();
            UnityEngine.Resources.UnloadUnusedAssets();
            System.GC.Collect();

			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel));
		}

		/// <summary>
		/// The process action starts Save on this controller; the confirmation dialog calls it on
		/// OK. isLocked is cleared once the ShowDialog coroutine completes.
		/// </summary>
		public IEnumerator Confirm () {
			System.Action process = () => {
				CoroutineWrapper.BeginCoroutine(Save(), this);
			};
			
			ControllerRequest request = ControllerRequest.Create(
				"process", process,
				"avatar", controller.avatars[controller.gender].avatar,
				"gender", controller.gender, 
				"nickname", input.label.text
			);
			
			yield return CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(SceneManager.Prefabs.CharaMakeConfirmDialog, request), this
			);
			
			isLocked = false;
		}
		
		/// <summary>
		/// Assigns false and yields that value, which releases the submit lock when the error
		/// dialog calls it.
		/// </summary>
		IEnumerator Unlock(){
			yield return isLocked = false;
		}
	}
}
