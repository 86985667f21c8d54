using System.Collections;
using UnityEngine;
using App.Util;

/// <summary>
/// UITexture helpers: textures from the resources or from the web.
/// </summary>
public static class UITextureExtension
{
    /// <summary>
    /// Shows the texture given, or else loads texture <paramref name="name"/> of the resource at
    /// <paramref name="path"/>; an empty path clears the texture.
    /// </summary>
    public static void SetTexture(this UITexture texture, string path, string name, bool onbuild = false, Texture2D loaded = null)
    {
        if (loaded != null)
        {
            texture.mainTexture = loaded;
            return;
        }
        if (string.IsNullOrEmpty(path))
        {
            texture.mainTexture = null;
            return;
        }
        Sy.Util.SyResources.LoadRequest(path, onbuild, handle => {
            if (texture != null)
            {
                texture.mainTexture = handle.GetObject<Texture2D>(name);
            }
        });
    }

    /// <summary>
    /// Downloads the image at <paramref name="url"/> and shows it at the given size (a size of 0
    /// keeps the widget's); an empty url clears the texture. Yield on the result to wait for it.
    /// </summary>
    public static Coroutine SetWebTexture(this UITexture texture, string url, int width, int height)
    {
        if (string.IsNullOrEmpty(url))
        {
            texture.mainTexture = null;
            return null;
        }
        return CoroutineWrapper.BeginCoroutine(LoadWebTexture(texture, url, width, height), texture);
    }

    static IEnumerator LoadWebTexture(UITexture texture, string url, int width, int height)
    {
        WWW www = new WWW(url);
        yield return www;
        if (texture != null && string.IsNullOrEmpty(www.error))
        {
            texture.mainTexture = www.texture;
            if (width > 0)
            {
                texture.width = width;
            }
            if (height > 0)
            {
                texture.height = height;
            }
        }
        www.Dispose();
    }
}
