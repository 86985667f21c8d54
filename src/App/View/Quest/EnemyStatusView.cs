/*
 * Displays one enemy's name, strength badge, speech balloon, status icons and a debug text. Setup
 * fixes the name and sets health to the maximum. ChangeHealth, DamageHealth and HealHealth then
 * update a locally tracked health value, and ChangeHealthFontColor recolours the name and balloon
 * text from the first colour key whose ratio covers the current health fraction. Each health
 * method does nothing while QuestProcessController.IsUiDisabled is set.
 */
#region Namespace

using System;
using App.Controller.Quest;
using App.Model.Master;
using App.Util;
using App.View.Battle;
using App.View.Common;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using UnityEngine;

#endregion

namespace App.View.Quest
{
    public class EnemyStatusView : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private UILabel labelEnemyName;
        [SerializeField]
        private EnemyStrengthView enemyStrength;
        [SerializeField]
        private ChatBalloonView balloonView;
        /// <summary>
        /// Searched in array order for the first key whose ratio is at least the health fraction,
        /// so keys are expected in ascending ratio.
        /// </summary>
        [SerializeField]
        private KeyColor[] gaugeHealthKeys;

        [SerializeField]
        private StatusIconListView statusIconList;

        /// <summary>
        /// Tracked apart from any gauge; Setup sets both, and only ChangeHealthAndMaxHp changes the
        /// maximum afterwards.
        /// </summary>
        private int maxHealth;
        private int health;

        public TextView TextHate;
        /// <summary>
        /// Both strings are combined into TextHate by UpdateDebugText.
        /// </summary>
        private string hateValue = string.Empty;
        private string hpMpValue = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Adds the character code of 'A', so 0 gives "A" and 2 gives "C"; there is no range check.
        /// </summary>
        public static string NumberToAlphabet(int index)
        {
            return string.Empty + Convert.ToChar(index + 65);
        }

        public Color HealthColor
        {
            get
            {
                return labelEnemyName.color;
            }
        }

        public int strength
        {
            set
            {
                enemyStrength.strength = value;
            }
        }

        public bool isBoss
        {
            set
            {
                enemyStrength.isBoss = value;
            }
        }

        public int no
        {
            set
            {
                enemyStrength.no = value;
            }
        }

        #endregion

        #region

        public void AddActionMessage(string text, float duration, BalloonSourceType type, int priority, BalloonSubType subType = BalloonSubType.Normal)
        {
            balloonView.AddActionMessage(text, duration, type, priority, subType);
        }

        public void AddChatMessage(string text, float duration)
        {
            balloonView.AddChatMessage(text, duration, true);
        }

        public void Setup(string enemyName, int number, int maxhealth = 0, int strength = 0)
        {
            // 敵ステータスのプレイヤー名表示
            labelEnemyName.text = string.Format(Localization.Get("EnemyStatusName"), enemyName, string.Empty);
            maxHealth = maxhealth;
            health = maxhealth;

            this.strength = strength;
            this.no = number;
            // The boss badge is derived from strength alone.
            this.isBoss = (strength == (int)MonsterStrength.BOSS);
        }

        public virtual void ChangeHealth(int value)
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            health = value;
            this.ChangeHealthFontColor();
        }

        public virtual void DamageHealth(int amount)
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            // Clamped at zero only; a value set above maxHealth by ChangeHealth is not reduced
            // here.
            health -= amount;

            if (health < 0)
                health = 0;

            this.ChangeHealthFontColor();
        }

        public virtual void HealHealth(int amount)
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            health += amount;

            // Clamped at the maximum only.
            if (health > maxHealth)
                health = maxHealth;

            this.ChangeHealthFontColor();
        }

        protected virtual void ChangeHealthFontColor()
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            // A maxHealth of 0, the Setup default, leaves the colour unchanged and avoids dividing
            // by zero.
            if (gaugeHealthKeys == null || gaugeHealthKeys.Length == 0 || maxHealth == 0)
                return;

            var ratio = (float)this.health / this.maxHealth;
            // E.g. keys at 0.3, 0.6 and 1.0 with health 40 of 100 give ratio 0.4, which selects
            // the 0.6 key.
            var index = Array.FindIndex(gaugeHealthKeys, e => ratio <= e.ratio);

            // FindIndex returns -1 when the ratio is above every key, e.g. health above maximum,
            // and the colour then stays as it is.
            if (index < 0 || index >= gaugeHealthKeys.Length)
                return;

            var keyColor = gaugeHealthKeys[index];

            labelEnemyName.color = keyColor.color;
            // The balloon text follows the name colour just set.
            balloonView.TextColor = HealthColor;
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
        #endregion


        public void SetStatus(Ability ability)
        {
            // Uses the ability's own TimeLimit as the icon duration.
            statusIconList.AddStatus(ability, ability.TimeLimit);
        }

        public void SetStatus(Ability ability, float timer)
        {
            statusIconList.AddStatus(ability, timer);
        }

        public void RemoveStatus(int groupId)
        {
            statusIconList.RemoveStatus(groupId);
        }

        public void ClearStatus()
        {
            statusIconList.ClearStatus();
        }

        public void ChangeHealthAndMaxHp(int maxHp, int hp)
        {
            // The maximum is stored even when ChangeHealth then returns early because the UI is
            // disabled.
            maxHealth = maxHp;
            ChangeHealth(hp);
        }

        public void SetHateValue(string value)
        {
            hateValue = value;
            UpdateDebugText();
        }

        public void SetHpMpValue(string value)
        {
            hpMpValue = value;
            UpdateDebugText();
        }

        private void UpdateDebugText()
        {
            // Rebuilt from scratch: hpMp text first, and the separator only when both parts are
            // present; e.g. "HP 10" and "5" give "HP 10--hate--\n5".
            TextHate.text = string.Empty;

            if (!string.IsNullOrEmpty(hpMpValue))
            {
                TextHate.text += hpMpValue;
            }
            if (!string.IsNullOrEmpty(hateValue))
            {
                if (!string.IsNullOrEmpty(TextHate.text))
                {
                    TextHate.text += "--hate--\n";
                }

                TextHate.text += hateValue;
            }
        }
    }
}
