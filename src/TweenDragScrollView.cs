/*
 * Passes NGUI press, drag and scroll events on to the parent UIScrollView and, on release, snaps
 * to a page through the parent TweenPageCtrl. A press stores the page, scroll x and time and stops
 * any running tween; drags keep moving a reference point. A release either turns one page in the
 * swipe direction or returns to the nearest page.
 */
using App.Controller.WorldMap;
using UnityEngine;

public class TweenDragScrollView : App.View.ViewBase
{

	/// <summary>
	/// Scroll distance in local units beyond which a movement counts as a page turn.
	/// </summary>
	const int MOVE_STEP = 30;

	private UIScrollView scrollView;
	private TweenPageCtrl pageCtrl;
	private Transform mTrans;
	private UIScrollView mScroll;
	private bool mAutoFind = false;
	private bool mouseIsDown = false;
	private int lastPageIndex;
	private float lastPosition;
	private float lastDistance;
	private float lastTime = int.MinValue;

	void Init()
	{
		mTrans = transform;
		if (mScroll == null) {
			FindScrollView();
		}
		if (pageCtrl == null) {
			pageCtrl = gameObject.GetComponentInParent<TweenPageCtrl>();
		}
	}

	void FindScrollView ()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(mTrans);

		if (scrollView == null)
		{
			scrollView = sv;
			mAutoFind = true;
		}
		else if (scrollView == sv)
		{
			mAutoFind = true;
		}
		mScroll = scrollView;
	}

	//Press mouse or view.
	void OnPress (bool pressed)
	{
		if (pageCtrl == null) {
			Init();
		}
		// Only the first press of a gesture records the start; mouseIsDown is cleared on release.
		if (pressed && mouseIsDown == false) {
			mouseIsDown = true;
			lastTime = RealTime.time;
			lastPosition = scrollView.transform.localPosition.x;
			lastDistance = 0f;
			lastPageIndex = pageCtrl.pageIndex;
			pageCtrl.stop();

		}

		// If the auto finding is enabled, then the panel will keep the scroll view updated
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}

		if (scrollView && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.Press(pressed);
			
			// If this is done on the scroll view's game object and the scroll view is automatically finding panels,
			// it should be reset to the correct value.
			if (!pressed && mAutoFind)
			{
				mouseIsDown = false;
				scrollView = NGUITools.FindInParents<UIScrollView>(mTrans);

				// position is the x change since the last reference point. From 0, a release at
				// -40 is past MOVE_STEP and asks for lastPageIndex + 1. A release at +10 within
				// half a second after a last step of -5 reverses direction and asks for the
				// previous page. Anything else snaps to the nearest page.
				float position = scrollView.transform.localPosition.x - lastPosition;
				if(RealTime.time - lastTime < 0.5f && (lastDistance * position < 0f)
				   || (position > 0f ? position : -position) > MOVE_STEP) {
					pageCtrl.gotoPage(lastPageIndex + (position < 0 ? 1 : -1));
				} else {
					pageCtrl.gotoNowPage();
				}
				lastTime = int.MinValue;
				mScroll = scrollView;
			}
		}
	}

	void OnDrag (Vector2 delta) {
		if (scrollView && NGUITools.GetActive(this))
		{
			float position = scrollView.transform.localPosition.x - lastPosition;
			// The reference follows each step unless a quick step of MOVE_STEP or more continues
			// in the same direction, so the release still sees that large step.
			if(RealTime.time - lastTime > 0.5f || (lastDistance * position < 0f)
			   || (position > 0f ? position : -position) < MOVE_STEP) {
				lastPosition = scrollView.transform.localPosition.x;
				lastDistance = position;
			}
			lastTime = RealTime.time;
			scrollView.Drag();
		}
	}
	void OnScroll(float delta) {
		
		if (scrollView && NGUITools.GetActive(this))
			scrollView.Scroll(delta);
	}
}
