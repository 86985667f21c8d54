// Stand-in for NGUI's UIBasicSprite, UISprite and UITexture (NGUI is not available here): they keep
// their atlas, sprite name, texture and fill; nothing is drawn.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	[SerializeField] protected Flip mFlip = Flip.Nothing;
	[SerializeField] protected float mFillAmount = 1f;

	public Flip flip
	{
		get { return mFlip; }
		set { mFlip = value; }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	// Takes the size of the sprite in the atlas, when the atlas holds it.
	public override void MakePixelPerfect ()
	{
		UISpriteData sp = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		if (sp == null) return;
		width = sp.width;
		height = sp.height;
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Shader mShader;
	[SerializeField] Material mMat;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public Shader shader
	{
		get { return mShader; }
		set { mShader = value; }
	}

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	// Takes the size of the texture.
	public override void MakePixelPerfect ()
	{
		if (mTexture == null) return;
		width = mTexture.width;
		height = mTexture.height;
	}
}
