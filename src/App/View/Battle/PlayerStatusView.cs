/*
 * Drives one battle participant's status panel: name, job, level, HP and MP gauges with numbers,
 * status icons and chat balloons. One of the two Setup overloads has to run first, because it
 * stores the max HP and MP that every later gauge change, Refresh and color lookup divides by. The
 * animated Change, Damage and Heal calls, balloon messages and color updates do nothing while
 * QuestProcessController.IsUiDisabled is set. Number colors come from the gaugeHealthKeys table,
 * picked by the current-to-max ratio. The health color also tints the name, the job label and the
 * chat text.
 */
using UnityEngine;
using System;
using BattleServer.Shared.Model;
using App.View.Common;
using App.Controller.Quest;

namespace App.View.Battle {
    public class PlayerStatusView : MonoBehaviour {
		[HideInInspector]
		public enum MoodIcon {
			None,
			Beginner,
			PTWanted,
			FriendsWanted,
			Experience,
			Lupi,
			Hearing,
			Adventure,
			Ai,
			PTleader,
		}
		#region SerializeField

		[SerializeField]
		private ChatBalloonView chatBalloonView;
		[SerializeField]
		private UILabel labelPlayerName;
		
		[SerializeField]
		private UILabel labelLevel;
		
		[SerializeField]
		private AvatarIconView iconAvatar;

		[SerializeField]
		private NpcIconView iconNpc;

		[SerializeField]
		private GameObject iconLeader;

		[SerializeField]
		private GameObject iconAi;

		[SerializeField]
		private StatusIconListView statusIconList;

		[SerializeField]
		private BattleGauge gaugeHealth;

		[SerializeField]
		private BattleGauge gaugeMagic;

		[SerializeField]
		private BattleNumber numberHealth;

		[SerializeField]
		private BattleNumber numberMagic;

		[SerializeField]
		private GameObject okIcon;

		[SerializeField]
		private UILabel labelJob;

		/// <summary>
		/// Animation duration passed to every gauge and number Change, Damage and Heal call; it
		/// defaults to 0.
		/// </summary>
		[SerializeField]
		private float duration = 0;
		[SerializeField]
		private GameObject iconInput;
		#endregion

		/// <summary>
		/// Searched in order, and the first key whose ratio is at or above the current ratio gives
		/// the color. With ascending ratios this acts as a threshold table. Both HP and MP use it.
		/// </summary>
		[SerializeField]
		private KeyColor[] gaugeHealthKeys;

		private const string prefixJob = "Lv.";

		[SerializeField]
		private TextView ParamText;

		/// <summary>
		/// Set by Setup, UpdateLevel and UpdateOnlyMax, and used as the divisor for gauge fill and
		/// color ratios.
		/// </summary>
		int maxHealth;
		int maxMagic;
		public UnityEngine.Color HealthColor{get{return labelPlayerName.color;}}
		private UIWidget[] widgets;

		private void Awake()
		{
			// GetComponentsInChildren without includeInactive skips widgets under inactive
			// objects, so Visible never toggles those.
			widgets = GetComponentsInChildren<UIWidget>();
		}

		/// <summary>
		/// ステータスアイコンにAIを追加・削除する
		/// </summary>
		/// <param name="ai">If set to <c>true</c> ai.</param>
		public void SetStatusAI(bool ai)
		{
			if(ai){
				statusIconList.AddAi();
			} else{
				statusIconList.RemoveAi();
			}
		}
		
		/// <summary>
		/// アビリティのアイコンを追加(効果時間はアビリティの値を使う)
		/// </summary>
		public void SetStatus(Ability ability)
		{
			// Uses the ability's own TimeLimit as the icon timer.
			statusIconList.AddStatus(ability, ability.TimeLimit);
		}

		/// <summary>
		/// アビリティのアイコンを追加
		/// </summary>
		public void SetStatus(Ability ability, float timer)
		{
			statusIconList.AddStatus(ability, timer);
		}

		/// <summary>
		/// アビリティのアイコンを削除
		/// </summary>
		public void RemoveStatus(int groupId)
		{
			statusIconList.RemoveStatus(groupId);
		}

		public void ClearStatus()
		{
			statusIconList.ClearStatus();
		}
        public void Setup(
            App.Model.Master.Monster npc,
            int maxhealth,
            int maxMagic
        )
        {
            // Chained assignment stores the max and also shows it as the current number, so the
            // panel starts full.
            numberHealth.Value = this.maxHealth = maxhealth;
            numberMagic.Value = this.maxMagic = maxMagic;

            labelPlayerName.text = npc.name;

            iconAvatar.gameObject.SetActive(false);
            iconNpc.gameObject.SetActive(true);
            iconNpc.npcId = npc.image_id;
	        iconNpc.UpdateView();

			// The job label shows the short name from the cached Job master row found by the
			// monster's job_id.
			labelJob.text = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher,App.Model.Master.Job>.Instance().FindMasterFromID(npc.job_id).shortName;
            labelLevel.text = prefixJob + npc.level;
     
			// The full max is applied as an amount with zero duration, so the starting fill
			// appears without the configured animation.
			gaugeHealth.ChangeAmount(maxHealth, maxHealth, 0);
			gaugeMagic.ChangeAmount(maxMagic, maxMagic, 0);
			// The numbers were just set to max, so the ratio is 1 and the color comes from the
			// first key at or above 1.
			ChangeHealthFontColor();
			ChangeMagicFontColor();

			iconLeader.SetActive(false);

			iconAi.SetActive(false);
        }
		public void Setup(
			string playerName,
			App.Model.Avatar avatar,
			int maxhealth,
			int maxMagic,
			int jobID,
            int jobLevel
		)
		{
			numberHealth.Value = this.maxHealth = maxhealth;
			numberMagic.Value = this.maxMagic = maxMagic;

			labelPlayerName.text = playerName;

			iconAvatar.gameObject.SetActive(true);
			iconNpc.gameObject.SetActive(false);
            iconAvatar.UpdateWidget(avatar);

			labelJob.text = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher,App.Model.Master.Job>.Instance().FindMasterFromID(jobID).shortName;
			labelLevel.text = prefixJob + jobLevel;
	     
			gaugeHealth.ChangeAmount(maxHealth, maxHealth, 0);
			gaugeMagic.ChangeAmount(maxMagic, maxMagic, 0);
			ChangeHealthFontColor();
			ChangeMagicFontColor();

			// Status icons left over from earlier use of this view are removed.
			ClearStatus();

			iconLeader.SetActive(false);

			iconAi.SetActive(false);

		}

		/// <summary>
		/// Sets values directly with no animation. The gauge and number update even while the UI is
		/// disabled, but the color methods still return early.
		/// </summary>
		public void Refresh(int currentHealth, int currentMagic)
		{
			numberHealth.Value = currentHealth;
			numberMagic.Value = currentMagic;
			gaugeHealth.Value = (float)currentHealth / (float)maxHealth;
			gaugeMagic.Value = (float)currentMagic / (float)maxMagic;
			ChangeHealthFontColor();
			ChangeMagicFontColor();
		}
		/// <summary>
		/// Detects a level change by comparing the label text. If the label shows "Lv.4" and
		/// jobLevel is 5, it stores the new maxes, animates both gauges to full and returns true.
		/// If the level is the same, nothing changes and it returns false.
		/// </summary>
		public bool UpdateLevel(int maxHealth,int maxMagic,  int jobLevel)
		{
			// 非表示時などに、labelLevelが消える場合アリ
			if(this.labelLevel == null)
			{
				return false;
            }
            if (labelLevel.text != prefixJob + jobLevel)
			{
                labelLevel.text = prefixJob + jobLevel;
                numberHealth.Value = this.maxHealth = maxHealth;
                numberMagic.Value = this.maxMagic = maxMagic;
                // Refills both gauges to the new max values using the animated ChangeHealth and
                // ChangeMagic paths.
                ChangeHealth(maxHealth);
                ChangeMagic(maxMagic);
				ChangeHealthFontColor();
				ChangeMagicFontColor();
                return true;
			}
            return false;
		}
		// ゲージの増減なしでMAX値だけ差し替える場合
		public void UpdateOnlyMax(int maxHealth, int maxMagic)
		{
			// The numbers also jump to the new max, but the gauges are not touched.
			numberHealth.Value = this.maxHealth = maxHealth;
			numberMagic.Value = this.maxMagic = maxMagic;
			ChangeHealthFontColor();
			ChangeMagicFontColor();
		}

		/// <summary>
		/// Toggles only the widgets cached in Awake. Hiding the panel also turns off the input
		/// icon, but showing it again does not turn that icon back on.
		/// </summary>
		public void Visible(bool visible)
		{
			if(widgets == null)
				return;
			foreach(var widget in widgets){
				widget.enabled = visible;
			}
			if(!visible){
				iconInput.SetActive(false);
			}
		}
		public bool okIconShow
		{
			set
			{
				okIcon.SetActive(value);
			}
			get
			{
				return okIcon.activeSelf;
			}
		}
		public bool inputIconVisible{
			set{
				iconInput.SetActive(value);
			}
			get{
				return iconInput.activeSelf;
			}
		}
		public bool isLeader
		{
			set{
				iconLeader.SetActive(value);
			}
			get{
				return iconLeader.activeSelf;
			}
		}
		/// <summary>
		/// Write-only; it toggles just the icon and leaves the AI status icon alone.
		/// </summary>
		public bool isAi
		{
			set{
				iconAi.SetActive(value);
			}
		}
        /// <summary>
        /// ゲージの変化
        /// 表示数値は変えない
        /// </summary>
        public virtual void ChangeHealth(int value)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			// Moves the gauge to an absolute value. The number animates too, and once it finishes
			// the callback recolors the text for the new ratio.
			gaugeHealth.ChangeValue(value, maxHealth, duration);
            numberHealth.ChangeValue(value, maxHealth, duration, ChangeHealthFontColor);
        }
        /// <summary>
        /// ゲージの消費増減
        /// </summary>
        public virtual void DamageHealth(int amount)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			// The amount is negated, so a positive damage value lowers HP.
			gaugeHealth.ChangeAmount(-amount, maxHealth, duration);
            numberHealth.ChangeAmount(-amount, maxHealth, duration, ChangeHealthFontColor);
        }
        /// <summary>
        /// ゲージの回復増減
        /// </summary>
        public virtual void HealHealth(int amount)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			gaugeHealth.ChangeAmount(amount, maxHealth, duration);
            numberHealth.ChangeAmount(amount, maxHealth, duration, ChangeHealthFontColor);
        }
        /// <summary>
        /// ゲージの変化
        /// 表示数値は変えない
        /// </summary>
        public virtual void ChangeMagic(int value)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			gaugeMagic.ChangeValue(value, maxMagic, duration);
            numberMagic.ChangeValue(value, maxMagic, duration, ChangeMagicFontColor);
        }
        /// <summary>
        /// ゲージの消費増減
        /// </summary>
        public virtual void DamageMagic(int amount)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			gaugeMagic.ChangeAmount(-amount, maxMagic, duration);
            numberMagic.ChangeAmount(-amount, maxMagic, duration, ChangeMagicFontColor);
        }
        /// <summary>
        /// ゲージの回復増減
        /// </summary>
        public virtual void HealMagic(int amount)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			gaugeMagic.ChangeAmount(amount, maxMagic, duration);
            numberMagic.ChangeAmount(amount, maxMagic, duration, ChangeMagicFontColor);
        }
        /// <summary>
        /// チャット吹き出しを表示
        /// </summary>
        public virtual void AddChatMessage(string text, float duration)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			chatBalloonView.AddChatMessage( text, duration, true );
		}
		
		public virtual void AddActionMessage( string text, float duration, BalloonSourceType type, int priority, BalloonSubType subType = BalloonSubType.Normal)
		{
			if (QuestProcessController.IsUiDisabled)
				return;

			chatBalloonView.AddActionMessage( text, duration, type, priority, subType );
		}
		/// <summary>
		/// For example, with key ratios 0.3, 0.6 and 1.0 and HP 50/200, the ratio is 0.25 and index
		/// 0 is used. At 90/200 the ratio is 0.45 and index 1 is used. A ratio above every key
		/// makes FindIndex return -1, which the clamp turns into 0.
		/// </summary>
		protected virtual void ChangeHealthFontColor()
		{
			// 終盤はUIModeが変わるので無視。
			if (QuestProcessController.IsUiDisabled)
				return;

			if (gaugeHealthKeys == null || gaugeHealthKeys.Length == 0)
                return;

            // HP比率
            // 念の為、ゼロ除算防止
            float ratio = (maxHealth != 0) ? (float)numberHealth.Value / (float)maxHealth : 1.0f;
           
			int index = Mathf.Clamp(Array.FindIndex(gaugeHealthKeys, e => ratio <= e.ratio), 0, gaugeHealthKeys.Length - 1);

			KeyColor key = gaugeHealthKeys[index];

			numberHealth.setFontColor(key.color);
			// ラベルの色を変更する
			labelPlayerName.color = key.color;
            labelJob.color = key.color;
            // The chat text follows the name color through HealthColor.
            chatBalloonView.TextColor = HealthColor;
        }
		protected virtual void ChangeMagicFontColor()
		{
			// 終盤はUIModeが変わるので無視。
			if (QuestProcessController.IsUiDisabled)
				return;
			
			// Magic uses the same gaugeHealthKeys table, and only the magic number is recolored.
			if (gaugeHealthKeys == null || gaugeHealthKeys.Length == 0)
				return;

	        // MP比率
	        // 念の為、ゼロ除算防止
	        float ratio = (maxMagic != 0) ? (float)numberMagic.Value / (float)maxMagic : 1.0f;
	       
			int index = Mathf.Clamp(Array.FindIndex(gaugeHealthKeys, e => ratio <= e.ratio), 0, gaugeHealthKeys.Length - 1);

			KeyColor key = gaugeHealthKeys[index];

			numberMagic.setFontColor(key.color);
        }

		public float chatOffsetY {
			set {
				chatBalloonView.offsetY = value;
			}
		}
		/// <summary>
		/// Empty virtual hooks that subclasses can override.
		/// </summary>
		public virtual void Dead(){}
		public virtual void Revive(){}
		public void SetParamText(BattleServer.Shared.Model.FinalParameter param)
		{
			string txt = string.Empty;
			// Each line is "label:value". The localized label comes from format index 1 and the
			// value from index 0, and every line, including the last, ends with a newline.
			txt += string.Format("{1}:{0}\n", param.Atk, Localization.Get("App_Status_BattleParams_Ap"));
			txt += string.Format("{1}:{0}\n", param.MAtk, Localization.Get("App_Status_BattleParams_Am"));
			txt += string.Format("{1}:{0}\n", param.Def, Localization.Get("App_Status_BattleParams_Dp"));
			txt += string.Format("{1}:{0}\n", param.MDef, Localization.Get("App_Status_BattleParams_Dm"));
			txt += string.Format("{1}:{0}\n", param.MHeal, Localization.Get("App_Status_BattleParams_Hm"));
			txt += string.Format("{1}:{0}\n", param.Accu, Localization.Get("App_Status_BattleParams_Ac"));
			txt += string.Format("{1}:{0}\n", param.Dodge, Localization.Get("App_Status_BattleParams_D"));
			txt += string.Format("{1}:{0}\n", param.Crit, Localization.Get("App_Status_BattleParams_C"));
			txt += string.Format("{1}:{0}\n", param.Speed, Localization.Get("App_Status_BattleParams_S"));
			ParamText.text = txt;
		}
	}
}
