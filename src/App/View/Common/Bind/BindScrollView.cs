/*
 * Hands the list read from BindPath to the ScrollView on the same object, which builds the rows
 * itself; a value that is not an IList arrives there as null, and nothing happens if Awake found
 * no ScrollView.
 */
using UnityEngine;
using App.Util;
using System.Collections.Generic;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した List で ScrollView を初期化し、ListViewを追加していく
    /// UpdateView内でScrollViewのUpdateViewを呼ぶ
    /// </summary>
    [RequireComponent(typeof(ScrollView))]
    public class BindScrollView : BindSingleView
    {
        private ScrollView scrollView; 

        public override void Awake ()
        {
            base.Awake ();
            scrollView = base.gameObject.GetComponent<ScrollView>();
        }

        public override void UpdateView ()
        {
            // bindedObject が何かの IList であることを期待する。
            var models = this.GetByPath(this.BindPath) as System.Collections.IList;
            if (scrollView != null) {
                scrollView.UpdateView(models);
            }
        }
    }
}
