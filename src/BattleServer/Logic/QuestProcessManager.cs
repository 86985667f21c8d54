/*
 * Runs one quest on the battle server from departure to finish. QuestStart builds the party from
 * players and NPCs, and WaveStart gives that same party to a new BattleManager for each wave.
 * Update drives UpdateWave, which moves the phase through Wave, WaveMove and Continue. After each
 * won wave it records the dead monsters and the online users who cleared it, so wave rewards and
 * GetQuestResult can be built from them. Every outgoing message goes through the Send delegate,
 * and Logger must be assigned before QuestStart because QuestStart writes to it.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.Phase;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Logic;
using App.Model.Master;

namespace BattleServer.Logic
{
	public class QuestProcessManager
	{
		/// <summary>
		/// Called by QuestFinish with true when the last wave is won and with false from GameOver.
		/// It may be left null.
		/// </summary>
		public Action<bool> OnQuestFinish;

		/// <summary>
		/// Picks the single-play wave move time limit. It also makes CreateWaveRewards pass leader
		/// id 0, so no user gets the leader bonus in single play.
		/// </summary>
		public bool IsSingle = true;

		/// <summary>
		/// Passed to BattleStart, and makes UpdateWave call TutorialUpdate instead of Update.
		/// </summary>
		public bool IsTutorial;
		/// <summary>
		/// Copied onto each new BattleManager in WaveStart, which then sends a hate update at once.
		/// </summary>
		public bool IsShowHate;
		public QuestLogManager Logger;

		/// <summary>
		/// User id whose wave reward is computed from monster values multiplied by 1.5, in multi
		/// play only.
		/// </summary>
		public int LeaderUid;

		/// <summary>
		/// A continue request that arrived while the battle manager could not accept it. UpdateWave
		/// applies it on the first tick where battleManager.CanContinue holds, then drops it
		/// whether or not it succeeded.
		/// </summary>
		private class ContinueProcess
		{
			public int uid;
			public int count;
		}

		public QuestInfo QuestInfo { get; protected set; }

		public int QuestId {
			get {
				if (QuestInfo == null) return 0;
				return QuestInfo.quest_id;
			}
		}

		/// <summary>
		/// Zero-based index into waves. WaveEnd increments it after a win, and reaching
		/// waves.Length finishes the quest.
		/// </summary>
		public int WaveIndex { get; protected set; }

		public BattleManager battleManager { get; protected set; }

		/// <summary>
		/// Built once in QuestStart and handed to every new BattleManager, so HP, MP, experience
		/// and abilities carry over between waves. QuestStart only appends, so QuestClose must
		/// clear it before the next quest.
		/// </summary>
		public List<BattleCharacter> battleParty = new List<BattleCharacter>();

		/// <summary>
		/// One entry per won wave, appended in order, so entry i belongs to wave i and
		/// CreateWaveRewards can index it by wave.
		/// </summary>
		List<WaveResult> listWaveResult = new List<WaveResult>();
		/// <summary>
		/// Maps a user id to the wave indexes that user was online to clear. QuestStart seeds every
		/// non-ghost user with an empty array.
		/// </summary>
		Dictionary<int, int[]> dictUserIdToClearedWaveIndexes = new Dictionary<int, int[]>();

		/// <summary>
		/// Times the gap from quest start, or from the previous wave's end, up to the next
		/// WaveStart, which logs it.
		/// </summary>
		Stopwatch waveStopWatch = new Stopwatch();

		/// <summary>
		/// Start camera delay in scaled seconds. While it is positive, UpdateWave holds back
		/// wave-start passives and the wave end check.
		/// </summary>
		float battleStartWait = 0.0f;

		/// <summary>
		/// Local time of QuestStart, used for start_ts and elapsed_time in the wave done events.
		/// </summary>
		DateTime startTime;

		/// <summary>
		/// Includes Continue because the battle manager of the lost wave is still alive then.
		/// CreateWaveMessage relies on battleManager being non-null in both phases.
		/// </summary>
		public bool IsInWave {
			get { return Phase == QuestStatePhase.Wave || Phase == QuestStatePhase.Continue; }
		}

		public bool IsInQuest {
			get {
				if (QuestId == 0) return false;
				return true;
			}
		}

		public bool IsBattleRunning {
			get {
				if (battleManager == null) return false;
				return battleManager.IsBattle;
			}
		}

		QuestStatePhase _phase;
		public QuestStatePhase Phase {
			get { return _phase; }
			protected set {
				BattleServer.Shared.UnityWrap.DebugWrap.Log("Change QuestStatePhase:" + value);

				_phase = value;
			}
		}

		/// <summary>
		/// Kept so that WaveStart applies it to the enemies of every later wave. The setter also
		/// applies it to the current wave's enemies.
		/// </summary>
		bool devNoDamageEnemy = false;
		public bool DevNoDamageEnemy {
			get { return devNoDamageEnemy; }
			set {
				devNoDamageEnemy = value;

				if (battleManager != null) {
					battleManager.Characters.ForEach((a) => {
						if (a.Model.GroupID == BattleCharacter.GROUP_ENEMY) {
							a.DevNoDamage = devNoDamageEnemy;
						}
					});
				}
			}
		}

		/// <summary>
		/// Deals each enemy damage equal to its current HP, with the enemy itself as the source. It
		/// needs a live battle manager.
		/// </summary>
		public void MonsterAllDead() {
			List<BattleCharacter> monsters = battleManager.Characters.FindAll(character => character.Model.GroupID == BattleCharacter.GROUP_ENEMY);

			monsters.ForEach(monster => {
				monster.ExecDamageSend(monster, monster.Model.Param.Hp);
			});
		}

		/// <summary>
		/// Damage dealt so far, computed as the raid's starting boss HP minus the HP the battle
		/// reports now. For example, boss_hp 10000 and RaidBossHp 7500 give 2500. It returns 0
		/// outside a raid or a battle.
		/// </summary>
		public int RaidBossDamage {
			get {
				if (QuestInfo.raid_info == null) {
					return 0;
				}

				if (battleManager == null) {
					return 0;
				}

				return QuestInfo.raid_info.boss_hp - battleManager.RaidBossHp;
			}
		}

		Wave[] waves {
			get {
				if (QuestInfo == null) return null;
				return QuestInfo.waves;
			}
		}

		/// <summary>
		/// Read from config on each access. WaveEnd multiplies it by timeScale to set the WaveMove
		/// countdown.
		/// </summary>
		float WaveMoveTimeLimit {
			get {
				if (IsSingle) {
					BattleServer.Shared.UnityWrap.DebugWrap.LogFormat("waveTimeLimitSingle:{0}", ConfigCacher.Instance().Config.battleServerConfig.waveTimeLimitSingle);
					return ConfigCacher.Instance().Config.battleServerConfig.waveTimeLimitSingle;
				} else {
					BattleServer.Shared.UnityWrap.DebugWrap.LogFormat("waveTimeLimitMulti:{0}", ConfigCacher.Instance().Config.battleServerConfig.waveTimeLimitMulti);
					return ConfigCacher.Instance().Config.battleServerConfig.waveTimeLimitMulti;
				}
			}
		}

		Action<IMessage> Send;

		/// <summary>
		/// Set by QuestFinish and cleared by QuestStart. It blocks continues, wave end handling in
		/// UpdateWave and a second finish.
		/// </summary>
		bool questFinished;

		/// <summary>
		/// WaveMove countdown in scaled seconds. Once it drops below zero, UpdateWave starts the
		/// next wave even if Arrival has not.
		/// </summary>
		float waveMoveTime;

		/// <summary>
		/// Makes wave-start passive skills run once per wave. WaveStart resets it.
		/// </summary>
		bool wavePassive;

		ContinueProcess continueProcess;

		/// <summary>
		/// Local-time deadline set when the whole party dies. It is read by
		/// SecondsRemainingContinueCount.
		/// </summary>
		DateTime endtimeContinueCount;

		public QuestProcessManager(Action<IMessage> SendMethod)
		{
			Send = SendMethod;
		}

		public void Update(float deltaTime, float timeScale)
		{
			UpdateWave(deltaTime, timeScale);
		}

		public void ChangeDepartPhase()
		{
			Phase = QuestStatePhase.Depart;
		}

		public void QuestStart(QuestInfo info, List<PlayerParameter> partyMembers, List<QuestNpcStatus> npcs = null)
		{
			// Restarting here makes the first WaveStart log the time taken since the quest
			// started.
			waveStopWatch.Reset();
			waveStopWatch.Start();
			QuestInfo = info;
			Logger.QuestId = info.quest_id;

			questFinished = false;

			Phase = QuestStatePhase.Depart;

			this.partyMembers = partyMembers;

			var stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(QuestInfo.stage_id);

			int idx = 0;
			foreach (var member in partyMembers) {
				member.InitParam();

				// Player members get indexes 0, 1, 2 and so on, and the NPCs below carry on from
				// the same counter. For example, three players and one NPC give indexes 0 to 3.
				var battleCharacter = new BattleCharacter(member, BattleCharacter.GROUP_PLAYER, idx++);
				if (stage != null && stage.plasma_mode == 1) battleCharacter.Model.IsCriticalPlasmaOnly = true;

				battleCharacter.Logger = Logger;
				battleParty.Add(battleCharacter);
			}
			if (npcs != null) {
				foreach (var npc in npcs) {
					var npcMaster = MasterCacher<NpcCacher, NpcBase>.Instance().FindFromIDAndLevel(npc.npcId, npc.level);
					// NPC allies are built from the master data for their id and level, in the
					// player group, under the user id from their status entry.
					var npcCharacter = new BattleCharacter(npcMaster, BattleCharacter.GROUP_PLAYER, idx, npc.userId, RarityType.none);
					if (stage != null && stage.plasma_mode == 1) npcCharacter.Model.IsCriticalPlasmaOnly = true;

					npcCharacter.Logger = Logger;
					battleParty.Add(npcCharacter);
					idx++;
				}
			}
			// Stage abilities are added only after the whole party, NPCs included, exists, so
			// every member gets them.
			if (stage != null && stage.abilities != null) {
				foreach (var character in battleParty) {
					character.AbilityCollection.AddStageAbility(stage.abilities);

					//ステージアビリティでキャストタイム軽減される場合のみ、キャストタイムゲージを修正する
					character.Model.CalculateStatusCastTime();
				}
			}

			// Dictionary<ユーザID,クリアウェーブ番号の配列>を作る。
			int[] uids = Array.ConvertAll(info.users, user => user.uid);
			// Ghost entries are removed from the cleared-wave map. For example, users 1, 2 and 3
			// with ghost_cids {3} give keys 1 and 2.
			if (info.ghost_cids != null) {
				uids = uids.Except(info.ghost_cids).ToArray();
			}
			// Seeding with empty arrays means a user who clears nothing still gets a QuestResult
			// carrying cleared and character stats, not the bare default.
			dictUserIdToClearedWaveIndexes = uids.ToDictionary(uid => uid, uid => new int[] { });

			startTime = DateTime.Now;
		}

		public bool CanContinue {
			get {
				// A queued continue blocks another, and so does a finished quest.
				return continueProcess == null && !questFinished;
			}
		}

		public bool Continue(int userId, int continueCount)
		{
			if (!CanContinue) {
				return false;
			}

			// If the battle cannot take the continue yet, it is queued for UpdateWave. Otherwise
			// it is applied now and the phase goes back to Wave. The revive message is sent in
			// both cases, so a queued continue is announced before it takes effect.
			if (battleManager == null || !battleManager.CanContinue) {
				continueProcess = new ContinueProcess { uid = userId, count = continueCount };
			}
			else {
				if (!battleManager.Continue(userId)) {
					return false;
				}
				Phase = QuestStatePhase.Wave;
			}

			Send(new QuestReviveMessage { UserID = userId, ContinueCount = continueCount });

			return true;
		}

		/// <summary>
		/// 消しゴム(コンティニュー回復)を使用する。
		/// </summary>
		public bool UseReviveItem(int userId, int targetUid)
		{
			if (!CanContinue) {
				return false;
			}

			// Success is handled entirely by the battle manager and sends nothing here. Failure
			// sends the configured revive skill with an error type: WaveMove when there is no live
			// battle, IllegalTarget when the battle manager rejects the target. A false
			// CanContinue returns false without any message.
			SkillModuleErrorType error;
			if (battleManager == null || battleManager.IsEnd) {
				// MP満タンで魂入れのペナ２ターンにすると同時行動が発生し、
				// バトルマネージャーがnullでも、CanContinueがTrueを返すことがあったので念のため
				error = SkillModuleErrorType.WaveMove;
			}
			else if (battleManager.UseReviveItem(userId, targetUid)) {
				return true;
			}
			else {
				error = SkillModuleErrorType.IllegalTarget;
			}

			// エラーをクライアントに試合に送るための処理
			BattleSkill skill = new BattleSkill(MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(
				ConfigCacher.Instance().Config.reviveSkillId), 0, 0);
			var msg = new BattleServer.Shared.Message.SkillModuleMessage(
				FindCharacterFromUserId(userId), skill);
			msg.ErrorType = error;
			Send(msg);
			return false;
		}

		/// <summary>
		/// リタイアする。
		/// </summary>
		public bool Retire(int userId)
		{
			// Only marks the party member as retired and broadcasts it. Battle state is untouched,
			// and the method always returns true.
			var playerParameter = partyMembers.Find(a => a.UserID == userId);

			playerParameter.IsRetired = true;

			Send(new QuestRetireMessage { UserID = userId });
			return true;
		}

		/// <summary>
		/// ">"をタップしたときの処理
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="targetUserID"></param>
		/// <returns></returns>
		public bool ChangeAttackTarget(int userID, int targetUserID)
		{
			if (battleManager == null) {
				return false;
			}
			return battleManager.ChangeAttackTarget(userID, targetUserID);
		}

		/// <summary>
		/// 全員の自動攻撃UIのON/OFFを設定する。
		/// </summary>
		public void SetAutoAttackEnabled(bool enabled)
		{
			// Sets the flag directly on every party character, bypassing any running battle
			// manager.
			battleParty.ForEach((character) => {
				character.AutoAttackEnabled = enabled;
			});
		}

		/// <summary>
		/// 指定のユーザの 自動攻撃UIのON/OFFを設定する。
		/// </summary>
		public void SetAutoAttackEnabled(int userID, bool enabled)
		{
			// During a battle the battle manager applies the flag. Otherwise it goes onto the
			// party character, which the next battle manager receives.
			if (battleManager != null) {
				battleManager.SetAutoAttackEnabled(userID, enabled);
			}
			else {
				BattleCharacter bc = FindCharacterFromUserId(userID);
				if (bc != null) {
					bc.AutoAttackEnabled = enabled;
				}
			}
		}

		/// <summary>
		/// スキル使用処理
		/// </summary>
		public bool UseSkill(int userID, int targetUserID, int skillID)
		{
			// A skill is only accepted while a battle manager exists and reports IsBattle.
			if (battleManager == null) {
				return false;
			}
			if (!battleManager.IsBattle) {
				return false;
			}

			return battleManager.UseSkill( userID, targetUserID, skillID );
		}

		/// <summary>
		/// Disposes the battle and resets the party, results and wave index. It leaves partyMembers
		/// and questFinished as they are until the next QuestStart.
		/// </summary>
		public void QuestClose()
		{
			if (battleManager != null) {
				battleManager.Dispose();
				battleManager = null;
			}
			battleParty.Clear();

			QuestInfo = null;

			Phase = QuestStatePhase.QuestEnd;

			listWaveResult.Clear();
			dictUserIdToClearedWaveIndexes.Clear();

			WaveIndex = 0;
		}

		public Dictionary<int, WaveReward> CreateWaveRewards(int waveIndex)
		{
			// Applies experience and wave healing to the party as a side effect, so calling this
			// twice for one wave grants both twice.
			var result = listWaveResult[waveIndex];

			// Each dead monster number is matched to the first monster with that number in the
			// wave definition.
			var waveMonsters = result.ConvertAll(number => waves[waveIndex].monsters.First(_monster => _monster.number == number));

			// Every party member gets an entry, but only online members share the rewards. Offline
			// members receive an empty WaveReward.
			int[] uids = partyMembers.ConvertAll(a => a.UserID).ToArray();
			List<int> online_uids = partyMembers.FindAll(a => a.IsOnline).ConvertAll(a => a.UserID);
			var dictOnlineUserLevel = online_uids.ToDictionary(userId => userId, userId => partyMembers.Find(a => a.UserID == userId).Lv);

			var dictReward = CreateWaveRewards(waveMonsters.ToArray(), dictOnlineUserLevel, uids,
				IsSingle ? 0 : LeaderUid);

			battleParty.ForEach(character => {
				int userId = character.Model.Param.UserID;
				if (dictReward.ContainsKey(userId)) {
					// AddExp returns the number of levels gained, and any gain triggers LevelUp on
					// the character.
					dictReward[userId].level_up = character.Model.Param.AddExp(dictReward[userId].exp);
					if (dictReward[userId].level_up > 0) {
						character.LevelUp();
					}
				}
			});

			float healHpPercent = ConfigCacher.Instance().Config.questConfig.wave_heal_hp_percent;
			float healMpPercent = ConfigCacher.Instance().Config.questConfig.wave_heal_mp_percent;

			// HP/MP回復アップを持っているかを探す。
			WaveHealBoost allWaveHealBoost = new WaveHealBoost();
			foreach (var character in battleParty) {
				allWaveHealBoost += character.Model.Param.PassiveWaveHealAll;
			}

			foreach (var character in battleParty) {
				if (character.Model.GroupID != BattleCharacter.GROUP_PLAYER) {
					continue;
				}

				if (character.Model.IsDead()) {
					continue;
				}

				if (character.AbilityCollection.GetAbility(StatusType.Virus) != null) {
					continue;
				}

				// HP回復計算
				var hpMin = character.Model.Param.PassiveWaveHeal.hp.min + allWaveHealBoost.hp.min;
				var hpMax = character.Model.Param.PassiveWaveHeal.hp.max + allWaveHealBoost.hp.max;
				// Heal is ceil(MaxHp × percent) plus Random.Range(min, max + 1), then capped at
				// the missing HP. For example, MaxHp 1000, Hp 900 and percent 0.2 give 200 plus
				// the bonus, which the cap reduces to 100.
				var recoveryHealHp = (int)Math.Ceiling(character.Model.Param.MaxHp * healHpPercent) + BattleServer.Shared.Util.Random.Range(hpMin, hpMax + 1);
				recoveryHealHp = Math.Min(character.Model.Param.MaxHp - character.Model.Param.Hp, recoveryHealHp);

				// 回復アップパッシブMP回復計算
				var mpMin = character.Model.Param.PassiveWaveHeal.mp.min + allWaveHealBoost.mp.min;
				var mpMax = character.Model.Param.PassiveWaveHeal.mp.max + allWaveHealBoost.mp.max;
				var recoveryHealMp = (int)Math.Ceiling(character.Model.Param.MaxMp * healMpPercent) + BattleServer.Shared.Util.Random.Range(mpMin, mpMax + 1);
				recoveryHealMp = Math.Min(character.Model.Param.MaxMp - character.Model.Param.Mp, recoveryHealMp);

				// OnHeal runs after the cap, so abilities can change the HP amount. MP recovery is
				// not passed through it.
				recoveryHealHp = character.AbilityCollection.OnHeal(recoveryHealHp, character);
				
				character.Model.Param.Hp += recoveryHealHp;
				character.Model.Param.Mp += recoveryHealMp;
					
				int idUser = character.Model.Param.UserID;

				// Characters whose user id got no reward entry, such as NPC allies, get an empty
				// one so their heal can be reported.
				if (!dictReward.ContainsKey(idUser)) {
					dictReward.Add(idUser, new WaveReward());
				}

				// Heal values are reported only when there was no level up, although the HP and MP
				// are added either way.
				if (dictReward[idUser].level_up == 0) {
					dictReward[idUser].heal_hp = recoveryHealHp;
					dictReward[idUser].heal_mp = recoveryHealMp;
				}
			}

			return dictReward;
		}

		/// <summary>
		/// reward_correct_values is indexed by member count minus one. A count of 0 gives 0, so
		/// rewards are zero when nobody is online.
		/// </summary>
		static float GetCollectValueForMemberCount(int count)
		{
			var configs = ConfigCacher.Instance().Config.questConfig.reward_correct_values;
			return count > 0 ? configs[count - 1] : 0;
		}

		/// <summary>
		/// The pool is the sum of monster exp and lupi times the member-count factor. Each online
		/// user gets a share proportional to their level plus level_correct_value, over the sum of
		/// those values. For example, levels 10 and 30, factor 1, correction 0 and monster exp 100
		/// give ceil(100×10/40)=25 and ceil(100×30/40)=75.
		/// </summary>
		public static Dictionary<int, WaveReward> CreateWaveRewards(WaveMonster[] waveMonsters, Dictionary<int, int> dictOnlineUserLevel, int[] uids, int leaderUid = 0)
		{
			var monsters = waveMonsters.Select(monster => MonsterCacher.Instance().FindFromLevelId(monster.monster_level_id));

			int playerCount = dictOnlineUserLevel.Count;
			float rewardCorrectValueForLevel = ConfigCacher.Instance().Config.questConfig.level_correct_value;
			var levels = dictOnlineUserLevel.ToDictionary(a => a.Key, a => (float)a.Value + rewardCorrectValueForLevel); // int を float に変換します。
			float levelSum = levels.Sum(a => a.Value);

			float collectValue = GetCollectValueForMemberCount(playerCount);
			float exp = monsters.Sum(monster => monster.exp) * collectValue;
			float lupi = monsters.Sum(monster => monster.lupi) * collectValue;

			DebugWrap.Log(string.Format("collect value for player count:{0}", collectValue));
			DebugWrap.Log(string.Format("collect value for level:{0}", rewardCorrectValueForLevel));
			DebugWrap.Log(string.Format("player level sum:{0}", levelSum));
			foreach (var monster in monsters) {
				DebugWrap.Log(string.Format("monster.id:{0},monster.exp:{1},monster.lupi:{2}", monster.id, monster.exp, monster.lupi));
			}
			DebugWrap.Log(string.Format("exp sum={0}, lupi sum={1}", monsters.Sum(monster => monster.exp), monsters.Sum(monster => monster.lupi)));

			Dictionary<int, WaveReward> ret = new Dictionary<int, WaveReward>();
			foreach (var uid in uids) {
				if (!dictOnlineUserLevel.ContainsKey(uid)) {
					ret[uid] = new WaveReward();
				}
				else {
					float level = levels[uid];

					if (uid == leaderUid) {
						// The leader's pool uses ceil(value × 1.5) per monster, so the leader's
						// share is about 1.5 times the normal one. For example, monster exp 7
						// gives 11.
						float bonusExp = monsters.Sum(monster => (int)Math.Ceiling((double) (monster.exp * 1.5f))) * collectValue;
						float bonusLupi = monsters.Sum(monster => (int)Math.Ceiling((double) (monster.lupi * 1.5f))) * collectValue;
						ret[uid] = CreateWaveReward(level, bonusExp, bonusLupi, levelSum);
					}
					else {
						ret[uid] = CreateWaveReward(level, exp, lupi, levelSum);
					}
				}
			}

			return ret;
		}

		static WaveReward CreateWaveReward(float level, float exp, float lupi, float offset)
		{
			WaveReward waveReward = new WaveReward();

			// 切り上げを仕様とする
			waveReward.exp = (int)Math.Ceiling(exp * level / offset);
			waveReward.lupi = (int)Math.Ceiling(lupi * level / offset);
			DebugWrap.Log(string.Format("level={0}, offset={1}, exp for all={2}, lupi for all={3}", level, offset, exp, lupi));
			DebugWrap.Log(string.Format("reward.exp={0}, reward.lupi={1}", waveReward.exp, waveReward.lupi));

			return waveReward;
		}

		public WaveStartMessage CreateWaveStartMessage()
		{
			return CreateWaveMessage(new WaveStartMessage());
		}

		public WaveUpdateMessage CreateWaveUpdateMessage()
		{
			// CreateWaveMessage fills and returns the same instance it is given, so the cast gets
			// back the WaveUpdateMessage.
			return CreateWaveMessage(new WaveUpdateMessage()) as WaveUpdateMessage;
		}

		WaveStartMessage CreateWaveMessage(WaveStartMessage msg)
		{
			msg.WaveIndex = WaveIndex;
			// 招待NPC以外のブレ不要な部分
			msg.PlayerParameters = battleParty.FindAll(bc => bc.Model.Param.IsPlayer)
					.ConvertAll(bc => (PlayerParameter)bc.Model.Param);
			msg.NpcParameters = battleParty.FindAll(bc => !bc.Model.Param.IsPlayer)
					.ConvertAll(bc => (MonsterParameter)bc.Model.Param);

			// Timing, per-character statuses and enemies are added only in Wave or Continue, when
			// a battle manager exists. Party members send GetSendAbilities, while enemies send
			// their full AbilityList.
			if (IsInWave) {
				msg.Now = battleManager.startTime;
				msg.Statuses = new List<WaveStartMessage.UserStatus>();
				foreach (var character in battleParty) {
					var status = new WaveStartMessage.UserStatus();
					status.userId = character.Model.Param.UserID;
					status.abilities = character.Model.AbilityList.GetSendAbilities();
					status.InitialAutoAttackCounter = character.Model.AutoAttackCounter;
					msg.Statuses.Add(status);
				}
				msg.EnemyMonsters = new List<MonsterParameter>();
				foreach (var character in battleManager.Characters) {
					if (character.Model.GroupID == BattleCharacter.GROUP_ENEMY) {
						msg.EnemyMonsters.Add(character.Model.Param as MonsterParameter);
						var status = new WaveStartMessage.UserStatus();
						status.userId = character.Model.Param.UserID;
						status.abilities = character.Model.AbilityList;
						status.InitialAutoAttackCounter = character.Model.AutoAttackCounter;
						msg.Statuses.Add(status);
					}
				}
			}
			
			return msg;
		}

		List<PlayerParameter> partyMembers;

		public void Arrival()
		{
			// For wave 0, the camera "wait" value gets 1.7 added when positive and is floored at
			// Const.BattleStartWaitSec. For example, "3" gives 4.7, and an unparsable value gives
			// the constant. Later waves start only from WaveMove and use the wait that WaveEnd
			// set.
			if (WaveIndex == 0) {
				if (waves != null && waves.Length > WaveIndex && waves[WaveIndex].camera.ContainsKey("wait")) {
					BattleServer.Shared.UnityWrap.DebugWrap.Log("Arrival: try get CameraWaitTime.");
					if (float.TryParse(waves[WaveIndex].camera["wait"], out battleStartWait)) {
						if (battleStartWait > 0) {
							battleStartWait += 1.7f;
						}
					}

					battleStartWait = Math.Max(battleStartWait, BattleServer.Shared.Logic.Const.BattleStartWaitSec);
				}
				else {
					battleStartWait = BattleServer.Shared.Logic.Const.BattleStartWaitSec;
				}
				WaveStart();
			}
			else if (Phase == QuestStatePhase.WaveMove) {
				waveMoveTime = 0;
				WaveStart();
			}
		}

		public void WaveStart()
		{
			Logger.WaveIndex = WaveIndex;
			Phase = QuestStatePhase.Wave;

			if (battleManager != null) {
				battleManager.Dispose();
				battleManager = null;
			}

			// The new manager takes the same battleParty list, so party characters carry their
			// state into this wave.
			battleManager = new BattleManager(battleParty, Send);
			battleManager.Logger = Logger;

			// Enemies are added before BattleStart, and the no-damage dev flag is applied to them
			// right away.
			if (waves != null && waves.Length > WaveIndex) {
				battleManager.AddMonsters(waves[WaveIndex].monsters);

				// 開発ONならNeedDamageに
				battleManager.Characters.ForEach((a) => {
					if (a.Model.GroupID == BattleCharacter.GROUP_ENEMY) {
						a.DevNoDamage = devNoDamageEnemy;
					}
				});
			}

			battleManager.BattleStart(IsTutorial);

			battleManager.WaitTime = battleStartWait;
			
			if (QuestInfo.raid_info != null) {
				battleManager.InitializeRaid(QuestInfo.raid_info);
			}

			wavePassive = false;

			if (Logger != null) {
				Logger.AddWaveStart(battleManager.Characters);
			}

			// Stopping here makes the logged time cover the whole gap before this wave began.
			waveStopWatch.Stop();
			DebugWrap.LogWarningFormat("WaveStart::{{\"questId\":{0},\"waveIndex\":{1},\"time\":{2}}}", QuestId, WaveIndex, waveStopWatch.Elapsed.TotalSeconds);

			Send(CreateWaveStartMessage());

			if (IsShowHate) {
				battleManager.IsShowHate = IsShowHate;
				battleManager.SendUpdateHate();
			}

		}

		public void GameOver()
		{
			if (!questFinished) {
				QuestFinish(false);
			}
		}

		public void BackToLobby()
		{
			Phase = QuestStatePhase.Lobby;
		}

		public void Pause(bool isPause)
		{
			if (battleManager != null) {
				battleManager.Pause(isPause);
			}
		}

		void UpdateWave(float deltaTime, float timeScale)
		{
			if (battleManager == null) return;

			// Scaling happens first, so every countdown below runs in scaled seconds.
			deltaTime *= timeScale;

			// A queued continue is applied before the battle update, so the revived state is
			// already in this tick.
			if (continueProcess != null && battleManager.CanContinue) {
				if (battleManager.Continue(continueProcess.uid)) {
					Phase = QuestStatePhase.Wave;
				}
				continueProcess = null;
			}
			if (!IsTutorial)
			{
				battleManager.Update(deltaTime);
			}
			else
			{
				battleManager.TutorialUpdate(deltaTime);
			}

			// While the camera wait runs, the early return also skips the wave end check, so a
			// wave cannot end during the delay.
			if (Phase == QuestStatePhase.Wave) {
				// 開始カメラ待ち
				if (battleStartWait > 0) {
					battleStartWait -= deltaTime;
					return;
				}

				if (!wavePassive) {
					foreach (var battleCharacter in battleParty) {
						battleCharacter.ExecWaveStartPassiveSkills(WaveIndex);
					}
					wavePassive = true;
				}
			}

			// This countdown runs in every phase but is only checked in WaveMove.
			waveMoveTime -= deltaTime;

			if (questFinished) return;

			if (Phase == QuestStatePhase.Lobby || Phase == QuestStatePhase.Depart) {
				return;
			}
			else if (Phase == QuestStatePhase.Wave && battleManager.IsEnd) {
				WaveEnd(timeScale);
			}
			else if (Phase == QuestStatePhase.WaveMove && waveMoveTime < 0) {
				DebugWrap.LogFormat("Forced Wave Start. QuestId:{0}, waveIndex:{1}, waveMoveTime:{2}, limitWaveMoveTime:{3}", QuestId, WaveIndex, waveMoveTime, WaveMoveTimeLimit * timeScale);
				WaveStart();
			}
		}

		void WaveEnd(float timeScale)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("Wave:" + WaveIndex + " End");

			// On a win, hate and targets are cleared and the phase moves to WaveMove. The result
			// is then recorded before any rewards are sent, and the quest either advances or
			// finishes. On a loss, the continue countdown starts instead.
			if (battleManager.IsWin) {
				foreach (var character in battleParty) {
					character.HateClear();
					character.SetTargetingCharacter(null);
				}

				Phase = QuestStatePhase.WaveMove;

				int[] deadMonsterNumbers = battleManager.GetDeadMonsterNumbers();

				var result = new WaveResult(deadMonsterNumbers);

				int[] userIds = battleParty.FindAll(character => character.Model.Param.IsOnline)
						.ConvertAll(character => character.Model.Param.UserID).ToArray();

				// Must come before SendWaveResult, because reward creation reads listWaveResult at
				// this wave index.
				AddWaveResult(WaveIndex, result);
				AddWaveClearedUserIds(WaveIndex, userIds);

				SendWaveResult(WaveIndex);

				var s = MasterCacher<StageCacher, Stage>.Instance().FindFromID(QuestInfo.stage_id);
				var a = s.area;
				var w = a.world;

				foreach (var user in QuestInfo.users) {
					// ゴーストユーザならログは省略
					if (QuestInfo.ghost_cids != null && QuestInfo.ghost_cids.Contains(user.cid)) {
						continue;
					}

					ActLog.AddEvent(
						"quest::wave::done", new Dictionary<string, string>
							{
								{ "party_id", this.Logger.RoomId },
								{ "world_id", w.id.ToString() },
								{ "world_name", w.name },
								{ "area_id", a.id.ToString() },
								{ "area_name", a.name },
								{ "stage_id", s.id.ToString() },
								{ "stage_name", s.name },
								{ "stage_difficulty", ((int)s.grade).ToString() },
								{ "wave_id", waves[WaveIndex].wave_id.ToString() },
								{ "start_ts", Util.ToUnixTimestamp(this.startTime).ToString() },
								{ "name", user.CurrentJob.Master.name },
								{ "elapsed_time", (DateTime.Now - this.startTime).TotalSeconds.ToString() },
								{ "is_ai", (!partyMembers.Find(member=> member.UserID == user.uid).IsOnline).ToString().ToLower() },
							});
				}
				// Incremented only after logging, because the event above reads the wave_id of the
				// wave just cleared.
				WaveIndex++;

				if (WaveIndex == waves.Length) {
					QuestFinish(true);
				}
				else {
					float waitTime;

					// Without a parsable wait for the next wave, battleStartWait keeps its
					// leftover value from the last countdown, which is zero or below. The
					// BattleStartWaitSec floor used for wave 0 is not applied here.
					if (waves[WaveIndex].camera.ContainsKey("wait")) {
						if (float.TryParse(waves[WaveIndex].camera["wait"], out waitTime)) {
							if (waitTime > 0) {
								waitTime += 1.7f;
							}
							battleStartWait = waitTime;
						}
					}

					// For example, a limit of 30 and timeScale 2 give 60. With ticks scaled by 2,
					// that still lasts 30 real seconds.
					waveMoveTime = WaveMoveTimeLimit * timeScale;

					// 回復処理計測テイク
					waveStopWatch.Reset();
					waveStopWatch.Start();

					DebugWrap.LogFormat("Set waveMoveTime. QuestId:{0}, waveIndex:{1}, waveMoveTime:{2}, timeScale:{3}", QuestId, WaveIndex, waveMoveTime, timeScale);
				}
			}
			else {
				QuestAllDead();
			}
		}

		void SendWaveResult(int waveIndex)
		{
			Send(CreateWaveResultMessage(waveIndex));
		}

		public WaveResultMessage CreateWaveResultMessage(int waveIndex)
		{
			var rewards = CreateWaveRewards(waveIndex);

			var msg = new WaveResultMessage();
			// User ids become string keys in the outgoing message.
			msg.rewards = rewards.ToDictionary(pair => pair.Key.ToString(), pair => pair.Value);
			msg.WaveIndex = waveIndex;

			return msg;
		}

		void AddWaveResult(int waveIndex, WaveResult result)
		{
			// The position in the list stands for the wave index, so this must be called once per
			// won wave, in wave order.
			listWaveResult.Add(result);
		}

		void AddWaveClearedUserIds(int waveIndex, int[] userIds)
		{
			foreach (var userId in userIds) {
				if (!dictUserIdToClearedWaveIndexes.ContainsKey(userId)) {
					dictUserIdToClearedWaveIndexes.Add(userId, new[] { waveIndex });
				}
				else {
					// Arrays are copied and extended. For example, [0, 1] plus 2 gives [0, 1, 2].
					// Users who were not seeded at start are added on their first cleared wave.
					List<int> li = new List<int>(dictUserIdToClearedWaveIndexes[userId]);
					li.Add(waveIndex);
					dictUserIdToClearedWaveIndexes[userId] = li.ToArray();
				}
			}
		}

		public QuestResult GetQuestResult(int userId, bool cleared)
		{
			// An unknown user gets an empty default result.
			if (!dictUserIdToClearedWaveIndexes.ContainsKey(userId)) {
				return new QuestResult();
			}

			var waveIndexes = dictUserIdToClearedWaveIndexes[userId];

			var waveResults = QuestResult.CreateWaveResults(waveIndexes, listWaveResult.ToArray());

			BattleCharacter character = FindCharacterFromUserId(userId);

			var questResult = new QuestResult();
			questResult.cleared = cleared;
			questResult.wave_results = waveResults;

			// The character is looked up in the battle first, then in the party. It supplies the
			// item results and per-user maximum damage, heal and plasma counts.
			if (character != null) {
				questResult.item_results = character.itemResults;
                                // ユーザ毎のダメージ最大値を設定し、クライアントに送信する
                                questResult.largest_phy_dmg = character.PhyDamageMax;
                                questResult.largest_mag_dmg = character.MagDamageMax;
                                questResult.largest_heal = character.HealMax;
                                questResult.give_plasma_count = character.PlasmaPassCount;
                                questResult.receive_plasma_count = character.PlasmaPassedCount;
			} else {
				DebugWrap.LogWarningFormat("QuestProcessManager.GetQuestResult character is null, userId={0}, questId={1}", userId, QuestId);
			}

			return questResult;
		}

		void QuestAllDead()
		{
			// The countdown starts and the phase moves to Continue before the all-dead message is
			// broadcast.
			StartWaitingForQuestContinue();
			Send(new QuestAllDeadMessage(-1f));
		}

		/// <summary>
		/// コンティニュー残り時間[秒]
		/// </summary>
		public float SecondsRemainingContinueCount
		{
			get
			{
				// 開始処理が重く2.5秒ほどかかるため
				// UTIではなくローカルタイムで計算する
				TimeSpan span = endtimeContinueCount - DateTime.Now;
				var countdown = (float)span.TotalSeconds;
				return countdown > 0 ? countdown : 0;
			}
		}

		void StartWaitingForQuestContinue()
		{
			// XML設定されている時間を読込
			var timeLimitContinue = ConfigCacher.Instance().Config.continueConfig.timeLimit;
			// The deadline is the current local time plus the configured timeLimit in seconds.
			endtimeContinueCount = DateTime.Now.AddSeconds(timeLimitContinue);

			Phase = QuestStatePhase.Continue;
		}

		void QuestFinish(bool isSuccess)
		{
			// 回復処理計測テイク
			if (waveStopWatch.IsRunning) {
				waveStopWatch.Stop();
			}

			// The flag is set before the callback runs, so any re-entry during OnQuestFinish
			// already sees the quest as finished.
			questFinished = true;

			if (OnQuestFinish != null) OnQuestFinish(isSuccess);
		}


		public void MultiLinkPass(int fromUserId, int toUserId)
		{
			var from = FindCharacterFromUserId(fromUserId);
			var to = FindCharacterFromUserId(toUserId);

			// Nothing happens unless both characters are found and a battle is live.
			if (from == null || to == null || battleManager == null) return;

			battleManager.MultiLinkPass(from, to, false);
		}

		public BattleCharacter FindCharacterFromUserId(int userId)
		{
			// While a battle exists, enemies are searched too. Otherwise only the party is
			// searched.
			if (battleManager != null) {
				return battleManager.Characters.Find(a => a.Model.Param.UserID == userId);
			}

			return battleParty.Find(a => a.Model.Param.UserID == userId);
		}
	}
}
