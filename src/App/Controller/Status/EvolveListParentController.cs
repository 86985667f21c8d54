/*
 * Parent of the tabs for the equipment evolve list, runes, items and stain items, with a sell mode
 * that shows a sell button and hides the item tabs. OnLoad configures the mode, creates a sort and
 * filter dialog and opens the evolve tab. Each tab controller reports its count and limit through
 * SetExpansionNum. That call picks the sort refresh callback and filter target by the controller's
 * name, and stores the count and limit. OnClickExpansion maps the current tab to an expansion cost
 * type and a PrivacyData field name. After expansion it reads the new limit by reflection and
 * reports how much it grew.
 */
namespace App.Controller.Status
{
	using UnityEngine;
	using System.Collections;
	using App.Util;
	using App.View.Common;
	using App.View.Common.Button;
	using App.Model.Master;
	using App.Model.Users;
	using App.Controller.ItemList;
	using System.Collections.Generic;
	using System;
	
	/// <summary>
	/// 装備進化リストParent。
	/// </summary>
	public class EvolveListParentController : BaseExpansionController
	{
		// Unity Editor上で設定
		[SerializeField]
		private TabManager tabManager;
		[SerializeField]
		private TabChangeButton evolveListTab;
		[SerializeField]
		private TabChangeButton itemListTab;
		[SerializeField]
		private TabChangeButton colorListTab;
		[SerializeField]
		private EquipmentEvolveListController evolveListController;
		[SerializeField]
		private RuneListController runeListController;
		[SerializeField]
		private ItemListDialogController itemListController;
		[SerializeField]
		private ItemListDialogController stainItemListController;
		[SerializeField]
		private TextView expansionNum = null;
		[SerializeField]
		private ButtonBase settingButton;
		[SerializeField]
		private TextView emptyLabel;
		[SerializeField]
		public TextView price;
		[SerializeField]
		public UIButtonAnimation sellButton;
		
		/// <summary>
		/// A new instance is created from the prefab on every OnLoad.
		/// </summary>
		[HideInInspector]
		public SortFilterDialogController sortFilter;//並び替え絞り込みダイアログ
		
		/// <value><c>true</c> if is sell; otherwise, <c>false</c>.</value>
		[HideInInspector]
		public bool isSell;
		
		/// <summary>
		/// Last count and limit reported by SetExpansionNum; OnClickExpansion reuses them and
		/// measures the growth against max.
		/// </summary>
		private int quantity;
		private int max;
		
		/// <value>OnClose</value>
		private DialogController.OnCloseStart onSort;
			
		/// <value>装備ダイアログコントローラ</value>
		private EquipmentDialogController equipmentDialogController;
		
		private static Dictionary<string, int> cxx;
		private static Dictionary<string, int> cxy;
		
		/// <summary>ダイアログロード前処理</summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			equipmentDialogController = request.Get<EquipmentDialogController>("equipmentDialogController");
			// True only when "IsEvolve" is false and no equipment dialog was passed in.
			bool isNotEvolve = !request.Get<bool>("IsEvolve") && equipmentDialogController == null;
			isSell = request.Get<bool>("SellDialog");
			onSort = null;

			this.sellButton.enabled = true;
			
			// A height of 0 outside sell mode keeps the hidden button from taking layout space.
			this.sellButton.GetComponent<UIWidget>().height = isSell ? 98 : 0;
			this.sellButton.gameObject.SetActive(isSell);
			this.itemListTab.gameObject.SetActive(!isSell);
			this.colorListTab.gameObject.SetActive(!isSell);
			
			this.tabManager.ResetTabButtons();
			
			GameObject sort_filter_object = Global.SceneManager.InstantiatePrefab(SceneManager.Prefabs.SortFilterDialog);
			sortFilter = sort_filter_object.GetComponent<SortFilterDialogController>();
			// In sell mode, or outside evolve, the tab is opened without its click sound;
			// otherwise OnLoad waits for the tab to load.
			if (this.isSell || isNotEvolve) {
				evolveListTab.OnClickWithoutSE(request);
			} else {
				yield return CoroutineWrapper.BeginCoroutine(this.evolveListTab.LoadTab(request), this);
			}
		}
		
		public void SetExpansionNum(ControllerBase controller, int quantity, int max)
		{			
			this.quantity = quantity;
			this.max = max;
			// The sell price label goes back to "0" whenever a tab reports.
			price.text = "0";
			
			// 所持アイテム＆設定ボタン表示
			this.settingButton.gameObject.SetActive(true);
			this.expansionNum.transform.parent.gameObject.SetActive(true);
			
			// Chosen by the controller's GameObject name. A name not listed here, and the stain
			// and material tabs, leave onSort as set by the previous call.
			switch (controller.name) {
			case "EquipmentEvolveList":
				
				this.onSort = () => {	
					this.evolveListController.InitListView(false);
				};
				
				// 装備ダイアログが存在する場合
				if (equipmentDialogController != null) {
					// Chained so that sorting also refreshes the equipment dialog's items.
					this.onSort += equipmentDialogController.UpdateArtifacts;
				}
				this.sortFilter.target = "Equipment";
				
				break;
				
			case "RuneList":
				
				this.onSort = () => {
					this.runeListController.InitListView();
				};
				this.sortFilter.target = "Rune";
				
				break;
				
			case "ItemListDialog":
			
				this.onSort = () => {
					CoroutineWrapper.BeginCoroutine(this.itemListController.SetData());
				};
				this.sortFilter.target = "Item";
				
				break;
				
			case "StainItemList":
			case "MaterialItemList":
			
				// These tabs show neither the sort button nor the count.
				this.settingButton.gameObject.SetActive(false);
				this.expansionNum.transform.parent.gameObject.SetActive(false);
				this.sortFilter.target = "Item";
				break;
			}
			
			// E.g. 45 owned of 100 shows "45/100".
			this.expansionNum.text = quantity + "/" + max;
		}
		
		/// <summary>拡張ボタンが押されたら呼ばれる</summary>
		public void OnClickExpansion()
		{
			Type type = typeof(PrivacyData);
			ExpansionCostType expType = ExpansionCostType.artifact;
			string controllerName = Global.SceneManager.GetCurrentTab(this).name;
			// For any other tab expType stays artifact and maxNumField stays empty.
			string maxNumField = string.Empty;
			
			switch (controllerName) {
			case "EquipmentEvolveList":
				expType = ExpansionCostType.artifact;
				maxNumField = "max_af_num";
				break;
			case "RuneList":
				expType = ExpansionCostType.rune;
				maxNumField = "max_rune_num";
				break;
			case "ItemListDialog":
				expType = ExpansionCostType.item;
				maxNumField = "max_item_num";
				break;
			}
			
			// Passed to OpenExpansion as its close callback. It reads the new limit from the
			// PrivacyData field named above; a limit raised from 100 to 110 reports 10. It then
			// redraws the count with the old quantity and the new limit.
			DialogController.OnCloseStart openReset = () => {
				// 拡張最大値を取得
				int max = (int)type.InvokeMember(maxNumField, System.Reflection.BindingFlags.GetField, null, 
					Global.UserService.OwnUser.privacyData, null);
				string mes = string.Format(Localization.Get("ExpansionMaxUpMessage"), max - this.max);
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(mes, "OK"), this);
				
				// 拡張メッセージ初期化
				this.SetExpansionNum(Global.SceneManager.GetCurrentTab(this), this.quantity, max);
			};
			
			this.OpenExpansion(expType, this.quantity, this.max, openReset);
		}

		/// <summary>「並び替え」ボタンのクリックイベント</summary>
		public void OnClickSettingButton()
		{
			// onSort is passed as the sort dialog's "OnClose" value so that closing it can refresh
			// the current tab.
			ControllerRequest request = ControllerRequest.Create("OnClose", onSort);
			Global.SceneManager.LoadDialog(sortFilter, request, true);
		}

		public void OnClickSellButton()
		{
			TabController controller = Global.SceneManager.GetCurrentTab(this);
			// Forwards the click to the current tab; a tab without that method is skipped without
			// error.
			controller.SendMessage("OnClickSellButton", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
