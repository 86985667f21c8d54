/*
 * A command button for one skill or item slot. Setting skillId loads the skill's icon and anima
 * frame, and MagicCost or ItemCount set the label and CommandType. A radial gauge shows recharge:
 * Recharge starts a countdown that Update runs down each frame, writing the remaining fraction to
 * the gauge and playing a sound when it reaches zero. CheckTapEnableAndAlertSound refuses taps
 * while that countdown runs.
 */
using System;
using UnityEngine;
using App.Model.Master;
using App.View.Common.Button;
using Sy.Util;
using BattleServer.Shared.Logic;

namespace App.View.Quest
{
	using Skill = App.Model.Master.Skill;
	public class QuestProcessCommandIconView : ControllerEventButton
	{
		public enum Type : int 
		{ 
			Magic, 
			Item, 
		}

		[SerializeField] private CommandIconLightView	light;				    // 光.
		[SerializeField] private UISprite	spriteRadialIndicator = null;		// Radial.
		[SerializeField] private UISprite spriteAnimaFrame = null;              // アニマスキル.
		[SerializeField] private App.View.Common.TextView magicCostLabel;	    // コスト表示.
		[SerializeField] private UISprite commandIcon;				            // アイコン.

		[HideInInspector]
		public string	CommandName = string.Empty;
		[HideInInspector]
		public string	Description = string.Empty;

		/// <summary> ロックされているかどうか </summary>
		public bool		IsLock	= false;

		/// <summary> 技のならびスロット位置 </summary>
		public int		SlotIndex = 0;

		/// <summary> 特技 </summary>
		public	bool	IsSpecial = false;

		public bool		IsOpen = true;	    // チュートリアル用.

		private float	chargeTime;			// 再チャージにかかる時間.
		private float	chargeCounter;		// チャージ計測.
		private	bool	tapError;

		private int		sId;
		public int skillId
		{
			get
			{
				return sId;
			}
			set
			{
				sId = value;
				// A negative id disables the button and hides the icon. Otherwise the gauge is
				// emptied and the skill is looked up, and the lookup result is used without a null
				// check.
				if (value < 0)
				{
					buttonEnabled = false;
					HideIcon();
				}
				else
				{
					// いったん空にしておく
					ChargeEmpty();
					Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(value);
					SetIcon(skill.icon);
					spriteAnimaFrame.gameObject.SetActive(skill.isAnimaSkill);
				}
			}
		}

		private int		magicCost;			// MP
		public int MagicCost
		{
			get
			{
				return magicCost;
			}
			set
			{
				magicCost = value;

				// A cost of 12 shows "M12" and makes this a Magic command; a cost of 0 or less
				// hides the label and leaves CommandType unchanged.
				if ( magicCost > 0 )
				{
					magicCostLabel.gameObject.SetActive(true);
					magicCostLabel.text = "M" + value;

					CommandType = Type.Magic;
				}
				else
				{
					magicCostLabel.gameObject.SetActive(false);
				}
			}
		}


		private int		itemCount;			// ItemCount
		public int ItemCount
		{
			get
			{
				return itemCount;
			}
			set
			{
				itemCount = value;

				// The count label is always shown, even for 0 ("×0").
				magicCostLabel.gameObject.SetActive(true);
				magicCostLabel.text = "×" + value;

				CommandType = Type.Item;
			}
		}

		private int		skillTokenCount;	// スキルトークンのコスト
		public int SkillTokenCount
		{
			get
			{
				return skillTokenCount;
			}
			set
			{
				skillTokenCount = value;
			}
		}

		public Type CommandType { get; protected set; }

		public override bool buttonEnabled
		{
			get
			{
				return base.buttonEnabled;
			}

			set
			{
				base.buttonEnabled = value;
				// The gauge is reapplied so that a disabled button shows a fill of 1 at once.
				UpdateIndicator(normlizeChargeTime);
			}
		}

		private float	normlizeChargeTime
		{
			// チャージ経過率を 0.0 ～ 1.0 で返す.
			get
			{
				// もし、技を撃てない状態（スタンなど）だったら必ず 1.0 で返す.
				if ( !buttonEnabled ) return 1;

				// エラー防止.
				if ( chargeTime == 0 ) return 0;

				// This is the fraction still to charge: with chargeTime 4 and 1 second left it is
				// 0.25. 1 draws an empty gauge and 0 a full one.
				return chargeCounter / chargeTime;
			}
		}

		/// <summary>
		/// アイコンをセットする
		/// </summary>
		/// <param name="fileName"></param>
		public void SetIcon(string fileName)
		{
			commandIcon.atlas = new Skill().GetAtlas(fileName);	// skill_hoge
			
			if (commandIcon.atlas != null)
			{
				commandIcon.spriteName = fileName;
				ShowIcon();
				return;
			}

			//	 無いので非表示
			HideIcon();
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// MethodName : Recharge
		/// Summary    : スキルコストのチャージ
		/// </summary>
		public void Recharge(float duration)
		{
			// Recharge only lengthens a countdown: with 2 seconds left, a duration of 3 restarts
			// it at 3, and a duration of 1 is ignored.
			if( chargeCounter >= duration ) return;

			chargeTime = chargeCounter = duration;
		}


		/// <summary>
		/// MethodName : HideIcon
		/// Summary    : アイコンを非表示にする
		/// </summary>
		private void HideIcon()
		{
			commandIcon.gameObject.SetActive(false);
		}

		/// <summary>
		/// MethodName : ShowIcon
		/// Summary    : アイコンを表示する
		/// </summary>
		private void ShowIcon()
		{
			commandIcon.gameObject.SetActive(true);
		}

		/// <summary>チャージを空にする</summary>
		private void ChargeEmpty()
		{
			// 再チャージは行いません
			chargeTime		= 0;
			chargeCounter	= 0;

			UpdateIndicator(1.0f);		// 1.0f でゲージが切れます.
		}

		/// <summary>チャージを満タンにする</summary>
		public void ChargeFull()
		{
			// 再チャージは行いません
			chargeTime		= 0;
			chargeCounter	= 0;

			UpdateIndicator(0.0f);		// 0.0f でゲージが満タンになります.
		}

		void Update()
		{
			// The gauge only moves while a countdown is running; otherwise it keeps its last
			// value.
			if ( chargeCounter > 0 )
			{
				chargeCounter -= Time.deltaTime;         
				if ( chargeCounter <= 0 )		// ゲージが切れた
				{
					SyAudio.PlaySystemSE( "sys_command" );
					chargeTime	= 0;
				}

				float cn = normlizeChargeTime;
				if ( cn > 0 )
				{
					cn = Mathf.Max(cn, 0.01f);  // ケアしないと0になった瞬間「センッ」と軸がブレる.
				}
				UpdateIndicator(cn);
			}
		}

		/// <summary>Radialの更新</summary>
		private void UpdateIndicator(float amount)
		{
			// ロックされていたら 1.0f
			if ( IsLock )
			{
				amount = 1.0f;
			}

			// ゲージ表示反映
			spriteRadialIndicator.fillAmount = amount;

			// フラッシュ表現をセットする
			light.gameObject.SetActive(IsSpecial && amount == 0);
		}

		// Tap できるかチェックし、エラー音を鳴らす.
		public bool CheckTapEnableAndAlertSound()
		{
			// チャージ減少中に押された
			if ( chargeCounter > 0 )
			{
				// Radial ゲージは動かしません.

				// まだエラー発生中でなければ エラー音を発生させる.
				if ( !tapError )
				{
					SyAudio.PlaySystemSE( "sys_taperror_a" );
				}
				
				// エラーを登録.
				tapError = true;
				return false;	// タップできない
			}
			else
			{
				// エラーがなくなった.
				tapError = false;
			}

			return true; // タップできます.
		}
	}
}
