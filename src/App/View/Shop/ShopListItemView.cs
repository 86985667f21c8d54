/*
 * Renders one regular shop item row and opens the shop's buy dialog for it. UpdateWidget sets the
 * name and limit text and greys out unbuyable items. It fills the icon, the open and close texts,
 * and the quantity line through SetOrbText. It then hides each currency icon it finds before
 * choosing the price text.
 */
using App.Controller;
using App.Controller.Shop;
using App.Model;
using App.Model.Shop;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using UnityEngine;

namespace App.View.Shop
{
  public class ShopListItemView : ListViewBase
  {
    public TextView name;
    public TextView limit;
    public UISprite disable;
    public UISprite icon;
    public UISprite iconBack;
    public TextView open;
    public TextView close;
    public TextView quantity;
    public TextView addition;
    public TextView price;
    private ShopItem item;

    public override void UpdateView()
    {
    }

    public override void UpdateWidget(ModelBase model)
    {
      this.item = model as ShopItem;
      this.name.text = this.item.name;
      this.limit.text = this.item.GetLimitText();
      // Unbuyable items get the disable overlay and lose the press animation.
      if (!this.item.CanBuy())
      {
        this.gameObject.GetComponent<UIButtonAnimation>().enabled = false;
        this.disable.gameObject.SetActive(true);
      }
      else
      {
        this.gameObject.GetComponent<UIButtonAnimation>().enabled = true;
        this.disable.gameObject.SetActive(false);
      }
      this.item.SetIcon(this.icon);
      this.iconBack.color = this.item.GetBackColor();
      this.open.text = this.item.OpenText;
      if (!string.IsNullOrEmpty(this.item.CloseText))
      {
        this.close.gameObject.SetActive(true);
        this.close.text = this.item.CloseText;
      }
      this.addition.gameObject.SetActive(false);
      // The gada type shows no quantity line.
      if (this.item.type == ShopItem.ShopItemType.gada)
      {
        this.quantity.gameObject.SetActive(false);
      }
      else
      {
        this.quantity.gameObject.SetActive(true);
        this.SetOrbText();
      }
      // Each currency icon is hidden first, so a reused row does not keep the previous item's
      // icon.
      foreach (object obj in System.Enum.GetValues(typeof (ShopItem.PaymentType)))
      {
        Transform transform = this.price.transform.Find(obj.ToString());
        if ((Object) transform != (Object) null)
          transform.gameObject.SetActive(false);
      }
      if (this.item.IsClosed)
      {
        this.price.text = Localization.Get("ShopDialogAlreadyClosed");
      }
      else
      {
        // Limited items return here with the currency icons still hidden; only an open, unlimited
        // item shows a price and its icon.
        if (this.item.IsLimited)
        {
          this.price.text = Localization.Get("ShopDialogAlreadyLimit");
          return;
        }
        this.price.text = this.item.price.ToString();
        this.price.transform.Find(this.item.paymentType.ToString()).gameObject.SetActive(true);
      }
    }

    private void SetOrbText()
    {
      // Without an addition, the plain quantity text sits at the local origin.
      if (this.item.addition == 0)
      {
        this.quantity.text = this.item.GetQuantityText(false);
        this.quantity.transform.localPosition = Vector3.zero;
      }
      else
      {
        this.addition.gameObject.SetActive(true);
        // With an addition, the total is shown, e.g. quantity 100 and addition 20 give "120" plus
        // the unit text. The addition label receives 100 and 20.
        this.quantity.text = string.Concat((object) (this.item.quantity + this.item.addition), this.item.UnitText);
        this.addition.text = string.Format(Localization.Get("ShopOrbAdditionLabel"), (object) this.item.quantity, (object) this.item.addition);
        // The total is moved up to sit right above the addition label, at that label's y plus its
        // height.
        this.quantity.transform.localPosition = new Vector3(0.0f, this.addition.transform.localPosition.y + (float) this.addition.height, 0.0f);
      }
    }

    public void OnClickItem()
    {
      if (Global.SceneManager.dialogLoading)
        return;
      ShopDialogController shopDialogController = this.GetController<TabController>().GetParentController() as ShopDialogController;
      // The first tab's button is passed on together with the item.
      TabChangeButton component = shopDialogController.tabManager.GetTabs()[0].GetComponent<TabChangeButton>();
      ControllerRequest request = ControllerRequest.Create((object) "item", (object) this.item, (object) "tab", (object) component);
      Global.SceneManager.LoadDialog(shopDialogController.buyDialog, request, true);
    }
  }
}
