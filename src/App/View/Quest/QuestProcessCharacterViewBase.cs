/*
 * Drives the on-screen view of one battle participant in a quest: an actor found under avatarRoot,
 * a status panel, and plasma and skill-token views that Awake creates as children. Initialize and
 * UpdateCharacter push the character's model into the panel and actor: HP and MP, the AI mark, and
 * the dead or alive pose. Update moves the two child views to the shadow location every frame. The
 * Process Events handlers react to battle events by refreshing gauges, playing voice clips,
 * shaking and spawning damage numbers. OnDestroy and OnDead use the child views without a null
 * check, so they expect Awake to have run; several handlers do nothing while
 * QuestProcessController.IsUiDisabled is set.
 */
using App.View.Actor;
using App.View.Battle;
using UnityEngine;
using System;
using App.View.Common;
using App.Controller.Quest;
using BattleClient.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using Random = UnityEngine.Random;
using App.Util;
using Sy.Util;

namespace App.View.Quest
{
	public abstract class QuestProcessCharacterViewBase : QuestProcessViewBase
	{
		[SerializeField]
		private GameObject avatarRoot;

		[SerializeField]
		private PlayerStatusView playerStatus;

		[SerializeField]
		private GameObject shadowObj;

		/// <summary>
		/// Cache behind the actor property; filled on first access.
		/// </summary>
		protected ActorCommon _actor;
		protected PlasmaView plasmaView;
		protected GameObject plasmaLocation;

		protected SkillTokenView skillTokenView;
		protected GameObject skillTokenLocation;

		protected ActorCommon actor
		{
			get 
			{ 
				// If avatarRoot has no ActorCommon underneath, the field stays null and the search
				// repeats on the next access.
				if (_actor == null)
				{
					_actor = avatarRoot.GetComponentInChildren<ActorCommon>();
				}
				return _actor; 
			}
		}

		public override PlasmaView GetPlasmaView()
		{
			return plasmaView;
		}

		public override SkillTokenView GetSkillTokenView()
		{
			return skillTokenView;
		}

		public override Color HealthColor
		{
			get { return playerStatus.HealthColor; }
		}

		public override void Awake()
		{
			base.Awake();

			// Created at runtime rather than serialized; resetting localScale after reparenting
			// makes the view take on this object's scale.
			plasmaView = new GameObject("plasmaView", new Type[] { typeof(PlasmaView) }).GetComponent<PlasmaView>();
			plasmaView.transform.parent = gameObject.transform;
			plasmaView.transform.localScale = Vector3.one;

			skillTokenView = new GameObject("skillTokenView", new Type[] { typeof(SkillTokenView) }).GetComponent<SkillTokenView>();
			skillTokenView.transform.parent = gameObject.transform;
			skillTokenView.transform.localScale = Vector3.one;
		}

		public override void OnDestroy()
		{
			plasmaView.Clear(true);
			skillTokenView.Clear(true);
			
			base.OnDestroy();
		}

		public override void Initialize(BattleCharacter character, string appearMotionId = null)
		{
			base.Initialize(character, appearMotionId);
			// The base initialization runs even for a null character; returning here leaves the
			// panel and actor untouched.
			if (character == null) return;

			SetupPlayerStatus(character.Model.Param);
			// The AI mark is shown whenever the character is not online.
			SetStatusAI(!character.Model.Param.IsOnline);
			actor.ChangeAction(GetActor().BattleStandAction);

			// For monsters the actor is cast to ActorMonster, so a monster avatar must carry that
			// actor type.
			if (character.Model.Param is MonsterParameter)
			{
				((ActorMonster)actor).LoadMotionAndSettings(((MonsterParameter)character.Model.Param).monster.species, null);
			}

			// Both views use the same shadow location, so Update places them at the same point.
			plasmaLocation = characterEffectLocation.GetLocation(LocationType.shadow);
			skillTokenLocation = characterEffectLocation.GetLocation(LocationType.shadow);

			// Clearing here keeps plasma and tokens from an earlier character from staying on
			// screen when this view is reused.
			if (plasmaView != null) plasmaView.Clear(true);
			if (skillTokenView != null) skillTokenView.Clear(true);

			transformHeadTop = characterEffectLocation.GetLocation(LocationType.effect_head_top).transform;

			// The actor's pose is matched to the model's death state.
			if (character.Model.IsDead())
			{
				actor.Kill();
			}
			else
			{
				actor.Revive();
			}

			playerStatus.ClearStatus();
		}

		protected override void Update()
		{
			base.Update();

			// Positions follow only while the actor has an effect node.
			if (plasmaView != null && plasmaLocation != null && GetActor().GetEffectNode() != null)
			{
				plasmaView.transform.position = plasmaLocation.transform.position;
			}

			if (skillTokenView != null && skillTokenLocation != null && GetActor().GetEffectNode() != null)
			{
				skillTokenView.transform.position = skillTokenLocation.transform.position;
			}

			// In player-parameter debug mode the panel shows the raw parameters every frame.
			if (BattleDebug.IsPlayerParamDebug && playerStatus != null && character != null)
			{
				playerStatus.SetParamText(character.Model.Param);
			}
		}

		public override void UpdateCharacter(BattleCharacter character)
		{
			base.UpdateCharacter(character);
			// Current HP and MP go through UpdatePlayerStatus, which may also run the level-change
			// refresh.
			UpdatePlayerStatus(character.Model.Param, character.Model.Param.Hp, character.Model.Param.Mp);
			SetStatusAI(!character.Model.Param.IsOnline);

			if (actor != null)
			{
				// The weakness flags come straight from the illness and freeze checks on the
				// character's abilities.
				actor.SetWeakness(character.AbilityCollection.CheckIllness(), character.AbilityCollection.IsIllnessFreeze());
				if (character.Model.IsDead())
				{
					actor.Kill();
				}
				else
				{
					actor.Revive();
				}
			}
		}

		/// <summary>
		/// A level change also restores HP and MP to the new maxima: level 5 to 6 with hp 120 and
		/// mp 40 sets MaxHp=Hp=120 and MaxMp=Mp=40 and returns true. At the same level nothing
		/// changes and false is returned.
		/// </summary>
		public override bool UpdateLevel(int level, int hp, int mp)
		{
			if (character.Model.Param.Lv != level)
			{
				character.Model.Param.Lv = level;
				character.Model.Param.MaxHp = character.Model.Param.Hp = hp;
				character.Model.Param.MaxMp = character.Model.Param.Mp = mp;
				UpdatePlayerStatus(character.Model.Param, character.Model.Param.Hp, character.Model.Param.Mp);
				return true;
			}
			return false;
		}

		public override void AddChatMessage(string text, float time = 4)
		{
			playerStatus.AddChatMessage(text, time);
		}

		public override void ChatInputIconVisible(bool visible)
		{
			playerStatus.inputIconVisible = visible;
		}

		public override void RechargeAutoAttack(float duration)
		{
		}

		public override void AddActionMessage(string text, float showSec, BalloonSourceType type, int priority, BalloonSubType subType = BalloonSubType.Normal)
		{
			playerStatus.AddActionMessage(text, showSec, type, priority, subType);
		}

		public override GameObject GetAvatar()
		{
			return avatarRoot;
		}

		public override ActorCommon GetActor()
		{
			return actor;
		}

		public override Vector3 GetBasePosition()
		{
			return GetAvatar().transform.position;
		}

		private void SetStatusAI(bool enabled)
		{
			playerStatus.isAi = enabled;
		}

		private void SetupPlayerStatus(FinalParameter param)
		{
			// A player is set up only if the room knows its user id; otherwise the panel is left
			// as it was.
			if (param.IsPlayer)
			{
				string id = character.Model.Param.UserID.ToString();
				if (Room.Instance.Users.ContainsKey(id))
				{
					playerStatus.Setup(param.Name, Room.Instance.Users[id].status.avatar, param.MaxHp, param.MaxMp, param.JobId, param.Lv);
				}
			}
			else if (character.Model.Param is MonsterParameter)
			{
				playerStatus.Setup(((MonsterParameter)character.Model.Param).monster, param.MaxHp, param.MaxMp);

				// For monsters, shadowObj is attached under the shadow location.
				GameObject objHpGauge = characterEffectLocation.GetLocation(LocationType.shadow);
				UnityUtil.AddChild(objHpGauge, shadowObj);
			}
		}

		/// <summary>
		/// Maxima are sent before current values. When the panel reports a level change, bad
		/// statuses are removed, weakness is reset, the actor revives, and every current ability is
		/// put back on the panel with its timer.
		/// </summary>
		private void UpdatePlayerStatus(BasicParameter param, int hp, int mp)
		{
			int newHp = hp;
			int newMp = mp;

			playerStatus.UpdateOnlyMax(param.MaxHp, param.MaxMp);
			playerStatus.Refresh(newHp, newMp);

			if (playerStatus.UpdateLevel(param.MaxHp, param.MaxMp, param.Lv))
			{
				character.RemoveAllBadStatus(character.Model.Param.UserID, 0);
				playerStatus.ClearStatus();
				actor.SetWeakness(false, false);
				actor.Revive();
				character.AbilityCollection.AbilityList.ForEach(ability => {
					playerStatus.SetStatus(ability, ability.Timer);
				});
			}
		}

		/// <summary>
		/// Window shake and avatar shake are each switched on by their own config flag; nothing
		/// happens while the UI is disabled.
		/// </summary>
		public void Shake()
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			if (BattleConfigModel.isPlayerDamageWindowShake)
			{
				CoroutineWrapper.BeginCoroutine(ShakeView(4, 0.2f), this);
			}

			if (BattleConfigModel.isPlayerDamageAvatarShake)
			{
				CoroutineWrapper.BeginCoroutine(ShakeAvatar(0.5f, 0.2f), this);
			}
		}

		#region Process Events
		public override void OnStepIn(BattleSkill skill, object arg)
		{
			base.OnStepIn(skill, arg);
			SkillModuleMessage message = arg as SkillModuleMessage;
			// The MP gauge is refreshed only when the skill step succeeded.
			if (message.ErrorType == BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success)
			{
				if (playerStatus != null)
					playerStatus.ChangeMagic(character.Model.Param.Mp);
			}
		}

		public virtual void OnDamage(BattleSkill skill, object arg)
		{
			if (gameObject == null || character == null) return;

			BattleDamageParam param = arg as BattleDamageParam;
			int amount = param.amount;

			// The HP gauge is updated from the model whatever the amount.
			if (playerStatus != null) playerStatus.ChangeHealth(character.Model.Param.Hp);

			if (amount > 0)
			{
				// A positive amount that carries a miss type still plays the miss clip and skips
				// shake, reaction and sound.
				if (param.type == DamageCommandType.MissOwner || param.type == DamageCommandType.MissOther)
				{
					PlayCV("0250");
				}
				else
				{
					if(QuestProcessController.IsUiDisabled == false)
					{
						Shake();
					}

					if(character.Model.IsDead())
					{
						PlayCV("0150");
					}
					else if(param.critical)
					{
						PlayCV("0070", "0080");
					}
					else
					{
						PlayCV("0050", "0060");
					}

					// The damage reaction is not played when the character is dead, stoned, moving
					// or waiting on an action, so it cannot replace those states.
					if (!character.Model.IsDead() &&
						character.AbilityCollection.GetAbility(StatusType.Stone) == null &&
						!character.IsMoving &&
						!character.IsActionWait)
					{
						ChangeAvatarAction(ActorCommon.ActionType.Damage);
					}

					if (param.critical)
					{
						QuestProcessWrap.CriticalCameraShake();
					}

					if (param.type == DamageCommandType.DamageOfTime)
					{
						SyAudio.PlaySE("se_01_hit_slash");
					}
				}
			}
			else
			{
				// An amount of zero or less counts as a miss, but a damage number is still shown
				// below.
				PlayCV("0260"); // Miss
			}

			CreateDamageNumber(param);
		}

		private void CreateDamageNumber(BattleDamageParam param)
		{
			// Numbers appear only when an effect location exists and are placed at the spine
			// position.
			if (characterEffectLocation != null)
			{
				Vector3 basePosition = GetEffectPosition(LocationType.effect_spine);
				QuestProcessWrap.CreateDamageNumber(param, basePosition, true);
			}
		}

		public override void OnDead(BattleSkill skill, object arg)
		{
			base.OnDead(skill, arg);

			// After death the panel shows the Death status alone and an HP gauge of zero; unlike
			// OnDestroy, the child views are cleared with false.
			if (character != null) character.AbilityCollection.Clear();
			DestroyActionWaitEffect();
			playerStatus.ChangeHealth(0);
			playerStatus.ClearStatus();
			playerStatus.SetStatus(Ability.Create(StatusType.Death, 1, null));
			plasmaView.Clear(false);
			skillTokenView.Clear(false);
			actor.Kill();
		}

		public virtual void OnHeal(BattleSkill skill, object arg)
		{
			BattleDamageParam param = arg as BattleDamageParam;
			if (playerStatus != null)
				playerStatus.ChangeHealth(character.Model.Param.Hp);
			CreateDamageNumber(param);
		}

		public override void OnRevive(BattleSkill skill, object arg)
		{
			base.OnRevive(skill, arg);
			// The revive voice is delayed by a random 0 to 0.5 seconds; a Random.value of 0.6
			// gives a 0.3 s delay.
			CoroutineWrapper.BeginCoroutine(PlayDelayCV(Random.value * 0.5f, "0230"), this);

			BattleDamageParam param = arg as BattleDamageParam;
			playerStatus.ChangeHealth(character.Model.Param.Hp);
			playerStatus.ClearStatus();
			actor.SetWeakness(false, false);
			actor.Revive();

			CreateDamageNumber(param);
		}

		public virtual void OnDamageMP(BattleSkill skill, object arg)
		{
			BattleDamageParam param = arg as BattleDamageParam;

			if (playerStatus != null)
				playerStatus.ChangeMagic(character.Model.Param.Mp);

			// Unlike OnDamage, MP damage plays the damage reaction with no check on death, stone
			// or movement.
			if (param.amount > 0)
			{
				ChangeAvatarAction(ActorCommon.ActionType.Damage);
			}

			CreateDamageNumber(param);
		}

		public virtual void OnHealMP(BattleSkill skill, object arg)
		{
			BattleDamageParam param = arg as BattleDamageParam;

			if (playerStatus != null)
				playerStatus.ChangeMagic(character.Model.Param.Mp);

			CreateDamageNumber(param);
		}

		public virtual void OnRemoveStatus(BattleSkill skill, object arg)
		{
			StatusParam param = (StatusParam)arg;

			// Only the ability's group is removed from the panel; a null ability is ignored.
			if (param.ability != null)
			{
				playerStatus.RemoveStatus(param.ability.GroupId);

				actor.SetWeakness(character.AbilityCollection.CheckIllness(), character.AbilityCollection.IsIllnessFreeze());
			}
		}

		public override void OnStatus(BattleSkill skill, object arg)
		{
			base.OnStatus(skill, arg);
			StatusParam param = (StatusParam)arg;

			// The panel is shown ResultValue, then the ability's own Value is restored. With Value
			// 10 and ResultValue 25, the panel gets 25 and the ability keeps 10. A ResultValue of
			// 0 removes the group instead.
			int value = param.ability.Value;
			if (param.ResultValue != 0)
			{
				param.ability.Value = param.ResultValue;
				playerStatus.SetStatus(param.ability);
				param.ability.Value = value;
			}
			else
			{
				playerStatus.RemoveStatus(param.ability.GroupId);
			}

			actor.SetWeakness(character.AbilityCollection.CheckIllness(), character.AbilityCollection.IsIllnessFreeze());
		}

		public virtual void OnPlasmaBirth(BattleSkill skill, object arg)
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			PlasmaParam param = (PlasmaParam)arg;
			plasmaView.AddSelf(param.Type);
		}

		public virtual void OnPlasmaDead(BattleSkill skill, object arg)
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			PlasmaParam param = (PlasmaParam)arg;
			plasmaView.Remove(param.Type);
		}

		public virtual void OnGenerateSkillToken(BattleSkill skill, object arg)
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			skillTokenView.Add((int)arg);
		}

		public virtual void OnRemoveSkillToken(BattleSkill skill, object arg)
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			skillTokenView.Remove((int)arg);
		}

		public virtual void OnExceedThresholdSkillToken(BattleSkill skill, object arg)
		{
			if (QuestProcessController.IsUiDisabled)
			{
				return;
			}
			// arg holds a token index and a percentage: {2, 150} scales token 2 by 1.5.
			int[] ary = (int[])arg;
			int index = ary[0];
			float rate = ary[1] / 100.0f;
			skillTokenView.SetScale(index, rate);
		}

		public virtual void OnGuts(BattleSkill skill, object arg)
		{
			AddActionMessage(Localization.Get("BattleLogGuts"), 2, BalloonSourceType.System, 3);
		}

		public virtual void OnLevelUp(BattleSkill skill, object arg)
		{
			// The effect is spawned when the asynchronous load completes, under the avatar at its
			// origin.
			SyResources.LoadRequest("InBuild/Effect", (handle) =>
				{
					var effectObj = (GameObject)GameObject.Instantiate(handle.GetObject<GameObject>("level_up", true));
					effectObj.transform.parent = GetAvatar().transform;
					effectObj.transform.localPosition = Vector3.zero;
					effectObj.transform.localScale = Vector3.one;
				});
		}

		public override void OnTargetChange(BattleSkill skill, object arg)
		{
			// Target changes are ignored during camera effects.
			if (QuestProcessWrap.IsCameraEffect)
			{
				return;
			}
			BattleCharacter tatget = (BattleCharacter)arg;
			// A null or non-enemy target makes the actor call LookAt with no target; only enemies
			// go through the base handling.
			if (tatget == null || character.Model.IsEnemy(tatget.Model) == false)
			{
				GetActor().LookAt();
			}
			else
			{
				base.OnTargetChange(skill, arg);
			}
		}

		public virtual void OnBossAppear(BattleSkill skill, object arg)
		{
			// true hides the plasma view, the token view and every avatar renderer; false shows
			// them again.
			bool enable = (bool)arg;
			if (GetPlasmaView() != null)
			{
				GetPlasmaView().Visible = !enable;
			}
			if (GetSkillTokenView() != null)
			{
				GetSkillTokenView().Visible = !enable;
			}
			if (GetAvatar() != null)
			{
				var objs = GetAvatar().GetComponentsInChildren<Renderer>();
				foreach (var renderer in objs)
				{
					renderer.enabled = !enable;
				}
			}
		}

		public virtual void OnChangeLeader(BattleSkill skill, object arg)
		{
			AssignLeaderMessage param = (AssignLeaderMessage)arg;
			bool bIsLeader = character.Model.Param.UserID == param.targetUid;

			// The balloon appears only when this character becomes leader and was not leader
			// before, and only if showBalloon is set.
			if (playerStatus.isLeader == false && bIsLeader && param.showBalloon)
			{
				// 新リーダーの吹き出しを表示する.
				AddChatMessage(Localization.Get("BattleLogSystemAssignLeader"), 4);
			}
			playerStatus.isLeader = bIsLeader;
		}

		public virtual void OnDisconnect(BattleSkill skill, object arg)
		{
			AddChatMessage(Localization.Get("BattleLogSystemDisconnect"), 4);
		}

		#endregion
	}
}
