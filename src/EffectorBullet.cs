/*
 * Update adds up the time since Start, and that total alone decides whether the bullet lands or
 * keeps moving. While a target is set, the position is recomputed from the start point each frame
 * instead of being stepped.
 */
using System;
using App.Util;
using UnityEngine;

/// <summary>
/// 呪文により発射される魔法弾のスクリプト。魔法弾の挙動は次の通り。
/// １．発射されて landingTime 秒後に target に着弾する。
/// ２．landingTime が 0 以下の場合、即座に着弾する。
/// ３．targetObject が null の時は正面に向かって直進する。
/// </summary>
public class EffectorBullet : MonoBehaviour
{

    /// <summary>
    /// 迎撃する対象のオブジェクト
    /// </summary>
    public GameObject targetObject;
                                      
    /// <summary>
    /// ゲームオブジェクトの初期位置
    /// </summary>
	private Vector3 startPos;

    /// <summary>
    /// ゲームオブジェクトが尽きたらポインタが消滅するまで蓄積される時間
    /// </summary>
    private float totalTime;

    // Use this for initialization
    void Start ()
    {
        // 初期位置を記録しておく。
        startPos = gameObject.transform.position;

        // 経過時間は動的確保された時点では０なので明示的に０にする。
        totalTime = 0.0f;
    }
    public GameObject landingEffect;
    public float landingTime = 0.5f;
    [Range(0.0f, 1.0f)]
    public float startSpeed = 0.33f;

    [Range(0.0f, 1.0f)]
    public float landingSpeed = 0.33f;

    // Update is called once per frame
    void Update( )
    {
        // 経過時間を積算
        this.totalTime += Time.deltaTime;

        // Landing is checked before moving, so a landingTime of 0 or less lands on the first
        // Update, and the curve below only ever gets a fraction below 1.
        if (landingTime <= 0.0f || this.totalTime >= landingTime)
        {
            // エフェクト(SEもこちら)を生成して着弾地点などに出してあげる。
            if (landingEffect != null)       // Prefabが設定されていれば・・・
            {
                // 爆発などをインスタンス化。
                GameObject effectObject;
                effectObject = Instantiate(landingEffect) as GameObject;
                effectObject.transform.parent = gameObject.transform.parent; // 親を着弾するオブジェクトの親と同じにしておく⇒戦闘終了時に一緒に破棄される
                effectObject.transform.position = gameObject.transform.position;
                effectObject.transform.localRotation = Quaternion.identity;
                effectObject.transform.localScale = Vector3.one;

            }

            // このクラスを付けている魔法弾を破棄
            GameObject.Destroy(gameObject);
        }
        else    // landingが 0.0より大きい場合は設定した時間だけかけてtargetObjectに向かって行く
        {
            // Without a target the bullet moves a fixed 0.2 units along its forward axis each
            // frame, not scaled by deltaTime, until landingTime runs out.
            if (targetObject != null)   // targetが指定されていれば
            {
                // The two inner curve points lie on the straight line from start to target, at
                // fractions startSpeed and 1 - landingSpeed; with the defaults of 0.33 they sit at
                // 33% and 67% of the way. The target's position is read again each frame, so the
                // path follows a moving target.
                var point3a = Vector3.Lerp(startPos, targetObject.transform.position, startSpeed);
                var point3b = Vector3.Lerp(startPos, targetObject.transform.position, 1.0f - landingSpeed);
                var spline = new BezierCurve(startPos, point3a, point3b, targetObject.transform.position);

                // とりあえず単純に対象オブジェクトに向かって動かしておく
                gameObject.transform.position = spline.GetTimePoint(totalTime / landingTime);
                gameObject.transform.LookAt(targetObject.transform.position);
            }
            else
            {
                // targetObjectが未指定なら自分の正面に向かって進む
                gameObject.transform.position += gameObject.transform.forward * 0.2f;
            }
        }
    }
}
