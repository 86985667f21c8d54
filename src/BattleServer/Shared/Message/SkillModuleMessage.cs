/*
 * Server result of one skill use, split into per-kind module arrays: HP and MP damage and heals,
 * statuses, skill tokens and reflections. Beside these it carries plasma, MP, monster parameter
 * and log data. A creation time is stamped when the message is built. GetTargetUsersFromAllModules
 * merges the module arrays into one deduplicated list of affected users. IsCritical scans the HP
 * modules for a critical flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Model;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// スキルのモジュール化に使用される
	/// </summary>
	[Serializable]
	public class SkillModuleMessage : FixedCommandMassage
	{
		/// <summary> 送信日時 </summary>
		public long DateTimeTicks;

		/// <summary> エラーがあればここに値を書き込めばクライアントでエラー処理が行われる </summary>
		public SkillModuleErrorType ErrorType;

		/// <summary>UserID</summary>
		public int UserID;

		/// <summary>ターゲットのユーザーID（ターゲッティング分類がSelf以外の場合）</summary>
		public int TargetUid;

		/// <summary>実際に使用したスキルID</summary>
		public int SkillID;

        /// <summary> デュアル攻撃が追加で使用されるとき用のID（ダメージ結果表示などで使用）</summary>
        public int SubDualAttackSkillID = 0;

		/// <summary>HPのダメージ</summary>
		public HpDamageModule[] HpDamages;

        /// <summary>HPの回復</summary>
        public HpHealModule[] HpHeals;

		/// <summary>MPのダメージ</summary>
		public MpDamageModule[] MpDamages;

        /// <summary>MPの回復</summary>
        public MpHealModule[] MpHeals;

        /// <summary>ステータス変化</summary>
        public StatusModule[] Statuses;

        /// <summary>SkillTokenリスト</summary>
        public SkillTokenModule[] SkillTokens;

		/// <summary>HP反射</summary>
        public ReflectionModule[] Reflections;

		/// <summary>成功したか</summary>
		public bool IsThrift;

		/// <summary>成功したか</summary>
		public bool isFinish;

        /// <summary>スキルの使用をマルチジンクで肩代わりした場合にセットされるID（リザルト画面でProtectモジュールで肩代わりしちゃった人を特定するのに使用）</summary>
        public int CoverUserId;

		/// <summary>生み出したプラズマ</summary>
		public PlasmaType BirthPlasma;

		/// <summary>保持プラズマ変動のリスト</summary>
		public List<PlasmaType> ConsumePlasmas; // ConsumeSkillTokenIndexesとの違い 0付きが含まれず、ConsumeSkillTokenIndexesのみ最大3個。

		/// <summary>消費したスキルトークンのインデックスリスト</summary>
		public List<int> ConsumeSkillTokenIndexes = new List<int>();

		/// <summary> 逃走可能なモンスターの場合にフラグが立つ </summary>
		public bool IsEscape;

		/// <summary>消費あるいは回復したMP量</summary>
		public int Mp;

		/// <summary>モンスターがプレイヤーのスキルを受けた場合、弱体化などの効果がかかるが、それをクライアントに伝える用</summary>
		public MonsterParameter[] Monsters;

        /// <summary> ログデータ </summary>
        public SkillLog Log;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SkillModuleMessage()
		{
			// Stamped with local DateTime.Now ticks at construction, so every instance, including
			// one built through the other constructor, has a creation time.
			DateTimeTicks = DateTime.Now.Ticks;
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="user"></param>
		/// <param name="skill"></param>
		public SkillModuleMessage(BattleCharacter user, BattleSkill skill) : this()
		{
			// Chains to the parameterless constructor for the timestamp, then takes the user id
			// and skill id from the battle objects.
			UserID = user.Model.Param.UserID;
			SkillID = skill.Model.Data.id;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Always SkillModule; the setter discards any assignment.
				return Command.SkillModule;
			}
			set {
			}
		}

		/// <summary>
		/// 全てのモジュールにあるユーザの配列から、影響対象となるユーザーリストを取得する
		/// </summary>
		/// <returns></returns>
		public List<int> GetTargetUsersFromAllModules()
		{
			// Ids are added in order of first appearance. For example, HP damage on users 5 and 7
			// plus a status on 7 and 9 gives [5, 7, 9].
			List<int> users = new List<int>();

			// Six arrays are gathered: HP damages, HP heals, MP damages, MP heals, statuses and
			// skill tokens. Reflections are not among them.
			AddTargetUsersFromModule(users, HpDamages);
            AddTargetUsersFromModule(users, HpHeals);
			AddTargetUsersFromModule(users, MpDamages);
            AddTargetUsersFromModule(users, MpHeals);
            AddTargetUsersFromModule(users, Statuses);
            AddTargetUsersFromModule(users, SkillTokens);

			return users;
		}

		private void AddTargetUsersFromModule(List<int> users, SkillModuleBase[] modules)
		{
			// A null array adds nothing.
			if (modules == null) { return; }
			foreach (var module in modules)
			{
				// Skips ids already present, so a user hit by several modules is listed once.
				if (!users.Contains(module.UserID))
				{
					users.Add(module.UserID);
				}
			}
		}

        /// <summary>
        /// クリティカルか
        /// </summary>
        public bool IsCritical
        {
            get
            {
                // True if any HP damage or HP heal entry is critical. MpDamages inherit IsCritical
                // but are not checked here.
                if (HpDamages != null)
                {
                    if (Array.Exists(HpDamages, a => { return a.IsCritical; }))
                    {
                        return true;
                    }
                }
                if (HpHeals != null)
                {
                    if (Array.Exists(HpHeals, a => { return a.IsCritical; }))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
	}
}
