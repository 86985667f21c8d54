/*
 * Shows a gacha's description either as a downloaded image or as text, chosen by the description
 * string, and hides the whole view when there is none. Descriptions that start with "gacha/" are
 * turned into an image URL and loaded by the LoadTexture coroutine into whichever of the NGUI
 * UITexture or uGUI RawImage is assigned. Any other description is written to the text object.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model.Feature;
using App.View.Common;
using App.Util;
using RawImage = UnityEngine.UI.RawImage;

namespace App.View.Gacha
{
    /// <summary>
    /// ガチャの説明を表示するビュー.
    /// </summary>
    public class GachaDescriptionView : ListViewBase
    {
        /// <summary>
        /// 画像
        /// </summary>
        [SerializeField]
        private RawImage image;

        [SerializeField]
        private UITexture texture;

        /// <summary>
        /// テキスト
        /// </summary>
        [SerializeField]
        private GameObject textObject;

        public override void UpdateView()
        {

        }

        public override void UpdateWidget (App.Model.ModelBase model)
        {
            if(model != null)
            {
                base.UpdateWidget (model);
            }

            var payInfo = model as PayInfo;

            // A null or empty description hides this object and stops here. The next call that has
            // a description shows the view again.
            this.gameObject.SetActive(!string.IsNullOrEmpty(payInfo.description));
            if(string.IsNullOrEmpty(payInfo.description))
            {
                return;
            }

            // 画像説明
            if (payInfo.description.StartsWith("gacha/")) {
                if (this.image != null) {
                    this.image.gameObject.SetActive (true);
                }

                if (this.texture != null) {
                    this.texture.gameObject.SetActive (true);
                }

                string url = Sy.SyApi.GenerateImageUrl (payInfo.description);
                CoroutineWrapper.BeginCoroutine (LoadTexture (url), null);
            }
            // テキスト説明
            else {
                this.textObject.SetActive (true);

                // A uGUI Text gets the string with literal backslash-n sequences removed, while a
                // TextView gets it unchanged.
                if (this.textObject.GetComponent<Text>() != null) {
                    this.textObject.GetComponent<Text>().text = payInfo.description.Replace ("\\n", string.Empty);
                } else {
                    this.textObject.GetComponent<TextView>().text = payInfo.description;
                }
            }
        }

        /// <summary>
        /// When a UITexture is assigned, it loads the image itself at the texture's current size
        /// and the RawImage is not touched. Otherwise the RawImage is made transparent during the
        /// download so no stale texture shows. It is restored to white once the new texture is set,
        /// and the WWW is disposed after the texture is taken.
        /// </summary>
        private System.Collections.IEnumerator LoadTexture(string url) {
            if (this.texture != null) {
                yield return this.texture.SetWebTexture(url, (int)this.texture.width, (int)this.texture.height);
                yield break;
            }

            this.image.color = Color.clear;

            UnityEngine.WWW www = new UnityEngine.WWW(url);
            yield return www;
            this.image.texture = www.textureNonReadable;

            this.image.color = Color.white;

            www.Dispose();
        }
    }
}
