/*
 * Shop entry that is paid with real money and typed as direct. Its CanBuy always returns true,
 * skipping the premium remaining-count checks.
 */
using UnityEngine;

namespace App.Model.Shop
{
    public class ShopDirectItem : ShopPremiumItem
    {
        public override ShopItemType type
        {
            get { return ShopItemType.direct; }
        }

        public override PaymentType paymentType
        {
            get { return PaymentType.money; }
        }

        public override bool CanBuy()
        {
            return true;
        }
    }
}
