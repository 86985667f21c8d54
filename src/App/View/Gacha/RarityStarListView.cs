/*
 * Draws a row of star prefabs for a bound rarity value, one star per rarity point, and rebuilds
 * the children on every UpdateView. Every star in the row shares one sprite, picked by the rarity.
 */
using App.View.Common;
using App.View.Common.Bind;
using UnityEngine;

namespace App.View.Gacha
{
    /// <summary>
    /// ガチャ当選アイテムのレアリティを表す星群を表示するビュー.
    /// </summary>
    public class RarityStarListView : BindSingleView
    {
        /// <summary>
        /// レアリティ表示を行うためのプレハブ
        /// </summary>
        [SerializeField]
        private GameObject prefabRarityStar = null;

        /// <summary>
        /// 各star間のoffset値
        /// </summary>
        [SerializeField]
        private float offset = 0.0f;

        public override void UpdateView()
        {
            this.ClearChild();

            // A null bound value leaves the row empty, since the children were already cleared.
            var obj = this.GetByPath(this.BindPath);
            if (obj == null)
            {
                return;
            }

            // The bound value is unboxed as an int, and a rarity of 0 creates no stars.
            var rarity = (int)obj;
            var youStars = new RarityStarView[rarity];
            for (int i = 0; i < rarity; i++)
            {
                var youStar = youStars[i];
                youStar = NGUITools.AddChild(this.gameObject, this.prefabRarityStar).GetComponent<RarityStarView>();
                // Stars are spaced along x by offset: rarity 3 with an offset of 30 puts them at
                // 0, 30 and 60.
                youStar.transform.localPosition = new Vector3(this.offset * i, 0);

                var spriteView = youStar.GetComponentInChildren<SpriteView>();
                spriteView.color = Color.white;
                // Rarity 5 and up is gold, 4 is silver and 3 is bronze. Below 3 uses the silver
                // sprite with a fixed tint, which is why the colour is reset to white first.
                if (rarity >= 5)
                {
                    spriteView.spriteName = "af_rarity_gold";
                }
                else if (rarity >= 4)
                {
                    spriteView.spriteName = "af_rarity_silver";
                }
                else if (rarity >= 3)
                {
                    spriteView.spriteName = "af_rarity_bronze";
                }
                else
                {
                    spriteView.spriteName = "af_rarity_silver";
                    spriteView.color = new Color(74f / 255f, 139f / 255f, 176f / 255f, 1);
                }
            }
        }
    }
}
