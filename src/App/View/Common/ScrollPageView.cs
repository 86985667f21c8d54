/*
 * Pages a horizontal strip left and right by dragging, with the page index kept in a
 * RadioGroupView. Awake hooks every ScrollPageViewChild under scrollRoot so their drag events
 * reach this class. A drag moves scrollRoot directly. A drag end picks the new page by flick speed
 * or distance, and Update then eases scrollRoot toward that page's x position. radioGroup.Index is
 * the state both paths read.
 */
using UnityEngine;

namespace App.View.Common
{
    public class ScrollPageView : MonoBehaviour
    {
        private bool isPageChangeAnimation = false;

        [SerializeField]
        private GameObject scrollRoot;

        public RadioGroupView radioGroup;

        public float PageSize = 270;
        public float FlickSpeed = 3;
        public float PageChangeSpeed = 10f;

        [HideInInspector]
        public bool Enabled = true;

        private Vector2 dragVector = Vector2.zero;

        private void Awake()
        {
            var pages = scrollRoot.GetComponentsInChildren<ScrollPageViewChild>(true);

            foreach (var page in pages)
            {
                page.OnDragStartIcon = OnDragStart;
                page.OnDragIcon = OnDrag;
                page.OnDragEndIcon = OnDragEnd;
            }
        }

        private void Update()
        {
            // Halving each frame decays the last drag delta, so only motion in the final frames
            // before release counts as a flick.
            dragVector *= 0.5f;

            if (!isPageChangeAnimation)
            {
                return;
            }

            var targetPos = radioGroup.Index * PageSize;

            // Each frame moves min(deltaTime * PageChangeSpeed, 1) of the remaining distance. From
            // 0 toward 270, with deltaTime 0.016 and speed 10, the first step reaches 43.2.
            var pos = scrollRoot.transform.localPosition.x + (targetPos - scrollRoot.transform.localPosition.x) * Mathf.Min(Time.deltaTime * PageChangeSpeed, 1f);

            // Snaps to the target once within one unit and stops animating, so the easing ends.
            if (Mathf.Abs(targetPos - pos) < 1f)
            {
                pos = targetPos;
                isPageChangeAnimation = false;
            }

            scrollRoot.transform.localPosition = new Vector3(pos, 0, 0);
        }

        private void OnDragStart()
        {
            // Stops any easing so a new drag starts from where the strip is; this runs even when
            // Enabled is false.
            isPageChangeAnimation = false;
        }

        private void OnDrag(Vector2 delta)
        {
            if (!Enabled)
            {
                return;
            }

            // Scaled by 640 over SafeScreen.height before FlickSpeed compares it; the position
            // below uses the raw delta.
            dragVector = delta * (640f / SafeScreen.height);

            // The clamp keeps x between the first page at 0 and the last page at (Count - 1) *
            // PageSize, for example 0 to 810 for four 270-wide pages.
            var pos = Mathf.Clamp(scrollRoot.transform.localPosition.x + delta.x, 0, (radioGroup.Count - 1) * PageSize);

            scrollRoot.transform.localPosition = new Vector3(pos, 0, 0);
        }

        private void OnDragEnd()
        {
            if (!Enabled)
            {
                return;
            }

            isPageChangeAnimation = true;

            // Offset of the strip from the current page's position. Example: Index 1, PageSize 270
            // and x 420 give 150, which is past half a page (135), so the next page is chosen.
            var medium = scrollRoot.transform.localPosition.x - radioGroup.Index * PageSize;

            // Forward is tested first. If no rule fires, the index stays the same and Update
            // slides the strip back to the current page.
            if (radioGroup.Index < radioGroup.Count - 1)
            {
                if (dragVector.x > FlickSpeed)
                {
                    radioGroup.SetIndex(radioGroup.Index + 1);
                    return;
                }
                else if (medium > PageSize * 0.5f)
                {
                    radioGroup.SetIndex(radioGroup.Index + 1);
                    return;
                }
            }

            if (radioGroup.Index > 0)
            {
                if (dragVector.x < -FlickSpeed)
                {
                    radioGroup.SetIndex(radioGroup.Index - 1);
                    return;
                }
                else if (medium < -PageSize * 0.5f)
                {
                    radioGroup.SetIndex(radioGroup.Index - 1);
                    return;
                }
            }
        }
    }
}
