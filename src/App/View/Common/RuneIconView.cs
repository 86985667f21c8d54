/*
 * Shows a rune as a base sprite with an icon sprite drawn over it, both taken from the rune atlas.
 * The rune setter fills in the sprite names, and UpdateArtifactIconAddRune applies a fixed small
 * layout.
 */
using App.Model.Master;
using UnityEngine;

namespace App.View.Common
{
    public class RuneIconView : ViewBase
    {
        [SerializeField]
        private UISprite spriteBase;

        [SerializeField]
        private UISprite spriteIcon;

        /// <summary>
        /// ルーンの設定
        /// </summary>
        public Rune rune
        {
            set
            {
                // Rune.Atlas is assigned only when a sprite has no atlas yet, so an atlas set on
                // the prefab is kept.
                if (spriteBase.atlas == null)
                {
                    spriteBase.atlas = Rune.Atlas;
                }
                if (spriteIcon.atlas == null)
                {
                    spriteIcon.atlas = Rune.Atlas;
                }

                spriteBase.spriteName = value.BaseSprite;
                spriteIcon.spriteName = value.IconSprite;
            }
        }

        public void UpdateArtifactIconAddRune()
        {
            // The icon's depth stays one above the base so it draws on top; both sprites become 30
            // by 30 and move to the same local position.
            spriteBase.depth    = 9;
            spriteIcon.depth    = 10;
            spriteBase.height   = 30;
            spriteIcon.height   = 30;
            spriteBase.width    = 30;
            spriteIcon.width    = 30;
            spriteBase.transform.localPosition = new Vector3(30, -30);
            spriteIcon.transform.localPosition = new Vector3(30, -30);
        }
    }
}
