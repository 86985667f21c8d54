/*
 * Keeps a set of floating fireball effects keyed by index, arranged evenly on a horizontal circle
 * around this object. Every frame, Update first recomputes each token's target on the circle and
 * then eases each token toward its target with FollowRate. Each SkillToken loads its start, loop
 * and end effects asynchronously, so its MainEffect stays null until the loop effect has loaded.
 * Add replaces any existing token at the same index, while Remove and Clear let tokens play their
 * end effect before the loop effect is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using Sy.Util;
using App.View.Battle;
using App.Util;

public class SkillTokenView : MonoBehaviour
{
    /// <summary>
    /// スキルトークンを扱うクラス
    /// </summary>
	private class SkillToken
	{
		private const float FloatingSpeed = 90f;
		private const float FloatingHeight = 0.15f;

		public const string EffectFileNameStart = "mls_fireball_start";
		public const string EffectFileNameLoop = "mls_fireball_loop";
		public const string EffectFileNameEnd = "mls_fireball_end";

		public GameObject MainEffect = null;
		public GameObject EndEffect = null;

		public Vector3 TargetPos = Vector3.zero;
		public Vector3 CurrentPos = Vector3.zero;

		private float floatingRot = 0;

		public float TargetScale = 1f;

		private float setScale = 1f;

		GameObject parent = null;

		public SkillToken(GameObject parentObject)
		{
			// A random phase keeps tokens from bobbing in sync.
			floatingRot = Random.value * 360;
			parent = parentObject;

            SyResources.LoadRequest(
                "InBuild/Effect",
                (SyResources.Handle handle) =>
                {
					GameObject obj = handle.GetObject(EffectFileNameLoop, true) as GameObject;
					if(obj != null)
					{
						MainEffect = GameObject.Instantiate(obj) as GameObject;

						MainEffect.transform.parent = parentObject.transform;
						MainEffect.transform.localScale = Vector3.one;
						MainEffect.transform.localPosition = Vector3.zero;
						// CurrentPos starts at the parent's world position, so a new token eases
						// out from the center toward its slot.
						CurrentPos = MainEffect.transform.position;
					}
                }
            );

			SyResources.LoadRequest(
                "InBuild/Effect",
                (SyResources.Handle handle) =>
                {
					GameObject obj = handle.GetObject(EffectFileNameStart, true) as GameObject;
					if(obj != null)
					{
						var start = EffectManager.Spawn(obj);

						start.transform.parent = parentObject.transform;
						start.transform.localScale = Vector3.one;

						// The start effect is attached to MainEffect, so it follows whatever
						// MainEffect holds when this callback runs.
						var attach = SyUtil.GetOrAddConponent<cEffectorAttach>(start);
						attach.targetObject = MainEffect;
					}
                }
            );

            SyResources.LoadRequest(
                "InBuild/Effect",
                (SyResources.Handle handle) =>
                {
					// Holds the prefab, not an instance; End spawns a copy from it.
					EndEffect = handle.GetObject(EffectFileNameEnd, true) as GameObject;
                }
            );
		}

		public static void Initialize()
		{
			// Every pass requests all three effects again; the loop index is not used.
			for(int i = 1; i <= 7; ++i)
			{
				PreloadEffect(EffectFileNameStart, true);
				PreloadEffect(EffectFileNameLoop, false);
				PreloadEffect(EffectFileNameEnd, true);
			}
		}

		static void PreloadEffect(string name, bool isEffect)
		{
			SyResources.LoadRequest(
                "InBuild/Effect",
				false,
                (SyResources.Handle h) =>
                {
					var prefab = h.GetObject<GameObject>(name, true);
					
					if(isEffect)
					{
						// Start and end effects are spawned through EffectManager and left
						// inactive. The loop prefab is instantiated and destroyed right away.
						var spawned = EffectManager.Spawn(prefab);
						spawned.SetActive(false);
					}
					else
					{
						GameObject.Destroy(GameObject.Instantiate(prefab));
					}
				});
		}

		/// <summary>
		/// 指定した位置に近づく
		/// </summary>
		/// <param name="followRate">追従速度 65%だったら0.65f</param>
		public void UpdatePosition(float followRate)
		{
			var targetPosLocal = TargetPos;
			// At 90 degrees per second, one bob cycle takes 4 seconds, with an amplitude of 0.15
			// units.
			floatingRot = (floatingRot + FloatingSpeed * Time.deltaTime) % 360;
			targetPosLocal.y += Mathf.Sin(floatingRot * Mathf.Deg2Rad) * FloatingHeight;

			// The token moves a fixed fraction of the remaining gap each frame. With followRate
			// 0.3 and a gap of 1, it moves 0.3, leaving 0.7.
			Vector3 diff = (targetPosLocal - this.CurrentPos) * followRate;
			this.CurrentPos += diff;

			// Scale and effect position are applied only once the loop effect has loaded.
			if(this.MainEffect == null)
				return;
			// Scale eases toward TargetScale at the same rate, using the uniform x component.
			float scale = this.MainEffect.transform.localScale.x + (this.TargetScale - this.MainEffect.transform.localScale.x) * followRate;

			this.MainEffect.transform.localScale = new Vector3(scale, scale, scale);

			MainEffect.transform.position = CurrentPos * (1f / scale);
		}

		/// <summary>
		/// スケールを指定
		/// </summary>
		/// <param name="scale">Scale.</param>
		public void SetScale(float scale)
		{
			TargetScale = scale;
		}

		/// <summary>
		/// 自身を削除
		/// </summary>
		public void End(bool isDestroy = false)
		{
			if(!isDestroy && EndEffect != null)
			{
				// The scale snaps to 1 and a followRate of 1 jumps straight to the target, so the
				// end effect spawns where the token should be.
				SetScale(1);
				UpdatePosition(1);
                var endEff = EffectManager.Spawn(EndEffect);

				endEff.transform.parent = parent.transform;
				endEff.transform.localScale = Vector3.one;
				endEff.transform.position = MainEffect.transform.position;
			}


			// The loop effect is destroyed whether or not an end effect was played.
			if(MainEffect != null)
			{
				GameObject.Destroy(MainEffect);
				MainEffect = null;
			}
		}
	}

    /// <summary>
    /// フィールドの設定
    /// </summary>
	public float Radius = 3.0f;

	[Range(0f, 1f)]
	public float FollowRate = 0.3f;
	/// <summary>
	/// Vertical offset of the circle above this object.
	/// </summary>
	float Height = 1.5f;

	/// <summary>
	/// Keyed by the caller's index; the layout follows the dictionary's enumeration order.
	/// </summary>
	Dictionary<int, SkillToken> skillTokenList = new Dictionary<int, SkillToken>();
	/// <summary>
	/// The angle in degrees at which the first token is placed.
	/// </summary>
	public float rotY = 180;

    /// <summary>
    /// 保持しているスキルトークンの数
    /// </summary>
    /// <value>The count.</value>
    public int Count { get { return skillTokenList.Count; } }

    bool visible = true;
	public bool Visible
	{
		get
		{
			return visible;
		}
		set
		{
			visible = value;
			foreach(var sk in skillTokenList)
			{
				// Tokens whose loop effect has not loaded yet are skipped.
				if(sk.Value.MainEffect != null)
					sk.Value.MainEffect.SetActive(visible);
			}
		}
	}

	public static void Initialize()
	{
		// Preloads the shared effects once.
		SkillToken.Initialize();
	}

    /// <summary>
    /// 毎フレーム行う更新処理
    /// </summary>
    void Update()
    {
        // スキルトークンの位置
        UpdateSkillTokenPosition();

        // スキルトークンの移動
        foreach (var st in skillTokenList)
        {
            st.Value.UpdatePosition(FollowRate);
        }
    }

	public void SetScale(int index, float scale)
	{
		// Throws KeyNotFoundException if no token exists at this index.
		skillTokenList[index].SetScale(scale);
	}

	/// <summary>
	/// スキルトークンの位置を計算、座標情報のみ更新
	/// </summary>
	void UpdateSkillTokenPosition()
	{
		if (skillTokenList.Count <= 0)
			return;
			
		float angle = rotY;
		// For example, with 4 tokens and rotY 180, the angles are 180, 270, 360 and 450 degrees,
		// which places the tokens at quarter turns around the circle.
		float angleStep = 360f / skillTokenList.Count;

		foreach (var st in skillTokenList)
		{
			var item = st.Value;

            // Only the targets are updated here. UpdatePosition moves each token toward its target
            // later in the same frame.
            item.TargetPos.x = transform.position.x + Mathf.Cos(angle * Mathf.Deg2Rad) * Radius;
            item.TargetPos.y = transform.position.y + Height;
            item.TargetPos.z = transform.position.z + Mathf.Sin(angle * Mathf.Deg2Rad) * Radius;

			angle += angleStep;
		}
	}

    /// <summary>
    /// スキルトークンを使用せずゲームオブジェクトを削除
    /// </summary>
    public void Clear(bool isDestroy = false)
	{
		foreach(var st in skillTokenList)
		{
			st.Value.End(isDestroy);
		}


		// The dictionary is emptied after the loop because removing entries during enumeration
		// would throw.
		skillTokenList.Clear();
	}

    /// <summary>
    /// スキルトークンを追加
    /// </summary>
    public void Add(int index)
	{
		// Removing first lets a duplicate index replace the old token, which plays its end effect,
		// instead of Dictionary.Add throwing.
		Remove(index);
		SkillToken skill = new SkillToken(this.gameObject);
		skillTokenList.Add(index, skill);
    }

    /// <summary>
    /// スキルトークンを削除
    /// </summary>
    public void Remove(int index)
	{
		if (skillTokenList.ContainsKey(index))
		{
			skillTokenList[index].End();
			skillTokenList.Remove(index);
		}
	}
}
