/*
 * Every member except IsInitialized, CanAutoMoveNextResult and RaidBossStatus dereferences the
 * stored controller without a null check, so those calls are only valid between the controller's
 * Initialize and Release. The wrapper keeps no state of its own beyond that one reference: reads
 * come straight from the controller or its room and views, and actions are forwarded to them
 * unchanged.
 */
namespace App.Controller.Quest
{
	using UnityEngine;

	using BattleServer.Shared.Model;

	/// <summary>
	/// Static access to the running QuestProcessController for views, commands and battle logic.
	/// The controller registers itself with Initialize and leaves with Release; each call is handed on to it.
	/// </summary>
	public static class QuestProcessWrap
	{
		/// <summary>
		/// Changed only through Initialize and Release; it is null before the first Initialize and
		/// after each Release.
		/// </summary>
		public static QuestProcessController controller { get; private set; }

		public static void Initialize(QuestProcessController questProcess)
		{
			controller = questProcess;
		}

		public static void Release()
		{
			controller = null;
		}

		public static bool IsInitialized()
		{
			return controller != null;
		}

		public static QuestProcessController.DebugProcess debugProcess
		{
			get { return controller.debugProcess; }
		}

		public static int Orb
		{
			get { return controller.Orb; }
		}

		public static int ReviveItemCount
		{
			// Revive items the player holds, less those used in this battle.
			get { return controller.ClientRoom.PlayerBattleCharacter.Model.Param.ReviveSkillCount; }
		}

		/// <summary>
		/// The one accessor that tolerates a missing controller, returning null instead of
		/// throwing, so it can be asked before or after a battle.
		/// </summary>
		public static View.Battle.RaidBossStatusView RaidBossStatus
		{
			get { return controller != null ? controller.raidBossStatus : null; }
		}

		public static View.Quest.QuestProcessCommandView CommandSlot
		{
			get { return controller.CommandMenuView; }
		}

		public static bool IsCameraEffect
		{
			get { return controller.isCameraEffect; }
		}

		// Results advance on their own only while a quest process is still running behind them.
		public static bool CanAutoMoveNextResult()
		{
			return IsInitialized();
		}

		public static View.Quest.QuestProcessViewBase FindUIFromCharacter(BattleClient.Logic.BattleCharacter battleChara)
		{
			return controller.FindUIFromCharacter(battleChara);
		}

		public static View.Quest.QuestProcessViewBase FindUIFromCharacter(int userId)
		{
			return controller.FindUIFromCharacter(userId);
		}

		public static GameObject SpawnEffect(string resName, BattleClient.Logic.BattleCharacter targetBattleChara, BattleClient.Logic.BattleCharacter useBattleChara = null, System.Action<GameObject> callback = null)
		{
			return controller.SpawnEffect(resName, targetBattleChara, useBattleChara, callback);
		}

		public static GameObject ForceSpawnEffect(string resName, BattleClient.Logic.BattleCharacter targetBattleChara, BattleClient.Logic.BattleCharacter useBattleChara, System.Action<GameObject> callback)
		{
			// Differs from SpawnEffect only by passing true as the controller's extra argument;
			// here the user character and callback must also be given explicitly.
			return controller.SpawnEffect(resName, targetBattleChara, useBattleChara, callback, true);
		}

		public static GameObject CloneEnemyStatus(Vector3 position, GameObject prefab)
		{
			return controller.CloneEnemyStatus(position, prefab);
		}

		public static Transform RepositionEnemyStatus(Vector3 position, GameObject instance)
		{
			return controller.RepositionEnemyStatus(position, instance);
		}

		public static GameObject CreateDamageNumber(BattleDamageParam damage, Vector3 position, bool is3D = true)
		{
			// Spreads the fields of damage into the controller's separate parameters in its order:
			// amount, position, is3D, ownDamage, ownAttack, critical, weakMagfication, type.
			return controller.CreateDamageNumber(damage.amount, position, is3D, damage.ownDamage, damage.ownAttack, damage.critical, damage.weakMagfication, damage.type);
		}

		public static void CriticalCameraShake()
		{
			controller.CameraShake();
		}

		public static void AddTreasureChestList(RarityType type)
		{
			controller.AddTreasureChestList(type);
		}

		public static void SetRaidBossEscape()
		{
			// Only sets the controller's flag; nothing in this wrapper clears it again.
			controller.isRaidBossEscape = true;
		}

		public static void OnTouchCharacter(BattleClient.Logic.BattleCharacter bc)
		{
			controller.OnTouchCharacter(bc);
		}

		public static void FadeLandscapeIntensity(float intensity, float time)
		{
			controller.landscapeView.FadeIntensity(intensity, time);
		}

		/// <summary>
		/// There is no matching show call here; this wrapper can only hide the HUD.
		/// </summary>
		public static void HideHUD()
		{
			controller.ShowHUD(false);
		}

		/// <summary>
		/// Uses the same command view that CommandSlot returns.
		/// </summary>
		public static void SetSkillCommandEnabled(bool enabled)
		{
			controller.CommandMenuView.SetButtonsEnabled(enabled);
		}

		public static UIPanel[] GetChatWindowPanels()
		{
			return controller.GetChatWindowPanels();
		}

		public static void SendChatInputStart(bool isStart)
		{
			// Forwards through the controller's room client, so that room must exist as well as
			// the controller.
			controller.ClientRoom.SendChatInputStart(isStart);
		}
	}
}
