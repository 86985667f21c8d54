/*
 * Builds a popup for choosing the target of one skill. initialize records the skill index and
 * sorts the room's battle members into a monster list and a player list. Each frame, Update reads
 * the skill's target_type and decides whether to lay out enemy icons, ally icons or nothing. Each
 * icon is placed by calculatePosX, tinted by remaining HP and activated. Tapping an icon goes
 * through the numbered attackToEnemy or helpPlayer wrappers, which touch the chosen character,
 * send the skill and destroy the popup. initialize must run before the first Update, since id and
 * both lists are filled only there.
 */
using System.Collections.Generic;
using BattleClient.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Model;
using UnityEngine;

namespace App.View.Quest
{
    /// <summary>
    /// The inherited character field is the skill user here; both icon arrays are indexed by the
    /// character's StandPosition, so each needs an entry for every stand position that can occur.
    /// </summary>
    public class QuestProcessTargetPopupView : QuestProcessCommandViewBase
    {
        // スプライトオブジェクト
        public GameObject[] targets;
        /// <summary>
        /// Ally icon objects, indexed by the player's StandPosition just as targets is indexed for
        /// monsters.
        /// </summary>
        public GameObject[] players;
        // 選択中のスキルのID
        private int id;
        // 敵キャラクターのリスト
        private List<BattleCharacter> enemysBC = new List<BattleCharacter>();
        /// <summary>
        /// Both lists are only appended to in initialize, so calling it twice adds every member a
        /// second time.
        /// </summary>
        private List<BattleCharacter> playersBC = new List<BattleCharacter>();


        /// <summary>
        /// Stores the index into character.SkillList and fills the two lists; when AllBattleMembers
        /// is null both lists stay empty, so Update lays out no icons.
        /// </summary>
        public void initialize(int id)
        {
            this.id = id;
            if (Room.Instance.AllBattleMembers == null)
            {
                return;
            }
            foreach (BattleCharacter character in Room.Instance.AllBattleMembers)
            {
                // The two type checks are independent; a member whose Param is neither type lands
                // in neither list.
                if (character.Model.Param is MonsterParameter)
                {
                    this.enemysBC.Add(character);
                }
                if (character.Model.Param is PlayerParameter)
                {
                    this.playersBC.Add(character);
                }
            }
        }
        void Start()
        {
        }
        /// <summary>
        /// Runs every frame while the popup exists, so icon sprites, colours and positions follow
        /// HP changes.
        /// </summary>
        void Update()
        {
            string targetType = string.Empty;
            // target_type 1, 8 or 9 counts as all targets, 5 or 6 as allies, and every other value
            // as one enemy; e.g. 6 takes the player branch and 2 the enemy branch.
            if (this.character.SkillList[id].Model.Data.target_type == 1 || this.character.SkillList[id].Model.Data.target_type == 8 || this.character.SkillList[id].Model.Data.target_type == 9) targetType = "all";                  // 全体攻撃
            else if (this.character.SkillList[id].Model.Data.target_type == 5 || this.character.SkillList[id].Model.Data.target_type == 6) targetType = "player";            // プレイヤー
            else targetType = "enemy";                              // 単体攻撃
            // The all-target branch does no icon work, so no target icon is activated for those
            // skill types.
            if (targetType == "all")
            {
                // 全体攻撃
            }
            else if (targetType == "enemy")
            {
                foreach (BattleCharacter bc in this.enemysBC)
                {
                    // StandPosition serves as the array index, and the enemy count serves as the
                    // total used for spacing.
                    this.updateMonsterIcon(bc.Model.Param as MonsterParameter, bc.Model.StandPosition, this.enemysBC.Count);
                }
            }
            else if (targetType == "player")
            {
                foreach (BattleCharacter bc in this.playersBC)
                {
                    this.updatePlayerIcon(bc.Model.Param as PlayerParameter, bc.Model.StandPosition, this.playersBC.Count);
                }
            }
        }


        /// <summary>
        /// モンスター用アイコン設定
        /// </summary>
        private void updateMonsterIcon(MonsterParameter c,int count,int total)
        {
            // アイコン更新
            this.targets[count].transform.Find("monster").GetComponent<UISprite>().spriteName = string.Format("t_m{0:00}", c.monster.image_id);
            // 倒された
            if (c.Hp == 0)
            {
                // 倒されたら灰色にする
                UISprite target = this.targets[count].transform.GetComponent<UISprite>();
                // A defeated monster's frame switches to the gray sprite at depth 106.
                target.spriteName = "gray";
                target.depth = 106;
            }
            else
            {
                // Float ratio of HP to max HP: 20/100 = 0.2 is under 0.3 and gets the first
                // colour, 50/100 = 0.5 gets the second, and at 0.6 or more the number colour is
                // left as it was.
                float hpValue = (float)c.Hp / (float)c.MaxHp;
                UISprite hp = this.targets[count].transform.Find("number").GetComponent<UISprite>();
                if (hpValue < 0.3)
                {
                    hp.color = new Color(0.95f, 0.45f, 0.08f, 1f);
                }
                else if (hpValue < 0.6)
                {
                    hp.color = new Color(0.95f, 0.65f, 0.13f, 1f);
                }
            }

            // 位置
            float posX = this.calculatePosX(count, total, true);
            // 移動
            this.targets[count].transform.localPosition = new Vector3(posX, this.targets[count].transform.localPosition.y, this.targets[count].transform.localPosition.z);
            // 表示
            NGUITools.SetActive(this.targets[count], true);
            // SetActive turns on the root, and SetActiveChildren then turns on every child under
            // it.
            NGUITools.SetActiveChildren(this.targets[count], true);
        }

        /// <summary>
        /// プレイヤー用アイコン設定
        /// </summary>
        private void updatePlayerIcon(PlayerParameter c, int count, int total)
        {
            PlayerParameter player = c;
            // The sprite name is icon_j plus the two-digit JobId; e.g. JobId 3 gives icon_j03.
            this.players[count].transform.Find("number").GetComponent<UISprite>().spriteName = string.Format("icon_j{0:00}", player.JobId);

            // Unlike the monster path, the frame sprite and depth are reset on every call,
            // whatever the HP.
            UISprite target = this.players[count].transform.GetComponent<UISprite>();
            target.spriteName = "f_01";
            target.depth = 104;
            // The HP ratio picks one of five frame colours in steps of 0.2: e.g. 0.15 gets the
            // first, 0.5 the third, and 0.8 or more the last.
            float hpValue = (float)c.Hp / (float)c.MaxHp;
            if (hpValue < 0.2)
            {
                target.color = new Color(0.86f, 0.18f, 0.18f, 1f);
            }
            else if (hpValue < 0.4)
            {
                target.color = new Color(1f, 0.5f, 0.27f, 1f);
            }
            else if (hpValue < 0.6)
            {
                target.color = new Color(1f, 0.78f, 0.14f, 1f);
            }
            else if (hpValue < 0.8)
            {
                target.color = new Color(0.93f, 0.93f, 0.84f, 1f);
            }
            else
            {
                target.color = new Color(0.76f, 0.75f, 0.64f, 1f);
            }

            // 位置
            float posX = this.calculatePosX(count, total, false);
            // 移動
            this.players[count].transform.localPosition = new Vector3(posX, this.players[count].transform.localPosition.y, this.players[count].transform.localPosition.z);
            // 表示
            NGUITools.SetActive(this.players[count], true);
            NGUITools.SetActiveChildren(this.players[count], true);
        }

        /// <summary>
        /// 敵に攻撃
        /// </summary>
        private void attackToEnemy(int index)
        {
            if (this.enemysBC == null)
            {
                return;
            }
            // count advances only over entries whose IsPlayer is false, so index selects the n-th
            // such entry in list order; if none matches, no character is touched.
            int count = 0;
            foreach (BattleCharacter bc in this.enemysBC)
            {
                // 味方じゃないa.k.a敵
                if (!bc.IsPlayer)
                {
                    if (count == index)
                    {
                        App.Controller.Quest.QuestProcessWrap.OnTouchCharacter(bc);
                        break;
                    }
                    count++;
                }
            }
            // The skill goes to character.TargetingCharacter as it stands after the touch call
            // above; the select sound plays only when SendUseSkill returns true.
            if (character.SendUseSkill(character.SkillList[id], character.TargetingCharacter))
            {
                // SE
                Sy.Util.SyAudio.PlaySE("se_101_system_button_select");
            }
            // The popup is destroyed whether or not the skill was sent.
            GameObject.Destroy(this.gameObject);
        }
        /// <summary>
        /// Zero-argument wrappers for indices 0 to 4; attackEnemy5 passes 4.
        /// </summary>
        private void attackToEnemy1() {
            this.attackToEnemy(0);
        }
        private void attackToEnemy2()
        {
            this.attackToEnemy(1);
        }
        private void attackToEnemy3()
        {
            this.attackToEnemy(2);
        }
        private void attackToEnemy4()
        {
            this.attackToEnemy(3);
        }
        private void attackEnemy5()
        {
            this.attackToEnemy(4);
        }

        /// <summary>
        /// 味方にスキル使用
        /// </summary>
        private void helpPlayer(int index)
        {
            if (this.playersBC == null)
            {
                return;
            }
            // Mirrors attackToEnemy over playersBC. It counts only entries whose IsPlayer is true
            // and sends the skill to TargetingAllyCharacter instead.
            int count = 0;
            foreach (BattleCharacter bc in this.playersBC)
            {
                // 味方
                if (bc.IsPlayer)
                {
                    if (count == index)
                    {
                        App.Controller.Quest.QuestProcessWrap.OnTouchCharacter(bc);
                        break;
                    }
                    count++;
                }
            }
            if (character.SendUseSkill(character.SkillList[id], character.TargetingAllyCharacter))
            {
                // SE
                Sy.Util.SyAudio.PlaySE("se_101_system_button_select");
            }
            GameObject.Destroy(this.gameObject);
        }
        /// <summary>
        /// Zero-argument wrappers for ally indices 0 to 3.
        /// </summary>
        private void helpPlayer1() {
            this.helpPlayer(0);
        }
        private void helpPlayer2()
        {
            this.helpPlayer(1);
        }
        private void helpPlayer3()
        {
            this.helpPlayer(2);
        }
        private void helpPlayer4()
        {
            this.helpPlayer(3);
        }

        /// <summary>
        /// 表示する位置を求めます
        /// </summary>
        /// <param name="index">0起算の何体目か(equal or greater than zero)</param>
        /// <param name="total">最大値(positive integer) 普通は1以上で必ず入れる</param>
        /// <param name="isMonster">敵かプレイヤーか判定 敵ならtrueに</param>
        /// <returns></returns>
        private float calculatePosX(int index, int total, bool isMonster)
        {
            // area is the width of the strip and width is the width of one mark; the marks are
            // spaced so that every gap, at the edges and between marks, is the same size.
            float area = 395; // エリア範囲幅(大きいほど全体的に広くなる)
            float width = 69;  // マーク幅(小さいほど全体的に広くなる)
            // 座標左右反転用の数値
            float revConstX = -width / 2;
            float revConstY = area / 2;
            // width分の調整をした上での1つ差の幅
            float calculatedBetweenAreaX = -(area - width * total) / (total + 1);
            // For monsters all three terms are negated, so the monster layout is the player layout
            // mirrored about zero.
            if (isMonster)
            {
                revConstY = -revConstY;
                calculatedBetweenAreaX = -calculatedBetweenAreaX;
                revConstX = -revConstX; // マークの幅も反転
            }
            // The result is edge + gap*(index+1) + halfWidth*(2*index+1), which is the mark's
            // centre; e.g. players with total 3 get 116, 0 and -116 for indices 0 to 2, monsters
            // get the negations, and total 1 gives 197.5 - 163 - 34.5 = 0.
            return revConstY + calculatedBetweenAreaX * (index + 1) + revConstX * (index + 1 + index); // index+1→indexの順にすることによってフォーメーションが1の時も表示が真ん中になる
        }
    }
}
