using System.Text;
using UnityEngine;
using App.Util;

public class AutoComposeAppearCardSet : MonoBehaviour
{
    //受け皿テクスチャー
    [SerializeField]
    private UITexture itemTexture;

    // Use this for initialization
    void Start()
    {

        ChangeTexture("test");

    }

    // Update is called once per frame
    void Update()
    {

    }

    //プロパティ
    public string itemTextureName
    {
        // The name is used as both folder and file, so "abc" loads "Artifact/Thumbnail/abc/abc". A
        // missing resource leaves the texture null.
        set
        {
            StringBuilder path = new StringBuilder();
            path.Append("Artifact/Thumbnail/");
            path.Append(value);
            path.Append("/");
            path.Append(value);
            itemTexture.mainTexture = Resources.Load(path.ToString(), typeof(Texture)) as Texture;
        }
    }

    /// <summary>
    /// テクスチャーを変更する
    /// </summary>
    /// <param name="textureFileName">Texture file name.</param>
    public void ChangeTexture(string textureFileName)
    {
        itemTexture.mainTexture = Resources.Load("Artifact/Thumbnail/ogfhd000480/ogfhd000480", typeof(Texture)) as Texture;
    }
}
