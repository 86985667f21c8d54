/*
 * Shows an NPC icon by using the given NPC id as the sprite name on the icon and on every shadow
 * sprite.
 */
using UnityEngine;

namespace App.View.Common
{
    public class NpcIconView : ViewBase
    {
        [SerializeField]
        private UISprite spriteIcon;

        [SerializeField]
        private UISprite[] listSpriteShadow;

        /// <summary>
        /// NPCのIDを設定
        /// </summary>
        public string npcId
        {
            set
            {
                spriteIcon.spriteName = value;

                foreach (var shadow in listSpriteShadow)
                {
                    shadow.spriteName = value;
                }
            }
        }
    }
}
