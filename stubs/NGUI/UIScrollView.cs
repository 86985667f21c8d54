// Stand-in for NGUI's UIScrollView, UIDragScrollView, SpringPanel and UICenterOnChild (NGUI is not
// available here): content moves against the panel's clip region by drag amount; presses and drags
// raise the drag notifications; nothing animates or draws.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public delegate void OnDragNotification ();

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits = false;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	protected UIPanel mPanel;
	protected bool mPressed = false;
	protected bool mDragStarted = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	// The scroll bars move the content when their value changes.
	void Start ()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
	}

	public bool isDragging { get { return mPressed && mDragStarted; } }

	// The bounds of the content, in the scroll view's local space.
	public virtual Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform); } }

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }

	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	public virtual bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			return size > panel.GetViewSize().x;
		}
	}

	public virtual bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			return size > panel.GetViewSize().y;
		}
	}

	protected virtual bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			return (canMoveHorizontally && shouldMoveHorizontally) || (canMoveVertically && shouldMoveVertically);
		}
	}

	// Moves the content: 0 shows its left or top edge, 1 its right or bottom edge.
	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		Vector2 size = panel.GetViewSize();
		Vector2 target = new Vector2(clip.x, clip.y);
		if (canMoveHorizontally && b.size.x > size.x)
			target.x = b.min.x + size.x * 0.5f + x * (b.size.x - size.x);
		if (canMoveVertically && b.size.y > size.y)
			target.y = b.max.y - size.y * 0.5f - y * (b.size.y - size.y);
		MoveRelative(new Vector3(clip.x - target.x, clip.y - target.y, 0f));
		if (updateScrollbars)
		{
			if (horizontalScrollBar != null) horizontalScrollBar.value = x;
			if (verticalScrollBar != null) verticalScrollBar.value = y;
		}
	}

	public void ResetPosition ()
	{
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, true);
	}

	// Moves the content back inside the clip region; true when it had to move.
	public bool RestrictWithinBounds (bool instant)
	{
		if (panel == null) return false;
		Bounds b = bounds;
		Vector3 offset = panel.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally) offset.x = 0f;
		if (!canMoveVertically) offset.y = 0f;
		if (offset.sqrMagnitude <= 0.1f) return false;
		MoveRelative(offset);
		return true;
	}

	// The content moves by the offset; the clip region follows the other way, so the view stays put.
	internal void MoveRelative (Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			panel.clipOffset = new Vector2(co.x - relative.x, co.y - relative.y);
		}
	}

	public virtual void Press (bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
			return;
		}
		bool wasDragging = mDragStarted;
		mPressed = false;
		mDragStarted = false;
		if (shouldMove) RestrictWithinBounds(false);
		if (wasDragging && onDragFinished != null) onDragFinished();
		if (onStoppedMoving != null) onStoppedMoving();
	}

	public void Drag ()
	{
		if (!enabled || !mPressed || !shouldMove) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
	}

	public void Scroll (float delta) { }

	// Moves the content to where the scroll bars stand.
	public void OnScrollBar ()
	{
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnPress (bool pressed)
	{
		if (scrollView != null && enabled) scrollView.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (scrollView != null && enabled) scrollView.Drag();
	}
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished ();

	public OnFinished onFinished;
}

public class UICenterOnChild : MonoBehaviour
{
	public SpringPanel.OnFinished onFinished;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public UIScrollView ScrollView
	{
		get
		{
			if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			return mScrollView;
		}
	}

	public GameObject centeredObject { get { return mCenteredObject; } }

	// Centres the scroll view on the child nearest the middle of its clip region.
	public virtual void Recenter ()
	{
		UIScrollView sv = ScrollView;
		if (sv == null || sv.panel == null) return;
		Vector4 clip = sv.panel.finalClipRegion;
		Vector3 center = sv.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f));
		Transform closest = null;
		float min = float.MaxValue;
		Transform trans = transform;
		for (int i = 0; i < trans.childCount; ++i)
		{
			Transform t = trans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - center).sqrMagnitude;
			if (d < min)
			{
				min = d;
				closest = t;
			}
		}
		if (closest == null) return;
		mCenteredObject = closest.gameObject;
		Vector3 local = sv.transform.InverseTransformPoint(closest.position);
		Vector3 offset = new Vector3(clip.x - local.x, clip.y - local.y, 0f);
		if (!sv.canMoveHorizontally) offset.x = 0f;
		if (!sv.canMoveVertically) offset.y = 0f;
		sv.MoveRelative(offset);
		if (onFinished != null) onFinished();
	}

	// Recentres when a drag ends.
	public void ExecuteOnDragFinished ()
	{
		Recenter();
	}
}
