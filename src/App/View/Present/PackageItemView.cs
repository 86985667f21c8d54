/*
 * Fills one package-content row from a BonusContent model. The base list view is updated first,
 * and the model is handed to an embedded BonusContentView with its own quantity hidden. This row
 * then picks its label texts by a fixed priority: explicit name, then lupi, then a quantity format
 * chosen by type.
 */
using App.Model;
using App.View.Common;
using UnityEngine;

namespace App.View.Present
{
  public class PackageItemView : ListViewBase
  {
    [SerializeField]
    private BonusContentView bonusContentView;
    [SerializeField]
    private TextView txtQuantity;
    [SerializeField]
    private TextView name;
    [SerializeField]
    private UISprite background;

    public override void UpdateWidget(ModelBase model)
    {
      base.UpdateWidget(model);
      BonusContent bonusContent = model as BonusContent;
      this.bonusContentView.content = bonusContent;
      this.bonusContentView.QuantityHide();
      // The background sprite is shown for every content type except artifact.
      this.background.gameObject.SetActive(bonusContent.type != BonusContentType.artifact);
      if (!string.IsNullOrEmpty(bonusContent.name))
      {
        this.name.overflowMethod = UILabel.Overflow.ResizeFreely;
        this.name.text = bonusContent.name;
        this.txtQuantity.text = string.Empty;
      }
      else if (bonusContent.type == BonusContentType.lupi)
      {
        // The quantity is followed by the localized unit, e.g. 500 gives "500" and then the
        // localized Lupi text; the quantity label stays empty.
        this.name.text = string.Format("{0}{1}", bonusContent.quantity, Localization.Get("Lupi"));
        this.txtQuantity.text = string.Empty;
      }
      else
      {
        this.name.text = this.bonusContentView.bonusContentName;
        if (bonusContent.type == BonusContentType.exp)
          this.txtQuantity.text = string.Format("Exp{0}", bonusContent.quantity);
        else if (bonusContent.type == BonusContentType.orb)
          this.txtQuantity.text = string.Empty;
        else if (bonusContent.type == BonusContentType.orb_additional)
          this.txtQuantity.text = Localization.Get("Addition");
        else
          this.txtQuantity.text = string.Format("x{0}", bonusContent.quantity);
      }
    }
  }
}
