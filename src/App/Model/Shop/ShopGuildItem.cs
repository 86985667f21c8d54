using UnityEngine;

namespace App.Model.Shop
{
    /// <summary>
    /// A guild shop item: paid with guild coins and open from the guild level guild_level.
    /// </summary>
    public class ShopGuildItem : ShopPremiumItem
    {
        public int guild_level;

        public override PaymentType paymentType
        {
            get { return PaymentType.guild; }
        }

        public override ShopItemType type
        {
            get { return ShopItemType.guild; }
        }

        public bool CanBuy(int guildLevel)
        {
            return CanBuy() && guild_level <= guildLevel;
        }
    }
}
