/*
 * Recycles items of an NGUI scroll view while it moves: near either end of the scroll bar it
 * rotates up to rotateNum items that way, then pulls the bar back toward the middle. isFirst and
 * isLast, set from the index the scroll view returns, stop rotation once an end of the model list
 * is reached.
 */
using UnityEngine;
using System;

public class SmoothRotator : MonoBehaviour {

	[SerializeField]
	bool forceDelete;

	[SerializeField]
	bool notReposition;

	[SerializeField]
	App.View.Common.ScrollView scrollView;

	[SerializeField]
	App.NGUI.NGUIUIScrollView nguiScrollView;

    public Action<GameObject, App.View.ListViewBase[]> rotateForwardAction;
    public Action<GameObject, App.View.ListViewBase[]> rotateBackAction;

    public float offset = 0.031f;
    public int rotateNum = 4;
    public bool isGridType;

    UIProgressBar scrollBar;
    bool isFirst;
    bool isLast;

    void Awake () {
        // Uses the vertical bar when there is one, else the horizontal.
        scrollBar = nguiScrollView.verticalScrollBar != null ? nguiScrollView.verticalScrollBar : nguiScrollView.horizontalScrollBar;
    }
	
	void Update () {

		if (nguiScrollView.isDragging || nguiScrollView.shouldMoveVertically || nguiScrollView.shouldMoveHorizontally) {
			if (scrollBar.value > 0.7 && !isLast) {
				int deleteCount = 0;
				bool isChanged = false;
				int num = -1;
				for (int i = 0; i < rotateNum; i++) {
					float v = scrollBar.value;
                    bool rotated = scrollView.Rotate (true, !notReposition, rotateForwardAction != null ? rotateForwardAction : null, ref num);
					isFirst = num < 0;
					isLast = num >= scrollView.GetModels ().Count;
					if (rotated) {
						isChanged = true;
						if (!isGridType) {
							// Example: offset 0.031 and four successful rotations take the bar
							// from 0.75 to 0.626, back under the 0.7 threshold; grid type
							// subtracts offset once after the loop instead.
							scrollBar.value -= offset;
						}
					} else {
						// With forceDelete, each failed rotation adds one item for
						// DestroyListObject to remove.
						if (forceDelete) {
							deleteCount++;
						}
					}
				}
				scrollView.DestroyListObject(true, deleteCount);
				if (isGridType && isChanged) {
					scrollBar.value -= offset;
				}
			} else if (scrollBar.value < 0.3 && !isFirst) {
				bool isChanged = false;
				int num = -1;
				for (int i = 0; i < rotateNum; i++) {
					float v = scrollBar.value;
					bool rotated = scrollView.Rotate (false, !notReposition, rotateBackAction != null ? rotateBackAction : null, ref num);
					isFirst = num < 0;
					isLast = num >= scrollView.GetModels ().Count;
					if (rotated) {
						isChanged = true;
						if (!isGridType) {
							scrollBar.value += offset;
						}
					}
				}
				scrollView.DestroyListObject (false, 0);
				if (isGridType && isChanged) {
					scrollBar.value += offset;
				}
			}
		}
	}
}
