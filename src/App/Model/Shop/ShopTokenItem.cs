/*
 * Premium entry paid in tokens. Its CanBuy is declared new, so a call through a ShopPremiumItem
 * reference runs the base version, which has the same test.
 */
using UnityEngine;

namespace App.Model.Shop
{
    public class ShopTokenItem : ShopPremiumItem
    {
        public override PaymentType paymentType
        {
            get { return PaymentType.token; }
        }

        public override ShopItemType type
        {
            get { return ShopItemType.token; }
        }

        public new bool CanBuy()
        {
            return remain_count > 0 && buy_limit_quantity > 0;
        }
    }
}
