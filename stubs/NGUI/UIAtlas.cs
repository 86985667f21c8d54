// Stand-in for NGUI's UIAtlas, UISpriteData and UIFont (NGUI is not available here): an atlas is a
// material and a list of named sprite rectangles; a font names its atlas.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	internal UISpriteData GetSprite (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sp in mSprites)
			if (sp != null && sp.name == name) return sp;
		return null;
	}

	public BetterList<string> GetListOfSprites ()
	{
		BetterList<string> list = new BetterList<string>();
		foreach (UISpriteData sp in mSprites)
			if (sp != null) list.Add(sp.name);
		return list;
	}
}

public class UIFont : MonoBehaviour
{
	[SerializeField] UIAtlas mAtlas;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public bool premultipliedAlphaShader { get { return false; } }

	public bool packedFontShader { get { return false; } }
}
