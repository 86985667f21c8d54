/*
 * Shows a gacha's banner images and, when there is more than one, cross-fades between them in an
 * endless loop. Two TextureView layers swap roles through the swap flag. animationNext loads the
 * next banner into the hidden layer, fades the visible layer out and the hidden one in, and
 * schedules itself again when the fade-out finishes. index keeps the banner position across
 * UpdateWidget calls.
 */
using UnityEngine;
using App.Model.Feature;
using App.View.Common;
using Holoville.HOTween;

namespace App.View.Gacha
{
    public class GachaListChildView : ListViewBase
    {
        /// <summary>画像１枚の表示時間</summary>
        private const float SPEED = 0.28f;

        /// <summary>画像変更までの間隔</summary>
        private const float DELAY = 5f;

        [SerializeField]
        private TextureView image;

        [SerializeField]
        private TextureView swapImage;

        [SerializeField]
        private GameObject mask;

        /// <summary>
        /// Position in gacha.banners of the banner last loaded; it wraps to 0 when it passes the
        /// end.
        /// </summary>
        private int index;

        /// <summary>
        /// False while image is the visible layer and true while swapImage is; it flips on each
        /// animationNext.
        /// </summary>
        private bool swap;

        private App.Model.Feature.Gacha gacha;

        public override void UpdateView()
        {

        }

        public override void UpdateWidget (App.Model.ModelBase model)
        {
            if(model != null)
            {
                base.UpdateWidget (model);
            }

            SetMask (true);

            gacha = this.model as App.Model.Feature.Gacha;

            // Guards against a banner list shorter than the previous model's. At least one banner
            // is assumed, since banners[index] is read next.
            if (index >= gacha.banners.Length) 
            {
                index = 0;
            }

            string url = Sy.SyApi.GenerateImageUrl ("feature", gacha.id.ToString (), gacha.banners[index]);

            this.image.SetWebTexture (url, (int)this.image.width, (int)this.image.height);

            // Running tweens on both layers are stopped before a new chain starts, so an earlier
            // animationNext loop does not keep going alongside the new one.
            HOTween.Kill(this.image);
            HOTween.Kill(this.swapImage);

            // バナーを切り替える
            if (gacha.banners.Length > 1)
            {
                this.animationNext();
            }
        }

        /// <summary>ガチャID</summary>
        public int gachaId
        {
            // Valid only after UpdateWidget has set gacha.
            get { return gacha.id; }
        }

        /// <summary>キャッチ用のコライダに対応するマスクグラフィックの表示有効を変更</summary>
        public void SetMask(bool value)
        {
            this.mask.SetActive(value);
        }

        public void animationNext()
        {
            var current = swap ? swapImage : image;
            var next    = swap ? image : swapImage;

            // Example with 3 banners and index 2: index becomes 3, wraps to 0, and banner 0 is
            // loaded into the hidden layer.
            if ((++index) >= gacha.banners.Length)
            {
                index = 0;
            }

            var url = Sy.SyApi.GenerateImageUrl("feature", gacha.id.ToString(), gacha.banners[index]);
            next.SetWebTexture(url, (int)current.width, (int)current.height);
            swap = !swap;

            // Both tweens wait DELAY (5 s) and then run for SPEED (0.28 s). The fade-out's
            // OnComplete calls animationNext again, so a new banner appears about every 5.28 s.
            HOTween.To(
                current,
                SPEED,
                new TweenParms()
                    .Prop("alpha", 0f)
                    .Ease(EaseType.Linear)
                    .Delay(DELAY)
                    .OnComplete(animationNext));

            HOTween.To(
                next,
                SPEED,
                new TweenParms()
                    .Prop("alpha", 1f)
                    .Ease(EaseType.Linear)
                    .Delay(DELAY));
        }
    }
}
