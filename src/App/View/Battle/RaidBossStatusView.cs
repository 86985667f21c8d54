/*
 * Shows a raid boss's HP gauge and number, plus an optional countdown. Setup stores the max HP and
 * animates to the given HP. SetupTimeLimit turns a server end time into a deadline on Unity's
 * real-time clock, and Update rewrites the countdown text every frame from then on. The countdown
 * label stays hidden until SetupTimeLimit runs.
 */
using UnityEngine;
using System;
using BattleServer.Shared.Model;
using App.View.Common;

namespace App.View.Battle{
	public class RaidBossStatusView : MonoBehaviour {
		[SerializeField]
		private TextView txtTimeLimit;
		
		[SerializeField]
		private BattleGauge gaugeHealth;
		
		[SerializeField]
		private BattleNumber numberHealth;
		
		[SerializeField]
		private float duration = 0;

		[SerializeField]
		private KeyColor[] gaugeHealthKeys;

		/// <summary>
		/// A value of 0 means no limit has been set, and Update skips the countdown.
		/// </summary>
		private float endTime = 0f;
		private float limitTime = 0f;

		private int maxHealth;
		
		void Awake()
		{
			// includeInactive is true, so Visible also reaches widgets that are inactive at this
			// point.
			widgets = GetComponentsInChildren<UIWidget>(true);

			txtTimeLimit.gameObject.SetActive(false);
		}

		void Update()
		{
			if (endTime == 0)
				return;

			// 制限時間にする
			var timeRest = Mathf.Max(endTime - Time.realtimeSinceStartup, 0);

			if (timeRest >= 60)
			{
				// For example, 125.7 seconds left shows as 2 minutes and 5 seconds.
				txtTimeLimit.text = string.Format(Localization.Get("BattleLogRaidTimeLimitMinSec"), (int)(timeRest / 60f), (int)(timeRest % 60f));
			}
			else
			{
				txtTimeLimit.text = string.Format(Localization.Get("BattleLogRaidTimeLimitSec"), (int)timeRest);
			}
		}

		public void Setup(
			App.Model.Master.Monster monster,
			int maxhealth,
			int hp
		)
		{
			this.maxHealth = maxhealth;
			numberHealth.Value = hp;
			ChangeHealth(hp);
		}

		public void SetupTimeLimit(DateTime now, DateTime end, float limit)
		{
			// 残り時間
			var timeDiff = end.Subtract(now);
			
			// Uses the shorter of the server-side remaining time and the given limit.
			limitTime = Mathf.Min(((float)timeDiff.TotalSeconds), limit);
			endTime = Time.realtimeSinceStartup + limitTime;
			
			txtTimeLimit.gameObject.SetActive(true);
		}

		public void Refresh(int currentHealth, int currentMagic)
		{
			numberHealth.Value = currentHealth;
			// currentMagic is ignored because this view has no magic display.
			gaugeHealth.Value = (float)currentHealth / (float)maxHealth;
			ChangeHealthFontColor();
		}
		UIWidget[] widgets;
		public void Visible(bool visible)
		{
			foreach(var widget in widgets){
				widget.enabled = visible;
			}
		}
	    public virtual void ChangeHealth(int value)
		{
			gaugeHealth.ChangeValue(value, maxHealth, duration);
	        numberHealth.ChangeValue(value, maxHealth, duration, ChangeHealthFontColor);
	    }
	    public virtual void DamageHealth(int amount)
		{
			gaugeHealth.ChangeAmount(-amount, maxHealth, duration);
	        numberHealth.ChangeAmount(-amount, maxHealth, duration, ChangeHealthFontColor);
	    }
	    public virtual void HealHealth(int amount)
		{
			gaugeHealth.ChangeAmount(amount, maxHealth, duration);
	        numberHealth.ChangeAmount(amount, maxHealth, duration, ChangeHealthFontColor);
	    }
		protected virtual void ChangeHealthFontColor()
		{
			if (gaugeHealthKeys == null || gaugeHealthKeys.Length == 0)
                return;

            // HP比率
            // 念の為、ゼロ除算防止
            float ratio = (maxHealth != 0) ? (float)numberHealth.Value / (float)maxHealth : 1.0f;
           
			// FindIndex returns -1 when the ratio is above every key, and the clamp then picks the
			// first key.
			int index = Mathf.Clamp(Array.FindIndex(gaugeHealthKeys, e => ratio <= e.ratio), 0, gaugeHealthKeys.Length - 1);

			KeyColor key = gaugeHealthKeys[index];

			numberHealth.setFontColor(key.color);
        }
	}
}
