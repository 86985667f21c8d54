/*
 * At Awake, gives the particle renderer its own material copy, drawn 7 queue steps after the
 * original.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

public class ParticleStar : MonoBehaviour
{
    private int depth = 7;

    void Awake()
    {
        var particleSystem = this.GetComponent<ParticleSystem>().GetComponent<Renderer>();
        particleSystem.material = SetDepth(depth, particleSystem.material);
        DebugWrap.Log(particleSystem.material.name);
    }

    /// <summary>
    /// マテリアルにRenderQueueを設定し、返す
    /// </summary>
    /// <param name="depth"></param>
    /// <param name="material"></param>
    /// <returns></returns>
    public Material SetDepth(int depth, Material material)
    {
        // Stores the depth, copies the material, and sets the copy both as the renderer's
        // sharedMaterial and as the return value; a material at queue 3000 with depth 7 yields
        // 3007.
        this.depth = depth;

        //複製する
        var m = new Material(material);
        m.hideFlags = HideFlags.DontSave;
        //プロパティのコピー
        m.CopyPropertiesFromMaterial(material);
        //天地の設定
        m.renderQueue = material.renderQueue + depth;
        (this.GetComponent<Renderer>()).sharedMaterial = m
           ;
        return m;
    }
}
