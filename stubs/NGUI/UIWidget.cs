// Stand-in for NGUI's UIWidget (NGUI is not available here): keeps size, depth, colour, alpha and pivot;
// it builds no geometry and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnPostFillCallback (UIWidget widget, int bufferOffset, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols);

	public OnPostFillCallback onPostFill;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	// The alpha times the alphas of the panels above the widget.
	public float finalAlpha
	{
		get
		{
			UIPanel p = panel;
			return p != null ? mColor.a * p.alpha : mColor.a;
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	UIPanel mPanel;

	// The panel above the widget, found on first use.
	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			return mPanel;
		}
		set { mPanel = value; }
	}

	public UIPanel CreatePanel ()
	{
		return panel;
	}

	public void RemoveFromPanel ()
	{
		mPanel = null;
	}

	// No draw calls are made here.
	public UIDrawCall drawCall { get { return null; } }

	public override Vector3[] worldCorners
	{
		get
		{
			Vector2 po = NGUIMath.GetPivotOffset(mPivot);
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	public void Invalidate (bool includeChildren) { }

	public virtual void MakePixelPerfect () { }

	public virtual void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }
}
