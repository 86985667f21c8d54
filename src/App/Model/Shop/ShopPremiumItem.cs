/*
 * Premium shop entry that prices in orb by default and carries a bundle, purchase quantity, a
 * remaining count and its own open/close dates. Its orb, price, paymentType, type, IsClosed and
 * CanBuy hide the ShopItem members of the same names. Which version runs therefore depends on the
 * static type of the reference.
 */
using System;

using UnityEngine;

namespace App.Model.Shop
{
    public class ShopPremiumItem : ShopItem
    {
        public string detail;

        public BonusContent[] package;

        public int buy_limit_quantity;

        public int refresh_term;

        public int remain_count;

        public string offerwall_type;

        public string price_type;

        public int price;

        public DateTime prev_term, next_term;

        public DateTime open_date, close_date;

        public string caution;

        public int orb
        {
            get { return price; }
        }

        public virtual PaymentType paymentType
        {
            get { return PaymentType.orb; }
        }

        public virtual ShopItemType type
        {
            get { return ShopItemType.premium; }
        }

        public bool IsClosed
        {
            get
            {
                return (close_date != DateTime.MinValue) && (close_date < DateTime.Now);
            }
        }

        /// <summary>
        /// True only when nothing remains and refresh_term is zero.
        /// </summary>
        public bool IsOver
        {
            get { return remain_count == 0 && refresh_term == 0; }
        }

        /// <summary>
        /// Requires both remain_count and buy_limit_quantity to be positive.
        /// </summary>
        public virtual bool CanBuy()
        {
            return remain_count > 0 && buy_limit_quantity > 0;
        }
    }
}
