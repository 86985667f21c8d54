/*
 * Shop tab holding only a scroll view reference; its loading behaviour comes from TabController.
 */
using UnityEngine;

using Sollevik;
using App.View;
using App.Util;
using App.View.Common;
using App.View.Shop;
using App.View.Status;
using App.NGUI;
using App.Model.Shop;

namespace App.Controller.Shop
{
    public class MileageTabController : TabController
    {
        [SerializeField]private ScrollView scrollView;
    }
}
