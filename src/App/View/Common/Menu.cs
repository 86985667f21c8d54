/*
 * Pages a horizontal row of buttons left and right with a tweened slide of one grid cell per page.
 * Pages run from 1 to the number of children under buttonGroupTrans. The arrow buttons are enabled
 * or disabled after each slide ends, and clicks are ignored while a slide is running.
 */
using UnityEngine;
using Holoville.HOTween;

namespace App.View.Common {
    public class Menu : MonoBehaviour {
        const float SPEED = 0.5f;

        public Button.ButtonActivate leftButton;
        public Button.ButtonActivate rightButton;

        public Transform buttonGroupTrans;

        private UIGrid grid;

        private Vector3 defaultPosition;

        private int page = 1;

        private bool isPlayingAnimation;

        void Awake() {
            HOTween.Init(true, true, true);
            grid = buttonGroupTrans.GetComponent<UIGrid>();
            // This starting position is page 1, and every page's target is measured from it rather
            // than from the current position.
            defaultPosition = buttonGroupTrans.localPosition;

            SetPage(page);
        }

        public void ClickRightArrow() {
            if(page >= buttonGroupTrans.childCount) return;
            if(isPlayingAnimation) return;

            SetPage(page + 1);
        }

        public void ClickLeftArrow() {
            if(page <= 1) return;
            if(isPlayingAnimation) return;

			SetPage(page - 1);
        }

        private void SetPage(int page) {
            this.page = page;

            // Page n moves the group left by n-1 cell widths. With a cellWidth of 200, page 3
            // targets defaultPosition.x - 400.
            HOTween.To(buttonGroupTrans, SPEED, new TweenParms()
                .Prop("localPosition", new Vector3(defaultPosition.x - (grid.cellWidth * (this.page - 1)), defaultPosition.y, defaultPosition.z), false)
                .OnStart(() => {
                    // The flag is set when the tween starts and cleared when it completes, so
                    // arrow clicks in between return early.
                    isPlayingAnimation = true;
                }).OnComplete(() => {
                    isPlayingAnimation = false;
                    UpdateArrowButton();
                })
            );
        }

        private void UpdateArrowButton() {
			// Page 1 disables the left arrow, the last page disables the right arrow, and pages in
			// between enable both.
			if(this.page <= 1)
            {
                leftButton.SetEnable(false);
                rightButton.SetEnable(true);
			}
            else if(this.page >= buttonGroupTrans.childCount)
            {
				leftButton.SetEnable(true);
				rightButton.SetEnable(false);
			}
            else
            {
				leftButton.SetEnable(true);
				rightButton.SetEnable(true);
			}
		}
	}
}
