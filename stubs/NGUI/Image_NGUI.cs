// Stand-in for Image_NGUI, a uGUI image drawn from an NGUI atlas (the plug-in is not available here):
// it keeps the atlas, the sprite name and the mesh type; MakePixelPerfect sizes it to the sprite.
using UnityEngine;
using UnityEngine.UI;

public class Image_NGUI : MaskableGraphic
{
	public UIAtlas atlas;
	public string spriteName;
	public SpriteMeshType meshType = SpriteMeshType.Tight;

	public void UpdateSprite (string name)
	{
		spriteName = name;
	}

	public void MakePixelPerfect ()
	{
		UISpriteData sp = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sp != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sp.width, sp.height);
	}
}
