/*
 * Steps through the offerwall entries from Global.OfferwallService one at a time inside one
 * dialog, and closes when the list runs out. MoveNext does the stepping. It first reports the
 * current entry as disabled if the check mark is on, then picks the entry after currentOfferwall.
 * It shows either a premium-buy panel (evolution_5) or a background texture loaded from resources.
 * Close, buy and content taps lead back to MoveNext, and closeButton.buttonEnabled acts as a busy
 * flag that blocks overlapping actions. Open, close and click are logged per entry id.
 * BuyItemComplete re-queries the shop so a sold-out item moves on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Sy;
using Sy.Util;

using BattleServer.Shared.Logic;

using App.Model;
using App.Model.Shop;
using App.Service;
using App.Util;
using App.View.Common.Button;
using App.Controller;
using App.Controller.Quest;
using App.Controller.Shop;
using App.View.Common;
using App.View.Common.Animation;

using BattleServer.Shared.Util;

namespace App.Controller.Offerwall
{
	using Offerwall = App.Model.Offerwall;
	public class OfferwallDialogController : DialogController
	{
		[SerializeField]
		private ShopPremiumBuyDialogController premiumBuyDialog;
		[SerializeField]
		private UITexture bg;
		[SerializeField]
		private UITexture bg2;
		[SerializeField]
		private UISprite checkMark;
		[SerializeField]
		private GameObject underBar;
		[SerializeField]
		private TextView price;
		[SerializeField]
		private ButtonBase closeButton;
		[SerializeField]
		private ButtonBase labelButton;
		[SerializeField]
		private GameObject buyButton;
		[SerializeField]
		private TextView premiumSubTitle;
		[SerializeField]
		private GameObject contents;
		[SerializeField]
		private GameObject background;
		[SerializeField]
		private TextView lblPeriod;
		/// <summary>
		/// Swaps between bg and bg2 on each texture load.
		/// </summary>
		private UITexture currentBg;
		private Offerwall[] offerwallList;
		/// <summary>
		/// Null means no entry has been shown yet, so MoveNext starts at index 0.
		/// </summary>
		private Offerwall currentOfferwall = null;

		/// <summary>
		/// Seconds gathered toward the next automatic close in smoke test mode.
		/// </summary>
		private float timeToNext = 0f;

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			background.SetActive(true);
			currentOfferwall = null;
			contents.SetActive(false);
			underBar.SetActive(false);
			offerwallList = Global.OfferwallService.offerwallList;
			Indicator.Hide();

			// Started without waiting, so OnLoad returns while the first entry loads.
			CoroutineWrapper.BeginCoroutine(MoveNext(), this);

			yield return 0;
		}

		public override IEnumerator OnUnload()
		{
			// Releases the offerwall resource slot that ShowTexture fills.
			SySingleton<SyResourcesSlot>.Instance.Offerwall.Destroy();
			yield return 0;
		}

		void Update()
		{
			if (Sy.SyPlayerPrefs.GetBool("IsSmokeTest", false))
			{
				timeToNext += Time.deltaTime;

				// Auto-closes once the elapsed time exceeds four times the configured
				// autoPlaySpeed result; a value of 0.5 gives a close about every 2 seconds.
				if (timeToNext >  SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.autoPlaySpeed.result * 4)
				{
					CoroutineWrapper.BeginCoroutine(OnClickCloseButton(), this);
					timeToNext = 0f;
				}
			}
		}

		public IEnumerator BuyItemComplete(ShopPremiumItem item)
		{
			var shopService = new ShopService();
			yield return CoroutineWrapper.BeginCoroutine(shopService.RequestItems(), this);

			// Keeps showing the entry only if the item is still listed, has remaining stock, and
			// is neither over nor closed; otherwise it advances.
			bool canBuy = shopService.premiumList.Exists(a => a.id == item.id && a.remain_count > 0 && !a.IsOver && !a.IsClosed);
			if (!canBuy) CoroutineWrapper.BeginCoroutine(MoveNext(), this);
		}

		public IEnumerator OnClickBuyButton()
		{
			if (!closeButton.buttonEnabled) yield break;
			closeButton.buttonEnabled = false;
			ShopPremiumItem item = Array.Find (Global.OfferwallService.premiumList, a => a.id == currentOfferwall.premium_shop_id);
			// Passed as "process" to the confirm dialog, which calls it after the OK on a result
			// dialog.
			Action process = () =>
			{
				CoroutineWrapper.BeginCoroutine(BuyItemComplete(item), this);
			};
			ControllerRequest request = ControllerRequest.Create("item", item, "process", process);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OfferwallBuyConfirmDialog, request));

			// Holds the busy flag until the confirm dialog is gone, so the close button cannot
			// advance during a purchase.
			while(Global.SceneManager.DialogIsActive(SceneManager.Prefabs.OfferwallBuyConfirmDialog))
			{
				yield return 0;
			}
			closeButton.buttonEnabled = true;
		}

		public IEnumerator OnClickCloseButton()
		{
			if (!closeButton.buttonEnabled) yield break;
			closeButton.buttonEnabled = false;

			// Logs first, so the log records the check mark state before CompleteShow and MoveNext
			// act on it.
			AddCloseActionLog();
			yield return CoroutineWrapper.BeginCoroutine(CompleteShow(), this);

			yield return CoroutineWrapper.BeginCoroutine(MoveNext(), this);
			closeButton.buttonEnabled = true;
		}

		public void ToShowSnsCamera()
		{
			contents.SetActive(false);
			var currentPanel = Global.SceneManager.GetCurrentPanel () as QuestTopPanelController;
			// Contents are hidden for the screenshot and restored by the callback when it
			// finishes.
			CoroutineWrapper.BeginCoroutine(currentPanel.headerSideMenu.snsCamera.Screenshot (() => contents.SetActive(true)), this);
		}

		public void OnClickContent()
		{
			if (!closeButton.buttonEnabled) return;
			CoroutineWrapper.BeginCoroutine(ContentShow(), this);
		}

		public IEnumerator ContentShow()
		{
			if (!closeButton.buttonEnabled) yield break;

			AddClickActionLog();

			if (currentOfferwall.type == Offerwall.OfferwallType.sns)
			{
				ToShowSnsCamera();
				yield break;
			}
			// Shop entries are bought through the buy button, so tapping the content does nothing.
			if (currentOfferwall.is_shop) yield break;

			string strUrl = currentOfferwall.url;
			if (string.IsNullOrEmpty(strUrl))
			{
				// An entry without a URL is treated like a close tap.
				CoroutineWrapper.BeginCoroutine(OnClickCloseButton(), this);
				yield break;
			}
			Uri uri = new Uri (strUrl);

			// Custom scheme: WebviewWrapper handles the host with the parsed query, and host
			// "dialog" also waits here for the named prefab to close.
			if(uri.Scheme == "sollevik")
			{
				var queryDic = WebviewWrapper.ParseQueryString (uri.Query);
				WebviewWrapper.CustomSchemeAdapt (uri.Host, queryDic);

				if (uri.Host == "dialog")
				{
					bool hideParentDialog = true;
					// Only the exact value "False" keeps the offerwall content visible behind the
					// dialog.
					if (queryDic.ContainsKey ("hideParentDialog") && queryDic["hideParentDialog"] == "False")
					{
						hideParentDialog = false;
					}

					if (hideParentDialog)
					{
						contents.SetActive(false);
					}

					// The "prefab" query value must name a SceneManager.Prefabs member, or
					// Enum.Parse throws.
					var prefab = (SceneManager.Prefabs)System.Enum.Parse (typeof(SceneManager.Prefabs), queryDic["prefab"]);
					while (Global.SceneManager.DialogIsActive(prefab))
					{
						yield return 0;
					}
					contents.SetActive(true);
				}
			}
			else if (strUrl.Substring (0, 4) == "http")
			{
				Application.OpenURL(strUrl);
			}
			else
			{
				// An open web view plays its unload animation before a new one is shown.
				var webview = Global.SceneManager.FindDialog (SceneManager.Prefabs.WebViewDialog);
				if(webview != null)
				{
					yield return CoroutineWrapper.BeginCoroutine(webview.UnloadAnimationRoutine());
				}
				ControllerRequest request = ControllerRequest.Create ("url", strUrl);
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog (SceneManager.Prefabs.WebViewDialog, request));
			}
		}

		private void ClosePrev()
		{
			// Hides the previous background and the premium panel before the next entry appears.
			if (currentBg != null && currentBg.enabled) currentBg.enabled = false;
			if (premiumBuyDialog.gameObject.activeSelf) premiumBuyDialog.gameObject.SetActive(false);
		}

		private IEnumerator MoveNext()
		{
			yield return CoroutineWrapper.BeginCoroutine(CompleteShow(), this);
			int index = 0;
			if (currentOfferwall != null)
			{
				// For example, with five entries and the current one at index 2, this gives 3;
				// from index 4 it gives 5, which closes the dialog. If the id is not found, -1 + 1
				// restarts at 0.
				index = Array.FindIndex(offerwallList, a => a.id == currentOfferwall.id) + 1;
			}
			if (offerwallList.Length <= index)
			{
				background.SetActive(false);
				Close();
				yield break;
			}

			Indicator.Show(Indicator.Type.Transition, string.Empty, true, null, null);

			// The check mark is reset for each entry, so one entry's choice to hide does not carry
			// over.
			checkMark.gameObject.SetActive(false);
			currentOfferwall = offerwallList[index];
			if (currentOfferwall.type == Offerwall.OfferwallType.evolution_5)
			{
				yield return CoroutineWrapper.BeginCoroutine(ShowPremium(), this);
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(ShowTexture(), this);
			}
			Indicator.Hide();
		}

		private IEnumerator ShowPremium()
		{
			AddOpenActionLog();
			// カードのみ出す
			contents.SetActive(true);
			underBar.SetActive(false);
			if (currentBg != null) currentBg.enabled = false;

			ShopPremiumItem item = Array.Find (Global.OfferwallService.premiumList, a => a.id == currentOfferwall.premium_shop_id);

			Action closeFun = null;
			// Handed to the premium panel as "closeFun", so the stock check and a possible advance
			// happen after it is used.
			closeFun = () =>
			{
				CoroutineWrapper.BeginCoroutine(BuyItemComplete(item), this);
			};

			ControllerRequest request = ControllerRequest.Create("item", item, "closeFun", closeFun);
			premiumBuyDialog.gameObject.SetActive(true);

			// Format arguments are the previous term's month and day, the next term's month and
			// day, and the buy limit.
			premiumSubTitle.text = string.Format(Localization.Get("OfferwallBuyConfirmSubTitle"), item.prev_term.Month, item.prev_term.Day, item.next_term.Month, item.next_term.Day, item.buy_limit_quantity);
			yield return CoroutineWrapper.BeginCoroutine(premiumBuyDialog.OnLoad(request), this);
		}

		private IEnumerator ShowTexture()
		{
			string backgroundId = currentOfferwall.resource_id;
			// The texture asset is "<resource_id>_cp" inside the resource at
			// Offerwall/<resource_id>.
			string textureName = backgroundId + "_cp";
			string path = BattleServer.Shared.Util.Util.PathCombine("Offerwall", backgroundId);

			AddOpenActionLog();
			// Destroys before requesting, so the slot holds only the current entry's resource.
			SySingleton<SyResourcesSlot>.Instance.Offerwall.Destroy();
			SySingleton<SyResourcesSlot>.Instance.Offerwall.Request(path);

			bool success = true;
			labelButton.gameObject.SetActive(false);
			buyButton.SetActive (false);
			yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false,
				(SyResources.Handle handle) =>
				{
					// Uses Unity's destroyed-object equality to skip the callback if the dialog
					// went away during the load.
					if (this.gameObject == null)
					{
						return;
					}

					var tex = handle.GetObject<Texture2D> (textureName);

					// A missing texture is recorded here, and after the load finishes the entry is
					// skipped.
					success = (tex != null);
					if (!success)
					{
						return;
					}

					// 表示
					contents.SetActive(true);

					ClosePrev();
					// Swaps buffers; on the first load currentBg is null, so bg2 is used.
					currentBg = currentBg == bg2 ? bg : bg2;
					currentBg.enabled = true;
					currentBg.mainTexture = tex;

					if (currentOfferwall.is_shop)
					{
						buyButton.SetActive (true);
						
						var item = Array.Find (Global.OfferwallService.premiumList, a => a.id == currentOfferwall.premium_shop_id);
						price.text = item.price.ToString ();
						foreach (Transform child in price.transform)
						{
							// Shows only the price child whose name matches the item's payment
							// type.
							child.gameObject.SetActive(child.name == item.paymentType.ToString ());
						}

					}
					else
					{
						if (!string.IsNullOrEmpty(currentOfferwall.label))
						{
							labelButton.gameObject.SetActive(true);
							labelButton.Text = currentOfferwall.label;
						}
					}

				}), this);

			if (!success)
			{
				// A failed load moves straight on to the next entry; if every entry fails, this
				// continues to the end and closes.
				yield return CoroutineWrapper.BeginCoroutine(MoveNext(), this);
				yield break;
			}

			underBar.SetActive(true);

			if (string.IsNullOrEmpty(currentOfferwall.period))
			{
				lblPeriod.gameObject.SetActive(false);
			}
			else
			{
				lblPeriod.text = currentOfferwall.period;
				lblPeriod.gameObject.SetActive(true);
			}
		}

		private IEnumerator CompleteShow()
		{
			// Asks the server to disable the entry only when the user ticked the check mark.
			if (!checkMark.gameObject.activeSelf) yield break;
			yield return CoroutineWrapper.BeginCoroutine(Global.OfferwallService.RequestOfferwallDisable(currentOfferwall.id), this);
		}

		public void OnClickCheckMark()
		{
			checkMark.gameObject.SetActive(!checkMark.gameObject.activeSelf);
		}

		private void AddOpenActionLog()
		{
			Dictionary<string, string> tags = new Dictionary<string, string>
			{
				{ "id", currentOfferwall.id.ToString() }
			};
			ActLog.AddEvent("offer_wall::open", tags);
		}

		private void AddCloseActionLog()
		{
			// hidden_flag records whether the check mark was on at the moment of the close or
			// click.
			Dictionary<string, string> tags = new Dictionary<string, string>
			{
				{ "id", currentOfferwall.id.ToString() },
				{ "hidden_flag", checkMark.gameObject.activeSelf.ToString()}
			};
			ActLog.AddEvent("offer_wall::close", tags);
		}

		private void AddClickActionLog()
		{
			Dictionary<string, string> tags = new Dictionary<string, string>
			{
				{ "id", currentOfferwall.id.ToString() },
				{ "hidden_flag", checkMark.gameObject.activeSelf.ToString()}
			};
			ActLog.AddEvent("offer_wall::click", tags);
		}
	}
}
