/*
 * Auto-attack icon for quest battles. It counts down a skill charge, draws that charge on fill
 * sprites, and toggles auto attack on a long press. Recharge starts a countdown that Update lowers
 * each frame unless paused. A tap while charging plays an error sound, and a tap when ready calls
 * OnUseSkill. OnPress and OnRelease drive a press timer: at 0.15 s the icon vibrates, and at 0.5 s
 * auto attack flips and a short-lived on/off effect is spawned. Animator layer 2 shows idle versus
 * usable, layer 1 the end of the cooldown, and layer 0 the press feedback.
 */
using UnityEngine;
using Sy.Util;

namespace App.View.Quest
{
	[ExecuteInEditMode]
	public class QuestProcessAutoAttackIconView : ViewBase
	{
		const float ChangePressTime = 0.5f;
		const float IconVibrationTime = 0.15f;

		[SerializeField]
		UISprite hand;
		[SerializeField]
		UISprite baseCover;
		[SerializeField]
		UISprite autoSprite;
		[SerializeField]
		UISprite[] gaugeSprite;
		[SerializeField]
		GameObject OnEffect;
		[SerializeField]
		GameObject OffEffect;

		/// <summary>
		/// Pause
		/// </summary>
		[HideInInspector]
		public bool Pause;
		/// <summary>
		/// ステータス表示しないやつの時に停止する用
		/// </summary>
		[HideInInspector]
		public bool StatusPause;
		/// <summary>
		/// スキル使用時
		/// </summary>
		public System.Action OnUseSkill;
		/// <summary>
		/// 自動攻撃が変化した時の自動攻撃の状態
		/// </summary>
		public System.Action<bool> OnChangeEnabled;

		/// <summary>
		/// 自動戦闘が有効かどうか
		/// </summary>
		public bool AutoAttackEnabled
		{
			get;
			protected set;
		}

		/// <summary>
		/// 解放を押している
		/// </summary>
		bool isPress = false;
		/// <summary>
		/// 自動攻撃ON/OFF切り替えをしたかどうか
		/// </summary>
		bool toggled = false;
		/// <summary>
		/// 長押しに突入するまでの押されている時間
		/// </summary>
		float pressTime = 0f;
		/// <summary>
		/// チャージ中に押された判定
		/// </summary>
		bool tapError = false;
		/// <summary>
		/// チャージ時間
		/// </summary>
		float chargeTime = 0f;
		/// <summary>
		/// チャージカウンタ
		/// </summary>
		float chargeCounter = 0f;

		/// <summary>
		/// チャージの正規化した値
		/// </summary>
		float normlizeChargeTime
		{
			// Gives the remaining fraction of the charge, from 1 after Recharge down to 0. For
			// example, a duration of 4 with 1 s elapsed gives 3/4 = 0.75. A zero chargeTime
			// returns 0, which avoids dividing by zero once Update has reset it.
			get
			{
				if (chargeTime == 0f) return 0;
				return chargeCounter / chargeTime;
			}
		}

		UnityEngine.Animator animator;

		/// <summary>
		/// Does nothing when the object has no Animator.
		/// </summary>
		void Play(string name, int layer = 0, float normalizedTime = 0)
		{
			if (animator == null) animator = GetComponent<UnityEngine.Animator>();
			if (animator == null) return;

			animator.Play(name, layer, normalizedTime);
		}

		/// <summary>
		/// スキルを使用できるかどうか
		/// </summary>
		public bool CanUse
		{
			get
			{
				// Usable only when no charge remains and the icon is not grayed out.
				if (normlizeChargeTime > 0)
				{
					return false;
				}
				if (IsGrayOut) return false;

				return true;
			}
		}

		bool isGrayOut = false;

		public bool IsGrayOut
		{
			get { return isGrayOut; }
			// Graying out fills the base cover completely. Clearing it redraws the gauge and, once
			// the charge is done, switches layer 2 to CanUse unless that state is already playing,
			// so the animation is not restarted.
			set
			{
				isGrayOut = value;
				if (isGrayOut)
				{
					baseCover.fillAmount = 1f;
					Play("Idle", 2, 0);
				}
				else
				{
					UpdateIndicator(normlizeChargeTime);
					if (normlizeChargeTime == 0 && animator != null)
					{
						if (!animator.GetCurrentAnimatorStateInfo(2).IsName("CanUse"))
						{
							Play("CanUse", 2, 0);
						}
					}
				}
			}
		}

		public override void Awake()
		{
			animator = GetComponent<UnityEngine.Animator>();
		}

		/// <summary>
		/// 自動戦闘を切り替える
		/// </summary>
		/// <returns>押して切り替えた場合はtrue</returns>
		public bool SetAutoAttackEnabled(bool enabled, float normalizedTime = 0f)
		{
			// Switching on is refused during the battle tutorial and returns false with no state
			// change; switching off always applies.
			if (Util.TutorialManager.Instance.BattleTutorialEnabled && enabled
				) return false; // チュートリアル戦闘中でonにしようと処理

			AutoAttackEnabled = enabled;

			SyAudio.PlaySystemSE( "sys_orb_revival");

			// When on, the label and the gauges share the orange color; when off, the gauges turn
			// cyan while the label gets a translucent gray.
			Color color;
			if (enabled)
			{
				color = new Color32( 255,138,0,255);
				autoSprite.color = color;
			}
			else
			{
				color = Color.cyan;
				autoSprite.color = new Color32( 120,120,120,154);
			}
			foreach (var g in gaugeSprite)
			{
				g.color = color;
			}

			if (OnChangeEnabled != null)
			{
				OnChangeEnabled(this.AutoAttackEnabled);
			}
			return true;
		}

		/// <summary>
		/// チャージ開始
		/// </summary>
		/// <param name="duration">チャージ時間</param>
		public void Recharge(float duration)
		{
			// A zero duration plays CanUse at once and leaves nothing for Update to count down.
			chargeTime = chargeCounter = duration;
			if (chargeTime > 0) Play("Idle", 2, 0);
			else Play("CanUse", 2, 0);
		}

		public void Clear()
		{
			chargeTime = 0;
			chargeCounter = 0;
			// With amount 1, the gauges are emptied when auto attack is on, and the base cover is
			// filled completely when it is off.
			UpdateIndicator(1);
			Play("Idle", 2, 0);
		}

		void Update()
		{
			//チャージ中
			if (chargeCounter > 0f)
			{
				// Pause or StatusPause stops the countdown, but the indicator is still redrawn
				// every frame.
				if (!Pause && !StatusPause) chargeCounter -= UnityEngine.Time.deltaTime;
				if (chargeCounter <= 0f)
				{
					SyAudio.PlaySystemSE( "sys_command");
					// The sound always plays, but the ready animations play only when auto attack
					// is off and the icon is not grayed out.
					if (!AutoAttackEnabled && !IsGrayOut)
					{
						Play("CoolEnd", 1, 0);
						Play("CanUse", 2, 0);
					}

					// Resetting chargeTime makes the normalized value read 0 even if the counter
					// went slightly below zero.
					chargeTime = 0f;
				}

				UpdateIndicator(normlizeChargeTime);
			}

			//押されている
			if (isPress && !IsGrayOut)
			{
				// True only on the frame the timer crosses 0.15 s, so the vibration starts once
				// per press.
				if (pressTime < IconVibrationTime && pressTime + UnityEngine.Time.deltaTime >= IconVibrationTime)
				{			
					Play("IconVibration", 0, 0);
				}
				pressTime += UnityEngine.Time.deltaTime;
				if (pressTime >= ChangePressTime)
				{
					// Clearing isPress limits a hold to one toggle. Setting toggled keeps the
					// click that follows the release from playing the tap-error sound.
					isPress = false;
					toggled = true;
					if (SetAutoAttackEnabled(!AutoAttackEnabled))
					{
						// The effect is spawned only when the switch was accepted.
						if (AutoAttackEnabled) SetOnEffectActive();
						else SetOffEffectActive();
					}

					Play("Idle", 0, 0);
				}
			}
		}

		void UpdateIndicator(float amount)
		{
			// Amount is the remaining charge fraction. When auto attack is on, the gauges fill to
			// 1 - amount (0.75 remaining gives 0.25). When it is off, the gauges stay full and the
			// base cover shows the remaining fraction.
			if (AutoAttackEnabled)
			{
				foreach (var g in gaugeSprite)
				{
					g.fillAmount = 1 - amount;
				}
				baseCover.fillAmount = IsGrayOut ? 1 : 0;
			}
			else
			{
				foreach (var g in gaugeSprite)
				{
					g.fillAmount = 1;
				}
				baseCover.fillAmount = IsGrayOut ? 1 : amount;
			}
		}

		public void OnClick()
		{
			if (normlizeChargeTime > 0)
			{
				// tapError limits the error sound to once until the next tap made while the skill
				// is ready.
				if (!toggled && !tapError)
				{
					SyAudio.PlaySystemSE( "sys_taperror_a");
					tapError = true;
				}
			}
			else
			{
				tapError = false;
				if (OnUseSkill != null) OnUseSkill();
			}
		}

		public void OnPress()
		{
			// Without an OnUseSkill handler, press and release are ignored, so a long press cannot
			// toggle auto attack.
			if (OnUseSkill == null) return;

			isPress = true;
			toggled = false;
			pressTime = 0f;
		}

		public void OnRelease()
		{
			if (OnUseSkill==null) return;

			isPress = false;
			Play("Idle", 0, 0);
		}

		void SetOnEffectActive()
		{
			// The clone is placed under the original's parent at the local origin and destroyed
			// after one second.
			UnityEngine.GameObject clone = GameObject.Instantiate(OnEffect) as UnityEngine.GameObject;
			clone.SetActive(true);
			clone.transform.parent = OnEffect.transform.parent;
			clone.transform.localPosition = UnityEngine.Vector3.zero;

			StartCoroutine(DestroyWait(clone, 1.0f));
		}
		void SetOffEffectActive()
		{
			UnityEngine.GameObject clone = GameObject.Instantiate(OffEffect) as UnityEngine.GameObject;
			clone.SetActive(true);
			clone.transform.parent = OnEffect.transform.parent;
			clone.transform.localPosition = UnityEngine.Vector3.zero;
			StartCoroutine(DestroyWait(clone, 1.0f));
		}

		System.Collections.IEnumerator DestroyWait(UnityEngine.GameObject go, float delay)
		{
			yield return new UnityEngine.WaitForSeconds(delay);
			// The null check covers a clone that was destroyed while the coroutine waited.
			if (go != null) GameObject.Destroy(go);
		}
	}
}
