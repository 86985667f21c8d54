/*
 * Models a shop entry with orb, lupi or money prices, purchase-count limits and an optional sale
 * window. The payment kind comes from which price field is positive, and price reads that same
 * field back. CanBuy combines IsLimited, IsClosed and OpenText, so every purchase check depends on
 * the count fields and on begin_date and end_date, where DateTime.MinValue means unset. The
 * display helpers build localized quantity, limit, open and close texts, and pick a background
 * color and an icon sprite for the entry.
 */
using System;

using UnityEngine;

namespace App.Model.Shop
{
    public class ShopItem : ModelBase
    {
        public string id;
        public int item_bundle_id;
        public string resource_id;
        public string name;
        public ShopItemType type;
        public int orb;
        public int lupi;
        public int money;

        public int quantity;

        /// <summary>
        /// Bonus amount shown next to quantity by GetQuantityText; a value of zero or less shows no
        /// bonus.
        /// </summary>
        public int addition;

        public int day_buy_count;

        /// <summary>
        /// Per-day purchase cap checked against day_buy_count; zero or less means no daily cap.
        /// </summary>
        public int day_limit_buy_count;

        public int buy_count;

        /// <summary>
        /// Overall purchase cap checked against buy_count; zero or less means no overall cap.
        /// </summary>
        public int limit_buy_count;

        public string description;

        /// <summary>
        /// DateTime.MinValue in either field means no bound, and OpenText, CloseText and IsClosed
        /// all test for it first.
        /// </summary>
        public DateTime begin_date, end_date;

        public enum PaymentType
        {
            orb,
            lupi,
            money,
            guild,
            token,
        }

        public enum ShopItemType
        {
            item,
            orb,
            lupi,
            premium,
            guild,
            token,
            direct,
            gada,
        }

        /// <summary>
        /// Orb is checked before lupi, so an entry with both prices positive counts as orb. With
        /// neither positive, for example orb=0 and lupi=0, it falls back to money.
        /// </summary>
        public PaymentType paymentType
        {
            get
            {
                if (orb > 0)
                {
                    return PaymentType.orb;
                }

                if (lupi > 0)
                {
                    return PaymentType.lupi;
                }

                return PaymentType.money;
            }
        }

        /// <summary>
        /// Returns the field that matches paymentType. For example, orb=0 and lupi=500 gives lupi
        /// and a price of 500. The final 0 is reached only for guild or token, which the
        /// paymentType getter above never returns.
        /// </summary>
        public int price
        {
            get
            {
                switch (paymentType)
                {
                    case PaymentType.money: return money;
                    case PaymentType.orb: return orb;
                    case PaymentType.lupi: return lupi;
                }

                return 0;
            }
        }

        /// <summary>
        /// A cap applies only when it is positive. For example, day_limit_buy_count=3 and
        /// day_buy_count=3 makes the entry limited, while limit_buy_count=0 ignores buy_count
        /// entirely.
        /// </summary>
        public bool IsLimited
        {
            get
            {
                if (day_limit_buy_count > 0 && day_buy_count >= day_limit_buy_count)
                {
                    return true;
                }

                if (limit_buy_count > 0 && buy_count >= limit_buy_count)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Non-empty only while begin_date is set and still in the future. remain.Days truncates,
        /// so 1 day and 23 hours shows 1, and anything under a day shows 0. It compares against
        /// local time through DateTime.Now.
        /// </summary>
        public string OpenText
        {
            get
            {
                if (begin_date == DateTime.MinValue)
                {
                    return string.Empty;
                }
                if (begin_date <= DateTime.Now)
                {
                    return string.Empty;
                }

                var remain = begin_date - DateTime.Now;

                return string.Format(Localization.Get("ShopDialogOpenLabel"), remain.Days);
            }
        }

        /// <summary>
        /// Gives text until end_date has passed; an end_date exactly equal to now still produces
        /// text because the test is strict. The day count truncates the same way as in OpenText.
        /// </summary>
        public string CloseText
        {
            get
            {
                if (end_date == DateTime.MinValue)
                {
                    return string.Empty;
                }

                if (end_date < DateTime.Now)
                {
                    return string.Empty;
                }

                var remain = end_date - DateTime.Now;

                return string.Format(Localization.Get("ShopDialogCloseLabel"), remain.Days);
            }
        }

        public bool IsClosed
        {
            get
            {
                //null指定してたい場合は、DateTime.MinValueをnull扱いにする
                return (end_date != DateTime.MinValue) && (end_date < DateTime.Now);
            }
        }


        public string UnitText
        {
            get { return Localization.Get("ItemUnit"); }
        }

        /// <summary>
        /// The checks run in order: purchase caps first, then the closed window, then a
        /// not-yet-open window, which is detected by OpenText being non-empty.
        /// </summary>
        public bool CanBuy()
        {
            if (IsLimited)
            {
                return false;
            }
            if (IsClosed)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(OpenText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With quantity=10, addition=2 and unit U, the two-line form is "10U", a newline, then the
        /// color-tagged "(+2U)". The one-line form drops the newline and the parentheses. The tag
        /// color comes from the yellow font setting, and "[-]" ends it.
        /// </summary>
        public string GetQuantityText(bool oneLine = false)
        {
            if (addition > 0)
            {
                var color = View.Common.TextViewSetting.GetFontColor(View.Common.TextViewSetting.FontColor.Yellow);
                var str = oneLine ? "[{0}]+{1}[-]" : "[{0}](+{1})[-]";
                var separater = oneLine ? string.Empty : Environment.NewLine;
                var additionText = string.Format(str, Util.UnityUtil.ConvertToColorCode(color), addition + UnitText);
                return string.Format("{0}{1}{2}{3}", quantity, UnitText, separater, additionText);
            }
            else
            {
                return quantity + UnitText;
            }
        }

        /// <summary>
        /// The daily cap wins over the overall cap. For a daily cap of 3, the argument is "1" + the
        /// localized day word + "3" + the unit; with no positive cap, the result is empty.
        /// </summary>
        public string GetLimitText()
        {
            var text = Localization.Get("ShopDialogLimitLabel");
            if (day_limit_buy_count > 0)
            {
                return string.Format(text, (1 + Localization.Get("day") + day_limit_buy_count + UnitText));
            }

            if (limit_buy_count > 0)
            {
                return string.Format(text, (limit_buy_count + UnitText));
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the type field, not any subclass type property. Orb and premium share the same
        /// bluish tint, and every type not listed gets white.
        /// </summary>
        public Color GetBackColor()
        {
            switch (type)
            {
                case ShopItemType.item:
                    return new Color(0.6f, 0.6f, 0.6f);
                case ShopItemType.orb:
                    return new Color(0.6f, 0.6f, 0.75f);
                case ShopItemType.lupi:
                    return new Color(0.6f, 0.6f, 0.4f);
                case ShopItemType.premium:
                    return new Color(0.6f, 0.6f, 0.75f);
            }

            return Color.white;
        }


        /// <summary>
        /// Looks up the item atlas first and falls back to the artifact atlas. spriteName is always
        /// resource_id, even when neither lookup finds an atlas.
        /// </summary>
        public void SetIcon(UISprite icon)
        {
            var atlas = new Master.Item().GetAtlas(resource_id);
            if (atlas == null)
            {
                atlas = new Master.Artifact().GetAtlas(resource_id);
            }

            icon.atlas = atlas;
            icon.spriteName = resource_id;
        }
    }
}
