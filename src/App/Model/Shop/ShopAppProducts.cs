using System.Collections.Generic;
using Sollevik;

namespace App.Model.Shop
{
    /// <summary>
    /// The app store's products, as the purchase service last listed them.
    /// </summary>
    public static class ShopAppProducts
    {
        public static List<Product> Products = new List<Product>();

        public static void FromPurchaseProductList(ModelList<Product> productList)
        {
            Products = new List<Product>(productList.List);
        }
    }
}
