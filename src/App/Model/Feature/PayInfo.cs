/*
 * PayInfo is one payment option of a gacha. It holds the pay type, cost and stock, the next
 * availability date, the remaining count, step and mileage values, and a shop item with a price
 * and description. Clone builds a new PayInfo from a listed subset of these fields.
 */
using System;

using App.Model.Master;
using App.Model.Shop;

#pragma warning disable 0414
namespace App.Model.Feature
{
    public class PayInfo : ModelBase //課金タイプ内容情報
    {
        public int count;
        public Gacha.PayType type;
        [JsonFx.JsonName(Name = "need_amount")]
        public int needAmount;
        [JsonFx.JsonName(Name = "stock_amount")]
        public int stockAmount;
        [JsonFx.JsonName(Name = "next_date")]
        public DateTime nextDate;
        [JsonFx.JsonName(Name = "remain_count")]
        public int remainCount;
        public bool oncemore;//もっかい言葉をMB上で使われているため、名変え不可。
        public int mileage;
        public int step;
        public ShopDirectItem item;
        public int price;
        public string description;

        /// <summary>
        /// Value fields are written into a new instance, so changing them on the copy leaves this
        /// instance unchanged.
        /// </summary>
        public PayInfo Clone() 
        {
            return new PayInfo
            {
                count = this.count,
                type = this.type,
                needAmount = this.needAmount,
                stockAmount = this.stockAmount,
                nextDate = this.nextDate,
                remainCount = this.remainCount,
                oncemore = this.oncemore,
                price = this.price,
                item = this.item,
                step = this.step
            };
        }
    }
}
#pragma warning restore
