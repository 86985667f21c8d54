/*
 * Hosts the shop dialog with its orb, item, premium, guild and token tabs and the nested buy
 * dialogs. OnLoad starts ShowDataList without waiting for it. ShowDataList picks the starting tab
 * from the request flags, hides tabs switched off in config, fetches the item lists through
 * GetShopItemList, groups tickers by tab and starts the ticker loop. The Update*List methods
 * refetch through the ShopService instance created in GetShopItemList, so they depend on it having
 * run. When the dialog opens over the gacha top panel, that panel's GraphicRaycaster is disabled
 * on load and re-enabled on unload.
 */
using App.Model.Shop;
using App.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace App.Controller.Shop
{
	public class ShopDialogController : DialogController
	{
		public UISprite background;
		public App.View.Common.TabManager tabManager;
		public OrbTabController orbTab;
		public ItemTabController itemTab;
		public PremiumTabController premiumTab;
		public GuildTabController guildTab;
		public TokenTabController tokenTab;
		public ShopBuyDialogController buyDialog;
		public ShopPremiumBuyDialogController premiumBuyDialog;
		public AgeVerificationDialogController ageVerificationDialog;

		private ShopDialogFlag currentTabFlag;
		private int markyIndex = 0; 
		/// <summary>
		/// Holds the ticker messages for each tab and is rebuilt on every ShowDataList.
		/// StartTickerRoutine reads the entry for currentTabFlag, so that flag must be one of the
		/// five keys added there.
		/// </summary>
		private Dictionary<ShopDialogFlag, Service.ShopTicker[]> tickerDictionary = new Dictionary<ShopDialogFlag, Service.ShopTicker[]>();

		[SerializeField]
		private MarkyController markyController;

		private Service.ShopService shopService;

		GraphicRaycaster rayCaster;
		private List<GameObject> tabs = null;

		public override IEnumerator OnLoad(ControllerRequest request) {
			markyController.Initialize();
			
			// 背景スプライトを画面サイズに合わせる
			var uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			// Anchoring both sides to the UI camera stretches the background to the screen width;
			// Unload clears these targets.
			background.leftAnchor.target = uiCamera.transform;
			background.rightAnchor.target = uiCamera.transform;
			background.UpdateAnchors();

			onCloseStart = request.Get<OnCloseStart>("closeEvent");

			// リスト表示
			CoroutineWrapper.BeginCoroutine(ShowDataList(request), this);
			guildTab.UpdateGuildPoint();
			tokenTab.UpdateTokenPoint();
			
			// The gacha panel's uGUI raycaster is switched off so taps on the shop do not reach
			// that panel underneath. The reference is kept for OnUnload.
			if( Global.SceneManager.CurrentPanelIs<App.Controller.Gacha.GachaTopPanelController>() ) {
				var panel = Global.SceneManager.GetCurrentPanel() as App.Controller.Gacha.GachaTopPanelController;
				rayCaster = panel.GachaTopController.GetComponent<GraphicRaycaster>();
				rayCaster.enabled = false;
			}
			
			yield return 0;
		}
		
		public override IEnumerator OnUnload() {
			if( rayCaster != null ) {
				rayCaster.enabled = true;
				rayCaster = null;
			}

			yield return CoroutineWrapper.BeginCoroutine( base.OnUnload());
		}
		
		public void InitializeTabFlag(ShopDialogFlag flag)
		{
			this.currentTabFlag = flag;
			// Restarting at index 0 makes the ticker loop begin with the first message of the
			// newly selected tab.
			this.markyIndex = 0;
		}

		public void CloseBuyDialog()
		{
			// At most one buy dialog is closed, and the regular one takes precedence when both are
			// active.
			if( buyDialog.gameObject.activeSelf ) {
				buyDialog.Close();
			} else if(premiumBuyDialog.gameObject.activeSelf) {
				premiumBuyDialog.Close();
			}
		}
		
		private IEnumerator ShowDataList(ControllerRequest request)
		{
			var showItem = request.Get<bool>("showItem");
			var showPremium = request.Get<bool>("showPremium");
			var showGuild = request.Get<bool>("showGuild");
			var showToken = request.Get<bool>("showToken");

			// 最初に表示
			App.View.Common.Button.TabChangeButton tabItem = null;
			// The tab list is fetched once and reused on later loads.
			if(tabs == null) {
				tabs = tabManager.GetTabs();
			}
			// The first true flag wins, in the order item, premium, guild, token, which map to
			// tabs 1 to 4. With no flag set, tabItem stays null and the orb tab is loaded further
			// down.
			if(showItem) {
				tabItem = tabs[1].GetComponent<App.View.Common.Button.TabChangeButton>();
				tabManager.ResetTabsPosition(tabItem.tabIndex);
			} else if(showPremium) {
				tabItem = tabs[2].GetComponent<App.View.Common.Button.TabChangeButton>();
				tabManager.ResetTabsPosition(tabItem.tabIndex);
			} else if(showGuild) {
				tabItem = tabs[3].GetComponent<App.View.Common.Button.TabChangeButton>();
				tabManager.ResetTabsPosition(tabItem.tabIndex);
			} else if(showToken) {
				tabItem = tabs[4].GetComponent<App.View.Common.Button.TabChangeButton>();
				tabManager.ResetTabsPosition(tabItem.tabIndex);
			}
			
			if(!sdkpellarel.GetConfigOpen(sdkpellarel.ShowGuild))
			{
				tabs[3].gameObject.SetActive(false);
			}
			
			if(!sdkpellarel.GetConfigOpen(sdkpellarel.ShowPremium))
			{
				tabs[2].gameObject.SetActive(false);
			}
			
			if(!sdkpellarel.GetConfigOpen(sdkpellarel.ShowToken))
			{
				tabs[4].gameObject.SetActive(false);
			}
			
			// Product loading starts here and is awaited at the end through Purchase.isDone, so
			// the item request runs while products load.
			App.Util.Purchase.LoadProductList();

			// リストの取得
			yield return CoroutineWrapper.BeginCoroutine(GetShopItemList(), this);

			this.tickerDictionary.Clear();
			this.tickerDictionary.Add(ShopDialogFlag.item, shopService.Tickers.Where(ticker =>
			{
				return ticker.type == "item";
			}).ToArray());
			this.tickerDictionary.Add(ShopDialogFlag.orb, shopService.Tickers.Where(ticker =>
			{
				return ticker.type == "orb";
			}).ToArray());
			this.tickerDictionary.Add(ShopDialogFlag.premium, shopService.Tickers.Where(ticker =>
			{
				return ticker.type == "premium";
			}).ToArray());
			this.tickerDictionary.Add(ShopDialogFlag.guild, shopService.Tickers.Where(ticker =>
			{
				return ticker.type == "guild";
			}).ToArray());
			this.tickerDictionary.Add(ShopDialogFlag.token, shopService.Tickers.Where(ticker =>
			{
				return ticker.type == "token";
			}).ToArray());
			// The ticker loop is started, not awaited, and keeps running with this dialog as its
			// owner.
			CoroutineWrapper.BeginCoroutine(this.StartTickerRoutine(), this);

			if(tabItem != null) {
				CoroutineWrapper.BeginCoroutine(tabItem.LoadTab());
			} else {
				// オーブの表示
				orbTab.ShowOrbList();
				// This path waits for the orb tab to finish loading, while a selected tab's
				// LoadTab above is not awaited.
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTab(orbTab));
			}
			
			// Polls once per frame until the purchase product list reports done.
			while(Util.Purchase.isDone == false)
				yield return 0;
		}
		
		public override YieldInstruction Unload()
		{
			background.leftAnchor.target = null;
			background.rightAnchor.target = null;
			background.UpdateAnchors();
			// The tab positions are reset to index 0 before the dialog unloads, ready for the next
			// open.
			tabManager.ResetTabsPosition(0);

			return base.Unload();
		}

		IEnumerator GetShopItemList()
		{
			Debug.LogError("-----------------GetShopItemList-------------");
			this.shopService = new Service.ShopService();
			yield return CoroutineWrapper.BeginCoroutine(this.shopService.RequestItems(), this);

			this.orbTab.Dispatcher.Set("orblist", this.shopService.Orbs);
			this.itemTab.Dispatcher.Set("itemlist", this.shopService.Items);
			if(sdkpellarel.GetConfigOpen(sdkpellarel.ShowGuild))
			{
				this.guildTab.Dispatcher.Set("guildList", this.shopService.guildList);
			}
			
			if(sdkpellarel.GetConfigOpen(sdkpellarel.ShowPremium))
			{
				// Premium entries are passed on only while they are neither over nor closed; guild
				// and token entries are passed unfiltered.
				this.premiumTab.Dispatcher.Set("premiumList", this.shopService.premiumList.FindAll(a => {return !a.IsOver && !a.IsClosed;})); 
			}
			
			if(sdkpellarel.GetConfigOpen(sdkpellarel.ShowToken))
			{
				this.tokenTab.Dispatcher.Set("tokenList", this.shopService.tokenList);
				tokenTab.UpdatePoint(this.shopService.tokenList);
			} 
		}

		/// <summary>
		/// Refetches the full item list but updates only the premium tab, using the same filter as
		/// GetShopItemList.
		/// </summary>
		public IEnumerator UpdatePremiumList()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.shopService.RequestItems(), this);
			this.premiumTab.UpdateList(this.shopService.premiumList.FindAll(a => {return !a.IsOver && !a.IsClosed;}));
		}

		public IEnumerator UpdateGuildList()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.shopService.RequestItems(), this);
			this.guildTab.UpdateList(this.shopService.guildList);
			this.guildTab.UpdateGuildPoint();
		}

		public IEnumerator UpdateTokenList()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.shopService.RequestItems(), this);
			this.tokenTab.UpdateList(
				shopService.tokenList.FindAll(a => { return !a.IsOver && !a.IsClosed; })
			);
			// The point display is computed from the unfiltered token list, while the list view
			// gets only entries that are neither over nor closed.
			this.tokenTab.UpdatePoint(this.shopService.tokenList);
		}

		public void OnClickLawLink()
		{
			var request = ControllerRequest.Create(new object[]{ "url", "law/tokusho" });
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.WebViewDialog, request, true), this);
		}

		IEnumerator StartTickerRoutine()
		{
			while(true)
			{
				var message = string.Empty;

				// Each pass consumes one ticker and shows it only when the server time lies
				// strictly between its start and end dates. An expired ticker still uses its
				// five-second slot.
				if( this.tickerDictionary[this.currentTabFlag] != null && this.tickerDictionary[this.currentTabFlag].Length > this.markyIndex ) {

					var ticker = this.tickerDictionary[this.currentTabFlag][this.markyIndex++];
					var serverTime = App.Service.HttpClient.ServerTimeNow;
					if(ticker.end_date > serverTime && ticker.start_date < serverTime) {
						message = ticker.ticker_text;
					}
				}

				if(!string.IsNullOrEmpty(message)) {
					this.markyController.AddMarky(message);
				}
						
				// Wraps the index: with three tickers the passes use 0, 1 and 2, then start again
				// at 0. With none, the index is reset on every pass.
				if(this.tickerDictionary[this.currentTabFlag].Length <= this.markyIndex) {
					this.markyIndex = 0;
				}

				yield return new WaitForSeconds(5);
			}
		}
	}
}
