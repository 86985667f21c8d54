/*
 * Runs one battle on the server. The player and enemy roster is built first. BattleStart then sets
 * up AI, hate and targets, and Update is called each frame to advance every character, retarget
 * and check whether the battle has ended. Characters report skill casts, HP, MP, ability and
 * target changes through events that AddCharacter subscribes to; the handlers turn these into
 * client messages passed to the Send callback, and Dispose must run to detach them. Raid battles
 * add a countdown, after which the first enemy casts an escape skill. Results are read back
 * through IsEnd, IsWin, RaidBossHp and the dead-monster and alive-user queries.
 */
using App.Model;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using SkillAiType = BattleServer.Shared.Model.SkillAi.AiType;

namespace BattleServer.Logic
{
	using Skill = App.Model.Master.Skill;
	/// <summary>
	/// バトル進行計算マネージャクラス.
	/// 
	/// </summary>
	public class BattleManager : IDisposable
	{
		// バトル開始時刻
		public DateTime startTime { get; protected set; }
		/// <summary>
		/// バトル終了済みか.
		/// </summary>
		public bool IsEnd { get; protected set; }
		/// <summary>
		/// Only meaningful once UpdateBattleEnd has set IsEnd.
		/// </summary>
		public bool IsWin { get; protected set; }
		/// <summary>
		/// Gates character actions and the end check; Pause and Continue toggle it, and
		/// UpdateBattleEnd clears it.
		/// </summary>
		public bool IsBattle { get; protected set; }
		/// <summary>
		/// While set, UpdateBattleEnd returns at once, so the battle cannot end even when one side
		/// is down.
		/// </summary>
		public bool IsBattleEndBlock = false;
		/// <summary>
		/// When set, every skill cast, successful or failed, also sends the hate tables of the
		/// living enemies.
		/// </summary>
		public bool IsShowHate = false;
		public BattleServer.Shared.Util.QuestLogManager Logger = null;
		public int RaidBossHp { get; protected set; }
		/// <summary>
		/// Counts down in Update; characters may act only once it is zero or below, even if
		/// IsBattle is true.
		/// </summary>
		public float WaitTime = 0;
		/// <summary>
		/// Seconds left in a raid, set by InitializeRaid and reduced every Update until the boss
		/// escapes.
		/// </summary>
		public float limitTime = 0;
		/// <summary>
		/// Reset to zero at the start of each Update and incremented by each message that carries
		/// ticks, so messages sent in one frame get distinct ascending ticks: three sends get +0,
		/// +1 and +2.
		/// </summary>
		private int frameSendTickOffset = 0;
		/// <summary>
		/// Set once the raid timer fires; it stops the countdown and keeps UpdateBattleEnd from
		/// overwriting RaidBossHp.
		/// </summary>
		private bool isBossEscape = false;
		private bool isRaid = false;
		// プレイヤー&モンスターリスト
		public List<BattleCharacter> Characters = new List<BattleCharacter>();
		/// <summary>
		/// Casters whose executed skill reported IsEscape; GetDeadMonsterNumbers leaves them out.
		/// </summary>
		private List<BattleCharacter> EscapeCharacters = new List<BattleCharacter>();
		/// <summary>
		/// Enemies added during battle; GetDeadMonsterNumbers leaves them out too.
		/// </summary>
		private List<BattleCharacter> NoRewardCharacters = new List<BattleCharacter>();

		/// <summary>
		/// サーバクラスのUpdateMessageをもらうため.
		/// </summary>
		private Action<IMessage> Send;

		/// <summary>
		/// コンストラクタ.インスタンス生成時に呼ばれる.
		/// </summary>
		public BattleManager(List<BattleCharacter> party, Action<IMessage> sendMethod)
		{
			// BattleCharacter用のリストにプレイヤー情報を格納&コールバック登録
			foreach (var character in party)
			{
				AddCharacter(character);
			}
			IsBattle = false;
			IsEnd = false;
			Send = sendMethod;
		}

		/// <summary>
		/// 登録したコールバックを解除する.
		/// </summary>
		public void Dispose()
		{
			// Removes the same nine handlers that AddCharacter adds; any handler added there must
			// also be removed here, or the character keeps this manager reachable and keeps
			// sending through it.
			foreach (var character in Characters)
			{
				character.OnSkillUse -= this.OnSkillUse;
				character.OnSkillCast -= this.OnSkillCast;
				character.OnUpdateHp -= this.OnUpdateHp;
				character.OnUpdateMp -= this.OnUpdateMp;
				character.OnSendAbility -= this.OnSendAbility;
				character.OnChangeTarget -= this.OnChangeTarget;
				character.OnPassPlasma -= this.OnPassPlasma;
				character.OnUpdateMaxParam -= this.OnUpdateMaxParam;
				character.OnDeathSkillToken -= this.OnDeathSkillToken;
			}
		}

		/// <summary>
		/// プレイヤー情報をBattleCharacterに登録.
		/// </summary>
		private BattleCharacter AddCharacter(BattleCharacter character)
		{

			// Both counters are zeroed for every added character, party members and monsters
			// alike.
			character.Model.AutoAttackCounter = 0;
			character.Model.AbilitySlipCounter = 0;
			character.OnSkillUse += this.OnSkillUse;
			character.OnSkillCast += this.OnSkillCast;
			character.OnUpdateHp += this.OnUpdateHp;
			character.OnUpdateMp += this.OnUpdateMp;
			character.OnSendAbility += this.OnSendAbility;
			character.OnChangeTarget += this.OnChangeTarget;
			character.OnPassPlasma += this.OnPassPlasma;
			character.OnUpdateMaxParam += this.OnUpdateMaxParam;
			character.OnDeathSkillToken += this.OnDeathSkillToken;

			// List order matters: monsters[0] is treated as the raid boss, and BattleStart,
			// ChangeAttackTarget and AutoChangeTarget pick the first matching character.
			Characters.Add(character);
			return character;
		}

		/// <summary>
		/// ウェーブのモンスター情報をBattleCharacterに登録.
		/// </summary>
		public void AddMonsters(WaveMonster[] monsters)
		{
			foreach (WaveMonster monster in monsters)
			{
				// The wave number serves as both stand position and index.
				AddMonster(monster.monster_level_id, monster.number, monster.number, monster.bonus);
			}
		}

		/// <summary>
		/// モンスター情報登録.
		/// </summary>
		public BattleCharacter AddMonster(int monterLevelID, int standPos, int index, QuestRewardItem reward = null)
		{
			// Without a reward, the bonus rarity is the RarityType whose value is 0.
			RarityType bonusRarity = (RarityType)(reward == null ? 0 : (int)reward.rarity);
			BattleCharacter monster = new BattleCharacter(
				MasterCacher<MonsterCacher, MonsterBase>.Instance().FindFromLevelId(monterLevelID),
				1,
				standPos,
				-index,
				bonusRarity
			);

			monster.Logger = Logger;
			return AddCharacter(monster);
		}

		/// <summary>
		/// バトル中に追加された敵をBattleCharacterに登録.
		/// </summary>
		public MonsterParameter[] AddMonstersInBattle(int[] monterLevelIds)
		{
			// Numbering continues from the stand position of the last enemy in list order, not the
			// largest: with enemies at 1, 2 and 3, two new monsters get 4 and 5, and with no
			// enemies they start at 1.
			int index = 0;
			foreach (var monster in monsters)
			{
				index = monster.Model.StandPosition;
			}

			List<MonsterParameter> monsterParamList = new List<MonsterParameter>();
			foreach (int monterLevelId in monterLevelIds)
			{
				index++;
				BattleCharacter battleCharacter = AddMonster(monterLevelId, index, index);
				// The as cast puts null into the array if Param is not a MonsterParameter.
				monsterParamList.Add(battleCharacter.Model.Param as MonsterParameter);
				//マッチングで追加された敵はラベル上に存在しないため報酬情報は不要
				NoRewardCharacters.Add(battleCharacter);
			}

			//敵キャラのAI設定をやり直す（ MonsterBase から DefaultAi ）
			foreach (var character in Characters)
			{
				// Every character, players included, gets the default AI again over the enlarged
				// roster, so existing AIs also see the new enemies.
				character.SetAI(Characters, AiType.Default);
			}

			return monsterParamList.ToArray();
		}

		private List<BattleCharacter> monsters
		{
			// Rebuilt on each access in Characters order, so monsters[0] is the first enemy added.
			get { return Characters.FindAll(character => character.Model.GroupID == BattleCharacter.GROUP_ENEMY); }
		}


		/// <summary>
		/// 倒れたモンスター.
		/// </summary>
		public int[] GetDeadMonsterNumbers()
		{
			// Stand positions of dead enemies that count for rewards.
			List<BattleCharacter> collect = monsters.FindAll(
				character => character.Model.IsDead()
					&& !EscapeCharacters.Contains(character)
					&& !NoRewardCharacters.Contains(character)
			);

			return collect.ConvertAll(character => character.Model.StandPosition).ToArray();
		}

		/// <summary>
		/// 生存プレイヤー.
		/// </summary>
		public int[] GetAliveUserIds()
		{
			// Only living players who are online are listed.
			return Characters.FindAll(
				character => character.Model.GroupID != BattleCharacter.GROUP_ENEMY
							 && !character.Model.IsDead()
							 && character.Model.Param.IsOnline
			).ConvertAll(character => character.Model.Param.UserID).ToArray();
		}

		/// <summary>
		/// プレイヤーリストの中に一番速いキャラクター.
		/// </summary>
		public float GetMaxSpeedInPlayers()
		{
			// Only player-group characters whose Param marks them as players are counted; if there
			// are none, float.MinValue is returned.
			var maxSpeed = float.MinValue;
			foreach (BattleCharacter character in Characters)
			{
				if (character.Model.GroupID == BattleCharacter.GROUP_PLAYER && character.Model.Param.IsPlayer && character.Model.Param.Speed > maxSpeed)
				{
					maxSpeed = character.Model.Param.Speed;
				}
			}
			return maxSpeed;
		}

		/// <summary>
		/// バトル開始.
		/// </summary>
		public void BattleStart(bool isTutorial = false)
		{
			// Every character's time counter is reset against the fastest player's speed.
			float maxSpeed = GetMaxSpeedInPlayers();

			foreach (BattleCharacter character in Characters)
			{
				character.SetAI(Characters, isTutorial ? AiType.Tutrial : AiType.Default); //AIのセットだけ行い、タゲ未設定
				character.ResetTimeCounter(maxSpeed);  //時間カウンタリセット
				character.HateClear();
				// After the clear, each character starts with every roster member's BaseHate, its
				// own included.
				foreach (BattleCharacter target in Characters)
				{
					character.HateAdd(target, target.Model.Param.BaseHate);  //初期値リセット
				}
				// The first enemy in list order becomes the starting target without a message to
				// clients.
				foreach (BattleCharacter target in Characters)
				{
					if (character.Model.IsEnemy(target.Model))
					{
						character.SetTargetingCharacterNoSend(target); //サーバーから情報を受けた際のみ敵をターゲットする前提でサーバータゲ無しスタート
						break;
					}
				}
			}
			IsBattle = true;
			startTime = DateTime.Now;
		}

		public void InitializeRaid(RaidInfo info)
		{
			// Example: with endtime 90 s away and limittime 120, limitTime becomes 90; an endtime
			// already past gives a negative value, so the boss escapes on the first Update.
			TimeSpan timeLimit = info.endtime.Subtract(DateTime.Now);
			limitTime = Math.Min((float)timeLimit.TotalSeconds, info.limittime);
			// Monsters must be added first; the first enemy is treated as the boss, and its HP is
			// replaced with the shared raid HP.
			monsters[0].Model.Param.Hp = info.boss_hp;
			isBossEscape = false;
			isRaid = true;
		}

		/// <summary>
		/// ポーズコンテンツ用
		/// </summary>
		public void Pause(bool isPause)
		{
			// Once the battle has ended, a pause request cannot restart it.
			if (IsEnd)
				return;

			IsBattle = !isPause;
		}

		/// <summary>
		/// コンテニュー出来るか
		/// </summary>
		public bool CanContinue
		{
			get
			{
				//１PTでも戦闘可能なキャラクターがいればコンテニュー不可
				if (Characters.FindAll(a => a.Model.GroupID == BattleCharacter.GROUP_PLAYER && a.Model.IsDead()).Count == 0)
				{
					// Continuing is refused only when no player is dead and at least one can still
					// fight; any dead player allows it unless the quest was won.
					if (Characters.FindAll(a => a.Model.GroupID == BattleCharacter.GROUP_PLAYER && a.Model.CanBattle()).Count > 0)
						return false;
				}

				//クエストクリア時はコンテニュー不可
				if (IsEnd && IsWin)
					return false;

                return true;
			}
		}

		/// <summary>
		/// コンテニュー
		/// </summary>
		public bool Continue(int userID)
		{
			if (!CanContinue)
				return false;

			// Time counters are reset against the current fastest player, as in BattleStart.
			float maxSpeed = GetMaxSpeedInPlayers();
			foreach (BattleCharacter character in Characters)
			{
				character.ResetTimeCounter(maxSpeed);//タイムカウンターリセット
			}

			// Reopens an ended battle; UpdateBattleEnd checks again on the next Update.
			IsEnd = false;
			IsBattle = true;

			var skillModel = new BattleSkill(
				MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.continueConfig.skillID), 0
			);
			// The configured continue skill is cast by the requesting user's character through the
			// normal cast path, so its effects and message go out like any other skill.
			OnSkillCast(FindFromUserID(userID), skillModel, SkillModuleErrorType.Success);
			return true;
		}

		/// <summary>
		/// 復活アイテム（蘇生術）使用
		/// </summary>
		public bool UseReviveItem(int userID, int targetUid)
		{
			BattleCharacter player = FindFromUserID(userID);
            if (player.Model.Param.ReviveSkillCount <= 0)
				return false;

			var skill = new BattleSkill(
				MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.reviveSkillId), 0
			);

			if (targetUid != 0)
			{
				// A non-zero UID is used as given; 0 lets the player's AI pick a single player or
				// self.
				skill.TargetCharacter = FindFromUserID(targetUid);
			}
			else
			{
				//重複効果ガードしてないので見た目はされるかも知れませんが
				//蘇生術は重複できないスキルなのでスルーします。
				skill.TargetCharacter = player.Ai.SelectTarget(skill, TargetType.ONE_PLAYER_OR_SELF, SkillAiType.AutoTarget);
			}

			// The count is raised and the skill cast only when the target exists and is dead;
			// otherwise nothing changes and false is returned.
			if (skill.TargetCharacter == null || !skill.TargetCharacter.Model.IsDead()) //死んでいる味方がターゲット対象
				return false;

			player.Model.Param.ReviveSkillUseCount++;
			OnSkillCast(player, skill, SkillModuleErrorType.Success);
			return true;
		}

		/// <summary>
		/// サーバーの毎フレーム処理.
		/// </summary>
		public void Update(float deltaTime)
		{
			this.frameSendTickOffset = 0;
			WaitTime -= deltaTime;

			// A copy is enumerated so the roster can change inside character callbacks without
			// breaking the loop.
			foreach (var character in Characters.ToArray())
			{
				// Characters update every frame, even while paused or waiting; the flag only tells
				// them whether they may act.
				character.Update(deltaTime, IsBattle && WaitTime <= 0.0f);
			}

			if (IsBattle)
			{
				// Retargeting runs before the end check in each frame.
				AutoChangeTarget();
				UpdateBattleEnd();
			}

			if (isRaid && !isBossEscape)
			{
				limitTime -= deltaTime;
				// After the battle ends the countdown keeps running, but no escape fires.
				if (!IsEnd && limitTime < 0.0f)
				{
					isBossEscape = true;
					BattleCharacter boss = monsters[0];
					// Boss HP is recorded before the escape skill runs, so it reflects the fight
					// itself.
					RaidBossHp = boss.Model.Param.Hp;

					BattleSkill skillModel = new BattleSkill
					(
						MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.raidBossEscapeSkillId), 0
					);

					// The escape goes through OnSkillCast, which runs the end check and sends the
					// result.
					OnSkillCast(boss, skillModel, SkillModuleErrorType.Success);
				}
			}
		}

		/// <summary>
		/// チュートリアル用
		/// </summary>
		public void TutorialUpdate(float deltaTime)
		{
			Update(deltaTime);
			foreach (var character in Characters)
			{
				foreach (var plasma in character.Model.PlasmaList)
				{
					// Runs after the normal Update and adds the frame time to each held plasma's
					// TimeLimit.
					plasma.TimeLimit += deltaTime;
				}
			}
		}

		/// <summary>
		/// 戦闘終了判定.
		/// </summary>
		private void UpdateBattleEnd()
		{
			if (!IsBattle) return;
			if (IsBattleEndBlock) return;
			// Despite the names, isTrueWin stays true only when no non-enemy is standing, and
			// isTrueLose only when no enemy is standing; a character is standing if it is alive
			// and has no Stone status.
			bool isTrueWin = true;
			bool isTrueLose = true;
			foreach (BattleCharacter character in Characters)
			{
				if (!character.Model.IsDead() && character.AbilityCollection.GetAbility(StatusType.Stone) == null)
				{
					if (character.Model.GroupID == BattleCharacter.GROUP_ENEMY)
					{
						isTrueLose = false;
					}
					else
					{
						isTrueWin = false;
					}
				}
			}

			if (isTrueLose || isTrueWin)
			{
				IsEnd = true;
				// The players win when any of them stands; if both sides are down, IsWin is false.
				IsWin = !isTrueWin;
				IsBattle = false;
				// A raid whose boss escaped keeps the HP recorded when the escape fired.
				if (isRaid && !isBossEscape)
					RaidBossHp = monsters[0].Model.Param.Hp;
				// スキル予約キャンセル
				foreach (var character in Characters)
				{
					// Every character's pending skill is cancelled with true passed, once the
					// result is set.
					character.SkillCancel(true);
				}
			}
		}

		/// <summary>
		/// ターゲット変更
		/// </summary>
		public bool ChangeAttackTarget(int userID, int targetUserID)
		{
			BattleCharacter player = FindFromUserID(userID);
			if (player == null)
				return false;
			BattleCharacter target = FindFromUserID(targetUserID);
			if (target == null || target.Model.IsDead())
			{
				// A missing or dead target falls back to the first living enemy in list order; if
				// there is none, target becomes null and true is still returned.
				target = Characters.Find(character => !character.Model.IsDead() && player.Model.IsEnemy(character.Model));
			}
			player.SetTargetingCharacter(target);
			return true;
		}

		/// <summary>
		/// オートアタック設定
		/// </summary>
		public void SetAutoAttackEnabled(int userID, bool enabled)
		{
			BattleCharacter player = FindFromUserID(userID);
			// Unknown user IDs are ignored.
			if (player != null)
				player.AutoAttackEnabled = enabled;
		}

		/// <summary>
		/// スキル使用
		/// </summary>
		public bool UseSkill(int userID, int targetUserID, int skillID)
		{
			BattleCharacter target = FindFromUserID(targetUserID);
			// Unlike FindFromUserID, this search skips null entries and null models.
			BattleCharacter player = Characters.Find(character =>
			{
				if (character == null || character.Model == null)
					return false;
				return character.Model.Param.UserID == userID;
			});

			if (player == null)
			{
				return false;
			}

			DebugWrap.LogFormat("UseSkill skillID:{0}, playerUserId:{1}, targetUserId:{2}", skillID, userID, targetUserID);
			// The target is null when targetUserID matches nobody, and it is passed on as is.
			return player.UseSkill(skillID, false, target);
		}

		/// <summary>
		/// ユーザーIDからキャラクターを検索.
		/// </summary>
		private BattleCharacter FindFromUserID(int userID)
		{
			// Returns the first match; enemies are searched as well, so their UserID values share
			// one space with the players'.
			foreach (BattleCharacter character in Characters)
			{
				if (character.Model.Param.UserID == userID)
					return character;
			}
			return null;
		}

		/// <summary>
		/// スキル使用通知.参加プレイヤー&モンスター全員.
		/// </summary>
		private void OnSkillUse(BattleCharacter bc, BattleSkill skill)
		{
			var msg = new SkillUseServerMessage();

			msg.SkillID = skill.Model.Data.id;
			// 0 is sent when the skill has no target.
			msg.TargetUserID = skill.TargetCharacter != null ? skill.TargetCharacter.Model.Param.UserID : 0;
			msg.SourceUserID = bc.Model.Param.UserID;
			// スキルを使ったかどうか
			msg.IsSuccess = true;

			// クライアントにDMしてる
			Send(msg);
		}

		/// <summary>
		/// スキル発動処理.
		/// </summary>
		private void OnSkillCast(BattleCharacter bc, BattleSkill skill, SkillModuleErrorType errorType)
		{
			SkillModuleMessage msg;
			if (errorType == SkillModuleErrorType.Success)
			{
				// On success, the skill's effects are applied to the roster and a message
				// describing them is built.
				msg = SkillModuleLogic.Execute(Characters, bc, skill, this);
				msg.DateTimeTicks += this.frameSendTickOffset++; // サーバが同時送信する場合、順に送信できるようにずらす心がけ
				// Checked right away, so a killing blow marks this same message as finishing.
				UpdateBattleEnd();
				if (msg.IsEscape)
				{
					EscapeCharacters.Add(bc);
				}
			}
			else
			{
				// A failed cast reports its error type and applies no effect.
				msg = new SkillModuleMessage(bc, skill) { ErrorType = errorType };
				//スキル使えませんでした事後報告メッセージ
			}

			if (IsEnd)
			{
				msg.isFinish = true;
			}

			// Hate messages are sent before the skill message.
			if (IsShowHate)
				SendUpdateHate();

			//クライアントにDM
			Send(msg);
		}


		/// <summary>
		/// ヘイト値更新用メッセージをクライアントへ送信
		/// </summary>
		public void SendUpdateHate()
		{
			// One message per living enemy, listing its hate toward each player-group character.
			foreach (var targetBattleCharacter in this.monsters)
			{
				if (targetBattleCharacter.Model.IsDead()) continue;
				UpdateHateMessage hateMessage = new UpdateHateMessage();
				hateMessage.UserId = targetBattleCharacter.Model.Param.UserID;

				foreach (var playerCharacter in Characters)
				{
					if (playerCharacter.Model.GroupID != BattleCharacter.GROUP_PLAYER) continue;

					UpdateHateMessage.HateStatus hate = new UpdateHateMessage.HateStatus();

					hate.UserId = playerCharacter.Model.Param.UserID;
					hate.Value = targetBattleCharacter.GetHate(playerCharacter);
					hateMessage.HateTargetList.Add(hate);
				}

				Send(hateMessage);
			}
		}

		private void OnUpdateHp(BattleCharacter sourceCharacter, BattleCharacter targetCharacter, int damage, int hp)
		{
			var msg = new UpdateHpServerMessage(sourceCharacter.Model.Param.UserID, targetCharacter.Model.Param.UserID, damage, hp);
			// HP, MP and ability messages share the per-frame tick offset with skill messages,
			// which keeps their order.
			msg.UpdateTicks += this.frameSendTickOffset++;
			// クライアントにDM
			Send(msg);
		}

		private void OnUpdateMp(BattleCharacter sourceCharacter, BattleCharacter targetCharacter, int damage, int mp)
		{
			var msg = new UpdateMpServerMessage(sourceCharacter.Model.Param.UserID, targetCharacter.Model.Param.UserID, damage, mp);
			msg.UpdateTicks += this.frameSendTickOffset++;
			Send(msg);
		}

		private void OnSendAbility(BattleCharacter bc, StatusType type, int group, int value)
		{
			var msg = new UpdateAbilityServerMessage(bc.Model.Param.UserID, type, group, value);
			msg.UpdateTicks += this.frameSendTickOffset++;
			Send(msg);
		}

		private void OnChangeTarget(BattleCharacter character, BattleCharacter target)
		{
			// int.MinValue stands for a cleared target.
			Send(new AttackTargetMessage(character.Model.Param.UserID, target!=null?target.Model.Param.UserID:int.MinValue));
		}

		private void OnPassPlasma(BattleCharacter character, BattleCharacter target)
		{
			// Passes raised by a character always request the animation.
			this.MultiLinkPass(character, target,true);
		}

		private void OnUpdateMaxParam(BattleCharacter bc)
		{
			var msg = new UpdateMaxParamServerMessage(bc.Model.Param.UserID, bc.Model.Param.MaxHp, bc.Model.Param.MaxMp, bc.Model.Param.Hp,bc.Model.Param.Mp);
			Send(msg);
		}

		private void OnDeathSkillToken(BattleCharacter bc, int index)
		{
			var msg = new UpdateSkillTokenServerMessage(bc.Model.Param.UserID, index, 0);
			Send(msg);
		}

		public bool MultiLinkPass(BattleCharacter from, BattleCharacter to, bool isAnimation)
		{
			// Returns false when either side is null or the sender holds no plasma.
			if (from == null || to == null) return false;

			var plasma = from.Model.MyPlasma;

			// 持ってるプラズマの発動
			if (plasma != null)
			{
				var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig;

				// The plasma moves from the sender's list to the receiver's before its effect is
				// applied to the receiver.
				from.Model.PlasmaList.Remove(plasma);
				to.Model.PlasmaList.Add(plasma);

				from.PlasmaPassCount++;
				to.PlasmaPassedCount++;

				var msg = new MultiLinkPassMessage(from.Model.Param.UserID, to.Model.Param.UserID, isAnimation);

				var skillId = new  List<int>();

				switch (plasma.Type)
				{
					case PlasmaType.HpHeal:
						// Heal amounts come from the config ranges, rounded up.
						to.ExecHealSend(from, (int)Math.Ceiling(config.hpHeal.GetRange()));
						break;
					case PlasmaType.MpHeal:
						to.ExecHealMpSend(from, (int)Math.Ceiling(config.mpHeal.GetRange()));
						break;
					case PlasmaType.SpCharge:
						// Artifact skills that are not mid-cast get their cool time reset; their
						// IDs are sent in Values, which stays empty for the heal types.
						to.SkillList.ForEach(
							delegate(BattleSkill skill)
							{
								if (skill != null && skill.Model.Data.use_type == Skill.SkillUseType.artifact)
								{
									if (skill.ResetCoolTime())
										skillId.Add(skill.Model.Data.id);
								}
							}
						);
						break;
				}

				msg.Values = skillId.ToArray();
				Send(msg);
				return true;
			}
			return false;
		}

		private void AutoChangeTarget()
		{
			foreach (var character in this.Characters)
			{
				// A dead target is replaced by the first living enemy in list order; if no enemy
				// is left, the dead target stays.
				if (character.TargetingCharacter != null && character.TargetingCharacter.Model.IsDead())
				{
					foreach (var target in this.Characters)
					{
						if (!target.Model.IsDead() && character.Model.IsEnemy(target.Model))
						{
							character.SetTargetingCharacter(target);
							break;
						}
					}
				}
			}
		}
	}
}
