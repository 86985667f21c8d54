// Stand-in for NGUI's UIRoot (NGUI is not available here): the top of a UI tree, with its scaling
// settings and the pixel size they give.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;

	// UI units per screen pixel for a screen of the given height.
	public float GetPixelSizeAdjustment (int height)
	{
		if (scalingStyle == Scaling.PixelPerfect || height <= 0) return 1f;
		return (float)manualHeight / height;
	}

	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Mathf.RoundToInt(NGUITools.screenSize.y)); } }
}
