/*
 * Extends NGUI's scroll view with a callback for pulling past the edge and with scroll bar
 * helpers. On release, Press measures how far the content sits outside the panel's clip, and any
 * offset along the movement axis fires onPulldown with Next or Previous. shouldMove changes when
 * dragging is allowed for content that fits inside the clip.
 */
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.NGUI
{
    public class NGUIUIScrollView : UIScrollView
    {
        public OnPulldown onPulldown;

        protected override bool shouldMove
        {
            get
            {
                // Without disableDragIfFits, dragging is always allowed.
                if (!disableDragIfFits) return true;

                if (mPanel == null) mPanel = GetComponent<UIPanel>();
                Vector4 clip = mPanel.finalClipRegion;
                Bounds b = bounds;

                // Half-extents of the clip; a panel with no clip size uses the full safe screen
                // size. For example, a clip 400 wide centered at 0 allows content from -200 to 200
                // before a move is needed.
                float hx = (clip.z == 0f) ? UnityEngine.SafeScreen.width : clip.z * 0.5f;
                float hy = (clip.w == 0f) ? UnityEngine.SafeScreen.height : clip.w * 0.5f;

                if (canMoveHorizontally && shouldMoveHorizontally)
                {
                    // A failed horizontal check falls through to the vertical check.
                    if (b.min.x < clip.x - hx) return true;
                    if (b.max.x > clip.x + hx) return true;
                }

                if (canMoveVertically)
                {
                    // Returns false at once here even if horizontal movement is enabled, though
                    // that check has already returned true when the content overflowed
                    // horizontally.
                    if (!shouldMoveVertically) return false;
                    if (b.min.y < clip.y - hy) return true;
                    if (b.max.y > clip.y + hy) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// NGUIはタッチアップの感知を同じフレームで感知できないので、プレスで感知しているが、
        /// サーフェイス外で離した場合、プレスで感じ取れないため、ドラッグイベントと新しく作ったセンターオンターゲットの通知で手動でタッチアップ処理をコールしている
        /// このメソッドに関わらない部分はすべて通常のNGUIの動作をします。
        /// </summary>
        /// <param name="pressed"></param>
        public override void Press(bool pressed)
        {
            base.Press(pressed);
            if (base.enabled && NGUITools.GetActive(base.gameObject) && !pressed)
            {
                // CalculateConstrainOffset gives the shift needed to bring the content bounds back
                // inside the clip; zero means the content is already inside.
                Vector3 offset = this.mPanel.CalculateConstrainOffset(this.bounds.min, this.bounds.max);
                if (this.CanPulldown(offset))
                {
                    DebugWrap.Log(GetPulldownType(offset));
                    if (this.onPulldown != null)
                    {
                        this.onPulldown(GetPulldownType(offset));
                    }
                }
            }
        }

        /// <summary>
        /// スクロールビューの端を超えて、下に引っ張った時などの処理に使う
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        private bool CanPulldown(Vector3 constraint)
        {
            if (this.movement == UIScrollView.Movement.Horizontal)
            {
                // Any nonzero shift along the movement axis counts; other movement types never
                // pull down.
                return Mathf.Abs(constraint.x) > 0f;
            }
            return this.movement == UIScrollView.Movement.Vertical && Mathf.Abs(constraint.y) > 0f;
        }

        /// <summary>
        /// 下に引っ張った判定用、横か横じゃないか、上に戻すか下に戻すか
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        private PulldownType GetPulldownType(Vector3 constraint)
        {
            float num = 0f;
            if (this.movement == UIScrollView.Movement.Horizontal)
            {
                num = constraint.x;
            }
            else if (this.movement == UIScrollView.Movement.Vertical)
            {
                // Vertical shifts are negated so both axes follow one sign rule: positive is Next
                // and negative is Previous, e.g. a constraint y of -30 becomes 30, which is Next.
                // Zero also maps to Next, but CanPulldown has already excluded it.
                num = constraint.y * -1f;
            }
            if (num > 0f)
            {
                return PulldownType.Next;
            }
            if (num < 0f)
            {
                return PulldownType.Previous;
            }

            return PulldownType.Next;
        }

        /// <summary>
        /// CenterOnをかけて、スクロールビュー内で最下部にいるかどうか(Y軸のみ)
        /// </summary>
        /// <returns></returns>
        public bool IsShowLastPosition()
        {
            // Reads the vertical scroll bar, so one must be assigned; values above 0.95 count as
            // the end.
            return verticalScrollBar.value > 0.95f;
        }

        /// <summary>
        /// マイアイテムを選択した時に-105から（？）選択したアイテムを出現させるために使用
        /// </summary>
        /// <param name="value"></param>
        public void ForceUpdateVerticalScrollBar(float value = 0)
        {
            verticalScrollBar.value = value;
            // ForceUpdate applies the new value to the bar straight away.
            verticalScrollBar.ForceUpdate();
        }

        public void ForceUpdateHorizontalScrollBar(float value = 0)
        {
            horizontalScrollBar.value = value;
            horizontalScrollBar.ForceUpdate();
        }

        /// <summary>
        /// Close表示によって、パッシブバッチがでていないと画面がカクツイテ見えるので
        /// 開いた時に1回読んでスクロールバーを消す。
        /// </summary>
        public bool IsShowVerticalScrollBar()
        {
            // Only an alpha above 0.9 counts as shown, so a bar partway through a fade reads as
            // hidden.
            return (verticalScrollBar.alpha > 0.9f) ? true : false;
        }

        /// <summary>
        /// 下に引っ張った時の判定用列挙子
        /// </summary>
        public enum PulldownType
        {
            Next,
            Previous
        }

        /// <summary>
        /// 下に引っ張った時のコールバック
        /// </summary>
        /// <param name="pullDownType"></param>
        public delegate void OnPulldown(PulldownType pullDownType);
    }
}
