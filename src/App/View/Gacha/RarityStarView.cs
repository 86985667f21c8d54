/*
 * Starts the star's shine particles once a value is bound. The isPlaying check keeps repeated
 * updates from restarting the effect.
 */
using App.View.Common.Bind;
using UnityEngine;

namespace App.View.Gacha
{
    /// <summary>
    /// ガチャ当選アイテムのレアリティを表す星を表示するビュー.
    /// </summary>
    public class RarityStarView : BindSingleView
    {
        /// <summary>
        /// 星パーティクル
        /// </summary>
        [SerializeField]
        private ParticleSystem shine = null;

        public override void UpdateView()
        {
            var obj = this.GetByPath(this.BindPath);
            if (obj == null)
            {
                return;
            }

            if (!this.shine.isPlaying)
            {
                this.shine.Play();
            }
        }
    }
}
