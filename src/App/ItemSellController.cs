/*
 * Dialog for selling part or all of one item stack. OnLoad takes the tapped view, the list's
 * scroll view and a close callback from the request. It starts with one unit selected and
 * publishes the item and its sell price through the Dispatcher. The slider and the plus and minus
 * buttons change selectQuantity, and SetSellData redraws the label, the button states and the
 * total lupi. An item flagged important first goes through a confirm dialog that calls Sell. Sell
 * disables the close button, calls the service, updates the list entry, refreshes the user on the
 * current panel, and closes with the callback attached.
 */
using System.Collections;
using UnityEngine;
using App.Util;
using App.Model;
using App.Service;

namespace App {
	namespace Controller {
		namespace ItemList {
			public class ItemSellController : DialogController {

                [SerializeField]
                View.SellNumberSelectView numberSelect;

                [SerializeField]
                UISprite itemIcon;

                [SerializeField]
                UISprite backgroundSlider;

                [SerializeField]
                UISlider quantitySlider;

                [SerializeField]
                View.Common.TextView quantityLabel;

                [SerializeField]
                View.Common.Button.ButtonBase minusButton;

                [SerializeField]
                View.Common.Button.ButtonBase plusButton;

                [SerializeField]
                View.Common.Button.ButtonBase sellButton;

                Model.Item item;

                App.Model.Master.Item itemMaster;

                private OnCloseStart closeEvent_;

                View.Common.ScrollView scrollView;

                int selectQuantity;

                View.ItemList.ItemListChildView view;

                public override IEnumerator OnLoad(ControllerRequest request){
                    OnCloseStart closeEvent = request.Get<OnCloseStart>("closeEvent");
                    scrollView = request.Get<View.Common.ScrollView>("scrollView");
                    view = request.Get<View.ItemList.ItemListChildView>("view");
                    item = view.item;

                    // Slider position for one unit is 1/quantity, so 4 owned gives 0.25.
                    quantitySlider.value = 1f / item.quantity;
                    selectQuantity = 1;

                    if(closeEvent != null){
                        closeEvent_ = closeEvent;
                    }
                    // Left empty until a sale, so cancelling does not run the list's callback.
                    onCloseStart = null;
                
                    Dispatcher.Set("item", item);

                    SetSellData();
                                
                    itemIcon.atlas = item.Master.GetAtlas();
                    itemIcon.spriteName = item.Master.GetResourceFileName();

                    numberSelect.SetData(item.Master.lupi_sell, item.quantity);

                    yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
                    }

                public void OnValueChange(){
                    // Rounded to the nearest unit rather than truncated: 4 owned at value 0.6
                    // gives 2.4, which rounds to 2.
                    selectQuantity = Mathf.RoundToInt(item.quantity * quantitySlider.value);
                    SetSellData();
                }

                public void QuantityPlus(){
                    selectQuantity ++;
                    quantitySlider.value = selectQuantity * 1f / item.quantity;
                    SetSellData();
                }

                public void QuantityMinus(){
                    selectQuantity --;
                    quantitySlider.value = selectQuantity * 1f/ item.quantity;
                    SetSellData();
                }

                private void SetSellData(){

                    // NGUI color markup: the selected count in yellow, followed by a slash and the
                    // total owned.
                    quantityLabel.text = string.Format("[FFFF00]{0}[-]/{1}", selectQuantity, item.quantity);

                    sellButton.buttonEnabledStatus = selectQuantity > 0;
                    minusButton.buttonEnabledStatus = selectQuantity > 0;

                    // Plus is disabled at the full stack and minus and sell at zero, which keeps
                    // selectQuantity within 0..quantity.
                    plusButton.buttonEnabledStatus = selectQuantity < item.quantity;

                    // Total price is the count times the master's lupi_sell, so 3 at 100 gives
                    // 300.
                    Dispatcher.Set("lupi", selectQuantity * item.Master.lupi_sell);

                    Dispatcher.Notify();

                }

				public void OnClickSell(){

					if (item.Master.IsImportant) {

						CoroutineWrapper.BeginCoroutine(
							SySingleton<ConfirmDialogManager>.Instance.ShowDialog("EquipSellConfirmTitle", "ItemSellImportantConfirmText", "ok", "Cancel", Sell
							));
					} else {
						CoroutineWrapper.BeginCoroutine(Sell());
					}
				}

                private IEnumerator Sell(){
                    
                    // The close button's enabled state also works as a guard, so a second tap
                    // cannot start another sale while one is running.
                    if(!closeDialogButton.buttonEnabled){
                        yield break;
                    }
                    
                    closeDialogButton.buttonEnabled = false;

                    ItemService service = new ItemService();
                    yield return CoroutineWrapper.BeginCoroutine(service.SellItem(item.id, selectQuantity));

                    // Selling the whole stack removes the entry from the list; otherwise the
                    // remaining count is written back and the row redrawn.
                    if(selectQuantity == item.quantity){
                        scrollView.Remove(item);
                        scrollView.Rotate(true);
                    }else{
                        item.quantity = item.quantity - selectQuantity;
                        view.UpdateWidget(item);
                    }

                    yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));

                    // Pushes the refreshed user to the current panel's dispatcher so its bindings
                    // get the updated user.
                    Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
                    yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync());

                    // The caller's callback is attached only here, after a completed sale.
                    this.onCloseStart = closeEvent_;
                    Close();
                }
			}
		}
	}
}
