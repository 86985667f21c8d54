// Stand-in for NGUI's UIPanel (NGUI is not available here): keeps depth, alpha and its clip region, and
// works out the offset that keeps content inside that region; it draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	// Centre (x, y) and size (z, w) of the clip region, before the clip offset.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	public float height { get { return GetViewSize().y; } }

	// The clip size, or the screen's when the panel does not clip.
	public Vector2 GetViewSize ()
	{
		if (mClipRange.z == 0f || mClipRange.w == 0f) return NGUITools.screenSize;
		return new Vector2(mClipRange.z, mClipRange.w);
	}

	// The move that brings the bounds min..max inside the clip region: content larger than the
	// region may not leave a gap at an edge; smaller content sits at the top left.
	public Vector3 CalculateConstrainOffset (Vector2 min, Vector2 max)
	{
		Vector4 clip = finalClipRegion;
		Vector2 size = GetViewSize();
		Vector2 cmin = new Vector2(clip.x - size.x * 0.5f, clip.y - size.y * 0.5f);
		Vector2 cmax = new Vector2(clip.x + size.x * 0.5f, clip.y + size.y * 0.5f);
		Vector3 offset = Vector3.zero;
		if (max.x - min.x > size.x)
		{
			if (min.x > cmin.x) offset.x = cmin.x - min.x;
			else if (max.x < cmax.x) offset.x = cmax.x - max.x;
		}
		else offset.x = cmin.x - min.x;
		if (max.y - min.y > size.y)
		{
			if (max.y < cmax.y) offset.y = cmax.y - max.y;
			else if (min.y > cmin.y) offset.y = cmin.y - min.y;
		}
		else offset.y = cmax.y - max.y;
		return offset;
	}

	public void Refresh () { }
}
