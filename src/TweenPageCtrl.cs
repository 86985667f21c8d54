/*
 * Pages a horizontal NGUI scroll view by tweening its local x to positions spaced cellWidth apart,
 * counted from where it sat in Awake. gotoPage clamps the target page and starts a one-second
 * tween that LateUpdate advances each frame. LateUpdate also moves the panel's clip offset by the
 * opposite amount so the visible region follows. stop ends the tween where it is.
 */
using UnityEngine;

public class TweenPageCtrl : MonoBehaviour {

	[SerializeField] private float cellWidth;

	private UIScrollView scrollView;
	private UIPanel panel;
	private float duration = 1f;
	private int pageMax = 0;

	private Vector3 startPosition;
	private Vector2 startOffset;

	private float toX;
	private bool running;
	private float beginX;
	private float beginTime;

	void Awake () {

		scrollView = gameObject.GetComponentInParent<UIScrollView>();
		startPosition = scrollView.transform.localPosition;
		panel = scrollView.gameObject.GetComponent<UIPanel>();
		startOffset = panel.clipOffset;

		// Without a set width or a UIGrid, cellWidth stays 0 and LateUpdate never moves anything.
		if(cellWidth == 0) {
			UIGrid grid = gameObject.GetComponent<UIGrid>();
			if(grid == null) {
				return;
			}
			cellWidth = grid.cellWidth;
		}

	}   

	void LateUpdate () {
		if (cellWidth == 0 || !running) {
			return;
		}

		float t = RealTime.time - beginTime;

		float newX;
		if(t >= duration) {
			newX = toX;
			running = false;
		}else {
			newX = ease(t, beginX, toX - beginX, duration);
		}
		scrollView.transform.localPosition = new Vector3(newX, scrollView.transform.localPosition.y, scrollView.transform.localPosition.z);
		panel.clipOffset = new Vector2(startOffset.x - (scrollView.transform.localPosition.x - startPosition.x),
		                               startOffset.y);
	}

	public int pageIndex {
		get {
			// Rounds the distance from the start to the nearest page: with cellWidth 300, 450
			// gives 1 since the remainder 150 is not over half, and 460 gives 2.
			int index = (int)((startPosition.x - scrollView.transform.localPosition.x) / cellWidth);
			float per = (startPosition.x - scrollView.transform.localPosition.x) % cellWidth;
			if(per > cellWidth * 0.5f) {
				index = index + 1;
			}
			return index;
		}
	}

	public void gotoNowPage() {
		gotoPage(pageIndex);
	}

	public void gotoNextPage() {
		int newPage = pageIndex + 1;
		if(pageMax == 0) {
			// Counts TweenDragScrollView children, inactive ones included, minus one; a count of
			// one gives 0, which is not kept and is recounted on each call.
			pageMax = gameObject.GetComponentsInChildren<TweenDragScrollView>(true).Length - 1;
		}
		if(newPage > pageMax) {
			newPage = 0;
		}
		gotoPage(newPage);
	}

	public void gotoPage(int value) {

		if(pageMax == 0) {
			pageMax = gameObject.GetComponentsInChildren<TweenDragScrollView>(true).Length - 1;
		}
		// With pageMax 3, gotoPage(5) becomes 3 and targets the start x minus 3 cell widths.
		if(value < 0) {
			value = 0;
		}else if(value > pageMax) {
			value = pageMax;
		}

		toX = startPosition.x - value * cellWidth;
		beginX = scrollView.transform.localPosition.x;
		beginTime = RealTime.time;

		running = true;
	}

	public void stop() {
		running = false;
	}

	public bool isRunning
	{
		get
		{
			return running;
		}
	}

	/// <summary>
	/// Cubic ease-out: with t scaled to 0..1 the result is b + c(1 − (1 − t)³), so halfway through
	/// the time it has covered 87.5% of the distance.
	/// </summary>
	float ease(float t, float b, float c, float d) {
		float ts = (t /= d) * t;
		float tc = ts * t;
		return c * (tc + -3 * ts + 3 * t) + b;
	}

}
