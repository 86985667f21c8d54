/*
 * Displays one status icon. SetStatusIcon copies an ability's status, group, neutral flag, sprites
 * and timing onto the view, and SetStatusIconAi turns it into the AI mood icon with Status None.
 * The owning list calls Run each frame; it counts Timer down for timed icons and blinks the status
 * sprite near the end. It returns false once time is up so the owner removes the icon.
 */
using UnityEngine;
using BattleServer.Shared.Model;

namespace App.View.Battle
{
	/// <summary>
	/// ステータスアップアイコンビュー
	/// </summary>
	public class StatusIconView : MonoBehaviour
	{
		#region 定数

		/// <summary>
		/// Sprite name for the AI icon; IsAi checks Status None, not this name.
		/// </summary>
		private const string moodAiIconName = "icon_mood_08";

		#endregion

		#region 公開フィールド

		[SerializeField]
		private UISprite spriteStatus;
		[SerializeField]
		private UISprite spriteEffect;
		[SerializeField]
		private UISprite spriteFrame;
		/// <summary>
		/// アイコンの持続時間。
		/// </summary>
		/// <remarks>
		/// 該当するステータスアップのタイプが持続しない場合は、0以下を指定。
		/// </remarks>
		public float TimeLimit;
		public float Timer;
		/// <summary>
		/// Paired by index and checked in order: under 5 seconds left the sprite blinks with a 0.3
		/// second period, under 12 with 0.6, otherwise it stays visible.
		/// </summary>
		private float[] BlinkStartTimes = new float[] { 5f, 12f };
		private float[] BlinkSpeeds = new float[] { 0.3f, 0.6f };
		#endregion

		#region プロパティ

		/// <summary>
		/// ステータスアップの種類。
		/// </summary>
		public StatusType Status { get; protected set; }

		/// <summary>
		/// Ability.GroupId
		/// </summary>
		public int GroupId { get; protected set; }

		/// <summary>
		/// Copied from the ability; neutral icons show the frame sprite and StatusIconListView
		/// sorts them first.
		/// </summary>
		public bool IsNeutral { get; protected set; }
		/// <summary>
		/// AIアイコンか。
		/// </summary>
		public bool IsAi
		{
			get
			{
				return this.Status == StatusType.None;
			}
		}

		/// <summary>
		/// アイコンのスプライト名。
		/// </summary>
		public string IconName
		{
			get
			{
				return (this.spriteStatus != null) ? this.spriteStatus.spriteName : string.Empty ;
			}
		}

		#endregion

		#region 公開メソッド

		/// <summary>
		/// アイコンを設定します。
		/// </summary>
		/// <param name="ability">表示するアビリティ。</param>
		/// <param name="timer">残り時間。</param>
		public void SetStatusIcon(Ability ability, float timer)
		{
			this.Status = ability.Status;
			this.IsNeutral = ability.IsNeutral;
			this.GroupId = ability.GroupId;
			this.spriteStatus.spriteName = ability.IconName;
			this.spriteStatus.gameObject.SetActive(true);
			this.spriteFrame.gameObject.SetActive(ability.IsNeutral);

			var effectName = ability.IconEffectSpriteName;
			// Without an effect sprite the effect is hidden, and for AbilityParamUpBase abilities
			// the status sprite is hidden as well; with one, MakePixelPerfect sizes the effect
			// sprite to its new sprite.
			if (string.IsNullOrEmpty(effectName))
			{
				this.spriteEffect.gameObject.SetActive(false);
				if (ability is AbilityParamUpBase)
				{
					this.spriteStatus.gameObject.SetActive(false);
				}
			}
			else
			{
				this.spriteEffect.gameObject.SetActive(true);
				this.spriteEffect.spriteName = effectName;
				this.spriteEffect.MakePixelPerfect();
			}

			this.TimeLimit = ability.TimeLimit;
			this.Timer = timer;
		}

		/// <summary>
		/// ステータスアップアイコンをAI表示に変更します。
		/// </summary>
		/// <remarks>
		/// Statusプロパティは無効(StatusType.None)になります。
		/// エフェクトアイコンにしている場合はデフォルトに戻っていることが前提です。
		/// </remarks>
		public void SetStatusIconAi()
		{
			this.Status = StatusType.None;
			this.spriteStatus.spriteName = StatusIconView.moodAiIconName;
			this.spriteEffect.gameObject.SetActive(false);
			this.spriteFrame.gameObject.SetActive(false);
		}

		/// <summary>
		/// 状態をアップデートします。
		/// </summary>
		/// <param name="deltaTime">デルタ時間。</param>
		/// <returns>時間切れになっていれば <c>false</c> 。</returns>
		public bool Run(float deltaTime)
		{
			// A TimeLimit of zero or less means untimed, so Run skips the countdown and returns
			// true; on expiry TimeLimit is zeroed so later calls stop counting.
			if (this.TimeLimit > 0.0f)// 無制限じゃないなら実行
			{
				this.Timer -= deltaTime;
				if (this.Timer <= 0.0f)
				{ 
					this.TimeLimit = 0.0f;
					return false;
				}

				var flag = true;
				for (var i = 0; i < this.BlinkStartTimes.Length; ++i)
				{
					if (this.Timer < this.BlinkStartTimes[i])
					{
						// Visible in the first half of each period: Timer 8.0 gives 8.0 % 0.6 =
						// 0.2 < 0.3, shown; Timer 4.1 gives 4.1 % 0.3 = 0.2, not below 0.15,
						// hidden.
						flag = (this.Timer % this.BlinkSpeeds[i] < this.BlinkSpeeds[i] * 0.5f);
						break;
					}
				}

				// SetActive is called only when the visibility actually changes.
				if (this.spriteStatus.gameObject.activeSelf != flag)
				{
					this.spriteStatus.gameObject.SetActive(flag);
				}
			}

			return true;
		}

		#endregion
	}
}
