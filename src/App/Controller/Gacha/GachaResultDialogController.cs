/*
 * Shows the result screen after a gacha draw. A request with no artifact means a draw of several
 * items. OnLoad hides the gacha top screen and starts SetData. SetData waits a frame and reads the
 * pay info at the gacha's currentIndex. It fills the retry button and the cost, ticket and mileage
 * displays, then notifies the dispatcher. A single result then opens the confirm dialog at once; a
 * draw of several fills a scroll list, and tapping an icon opens the dialog through OnClickIcon.
 * The artifactIsShow flag stops a second dialog from opening until ComfirmDialogClose resets it.
 * Retry and return go through the GachaTopPanelController, which is cached on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Model.Master;
using App.Model.Feature;
using App.Model;
using App.Util;
using App.View.ItemList;
using App.View.Common;
using App.View.Gacha;
using BattleServer.Shared.Logic;

namespace App.Controller.Gacha
{
	using Item = App.Model.Master.Item;
	public class GachaResultDialogController : DialogController
	{
		[SerializeField]
		private UIPanel itemsPanel;

		[SerializeField]
		private DialogController confirmDialog;

		[SerializeField]
		private ScrollView scrollView;

		[SerializeField]
		private GachaButtonView gachaButton;

		[SerializeField]
		private UIPanel buttonPanel;

		[SerializeField]
		private UILabel labelArtifactName;
		
		[SerializeField]
		private GachaResultParameterView[] viewParameters;

		[SerializeField]
		private GachaResultParameterView viewSubtype;

		[SerializeField]
		private GameObject tickets;

		[SerializeField]
		private GameObject payOrbObj;

		[SerializeField]
		private TextView payOrb;

		[SerializeField]
		private UISprite gachaTicketImage;
		
		[SerializeField]
		private TextView gachaTicketLabel;

		[SerializeField]
		private UIButtonAnimation returnButton;

		[SerializeField]
		private TextView gachaRareMedalLabel;

		[SerializeField]
		private ScrollView jobScrollView;

		/// <summary>
		/// ステップガチャ説明ボタン
		/// </summary>
		[SerializeField]
		private GameObject stepGachaDetailButton;

		/// <summary>
		/// ガチャの説明TextView
		/// </summary>
		// テキスト量、フォントサイズ可変対応
		[SerializeField]
		private GachaDescriptionView description;

		/// <summary>
		/// Filled lazily by GetGachaTopPanelController.
		/// </summary>
		private GachaTopPanelController cachedGachaTopPanelController;

		/// <summary>
		/// Set while a confirm dialog opened from an icon is showing; ComfirmDialogClose clears it.
		/// </summary>
		private bool artifactIsShow = false;
		private bool isPluralGacha = false;		//アイテムを複数取得かどうか

		public override IEnumerator Start()
		{
			yield return IconAtlasList.LoadAtlasList("Gacha", (IconAtlasList ia) =>
			{
				// Once loaded, the Gacha atlas is assigned to the Gacha font and to button
				// sprites.
				SetGachaAtlas(ia.GetAtlasByAtlasName("Gacha"));
			});
			yield return base.Start();
		}

		/// <summary>
		/// Raises the load event.
		/// </summary>
		/// <param name="request">
		/// 必須キー:
		/// *artifact* [Model/Master/Artifact]アーティファクト
		/// '''
		/// </param>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			App.Model.Master.Artifact artifact = request.Get<Artifact>("artifact");
			
			// On close, any open confirm dialog is closed and the items panel is hidden.
			this.onCloseStart =  delegate {
				if(this.confirmDialog.gameObject.activeSelf)
				{
					this.confirmDialog.Close();
				}
				this.itemsPanel.gameObject.SetActive(false);
			};

			// A request without an artifact marks a draw of several items.
			this.isPluralGacha = artifact == null;

			// SetData is not awaited; it fills the view over the next frames.
			CoroutineWrapper.BeginCoroutine(SetData(request));
			this.GetGachaTopPanelController().GachaTopController.gameObject.SetActive(false);
			this.stepGachaDetailButton.SetActive(this.GetGachaTopPanelController().currentGacha.IsStepupGacha);

			yield return 0;
		}

		void SetGachaAtlas(UIAtlas atlas)
		{
			GameObject font = TextViewSetting.GetFont(TextViewSetting.FontName.Gacha) as GameObject;
			var comp = font.GetComponent<UIFont>();
			comp.atlas = atlas;

			var sprites = this.buttonPanel.GetComponentsInChildren<UISprite>(true);
			foreach(var sprite in sprites)
			{
				// Only sprites with no atlas get the Gacha atlas; sprites already bound keep
				// theirs.
				if(sprite.atlas == null)
				{
					sprite.atlas = atlas;
				}
			}


		}

		/// <summary>
		/// ガチャ結果データをView反映
		/// </summary>
		/// <param name="request">Request.</param>
		public IEnumerator SetData(ControllerRequest request)
		{
			yield return 0;
			this.returnButton.enabled = true;
			this.gachaButton.GetComponent<UIButtonAnimation>().enabled = true;

			this.GetGachaTopPanelController().ShowPanelCommon();
			var gacha = this.GetGachaTopPanelController().currentGacha;
			// currentIndex selects which entry of payInfos this result used.
			var lotIndex = gacha.currentIndex;

			PayInfo payInfo = gacha.payInfos[lotIndex];

			UpdateGachaButton(payInfo);
			
			this.tickets.SetActive(false);
			this.payOrbObj.SetActive(false);

			// Both cost displays were hidden above, so a pay type other than pay_orb or ticket
			// shows neither.
			if(payInfo.type == Model.Feature.Gacha.PayType.pay_orb)
			{
				this.payOrbObj.SetActive(true);
				this.payOrb.text = payInfo.stockAmount.ToString();
			}
			else if(payInfo.type == Model.Feature.Gacha.PayType.ticket)
			{
				var gachaTicket = new Item();
				var atlas = gachaTicket.GetAtlas(gacha.ticketImage);

				this.tickets.SetActive(true);
				this.gachaTicketImage.atlas = atlas;
				this.gachaTicketImage.spriteName = gacha.ticketImage;
				this.gachaTicketLabel.text = string.Format(Localization.Get("GachaTicketsLabel"), payInfo.stockAmount);
			}
			// A positive mileage shows as "x" plus the count, e.g. 3 becomes "x3"; zero or less
			// hides the medal block.
			if (payInfo.mileage > 0)
			{
				this.gachaRareMedalLabel.transform.parent.gameObject.SetActive(true);
				this.gachaRareMedalLabel.text = "x" + payInfo.mileage.ToString();
			}
			else
			{
				this.gachaRareMedalLabel.transform.parent.gameObject.SetActive(false);
			}

			// テキスト量、フォントサイズ可変対応
			this.description.UpdateWidget(payInfo);

			dispatcher.Set("payInfo", payInfo);
			dispatcher.Set("isPlural", this.isPluralGacha);

			yield return 0; // はいってきたので１フレームあける
			dispatcher.Notify();

			// For a single result, the same request, which holds the artifact, goes straight to
			// the confirm dialog.
			if(this.isPluralGacha == false)
			{
				this.itemsPanel.gameObject.SetActive(false);
				GachaResultConfirm(request);
			}
			else
			{
				this.itemsPanel.gameObject.SetActive(true);
				// The list of several results is read from the top panel's dispatcher, not from
				// this request.
				var bonusContents = this.GetGachaTopPanelController().Dispatcher.Get<BonusContent[]>("bonusContents");
				this.scrollView.UpdateView(bonusContents, false);
			}
		}

		public void UpdateGachaButton(PayInfo payInfo)
		{
			// The clone takes the oncemore flag, so the stored pay info is left as it was.
			PayInfo payInfoCopy = payInfo.Clone();
			payInfoCopy.oncemore = true;
			gachaButton.UpdateWidget(payInfoCopy);
		}

		public void GachaResultConfirm(ControllerRequest request)
		{
			// When opened from the list, the list and retry button are hidden, and a close
			// callback is passed in to bring them back.
			if(this.isPluralGacha)
			{
				this.gachaButton.gameObject.SetActive(false);
				this.itemsPanel.gameObject.SetActive(false);
				OnCloseStart onCloseEvent = () => { 
					CoroutineWrapper.BeginCoroutine(ComfirmDialogClose(), this);
				};
				request.Set("onCloseEvent", onCloseEvent);
			}

			request.Set("buttonPanel", this.buttonPanel);

			Global.SceneManager.LoadDialog(confirmDialog, request);
		}


		public IEnumerator ComfirmDialogClose()
		{
			// Polls each frame until the dialog object becomes inactive, then restores the list
			// and allows another icon tap.
			while(confirmDialog.gameObject.GetActive())
			{
				yield return 0;
			}
			this.itemsPanel.gameObject.SetActive(true);
			this.gachaButton.gameObject.SetActive(true);
			this.artifactIsShow = false;
		}

		public GachaTopPanelController GetGachaTopPanelController()
		{
			if (this.cachedGachaTopPanelController == null)
			{
				// The cast gives null if the current panel is another controller type; the next
				// call then tries again.
				this.cachedGachaTopPanelController = Global.SceneManager.GetCurrentPanel() as GachaTopPanelController;
			}

			return this.cachedGachaTopPanelController;
		}

		/// <summary>
		/// ロボット表示前にガチャ演出がスキップされた場合
		/// </summary>
		public void OnSkippedGachaResult()
		{
			this.GetParentController().SendMessage("OnSkippedGachaResult");
		}

		/// <summary>
		/// ステップガチャ説明ボタン押下時
		/// </summary>
		public void OnClickStepGachaDetailButton()
		{
			var gacha = this.GetGachaTopPanelController().currentGacha;
			// Opens the web view at "feature/index/" followed by the gacha id.
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, ControllerRequest.Create("url", "feature/index/" + gacha.id.ToString()), true), this);
		}

		/// <summary>
		/// もう一回押下時
		/// </summary>
		public void OnClickGachaButton(GameObject obj)
		{
			GachaTopPanelController controller = this.GetGachaTopPanelController();
			controller.OnClickGachaButton(obj);
		}

		/// <summary>
		/// もどる押下
		/// </summary>
		public void ReturnOnClick()
		{
			// In a draw of several, return first closes an open confirm dialog and stays on this
			// screen.
			if(this.isPluralGacha && this.confirmDialog.gameObject.activeSelf)
			{
				this.confirmDialog.Close();
				return;
			}

			this.returnButton.enabled = false;

			// The retry button is disabled along with return, as return's flag is now false.
			this.gachaButton.GetComponent<UIButtonAnimation>().enabled = this.returnButton.enabled;

			this.GetGachaTopPanelController().OnSkippedGachaResult();
			this.GetGachaTopPanelController().GachaTopController.ResumeGachaTop();

			// Raycasting on the top screen is turned back on only when no tutorial is running.
			if (!TutorialManager.Instance.IsTutorialRunning)
			{
				this.GetGachaTopPanelController().GachaTopController.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
			}		
		}

		private void OnClickIcon(GameObject child)
		{
			if(this.artifactIsShow == true)
			{
				return;
			}
			this.artifactIsShow = true;
			var icon = child.GetComponent<GachaResultChildView>();
			Model.Master.Artifact artifact = MasterCacher<ArtifactCacher, Model.Master.Artifact>.Instance().FindFromID(icon.content.id);

			// One rune per additional content, looked up by id and kept in the same order as the
			// slots.
			var addCount = icon.content.addContents.Length;
			Rune[] runes = new Rune[addCount];
			for(int i = 0; i < addCount; i++)
			{
				runes[i] = MasterCacher<RuneCacher, Rune>.Instance().FindFromID(icon.content.addContents[i].id);
			}

			// The gender comes from the user's own avatar.
			var request = ControllerRequest.Create(
				            "artifact", artifact,
				            "gender", Global.UserService.OwnUser.avatar.gender,
				            "runes", runes);

			this.GachaResultConfirm(request);
		}

	}
}
