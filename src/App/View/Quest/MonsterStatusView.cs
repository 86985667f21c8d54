/*
 * Shows a monster's master data: its name, race names, and grids of weakness and resistance icons
 * built from its resistance data. It also colours the name by health ratio in the same way as the
 * enemy status view. Setup must run first, because it stores the monster and its ResistanceAppear
 * flag, which GetRaceName and each ResistanceView use to show real names or "?". Health changes
 * are ignored while QuestProcessController.IsUiDisabled is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Controller.Quest;
using App.Model;
using App.Model.Master;
using App.View;
using App.View.Battle;
using App.View.Common;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using UnityEngine;

namespace App.View.Quest
{
    public class MonsterStatusView : MonoBehaviour
    {
        /// <summary>
        /// Shown instead of each race name while isAppear is false.
        /// </summary>
        public const string DisappearValue = "?";

        [SerializeField]
        private UILabel monsterName;
        [SerializeField]
        private UILabel raceName;

        [SerializeField]
        private KeyColor[] gaugeHealthKeys;

        [SerializeField]
        private GameObject resistPrefab;

        [SerializeField]
        private GameObject weaknessObject;
        [SerializeField]
        private GameObject resistsObject;

        private Monster monster;

        private int maxHealth;
        private int health;

        private bool isAppear = true;    // false: 耐性弱点の表示が"?"になる
        public Color HealthColor
        {
            get { return monsterName.color; }
        }

        public void Setup(Monster master, int maxhealth = 0)
        {
            // A null master leaves the labels, grids and health untouched.
            if (master == null) { return; }

            this.monster = master;
            // Must be read before GetRaceName and the grid setup below, which both use it.
            this.isAppear = this.monster.ResistanceAppear;

            this.monsterName.text = monster.name;

            this.raceName.text = string.Format("{0}: {1}", Localization.Get("RaceName"), GetRaceName((RaceType)monster.race));

            var re = this.monster.re;
            SetWeakness(re.GetWeaknessElemType());
            SetResistances(re.GetStrongType());
            this.health = maxhealth;
            this.maxHealth = maxhealth;
        }

        public void SetWeakness(StatusType[] types)
        {
            SetResistanceUnderGrid(types, weaknessObject);
        }

        public void SetResistances(StatusType[] types)
        {
            SetResistanceUnderGrid(types, resistsObject);
        }

        /// <summary>
        /// Adds one icon per type that ResistanceView.CanAdd accepts; i counts only the icons
        /// added, so skipped types leave no gaps in the numbering, which restarts at 1 on each
        /// call.
        /// </summary>
        private void SetResistanceUnderGrid(StatusType[] types, GameObject parent)
        {
            var i = 0;
            var prefix = string.Empty;

            foreach (StatusType statusType in types)
            {
                if (!ResistanceView.CanAdd(statusType)) { continue; }

                i++;
                prefix = Resistance.IsElement(statusType) ? "0" : "1"; // 属性忌避=0 ステータス異常忌避=1

                var resistanceObj = GameObject.Instantiate(resistPrefab) as GameObject;
                resistanceObj.SetActive(true);
                resistanceObj.name = string.Format("{0}{1}{2:D2}", resistPrefab.name, prefix, i); // 整列順を調整する為、頭にレジストタイプ(0:属性,1:ステータス)をつけ、5→05とゼロ埋めする。
                // The grid is not cleared here, so the child count taken afterwards includes any
                // icons already present.
                parent.GetComponent<UIGrid>().AddChild(resistanceObj.transform);
                resistanceObj.transform.localScale = Vector3.one;

                var resistanceView = resistanceObj.GetComponent<ResistanceView>();
                // Each icon receives the same appear flag as the race label.
                resistanceView.Setup(statusType, isAppear);
            }

            // 子オブジェクト(Grid配下)の数
            i = parent.GetComponent<UIGrid>().GetChildList().Count;

            // 列数
            var columnCount = 3;

            // 行数
            var row = (int)Math.Ceiling(i / (double)columnCount);

            // NOTE: 行が３行を超えたらPlaneをアップデート
            if (row > 3)
            {
                // Rows are the total children over 3 columns, rounded up; e.g. 10 children make 4
                // rows and a height of 80. With 3 rows or fewer the height stays as it is.
                var back = parent.GetComponent<UIWidget>();
                back.height = row * 20;
            }
        }


        #region

        public virtual void ChangeHealth(int value)
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            this.health = value;
            this.ChangeHealthFontColor();
        }

        public virtual void DamageHealth(int amount)
        {
            if (QuestProcessController.IsUiDisabled) { return; }

            // Clamped at zero only.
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

            // A maxHealth of 0 leaves the colour unchanged and avoids dividing by zero.
            if (gaugeHealthKeys == null || gaugeHealthKeys.Length == 0 || maxHealth == 0)
                return;

            var ratio = (float)this.health / this.maxHealth;
            // The first key in array order whose ratio is at least health/maxHealth wins; e.g. 25
            // of 100 with keys 0.3 and 1.0 picks the 0.3 key.
            var index = Array.FindIndex(gaugeHealthKeys, e => ratio <= e.ratio);

            if (index < 0 || index >= gaugeHealthKeys.Length)
                return;

            var keyColor = gaugeHealthKeys[index];

            // Only the name label is recoloured here.
            this.monsterName.color = keyColor.color;
        }

        /// <summary>
        /// Treats race as bit flags: every enum value sharing a bit with it is listed, except
        /// Count, in Enum.GetValues order (ascending value) and joined by spaces. A zero-valued
        /// member never matches.
        /// </summary>
        public string GetRaceName(RaceType race)
        {
            var names = new List<string>();
            foreach (RaceType type in Enum.GetValues(typeof(RaceType)))
            {
                if ((type & race) == default(RaceType) || type == RaceType.Count) { continue; }

                var key = "RaceType" + type.ToString();
                // When hidden, each matched race becomes "?", so the number of races still shows,
                // e.g. "? ?".
                names.Add(this.isAppear ? Localization.Get(key) : DisappearValue);
            }

            return string.Join(" ", names.ToArray());
        }

        public void ChangeHealthAndMaxHp(int maxHp, int hp)
        {
            // The maximum is stored even if ChangeHealth returns early.
            maxHealth = maxHp;
            ChangeHealth(hp);
        }

       #endregion
    }
}
