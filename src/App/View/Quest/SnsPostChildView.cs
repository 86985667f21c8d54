/*
 * Fills one list row for a bonus content reward: the icon first, then the name and quantity labels
 * chosen by reward type. For orbs and lupi the amount goes into the name. Exp shows an "Exp"
 * prefix, and other items show an "x" count only when there is more than one. The name label is
 * moved down to y 0 whenever the quantity label ends up empty.
 */
using UnityEngine;
using App.Model;
using App.View.Common;

namespace App.View.Quest
{
  public class SnsPostChildView : ListViewBase
  {
    [SerializeField]
    BonusContentView bonusContentView;

    [SerializeField]
    TextView name;

    [SerializeField]
    TextView quantity;

    const float defaultPositionY = 16f;

    public override void UpdateWidget(ModelBase model)
    {
      base.UpdateWidget(model);

      // The model must be a BonusContent; any other model gives null here, and the type check
      // below then throws.
      var bonusContent = model as BonusContent;
      bonusContentView.content = bonusContent;
      // Put back at y 16 on every update so centering from an earlier call does not carry over.
      name.transform.localPosition = new Vector3(name.transform.localPosition.x, defaultPositionY);
      if (bonusContent.type == BonusContentType.orb)
      {
        name.text = string.Format("{0}{1}", bonusContent.quantity, Localization.Get("Orb"));
        quantity.text = string.Empty;
      }
      else if (bonusContent.type == BonusContentType.lupi)
      {
        name.text = string.Format("{0}{1}", bonusContent.quantity, Localization.Get("Lupi"));
        quantity.text = string.Empty;
      }
      else
      {
        name.text = bonusContentView.bonusContentName;
        if (bonusContent.type == BonusContentType.exp)
        {
          quantity.text = string.Format("Exp{0}", bonusContent.quantity);
        }
        else if (bonusContent.quantity > 1)
        {
          quantity.text = string.Format("x{0}", bonusContent.quantity);
        }
        else
        {
          quantity.text = string.Empty;
        }
      }
      // Example: an orb, a lupi amount or a single item leaves quantity empty, so the name sits at
      // y 0.
      if (string.IsNullOrEmpty(quantity.text))
      {
        name.transform.localPosition = new Vector3(name.transform.localPosition.x, 0);
      }
    }
  }
}
