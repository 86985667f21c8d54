// Stand-in for NGUI's UIDragDropItem, UIDragDropContainer and UIDragDropRoot (NGUI is not available
// here): an item that, once a drag starts, follows the moves it is given and on release goes into the
// container it was dropped on, or back to where it came from.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	public Restriction restriction = Restriction.None;
	public bool cloneOnDrag = false;
	public float pressAndHoldDelay = 1f;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected Collider2D mCollider2D;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected UIDragScrollView mDragScrollView;
	protected int mTouchID = int.MinValue;
	protected float mPressTime = 0f;

	protected virtual void Start ()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mCollider2D = GetComponent<Collider2D>();
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	// Leaves the scroll view and the item's grid or table, under the drag root when there is one.
	protected virtual void OnDragDropStart ()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		else if (mCollider2D != null) mCollider2D.enabled = false;

		mTouchID = UICamera.currentTouchID;
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
		if (mGrid != null) mGrid.repositionNow = true;
		if (mTable != null) mTable.repositionNow = true;
	}

	protected virtual void OnDragDropMove (Vector3 delta)
	{
		mTrans.localPosition += delta;
	}

	// Into the container under the surface, else back to the old parent.
	protected virtual void OnDragDropRelease (GameObject surface)
	{
		mTouchID = int.MinValue;
		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		else if (mCollider2D != null) mCollider2D.enabled = true;

		UIDragDropContainer container = surface != null ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null)
			mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
		else
			mTrans.parent = mParent;

		if (mDragScrollView != null) mDragScrollView.enabled = true;
		UIGrid grid = NGUITools.FindInParents<UIGrid>(mTrans.parent);
		if (grid != null) grid.repositionNow = true;
		UITable table = NGUITools.FindInParents<UITable>(mTrans.parent);
		if (table != null) table.repositionNow = true;
	}

	/// <summary>Turns the scroll view's drag back on a frame later, once the item has settled.</summary>
	protected System.Collections.IEnumerator EnableDragScrollView()
	{
		yield return null;
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}

	// The end of this item's drag drops it on what the touch is over.
	void OnDragEnd ()
	{
		if (enabled && mTouchID == UICamera.currentTouchID) OnDragDropRelease(UICamera.hoveredObject);
	}
}

public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;
}

public class UIDragDropRoot : MonoBehaviour
{
	public static Transform root;

	void OnEnable () { root = transform; }

	void OnDisable () { if (root == transform) root = null; }
}
