/*
 * Extends NGUI's center-on-child so that, after each recenter, finishing a drag on the scroll view
 * calls this component's ExecuteOnDragFinished.
 */
using UnityEngine;

namespace App.NGUI
{
    /// <summary>
    /// NGUIのUICenterOnClidを拡張する
    /// </summary>
    public class NGUIUICenterOnChild : UICenterOnChild
    {
        public override void Recenter()
        {
            base.Recenter();
            if (ScrollView != null)
            {
                // 指を離したらCenterOnに対象があったらコールバック
                ScrollView.onDragFinished = new UIScrollView.OnDragNotification(this.ExecuteOnDragFinished);
            }
        }
    }
}
