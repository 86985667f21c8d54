/*
 * Once, at Start, raises the render queue of this object's renderer material by queue; objects
 * without a Renderer are left alone.
 */
using UnityEngine;

/// <summary>
/// アタッチされたパーティクルのマテリアルのレンダーキューをランキング子の現在の正しいレンダーキューに設定する。
/// + 任意の数の queueを付けて前後関係をずらす事も可能。
/// 
/// </summary>
[AddComponentMenu("Custom/Scripts/Particle/FrontNGUI")]
public class ParticleForNGUI:MonoBehaviour
{
    public int queue = 1;

    void Start()
    {
        if (!gameObject.GetComponent<Renderer>())
        {
            return;
        }
        // Reading material gives this renderer its own copy, so other users of the shared material
        // keep their queue.
        gameObject.GetComponent<Renderer>().material.renderQueue += queue;
    }

    void Update()
    {
    }
}
