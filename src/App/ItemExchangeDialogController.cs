/*
 * Turns an owned item into another item at a fixed ratio and lets the player choose how many
 * target items to make. OnLoad reads the source item view, the list's scroll view and an optional
 * close callback from the request. It works out how many target items the source quantity allows
 * and sets up the slider. The slider and the plus and minus buttons all write the target count,
 * then call SetItemTo to refresh colors and button states. ItemExchange calls the service,
 * refreshes the user, and updates the caller's scroll view in place: it removes or reduces the
 * source entry and adds to or inserts the target entry. It then shows a completion message and
 * closes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using App.Util;
using App.Model;
using App.Service;
using App.View;
using App.View.Common;
using App.View.ItemList;

namespace App {
    namespace Controller {
        namespace ItemList {
            public class ItemExchangeDialogController : BaseExpansionController {
                [SerializeField]
                private ItemListChildView itemFromView;
                [SerializeField]
                private ItemListChildView itemToView;
                [SerializeField]
                private UISprite backgroundSlider;
                [SerializeField]
                private TextView message;
                [SerializeField]
                private View.Common.Button.ButtonBase minusButton;
                [SerializeField]
                private View.Common.Button.ButtonBase plusButton;
                [SerializeField]
                private View.Common.Button.ButtonBase exchangeButton;
                [SerializeField]
                private UISlider quantitySlider;

                /// <summary>
                /// Close callback handed in by the list dialog, kept only when the request supplies
                /// one.
                /// </summary>
                private DialogController.OnCloseStart closeEvent_;

                /// <summary>
                /// Largest number of target items the source can make, by integer division: 10
                /// owned at an exchange count of 3 gives 3.
                /// </summary>
                private int canChangeQuantity;

                private ScrollView scrollView;

                private ItemListChildView view;

                private ItemService itemService = new ItemService();

                public override IEnumerator OnLoad(ControllerRequest request)
                {
                    DialogController.OnCloseStart closeEvent = request.Get<DialogController.OnCloseStart>("closeEvent");
                    if (closeEvent != null)
                    {
                        closeEvent_ = closeEvent;
                    }
                    // Cleared so that closing without an exchange runs no callback; ItemExchange
                    // restores closeEvent_ before closing.
                    this.onCloseStart = null;
                    scrollView = request.Get<ScrollView>("scrollView");
                    view = request.Get<ItemListChildView>("view");

                    Item itemFrom = view.item;
                    canChangeQuantity = itemFrom.quantity / itemFrom.Master.exchangeCnt;

                    itemFromView.UpdateWidget(itemFrom);

                    message.text = string.Format(Localization.Get("ItemExchangeError"), itemFrom.Master.exchangeCnt);
                    // A black slider background and a hidden slider mark the case where not even
                    // one exchange is affordable.
                    backgroundSlider.color = canChangeQuantity < 1 ? Color.black : Color.yellow;

                    if (canChangeQuantity < 1)
                    {
                        itemFromView.SetTextColor(TextViewSetting.FontColor.Red);
                        quantitySlider.gameObject.SetActive(false);
                    }
                    else
                    {
                        itemFromView.SetTextColor(TextViewSetting.FontColor.White);
                        quantitySlider.gameObject.SetActive(true);
                    }

                    // Prepares the target view from the source item; after this,
                    // itemToView.item.quantity serves as the chosen number of target items.
                    itemToView.UpdateWidgetType(itemFrom);
                    quantitySlider.value = 0;

                    SetItemTo();

                    yield return 0;
                }

                private void SetItemTo()
                {
                    itemToView.UpdateWidget(itemToView.item);
                    // A count of zero shows the target dimmed; any positive count shows it
                    // normally.
                    if (itemToView.item.quantity == 0)
                    {
                        itemToView.SetIconColor(Color.gray);
                        itemToView.SetTextColor(TextViewSetting.FontColor.DimGray);
                    }
                    else
                    {
                        itemToView.SetIconColor(Color.white);
                        itemToView.SetTextColor(TextViewSetting.FontColor.Yellow);
                    }

                    exchangeButton.buttonEnabledStatus = itemToView.item.quantity > 0;

                    minusButton.buttonEnabledStatus = itemToView.item.quantity > 0;
                    // Plus stays enabled only below canChangeQuantity and minus only above zero,
                    // so the buttons keep the count within 0..canChangeQuantity.
                    plusButton.buttonEnabledStatus = itemToView.item.quantity < canChangeQuantity;
                }


                public void OnValueChange()
                {
                    // The slider maps linearly onto 0..canChangeQuantity and the result is
                    // truncated: with canChangeQuantity 3 and value 0.5, 3*0.5=1.5 gives 1.
                    itemToView.item.quantity = (int)(canChangeQuantity * quantitySlider.value);
                    SetItemTo();
                }

                public void QuantityPlus()
                {
                    itemToView.item.quantity++;

                    // Keeps the slider in step with the count, so a count of 2 of 3 gives about
                    // 0.667; multiplying by 1f forces float division.
                    quantitySlider.value = itemToView.item.quantity * 1f / canChangeQuantity;
                    SetItemTo();
                }

                public void QuantityMinus()
                {
                    itemToView.item.quantity--;

                    quantitySlider.value =  itemToView.item.quantity * 1f / canChangeQuantity;
                    SetItemTo();
                }

                public void OnClickExchange()
                {
                    CoroutineWrapper.BeginCoroutine(ItemExchange(), this);
                }

                private IEnumerator ItemExchange()
                {
                    // Restores the list's callback so it is attached to this close, which follows
                    // a completed exchange.
                    this.onCloseStart = this.closeEvent_;
                    yield return CoroutineWrapper.BeginCoroutine(
                        itemService.ExchangeItem(itemFromView.item.id, itemToView.item.quantity),
                        this
                    );
                    yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);

                    // Finds the list entry for the source item by id; its index anchors where a
                    // new target entry is inserted.
                    Model.Item baseItemModel = null;
                    foreach (Model.Item model in scrollView.GetModels())
                    {
                        if (model.id == itemFromView.item.id)
                        {
                            baseItemModel = model;
                            break;
                        }
                    }

                    int baseItemModelIndex = scrollView.GetModels().IndexOf(baseItemModel);

                    // Source units used up: 2 target items at an exchange count of 3 use 6.
                    int useAmount = itemToView.item.quantity * itemFromView.item.Master.exchangeCnt;
                    // Using all of the source removes its entry; otherwise the entry is reduced
                    // and the insert index moves one past it, so a new target entry lands right
                    // after the source.
                    if (itemFromView.item.quantity == useAmount)
                    {
                        this.scrollView.Remove(itemFromView.item);
                        this.scrollView.Rotate(true);
                    }
                    else
                    {
                        itemFromView.item.quantity -= useAmount;
                        this.view.UpdateWidget(itemFromView.item);
                        baseItemModelIndex++;
                    }

                    System.Collections.IList models = scrollView.GetModels();
                    Model.Item target = null;
                    // Searches the updated model list for an entry that already holds the target
                    // item.
                    foreach (Model.Item model in models)
                    {
                        if (model.id == itemToView.item.id)
                        {
                            target = model;
                            break;
                        }
                    }
                    // When the target already exists, the made count is added to its model, and
                    // its row is redrawn only if a view is currently built for it.
                    if (target != null)
                    {
                        target.quantity += itemToView.item.quantity;

                        var targetViews = scrollView.GetViews();
                        if (targetViews.Any(view => ((Item)view.model).id == itemToView.item.id))
                        {
                            targetViews.Where(view => ((Item)view.model).id == itemToView.item.id).ToArray()[0].UpdateWidget(target);
                        }
                    }
                    else if (itemFromView.item.Master.isItemExchange)
                    {
                        // With no existing target entry, a new one is inserted only when the
                        // source master's isItemExchange flag is set.
                        this.scrollView.Insert(itemToView.item, baseItemModelIndex);
                    }

                    string exchangeName;
                    exchangeName = itemToView.GetName();

                    // The message takes names and quantities from the service's exchangeFrom and
                    // exchangeTo after ExchangeItem, not from the local views.
                    string msg = string.Format(Localization.Get("ItemExchangeComplete"),
                                               new object[]{itemService.exchangeFrom.Master.name,itemService.exchangeFrom.quantity,exchangeName,itemService.exchangeTo.quantity});
                    CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog (msg, "OK"));
                    this.Close();
                }
            }
        }
    }
}
