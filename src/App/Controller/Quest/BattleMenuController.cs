/*
 * Drives the in-battle menu: its open and close animation, the stage title with a wave counter,
 * the orb revive and revive item buttons, and the give-up confirmation. SetStageTitle must run
 * before the menu is used, since it sets the orb price and the continue credit count read by
 * canContinue, enabledReviveButton and UpdateCredit. Show refreshes the counts each time it opens,
 * and Hide also closes a pending give-up confirm. Choices reach the battle through the OnGiveUp,
 * OnOrbRevive and OnReviveItem actions.
 */
using System.Collections;
using App.Model;
using App.Model.Master;
using App.View.Common;
using BattleServer.Shared.Logic;
using UnityEngine;
using Sy.Util;
using Global = App.Global;
using CoroutineWrapper = App.Util.CoroutineWrapper;
using App.Util;
using App.View.Common.Button;

namespace App.Controller.Quest
{
	using Item = App.Model.Master.Item;
	/**	
	*	バトルメニューのコントローラです。
	*/
	public class BattleMenuController : DialogController
	{
		
		/// <summary>
		/// 継続するのに必要なオーブ
		/// </summary>
		private int continueOrb = 1;
		public int ContinueOrb
		{
			get
			{
				return continueOrb;
			}
		}
		
		[SerializeField]
		private GameObject battleMenuDialog;
		[SerializeField]
		private ButtonBase giveupButton;
		[SerializeField]
		private ButtonBase reviveButton;
		[SerializeField]
		private SpriteView orbIcon;
		[SerializeField]
		private TextView orbNumText;
		[SerializeField]
		private ButtonBase reviveItemButton;
		[SerializeField]
		private SpriteView reviveItemIcon;
		[SerializeField]
		private TextView reviveItemNumText;
		[SerializeField]
		private TextView stageNameText;
		[SerializeField]
		private GameObject canContinueLabel;
		[SerializeField]
		private UISprite reviveItemSprite;

		//イベント
		public System.Action OnGiveUp;
		public System.Action OnOrbRevive;
		public System.Action OnReviveItem;

		private const int iconMargin = -10;
		/// <summary>
		/// A credit count of 9999 means no limit: ExecContinue never lowers it and UpdateCredit
		/// hides the credit label.
		/// </summary>
		private const int CreditNoLimit = 9999;
		
		public bool enabledMenuButton
		{
			get { return _enabledMenuButton; }
			set
			{
				_enabledMenuButton = value;
				// Turning the menu off also closes it if it is open; turning it back on does not
				// reopen it, but Show is allowed again.
				if (!_enabledMenuButton)
				{
					Hide();
				}
			}
		}
		private bool _enabledMenuButton = true;
		public bool enabledGiveupButton
		{
			set
			{
				giveupButton.buttonEnabled = value;
			}
		}
		public bool canContinue
		{
			// True for the 9999 no-limit value as well, since it is above 0.
			get { return creditCount > 0; }
		}
		public bool enabledReviveButton
		{
			get { return reviveButton.buttonEnabled; }
			set
			{
				// Orb revive needs the flag, a credit left and enough orbs; with continueOrb 5 and
				// 3 orbs it stays off. The item button needs only the flag and at least one item.
				// The getter reads the orb button only.
				reviveButton.buttonEnabledStatus = value && canContinue && (QuestProcessWrap.Orb >= continueOrb);
				reviveItemButton.buttonEnabledStatus = value && QuestProcessWrap.ReviveItemCount > 0;
			}
		}

		//バトルメニューが開いているか
		private bool isOpened = false;
		//確認ダイアログが開いているか
		private bool isGiveupDialogOpened = false;

		private string stageName;
		/// <summary>
		/// Stays 0 until SetStageTitle runs, so canContinue is false until then.
		/// </summary>
		private int creditCount;

		/**
		* 初期化
		*/
		override public IEnumerator OnLoad(ControllerRequest request)
		{
			Item item = null;
			// The revive item is looked up only when the item cache and config are loaded;
			// otherwise the sprite is left as it is.
			if (MasterCacher<ItemCacher, Item>.Instance() != null &&
				SingleMasterCacher<ConfigCacher, ClientConfig>.Instance() != null &&
				SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config != null)
			{
				item = MasterCacher<ItemCacher, Item>.Instance().FindFromID(SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.reviveItemID);
			}
			if (item != null)
			{
				reviveItemSprite.atlas = item.GetAtlas();
				reviveItemSprite.spriteName = item.GetResourceFileName();
			}
			isOpened = false;
			yield return 0;
		}

		/// <summary>
		/// ステージ情報に基づいて細部を記入。
		/// </summary>
		public void SetStageTitle(Stage stage, int wave, int maxWave)
		{
			stageName = stage.BattleMenuText;
			SetWaveTitle(wave, maxWave);
			continueOrb = stage.continueOrb;
			// Formatted with the stage's orb price, which is why continueOrb is assigned first.
			reviveButton.Text = string.Format(Localization.Get("BattleMenuOrvbRevive"), continueOrb);
			TextView textView = reviveButton.GetComponentsInChildren<TextView>(true)[0];
			// Processing the text first makes printedSize match the new label before the icon is
			// placed.
			textView.ProcessText();
			// Puts the orb icon left of the centred label at x = -(width/2 + iconMargin); a
			// printed width of 120 gives -(60 - 10) = -50.
			orbIcon.transform.localPosition = new Vector3(-(((float)textView.printedSize.x / 2) + iconMargin), orbIcon.transform.localPosition.y, 0);
			creditCount = stage.continueCount;
		}

		/// <summary>
		/// タイトルにwave数を書き加えます。
		/// </summary>
		public void SetWaveTitle(int wave, int maxWave)
		{
			// wave is zero-based, so wave 0 of 5 shows as "1/5" under the stage name.
			stageNameText.text = stageName + "\n" + (wave + 1) + "/" + maxWave;
		}

		/// <summary>
		/// リバイブアイテム数を指定
		/// </summary>
		public void SetReviveItemButton(int count)
		{
			reviveItemButton.Text = Localization.Get("BattleMenuReviveItemTitle");
			TextView textView = reviveItemButton.GetComponentsInChildren<TextView>(true)[0];
			textView.ProcessText();
			reviveItemIcon.transform.localPosition = new Vector3(-(((float)textView.printedSize.x / 2) + iconMargin), reviveItemIcon.transform.localPosition.y, 0);
			//所持数の更新
			if (Global.UserService.OwnUser != null)
			{
				// The count text is only refreshed while the own user is loaded.
				reviveItemNumText.text = string.Format(Localization.Get("BattleMenuHaveOrbNum"), QuestProcessWrap.ReviveItemCount);
			}
		}
		
		/// <summary>
		/// このメソッドはクエストの進行に影響を与える点に注意してください。
		/// </summary>
		public void ExecContinue()
		{
			// Nothing is spent at 0, and the no-limit value never goes down; otherwise a count of
			// 3 becomes 2 and the label shows 2.
			if (creditCount == 0 || creditCount == CreditNoLimit)
			{
				return;
			}
			creditCount--;
			UpdateCredit();
		}
		
		/// <summary>
		/// バトルメニューの表示アニメを再生
		/// </summary>
		public void Show()
		{
			// Show does nothing while the menu is turned off, already open, during the battle
			// tutorial, or while the chat dialog is the current dialog.
			if (!_enabledMenuButton)
			{
				return;
			}
			if (isOpened)
			{
				return;
			}
			if (TutorialManager.Instance.BattleTutorialEnabled)
			{
				return;
			}
			if (Global.SceneManager.CurrentDialog is App.Controller.Chat.ChatDialogController)
			{
				return;
			}
			//リバイブアイテム数更新、バトル中なのでnullは無し
			SetReviveItemButton(QuestProcessWrap.ReviveItemCount);
			UpdateCredit();
			//オーブ表示更新
			orbNumText.text = string.Format(Localization.Get("BattleMenuHaveOrbNum"), QuestProcessWrap.Orb);
			//アニメ再生開始
			this.gameObject.GetComponent<Animator>().Play("Open");
			isOpened = true;
		}

		/// <summary>
		/// バトルメニューの非表示アニメを再生
		/// </summary>
		public void Hide()
		{
			if (!isOpened)
			{
				return;
			}
			// Closing the menu also dismisses an open give-up confirm; the flag is cleared first
			// so later calls do not close it again.
			if (isGiveupDialogOpened)
			{
				isGiveupDialogOpened = false;
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.CloseDialog(), this);
			}
			//アニメ再生開始
			this.gameObject.GetComponent<Animator>().Play("Close");
			isOpened = false;
		}

		//トリガーでメニューの開閉をコントロール
		private void Trigger()
		{
			// Tutorial input limits block the toggle before the sound plays.
			if (TutorialManager.Instance.IsInputLimit(TutorialManager.InputLimitType.BattleMenu))
			{
				return;
			}
			Sy.Util.SyAudio.PlaySE("sys_balloon");
			if (isOpened)
			{
				Hide();
			}
			else
			{
				Show();
			}
		}

		//トリガーを叩くボタンのハンドラ(ボタン用)
		public void ClickBattleMenuOpenButton()
		{
			Trigger();
		}
		//確認ダイアログ開く
		private void OnGiveUpDialogOpen()
		{
			if (isGiveupDialogOpened)
			{
				return;
			}
			// The flag is set before the confirm opens, so further taps cannot open a second one.
			isGiveupDialogOpened = true;
			//確認ダイアログ表示
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("BattleMenuGiveUpConfirmTitle", "BattleMenuGiveUpConfirmMessage", "BattleMenuGiveUpConfirmOk", "BattleMenuGiveUpConfirmCancel", OnClickGiveupDialogYes, OnClickGiveupDialogNo), this);
		}

		private void UpdateCredit()
		{
			// 9999 hides the label, 0 shows the cannot-continue text in red, and any other count
			// shows the remaining credits in yellow.
			switch (creditCount)
			{
				case CreditNoLimit:
					canContinueLabel.SetActive(false);
					break;

				case 0:
					canContinueLabel.SetActive(true);
					var label = canContinueLabel.GetComponentInChildren<TextView>();
					label.text = Localization.Get("BattleMenuCannotContinue");
					TextExtension.SetTextColor(label, TextViewSetting.FontColor.Red);
					break;

				default:
					canContinueLabel.SetActive(true);
					var labelMore = canContinueLabel.GetComponentInChildren<TextView>();
					labelMore.text = string.Format(Localization.Get("BattleMenuContinueCredit"), creditCount);
					TextExtension.SetTextColor(labelMore, TextViewSetting.FontColor.Yellow);
					break;
			}
		}

		//ゲームを諦めるをクリックしたときの動作
		private IEnumerator OnClickGiveupDialogYes()
		{
			// The flag is cleared before Hide, so Hide does not call CloseDialog on the confirm
			// that is already answering.
			isGiveupDialogOpened = false;
			if (OnGiveUp != null)
			{
				OnGiveUp();
			}
			Hide();
			yield return 0;
		}
		//ゲームを諦めるをキャンセルした時の動作
		private IEnumerator OnClickGiveupDialogNo()
		{
			isGiveupDialogOpened = false;
			Hide();
			yield return 0;
		}

		//オーブリバイブが実行されたとき
		private IEnumerator OnOrbReviveExecute()
		{
			// The menu is hidden before the revive action runs, and the same order holds for the
			// item revive below.
			Hide();
			if (OnOrbRevive != null)
			{
				OnOrbRevive();
			}
			yield return 0;
		}

		//リバイブアイテムを使用したとき
		private IEnumerator OnReviveItemExecute()
		{
			Hide();
			if (OnReviveItem != null)
			{
				OnReviveItem();
			}
			yield return 0;
		}
	}
}
