/*
 * Instant-death status: starting it sets the character's HP to 0 and forces death, and removing it
 * lifts HP back to 1 when it is still at or below 0. Its flags block skills, covering and the
 * auto-attack counter, and it cannot be overwritten.
 */
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;

namespace BattleServer.Shared.Model
{
    /// <summary>
    /// 即死アビリティクラス
    /// </summary>
    public class AbilityDeath : Ability
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AbilityDeath(StatusType status, int value, BattleCharacterModel sourceCharacter)
            : base(status, value, sourceCharacter)
        {
        }

        /// <summary>
        /// 制限時間プロパティ
        /// </summary>
        public override float TimeLimit
        {
            // Because the base constructor copies this into Timer, the timer starts at
            // float.MaxValue and in practice never reaches zero, so this status ends only through
            // removal.
            get { return float.MaxValue; }
        }

        /// <summary>
        /// アイコンプロパティ
        /// </summary>
        public override string IconName
        {
            get { return "icon_mode_10"; }
        }

        /// <summary>
        /// 開始時エフェクトプロパティ
        /// </summary>
        public override string StartEffectName
        {
            get { return "hit_death"; }
        }

        /// <summary>
        /// 開始時ヘイトプロパティ
        /// </summary>
        public override int StartHate
        {
            // Read from the cached master client config on every access rather than stored in the
            // instance.
            get { return SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.death.hate; }
        }

        /// <summary>
        /// ステータスリストのみがもっている抵抗ステータスを返す
        /// </summary>
        public override StatusType ResistType
        {
            get { return StatusType.Death; }
        }

        /// <summary>
        /// 開始時吹き出し優先度
        /// </summary>
        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.death.priority; }
        }

        /// <summary>
        /// 上書きするかどうかプロパティ
        /// </summary>
        public override bool IsOverwrite
        {
            // An existing death status is kept rather than replaced by a new one.
            get { return false; }
        }

        /// <summary>
        /// アクション待機キャンセルプロパティ
        /// </summary>
        public override SkillModuleErrorType IsActionWaitCancel
        {
            get { return SkillModuleErrorType.Death; }
        }

        /// <summary>
        /// スキル使用可能判定
        /// </summary>
        public override bool CanUseSkill
        {
            get { return false; }
        }

        /// <summary>
        /// CP関連のモーション抑制
        /// </summary>
        public override bool IsStopAutoAttackCounter
        {
            get { return true; }
        }

        /// <summary>
        /// かばう可能判定
        /// </summary>
        public override bool CanCover
        {
            get { return false; }
        }

        /// <summary>
        /// 状態異常開始時イベント
        /// </summary>
        public override void OnStart(BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleSkill skill)
        {
            // HP is zeroed before ForceDead so the character's HP already matches the dead state
            // when the death is forced.
            character.Model.Param.Hp = 0;
            character.ForceDead();
        }

        /// <summary>
        /// Removeされる時のイベント
        /// </summary>
        public override void OnRemove(BattleServer.Logic.BattleCharacter character)
        {
            // Only HP at or below 0 is lifted to 1; any positive HP set while the status was
            // active is left as it is.
            if (character.Model.Param.Hp <= 0)
            {
                character.Model.Param.Hp = 1;
            }
        }
    }
}
