/*
 * Tab that lists the player's items in a scroll view and opens sell and exchange dialogs for a
 * tapped entry. OnLoad looks up the parent evolve-list controller and runs SetData. SetData
 * fetches the item list, reports the total owned count to the parent, then fills the scroll view
 * with a set chosen by the serialized flags. Both dialogs get the tapped child view, this scroll
 * view and DialogCloseEvent, so they can edit the list directly. When they close, this tab
 * recounts the items and updates the empty label.
 */
using System;
using System.Collections;
using UnityEngine;
using App.Service;
using App.Util;
using System.Linq;
using App.View;
using App.View.Common;

namespace App {
	namespace Controller {
		namespace ItemList {
			public class ItemListDialogController : TabController {

                [SerializeField]
                ScrollView scrollView;

                [SerializeField]
                TextView emptyLabel;

                ItemService itemService = new ItemService();

                [SerializeField]
                private bool isStainItem;
                [SerializeField]
                private bool isMaterialItem;

                int itemsNum;
                int viewsNum;

                Status.EvolveListParentController parent;

                public override IEnumerator OnLoad(ControllerRequest request) {
                    emptyLabel.text = String.Format(Localization.Get("NotExistMessage"), Localization.Get("ExpansionType_item"));
                    emptyLabel.gameObject.SetActive(false);
                    // SetData's default filter and UpdateItemCount both go through this parent.
                    parent = GetParentController() as Status.EvolveListParentController;
                    yield return CoroutineWrapper.BeginCoroutine(SetData(), this);
                }

                public void OnClickSell(GameObject obj){
                    View.ItemList.ItemListChildView view = obj.GetComponentInParent<View.ItemList.ItemListChildView>();
                    DialogController.OnCloseStart closeEvent = new DialogController.OnCloseStart(DialogCloseEvent);
                    
                    ControllerRequest request = ControllerRequest.Create(
                        "view",
                        view,
                        "closeEvent",
                        closeEvent,
                        "scrollView",
                        scrollView
                        );                    
                    
                    CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ItemSellDialog, request));

                }

                public IEnumerator SetData(){

                    yield return CoroutineWrapper.BeginCoroutine(itemService.RequestItemList(), this); 

                    // Only items with itemboxFlag 1 count toward the box total; this array is used
                    // for counting and then replaced by the display filter.
                    Model.Item[] items = Array.FindAll(itemService.items, a => a.Master.itemboxFlag == 1);

                    yield return CoroutineWrapper.BeginCoroutine(UpdateItemCount(items));


                    // Display set: colorant items for a stain tab, evolve items for a material
                    // tab, otherwise the parent's sort and filter.
                    if(isStainItem){
                        items = Array.FindAll(itemService.items, a => a.Master.type == Model.Master.Item.Type.colorant);
                    }else if(isMaterialItem){
                        items = Array.FindAll(itemService.items, a => a.Master.type == Model.Master.Item.Type.evolve);
                    }else{
                        items = parent.sortFilter.SortFilterItem(itemService).ToArray();                        
                    }

                    viewsNum = items.Length;
                    
                    scrollView.UpdateView(items, false, 0);
                    scrollView.GetComponentInParent<UIScrollView>().ResetPosition();
                    emptyLabel.gameObject.SetActive(viewsNum == 0);
                }
                
                private IEnumerator UpdateItemCount(Model.Item[] items = null){

                    itemsNum = 0;

                    // When called with no items, as from DialogCloseEvent, it fetches the list
                    // again so the count reflects the sale or exchange just made.
                    if(items == null){

                        yield return CoroutineWrapper.BeginCoroutine(itemService.RequestItemList(), this);

                        items = Array.FindAll(itemService.items, a => a.Master.itemboxFlag == 1);
                    }

                    foreach(Model.Item item in items){
                        // Sums quantities, not entries: two stacks of 5 and 3 give 8.
                        itemsNum += item.quantity;
                    }

                    // Passes the count together with the user's max_item_num to the parent.
                    parent.SetExpansionNum(this, itemsNum, Global.UserService.OwnUser.privacyData.max_item_num);
                }

                //ダイアログが閉じられた時に呼ばれる
                public void DialogCloseEvent(){
                    // Started without waiting, so the count updates later, while the empty label
                    // is set now from the views the dialog left in the scroll view.
                    CoroutineWrapper.BeginCoroutine(UpdateItemCount());
                    viewsNum = scrollView.GetViews().Length;
                    emptyLabel.gameObject.SetActive(viewsNum == 0);
                }

                public void OnClickExChange(GameObject obj){
                    
                    View.ItemList.ItemListChildView view = obj.GetComponentInParent<View.ItemList.ItemListChildView>();
                    DialogController.OnCloseStart closeEvent = new DialogController.OnCloseStart(DialogCloseEvent);
                    
                    ControllerRequest request = ControllerRequest.Create(
                        "view",
                        view,
                        "closeEvent",
                        closeEvent,
                        "scrollView",
                        scrollView
                        );

                    // Same request shape as OnClickSell, so the exchange dialog can edit this
                    // scroll view and call DialogCloseEvent on close.
                    CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ItemExchangeDialog, request));
                }
			}
		}
	}
}
