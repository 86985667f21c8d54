/*
 * Drives a battle simulator that runs a local battle server in the same process and applies every
 * action to both the server-side and client-side character models, because no network traffic
 * carries the changes. OnLoad selects the local server and wires the client room to this
 * controller. ChangeAvatars then starts the battle on its first call, and AddMonster, UseSkill and
 * the camera methods are called from outside to set up and replay actions. Server and client
 * characters are paired by UserID, and the currently touched player and monster are kept in two
 * fields that most of the skill methods read.
 */
namespace App.Controller.Quest
{
	using Room = BattleClient.Logic.Room;
	using Component = UnityEngine.Component;
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using BattleServer.Shared.Message;
	using BattleServer.Shared.Model;
	using BattleServer.Shared.Logic;
	using BattleServer.Shared.Util;
	using BattleServer.Logic;
	using System.Linq;
	using Sy.Util;
	using App.View.Common;
	using App.View.Actor;
	using App.Model.Master;
	using App.Util;
	using BattleClient.Logic;
	using App.View.Quest;
	using System.IO;

	public class QuestBattleSimulatorController : QuestProcessController
	{

		/// <summary>
		/// Read in OnSkillExecute. UseSkill(int, ...) overwrites it on every call, so the last
		/// requested value applies to every later execution.
		/// </summary>
		[HideInInspector]
		public bool ForceCritical;

		/// <summary>
		/// When set, UseSkill refills every character to MaxHp before each cast.
		/// </summary>
		[HideInInspector]
		public bool AutoHeal;

		/// <summary>
		/// Local room created in OnLoad. Most methods dereference it and its questProcess, so they
		/// must run after loading.
		/// </summary>
		private LocalBattleServerRoom serverRoom;

		//モンスターは最大置ける数が決まっているので AddMonster ＆ ClearMonster では IDを関数内でどかしていく
		private int monsterStandId = 0;

		/// <summary>
		/// Locator name that BaseCamera returns. ChangeCameraPosition replaces it with the name of
		/// the locator file it loads.
		/// </summary>
		private string BaseCameraLocator = "omc_inside_sm_001";

		protected BattleClient.Logic.BattleCharacter currentPlayer;
		protected BattleClient.Logic.BattleCharacter currentMonster;

		/// <summary>
		/// Set by StartEventAppear and later used to build both the sound path and the camera
		/// locator name in StartEventAppearCameraAnim.
		/// </summary>
		private string bossAppearMotionId;

		public override string BaseCamera { get { return this.BaseCameraLocator; } }

		//
		// 外部参照
		//

		public void ChangeAvatars(BattleUserStatus[] statuslist, List<QuestNpcStatus> qnpcs)
		{
			// An empty battle party means no battle has started yet, so the first call builds the
			// party instead of only swapping avatars.
			if (this.serverRoom.questProcess.battleParty.Count == 0)
			{
				this.BattleStart(statuslist, qnpcs);
			}
			else
			{
				// Each status is matched to the avatar slot with the same index, so avatars must
				// have at least as many entries as statuslist.
				foreach (var obj in statuslist.Select((value, index) => new {value, index}))
				{
					AvatarCache.Instance.CreateAndPut(obj.value, this.avatars[obj.index].transform, DateTime.Now);
				}
				this.UpdateAvatars();
				this.dispatcher.Notify();
			}
		}

		public void ClearAvatarsForNpc()
		{
			// Returns early before OnLoad or before any quest has started, when there is nothing
			// to clear.
			if (serverRoom == null ||
			    serverRoom.questProcess == null ||
				serverRoom.questProcess.battleManager == null) {
				return;
			}

			// Server characters, the server party and the client party are all cleared so that
			// neither side keeps stale members before the wave update is sent.
			this.serverRoom.questProcess.battleManager.Characters.Clear();
			this.serverRoom.questProcess.battleParty.Clear();
			ClientRoom.PartyBattleCharacters.Clear();

			this.serverRoom.SendWaveUpdate(null);
			this.SyncQuestStateView();

			CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.FreeAllAvatar(), this);
		}

		/// <summary>
		/// Activates player views and avatars, gives NPCs the slots after the players, then starts
		/// the quest and its first wave and pauses it at once, so that actions only happen through
		/// calls into this controller.
		/// </summary>
		private void BattleStart(BattleUserStatus[] statuslist, List<QuestNpcStatus> qnpcs)
		{
			int playerLength = 0;

			foreach (var obj in statuslist.Select((value, index) => new {value, index})) {
				// NPC statuses are expected at the end of statuslist. With 4 statuses and 1 NPC,
				// indices 0 to 2 are handled here and the loop stops at index 3.
				if (qnpcs != null && obj.index >= statuslist.Length - qnpcs.Count) {
					break;
				}
				this.playerViews[obj.index].gameObject.SetActive(true);
				// 通信を行っていないので自分でやる
				this.serverRoom.UpdateUserInfo(obj.value);

				AvatarCache.Instance.CreateAndPut(obj.value, this.avatars[obj.index].transform, DateTime.Now);
				playerLength += 1;
			}

			if (qnpcs != null) {
				var dqnpcs = new Dictionary<int, QuestNpcStatus>();
				foreach (var qnpc in qnpcs) {
					// playerLength continues from the player count, so with 3 players the first
					// NPC gets slot 3.
					CacheNPC(qnpc, playerLength);
					// avatarPositionの後詰で入れてやる
					dqnpcs.Add(playerLength, qnpc);
					playerLength += 1;
				}
				// Touch handlers are attached only after resources finish loading, inside the
				// coroutine.
				CoroutineWrapper.BeginCoroutine(SetTouchEventHandlerForNpcs(dqnpcs), null);
			}

			var questinfo = new QuestInfo()
			{
				users = statuslist,
            	stage_id = MasterCacher<StageCacher, Stage>.Instance().First().id,
			};

			this.serverRoom.QuestStart(questinfo, new Dictionary<int, QuestLobbyUserStatus>(), qnpcs);
            this.serverRoom.questProcess.WaveStart();
			this.serverRoom.questProcess.Pause(true);

			this.dispatcher.Notify();
		}

		/// <summary>
		/// 外部参照。 スキル使用
		/// </summary>
		public void UseSkill(int skillId, bool isPlayer = true, bool isCritical = false)
		{
			// Chooses the caster from the current selection. The result is null until a player or
			// monster has been touched.
			var user = isPlayer ? this.GetPlayerServerCharacter() : this.GetMonsterServerCharacter();
			var clientUser = this.GetClientCharacterFromServerCharacter(user);

			var skm = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(skillId);
			var sfm = SkillModuleUtil.FindSkillModuleView(skillId);
			// If the module view is not cached yet, the skill object is loaded and its resources
			// cached first. In both branches the camera locators for the skill are loaded.
			if (sfm == null)
			{
				var skillObject = SkillObjectList.Load(skm);
				SkillModuleUtil.CacheSkillResources(skillId, skillObject.View);

				//キャッシュしていないモジュールのアニメーションIDがあった場合の対策
				CoroutineWrapper.BeginCoroutine(LoadAllSkillCameraLocaters(new[] { skillId }));
			}
            else
            {
				CoroutineWrapper.BeginCoroutine(LoadAllSkillCameraLocaters(new[] { skillId }));
            }

			// The new skills are indexed by the current list length, and they are only used if the
			// character does not already have this skill.
			var skill = new BattleClient.Logic.BattleSkill(skm, clientUser.SkillList.Count);
			var sskill = new BattleServer.Logic.BattleSkill(skm, user.SkillList.Count);

			// Invalid entries are removed first so that the Exists and Find lambdas below can
			// dereference Model.Data without failing.
			clientUser.SkillList.RemoveAll(a => a == null || a.Model == null || a.Model.Data == null);
			user.SkillList.RemoveAll(a => a == null || a.Model == null || a.Model.Data == null);

			//client側にskillがなかったら追加
			if (!clientUser.SkillList.Exists(a => a.Model.Data.id == skillId))
			{
				clientUser.SkillList.Add(skill);
			}
			//server側にskillがなかったら追加
			if ((!user.SkillList.Exists(a => a.Model.Data.id == skillId)))
			{
				user.SkillList.Add(sskill);
				// Only a newly added server skill is hooked to the caster's cast callback. An
				// existing one is reused as it is.
				sskill.OnCast += sk => user.SkillCastCallback(sk);
			}
			else
			{
				sskill = user.SkillList.Find(a => a.Model.Data.id == skillId);
			}

			ForceCritical = isCritical;
			UseSkill(user, sskill);
		}

		/// <summary>
		/// Loads a camera locator file and a player position file from their paths. For
		/// "a/b/name.ext" it loads file "name.ext" from directory "a/b" and uses "name" as the
		/// locator or position name. The new locator also becomes the base camera.
		/// </summary>
		public IEnumerator ChangeCameraPosition(string pathBaseCameraLocater, string pathPosition, int max = 4)
		{
			yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater(
				Path.GetDirectoryName(pathBaseCameraLocater),
				Path.GetFileName(pathBaseCameraLocater)));
			this.BaseCameraLocator = Path.GetFileNameWithoutExtension(pathBaseCameraLocater);
			
			yield return CoroutineWrapper.BeginCoroutine(AddPlayerPosition(
				Path.GetDirectoryName(pathPosition),
				Path.GetFileName(pathPosition)));
			var namePosition = Path.GetFileNameWithoutExtension(pathPosition);
			this.playerPositionController.ChangePosition(namePosition, this.avatars, max);

			this.SyncQuestStateView(false);
			this.StartCameraAnim(this.BaseCameraLocator);
		}

		/// <summary>
		/// With no sources, removes every component on the 3D camera whose type name contains
		/// "CameraFilterPack".
		/// </summary>
		public void ChangeCameraEffect(Component[] sources = null)
		{
			if (sources == null)
			{
				var components = this.ui3DCamera.gameObject.GetComponents<Component>();
				components = System.Array.FindAll<Component>(components, (a) => a.GetType().Name.IndexOf("CameraFilterPack") > -1);
				foreach (var component in components)
				{
					Destroy(component);
				}
				return;
			}

			foreach (var source in sources)
			{
				// Adds a component of the same type for each source and copies its public fields
				// (GetFields without flags). Properties are not copied.
				var type = source.GetType();
				var component = this.ui3DCamera.gameObject.AddComponent(type) as Component;
				var fields = type.GetFields();
				foreach (var field in fields)
				{
					field.SetValue(component, field.GetValue(source));
				}
			}
		}

		public IEnumerator StartCameraAnimation(string path, bool isPlayerLocal)
		{
			yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater(
				Path.GetDirectoryName(path),
				Path.GetFileName(path)));
			var locaterName = Path.GetFileNameWithoutExtension(path);

			if (isPlayerLocal)
			{
				this.StartPlayerCameraAnim(locaterName);
			}
			else
			{
				this.StartCameraAnim(locaterName);
			}
			// After the requested animation, the base camera is queued so that the view returns to
			// it.
			this.QueueCameraAnim(this.BaseCamera);
		}

		public void StartEventAppear(string appearMotionId)
		{
			this.bossAppearMotionId = appearMotionId;
			this.SyncQuestStateView(true, appearMotionId);
		}

		public override IEnumerator Start()
		{
			yield return StartCoroutine(base.Start());
		}

		/// <summary>
		/// The order matters: the local server type is selected before the simulator room is
		/// created, and QuestProcessWrap is initialized here and released again in Unload.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield return CoroutineWrapper.BeginCoroutine(RimlightApplicator.LoadRimlightParameter());

			BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Local);
			this.serverRoom = BattleServerConnectionHandler.LocalBattleServer.BattleSimulatorInitialize();
			this.serverRoom.PauseBattleEnabled = true;

			QuestProcessWrap.Initialize(this);

			int uid = Global.UserService.OwnUser.uid;
			Room.Instance.SetUid(uid);

			Room.Instance.OnSkillUseResult += this.sequence.OnSkillUseResult;
			Room.Instance.OnExecuteSkill += this.sequence.OnSkillExecute;
			Room.Instance.OnMaxParamUpdate += this.sequence.OnMaxParamUpdate;

			Room.Instance.CanRecieveMessage = true;

			// Client skill execution is routed through this controller so that ForceCritical can
			// be applied before the sequence receives the message.
			ClientRoom.OnExecuteSkill = this.OnSkillExecute;

			SySingleton<SyResourcesSlot>.Instance.SystemSe.Request("InBuild/Audio/SystemSE", true);

			// On each wave start, avatars are refreshed and the player's own character is selected
			// as if it had been touched, and its voice is requested when it has a VoiceId.
			Room.Instance.OnWaveStart += () =>
			{
				this.UpdateAvatars();
				this.OnTouchCharacter(ClientRoom.PlayerBattleCharacter);
				// ロードされたアバターの名前を「選択中」にしたいのでここでリフレッシュ

				if (!string.IsNullOrEmpty(ClientRoom.PlayerBattleCharacter.Model.Param.VoiceId))
				{
					SySingleton<SyResourcesSlot>.Instance.Voice.Request(
						Util.PathCombine("audio/voice", ClientRoom.PlayerBattleCharacter.Model.Param.VoiceId));
				}
			};

			yield return 0;
		}

		/// <summary>
		/// Sorts the touched character into one of two selection slots. Allies that are not enemies
		/// of the player's character count as players too.
		/// </summary>
		public override void OnTouchCharacter(BattleClient.Logic.BattleCharacter bc)
		{
			if(bc == null){
				return;
			}
			//プレイヤーキャラかどうか
			if (bc.IsPlayer || !ClientRoom.PlayerBattleCharacter.Model.IsEnemy(bc.Model))
			{
				this.currentPlayer = bc;
				foreach (var playerView in this.playerViews)
				{
					playerView.TargetCursorVisibled(playerView.GetBattleCharacter() == bc);
				}
			}
			else
			{
				this.currentMonster = bc;
			}

			//どっちも選択された時
			if (this.currentPlayer != null && this.currentMonster != null)
			{
				this.ClientRoom.ChangeAttackTarget(this.currentPlayer, this.currentMonster);
				this.ClientRoom.ChangeAttackTarget(this.currentMonster, this.currentPlayer);
				this.currentMonster.SetTargetingCharacter(this.currentPlayer);
				this.currentPlayer.SetTargetingCharacter(this.currentMonster);
			}
		}

		/// <summary>
		/// With ForceCritical set, every damage and heal entry is marked critical before the
		/// sequence plays the message.
		/// </summary>
		public void OnSkillExecute(SkillModuleMessage message, Action callback)
		{
			if (ForceCritical)
			{
				foreach (var item in message.HpDamages) { item.IsCritical = true; }
				foreach (var item in message.HpHeals) { item.IsCritical = true; }
			}

			this.sequence.OnSkillExecute(message, callback);
		}

		public override YieldInstruction Unload()
		{
			QuestProcessWrap.Release();

			return base.Unload();
		}

		protected override void Update()
		{
			// Runs every frame: touch on the camera mask is kept enabled, and skill module handles
			// are advanced by the frame's delta time.
			CameraMask.touchEnabled = true;

			SkillModuleUtil.UpdateHandles(Time.deltaTime);
		}

		/// <summary>
		/// 外部参照。 キャラ追加         
		/// </summary>
		public void AddMonster(Monster monster, string appearMotionId=null)
		{
			// The post-increment passes the current stand id and then the incremented one. With
			// monsterStandId 0, the call receives 0 and 1 and leaves the field at 1. ClearMonster
			// resets it to 0.
			this.serverRoom.questProcess.battleManager.AddMonster(monster.level_id, this.monsterStandId++, this.monsterStandId, null);
			if (!string.IsNullOrEmpty(monster.voice_id))
			{
				SySingleton<SyResourcesSlot>.Instance.Voice.Request(
					Util.PathCombine("audio/voice", monster.voice_id));
			}
			// AI is reassigned for every character, with the full character list.
			foreach (var battleManagerCharacter in this.serverRoom.questProcess.battleManager.Characters)
			{
				//enemy の AI 変更(否 デフォルトで回るのだからここではしなくていい)
				battleManagerCharacter.SetAI(this.serverRoom.questProcess.battleManager.Characters);
			}

			var skills = Array.ConvertAll(monster.skill_ids,
				a => MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(a)
			);
			LoadAndCacheSkillModuleViews(skills);

			this.serverRoom.SendWaveUpdate(null);

			// EventAppearのときは表示しない
			if (appearMotionId == null)
			{
				this.SyncQuestStateView();
				this.ShowMonsterStatus();
			}
		}

		/// <summary>
		/// 外部参照。 キャラ削除         
		/// </summary>
		public void ClearMonster()
		{
			// Removes every character whose IsPlayer is false.
			this.serverRoom.questProcess.battleManager.Characters.RemoveAll(a => !a.Model.Param.IsPlayer);
			this.monsterStandId = 0;
			this.serverRoom.SendWaveUpdate(null);
			this.SyncQuestStateView();
			this.ShowMonsterStatus();
		}

		/// <summary>
		/// ユーザIDからサーバサイドの情報を取る
		/// </summary>
		public BattleServer.Logic.BattleCharacter GetPlayerServerCharacter()
		{
			//起動時は何もキャラがいないので抜ける
			if(this.serverRoom == null ||
				this.serverRoom.questProcess == null ||
				this.serverRoom.questProcess.battleParty == null ||
				this.serverRoom.questProcess.battleParty.Count <= 0
			){
				return null;
			}
			//プレイヤーがいない時が生成直後にだめなので抜ける
			if(this.currentPlayer == null)
			{
				return null;
			}
			return this.GetServerCharacterFromClientCharacter(this.currentPlayer);
		}

		public BattleClient.Logic.BattleCharacter GetPlayerClientCharacter()
		{
			return this.currentPlayer;
		}

		public BattleClient.Logic.BattleCharacter GetMonsterClientCharacter()
		{
			return this.currentMonster;
		}

		public BattleServer.Logic.BattleCharacter GetMonsterServerCharacter()
		{
			// Returns null if no monster is selected or the battle party is missing or empty.
			if(this.currentMonster == null ||
				this.serverRoom == null ||
				this.serverRoom.questProcess == null ||
				this.serverRoom.questProcess.battleParty == null ||
				this.serverRoom.questProcess.battleParty.Count <= 0
			){
				return null;
			}
			return this.GetServerCharacterFromClientCharacter(this.currentMonster);
		}

		public BattleClient.Logic.BattleSkill GetClientSkillFromServerSkill(BattleServer.Logic.BattleCharacter serverChara, BattleServer.Logic.BattleSkill skill)
		{
			var clientChara = this.GetClientCharacterFromServerCharacter(serverChara);
			return clientChara.GetSkill(skill.Model.Data.id);
		}

		/// <summary>
		/// Both lookups match on UserID and return null when no character has that id.
		/// </summary>
		public BattleClient.Logic.BattleCharacter GetClientCharacterFromServerCharacter(BattleServer.Logic.BattleCharacter serverChara){
			return Room.Instance.AllBattleMembers.Find(a => a.Model.Param.UserID == serverChara.Model.Param.UserID);
		}

		public BattleServer.Logic.BattleCharacter GetServerCharacterFromClientCharacter(BattleClient.Logic.BattleCharacter clientChara)
		{
			return serverRoom.questProcess.battleManager.Characters.Find(a => a.Model.Param.UserID == clientChara.Model.Param.UserID);
		}


		private IEnumerator SetTouchEventHandlerForNpcs(Dictionary<int, QuestNpcStatus> dqnpcs)
		{
			// Resources Load 終了を待つ
			yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);
			foreach (var dict in dqnpcs)
			{
				var avatarPosition = dict.Key;
				var npc = dict.Value;
				AvatarCache.Instance.SetTouchEventHandler(
					npc.userId, "OnAim", this.playerViews[avatarPosition].gameObject, 5.0f);
			}
		}

		/// <summary>
		/// Makes the cast always possible: one command is stocked, the auto-attack counter is set
		/// to its interval, cooldown is cleared, quantity is unlimited and the MP cost is zero. The
		/// skill is then fired through the server character.
		/// </summary>
		public void UseSkill(BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleSkill skill)
		{
			character.Model.CommandStock = 1;
			character.Model.AutoAttackCounter = character.Model.AutoAttackInterval;

			// Looks the skill up again in the character's own list by id, so that the instance
			// changed and cast below is the one that character holds.
			skill = character.SkillList.Find(a => a.Model.Data.id == skill.Model.Data.id);
			skill.Model.CoolWait = 0;
			skill.Model.Quantity = int.MaxValue;
			skill.Model.Data.mp = 0;

			foreach (var bc  in this.serverRoom.questProcess.battleManager.Characters)
			{
				if (this.AutoHeal)
				{
					bc.Model.Param.Hp = bc.Model.Param.MaxHp;
				}
				// Every character gets a BattleSimulatorAbility on each cast, which keeps damage
				// from reducing HP below 1.
				bc.AbilityCollection.AddCustomAbility(new BattleSimulatorAbility(), null, 1);
			}

			var skillModuleView = SkillModuleUtil.FindSkillModuleView(skill.Model.Data.id);
			if (skillModuleView == null)
			{
				var skillId = skill.Model.Data.id;

				CoroutineWrapper.BeginCoroutine(LoadAllSkillCameraLocaters(new []{ skillId }));
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(LoadAllSkillCameraLocaters(new[] { skill.Model.Data.id }));
			}

			var skillObject = SkillObjectList.Load(skill.Model.Data);
			SkillModuleUtil.CacheSkillResources(skill.Model.Data.id, skillObject.View);

			var clientSkill = this.GetClientSkillFromServerSkill(character, skill);
			if (clientSkill != null)
			{
				// Cached CustomBuff commands are cleared, and the client skill then takes the
				// server skill's module list, so that both sides run the same modules.
				foreach (var mod in skill.Model.Data.module)
				{
					// CustomBuffのキャッシングした値を更新できるようにしたので上書きで良さそう
					if (!mod.CustomBuff.IsEmpty)
					{
						// pro_4313: Invokeがログイン処理中に出ない前提なのでここでやっても大丈夫だと思う
						mod.CustomBuff.ClearCommandCache();
					}
				}
				clientSkill.Model.Data.module = skill.Model.Data.module;
			}

			//プレイヤーかnpcが使う
			if (character.Model.Param.IsPlayer || !this.ClientRoom.PlayerBattleCharacter.Model.IsEnemy(character.Model))
			{
				this.GetClientCharacterFromServerCharacter(character).SendEvent(
					clientSkill, BattleClient.Logic.Event.CharacterEvent.OnSelectCommand, null);
				character.UseSkill(skill.Model.Data.id);
			}
			else //Monsterが使う
			{
				character.UseSkill(skill.Model.Data.id, target:this.GetServerCharacterFromClientCharacter(this.currentPlayer));
			}

			clientSkill.Model.ClearWaitTime();
		}

		public List<BattleServer.Logic.BattleCharacter> GetAllBattleCharacters()
		{
			return this.serverRoom.questProcess.battleManager.Characters;
		}

		/// <summary>
		/// Revives every character at MaxHp, then pushes a wave update and refreshes the views.
		/// </summary>
		public void Resurrection()
		{
			foreach (var battleCharacter in this.serverRoom.questProcess.battleManager.Characters)
			{
				battleCharacter.Revive(battleCharacter.Model.Param.MaxHp);
			}
			this.serverRoom.SendWaveUpdate(null);
			this.SyncQuestStateView();
			this.ShowMonsterStatus();
		}

		/// <summary>
		/// Creates plasma on the server room and on the client model, then raises the client event
		/// with the resulting parameters, because nothing is synced over a network.
		/// </summary>
		public void BirthPlasma(PlasmaType type)
		{
			var user = this.GetPlayerServerCharacter();
			var clientUser = this.GetClientCharacterFromServerCharacter(user);
			
			BattleServerConnectionHandler.LocalBattleServer.ServerRoom.PlasmaBirth(user.Model.Param.UserID, type);
			var plasmaParam = clientUser.Model.BirthPlasma(type);
			clientUser.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnPlasmaBirth, plasmaParam);
		}

		public override IEnumerator StartEventAppearCameraAnim()
		{
			// 表示を一旦非表示にする
			var hideRenderers = Array.ConvertAll(this.avatars, a => a.GetComponentsInChildren<Renderer>());
			foreach (var renderers in hideRenderers)
            {
	            foreach (var renderer in renderers)
	            {
		            renderer.enabled = false;
	            }
            }
			foreach (var monsterView in this.monsterViews)
			{
				monsterView.HideStatus();
			}

			// Rendererをキャッシュしているので1フレーム待って実際のrenderer.enabledの効果で再表示
			yield return 0;

			//サウンドを鳴らす
			var soundName = "omc_" + this.bossAppearMotionId;
			SyAudio.PlayBossAppear(Util.PathCombine(soundName, soundName));

			// モーションを始める
			foreach (var monsterView in this.monsterViews)
			{
				monsterView.ChangeAvatarAction(ActorCommon.ActionType.EventAppear);	
			}

			// カメラアニメーション開始
			this.camLocators.ChangeLocator(this.bossAppearMotionId, true, () =>
			{
				// エネミー再表示
				foreach (var renderers in hideRenderers)
				{
					foreach (var renderer in renderers)
					{
						renderer.enabled = true;
					}
				}
				foreach (var monsterView in this.monsterViews)
				{
					monsterView.ShowStatus(0.3f);
					monsterView.ChangeAvatarAction(ActorCommon.ActionType.Idle);
				}
			});

			this.QueueCameraAnim(this.BaseCamera);
		}
	}

	/// <summary>
	/// Custom ability added to every character during simulated casts. It keeps a character alive
	/// by clamping incoming damage, and it reports a time limit of float.MaxValue.
	/// </summary>
	internal class BattleSimulatorAbility : CustomAbility
	{

		public BattleSimulatorAbility() : base(BattleServer.Shared.Model.StatusType.Custom, 1, null)
		{

		}

		public override int GroupId { get { return 98765; } }

		public override float TimeLimit { get { return float.MaxValue; } }

		public override string NameStringKey { get { return string.Empty; } }

		public override string IconName { get { return string.Empty; } }

		public override string StartEffectName { get { return string.Empty; } }

		public override int OnDamage(int damage, BattleServer.Logic.BattleCharacter character, BattleServer.Logic.BattleCharacter damageSourceCharacter)
		{
			// Damage that would reach zero HP is cut so that 1 HP remains. With Hp 50 and damage
			// 80, the result is 49.
			if (damage >= character.Model.Param.Hp)
			{
				damage = character.Model.Param.Hp - 1;
			}

			return damage;
		}

		public override BattleServer.Shared.Model.Ability Duplicate(BattleServer.Shared.Model.BattleCharacterModel sourceCharacter)
		{
			// Copies the ability through a JSON round trip, then sets the copy's timer to the full
			// time limit and attaches the given source character.
			var json = JsonFx.JsonWriter.Serialize(this);
			var custom = JsonFx.JsonReader.Deserialize<BattleSimulatorAbility>(json);
			custom.Timer = this.TimeLimit;
			custom.SourceCharacter = sourceCharacter;
			return custom;
		}
	}
}
