/*
 * Loads a card thumbnail from Resources into the base card texture whenever itemTextureName is
 * assigned.
 */
using System.Text;
using UnityEngine;
using App.Util;

/// <summary>
/// 自動合成画面のテクスチャを管理するクラス。
/// </summary>
public class AutoComposeController : MonoBehaviour
{
    /// <summary>
    /// 素材カードに表示するテクスチャファイルの名前
    /// </summary>
    [SerializeField]
    private string textureFileName;

    /// <summary>
    /// ベースになるカード
    /// </summary>
    [SerializeField]
    private UITexture baseItemTexture;

    /// <summary>
    /// 素材カードに表示するテクスチャを管理するクラス
    /// </summary>
    [SerializeField]
    private GameObject materialObjectAnimator;
	
	void Start ()
    {
        
	}

    //プロパティ
    public string itemTextureName
    {
        set
        {
            // The name is used twice: a value of X loads Artifact/Thumbnail/X/X, an asset inside a
            // folder of the same name. If nothing loads, the as cast leaves the texture null.
            StringBuilder path = new StringBuilder();
            path.Append("Artifact/Thumbnail/");
            path.Append(value);
            path.Append("/");
            path.Append(value);
            baseItemTexture.mainTexture = Resources.Load(path.ToString(), typeof(Texture)) as Texture;
        }
    }
}
