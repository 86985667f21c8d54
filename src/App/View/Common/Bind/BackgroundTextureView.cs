using System.Collections;
using UnityEngine;
using App.Util;
using Sy.Util;

namespace App.View.Common.Bind
{
    /// <summary>
    /// My page background: loads the texture named by the bound background id from "mypage/&lt;id&gt;"
    /// into the UITexture. isLoadingTexture stays true until the load has ended, so the panel can
    /// wait for it before fading in.
    /// </summary>
    public class BackgroundTextureView : BindTextureView
    {
        public static bool isLoadingTexture = false;

        public override void UpdateView()
        {
            var backgroundId = this.GetByPath(this.BindPath) as string;
            if (!string.IsNullOrEmpty(backgroundId))
            {
                isLoadingTexture = true;
                CoroutineWrapper.BeginCoroutine(LoadTexture(backgroundId), this);
            }
        }

        private IEnumerator LoadTexture(string backgroundId)
        {
            string path = BattleServer.Shared.Util.Util.PathCombine("mypage", backgroundId);
            yield return SyResources.Load(path, false, handle =>
            {
                texture.mainTexture = handle.GetObject<Texture2D>(backgroundId, true);
            });
            isLoadingTexture = false;
        }
    }
}
