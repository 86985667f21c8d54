/*
 * Applies a localized value to the attached widget. A label that is its input's own label gets the
 * value as the input's default text; any other label gets it as text. For a sprite, the value
 * becomes the normal sprite of a parent button that tweens that sprite. The current language's
 * Atlas resource is then loaded, and the atlas with the same name is swapped in when loading
 * completes. Null or empty values change nothing.
 */
using UnityEngine;
using Sy.Util;

namespace App.NGUI
{
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class NGUIUILocalize : UILocalize
    {
        public override string value
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    UIWidget widget = GetComponent<UIWidget>();
                    UILabel label = widget as UILabel;
                    UISprite sp = widget as UISprite;

                    if (label != null)
                    {
                        // 文字列を再セットするすべが用意されていないので、InputのDefaultTextをラベルに変更してセットしている
                        UIInput input = NGUITools.FindInParents<UIInput>(label.gameObject);
                        if (input != null && input.label == label)
                        {
                            input.defaultText = value;
                        }
                        else
                        {
                            label.text = value;
                        }
                    }
                    else if (sp != null)
                    {
                        UIButton button = NGUITools.FindInParents<UIButton>(sp.gameObject);
                        if (button != null && button.tweenTarget == sp.gameObject)
                        {
                            button.normalSprite = value;
                        }

                        string atl = Localization.language + "/Atlas";
                        SyResources.LoadRequest(atl, (SyResources.Handle handle) =>
                        {
                            // sp.atlas.name is read when the load completes, so the sprite must
                            // still have an atlas assigned at that point.
                            sp.atlas = handle.GetObject<UIAtlas>(sp.atlas.name);
                        });
                    }
                }
            }
        }
    }
}
