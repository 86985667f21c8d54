// Stand-in for NGUI's UILabel (NGUI is not available here): keeps its text, font and effect settings;
// it prints no glyphs, so the geometry helpers that subclasses call add nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] UIFont mFont;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mShadowDistance = Vector2.one;
	[SerializeField] Vector2 mOutlineDistance = Vector2.one;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; }
	}

	// Lines the label may show; 0 for any number.
	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { mMaxLineCount = value; }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public Vector2 shadowDistance
	{
		get { return mShadowDistance; }
		set { mShadowDistance = value; }
	}

	public Vector2 outlineDistance
	{
		get { return mOutlineDistance; }
		set { mOutlineDistance = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; }
	}

	// The text as it would be printed: here the text itself.
	public string processedText { get { return mText; } }

	// Nothing is printed, so the printed size is the label's own.
	public Vector2 printedSize { get { return new Vector2(width, height); } }

	// Nothing is printed, so there is nothing to work out again.
	public void ProcessText () { }

	protected UIFont MFont { get { return mFont; } }

	protected bool IsValid { get { return mFont != null || mTrueTypeFont != null; } }

	protected void UpdateNGUIText ()
	{
		NGUIText.bitmapFont = mFont;
	}

	protected Vector2 ApplyOffset (BetterList<Vector3> verts, int start)
	{
		return Vector2.zero;
	}

	protected void ApplyShadow (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, int start, int end, float x, float y) { }
}
