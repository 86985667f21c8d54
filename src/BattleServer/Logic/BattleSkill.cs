using App.Model.Master;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Logic
{
	/// <summary>
	/// サーバー内スキルモデルのラップクラス
	/// </summary>
	public class BattleSkill
	{
		public BattleSkillModel Model;
		public BattleCharacter TargetCharacter;

		public Action<BattleSkill> OnCast;

		private bool isTrigger = false;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BattleSkill(Skill skill, int slotID, int quantity = 0)
		{
			Model = new BattleSkillModel(skill, slotID, quantity);
		}

		/// <summary>
		/// オートアタックのスキルかどうか
		/// </summary>
		public bool IsAutoAttack { get; protected set; }

		/// <summary>
		/// 通常攻撃かどうか
		/// </summary>
		public bool IsNormal { get; set; }

		/// <summary>
		/// 実行中のスキルキャンセル.
		/// </summary>
		public bool Cancel(bool resetCoolTime = false)
		{
			// Returns whether a cast was actually pending, so callers know something was
			// interrupted.
			var ret = isTrigger;

			this.isTrigger = false;
			Model.ActionWait = 0.0f;

			if (resetCoolTime)
			{
				Model.CoolWait = 0.0f;
			}
			return ret;
		}

		public bool ResetCoolTime()
		{
			// A skill that is being cast keeps its cooldown, so a reset cannot cut short an active
			// cast.
			if (isTrigger) return false;
			Model.CoolWait = 0.0f;
			return true;
		}
		/// <summary>
		/// 発動時の初期設定および、発動判定.
		/// </summary>
		public bool Trigger(BattleCharacter target, bool isNormal, bool isAutoAttack)
		{
			// 詠唱時間設定
			Model.ActionWait = Model.CastTime;
			// クールタイム設定
			Model.CoolWait = Model.ActionWait + Model.CoolTime;
			//次に使用するスキル設定
			TargetCharacter = target;
			// オートアタックのスキルかどうか
			IsAutoAttack = isAutoAttack;
			// 通常攻撃かどうか
			IsNormal = isNormal;
			isTrigger = true;
			return true;
		}

		/// <summary>
		/// スキル発動判定.
		/// </summary>
		public bool Update(float deltaTime)
		{
			// クールタイム更新
			if (Model.CoolWait > 0)
				Model.CoolWait = Math.Max(Model.CoolWait - deltaTime, 0);

			if (isTrigger)
			{
				// 詠唱時間更新.
				Model.ActionWait = Math.Max(Model.ActionWait - deltaTime, 0);
				// 詠唱時間満了してたらスキル実行
				if (Model.ActionWait <= 0)
				{
					// The trigger is cleared before OnCast so a handler may trigger the skill
					// again.
					isTrigger = false;
					Model.UseCount++;
					if (OnCast != null)
					{
						OnCast(this);
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			// Returns true when the cast fired; it is also signalled through OnCast.
			return true;
		}

	}
}
