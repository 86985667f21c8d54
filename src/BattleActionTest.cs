/*
 * A debug panel for battle drop effects. The fields set a treasure box rarity, a coin amount and
 * an exp amount. Appear activates the monster object and plays its appear action. Drop plays the
 * drop action and spawns drops at a fixed point.
 */
using UnityEngine;
using App.View.Actor;
using BattleServer.Shared.Model;
using App.Model.Master;
using BattleServer.Shared.Logic;

public class BattleActionTest : MonoBehaviour
{
	[SerializeField] private DropObjectManager dropObjecManager;

	[SerializeField] private GameObject normalTreasureboxPrefabs;

	[SerializeField] private GameObject monsterPrefab;

	[SerializeField] private GameObject targetObj;

	[SerializeField] private RarityType treasureType;

	[SerializeField] private int coinAmount;

	[SerializeField] private int expAmount;

	[SerializeField] private int treasureboxAmount;

	[SerializeField] private GameObject monster;

	private void Start()
	{
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(100, 100, 400, 400));

		GUILayout.BeginHorizontal();
		GUILayout.Label("Treasure Box");
		// The rarity is edited as an int with bounds 0 and 3 and cast back to the enum.
		this.treasureType = (RarityType)DebugGUILayout.IntField((int)this.treasureType, 0, 3);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Coin Amount");
		this.coinAmount = DebugGUILayout.IntField(this.coinAmount, 0, 100000);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Exp Amount");
		this.expAmount = DebugGUILayout.IntField(this.expAmount, 0, 100000);
		GUILayout.EndHorizontal();

		if (GUILayout.Button("Appear"))
		{
			// Appear does nothing while the monster is already active, so its appear action cannot
			// restart in the middle.
			if (this.monster.activeSelf) return;
			this.monster.SetActive(true);

			ActorMonster m = monster.GetComponent<ActorMonster>();
			m.ChangeAction((int)MonsterCacher.Action.APPEAR);
		}

		if (GUILayout.Button("Drop"))
		{
			ActorMonster m = monster.GetComponent<ActorMonster>();
			m.ChangeAction((int)MonsterCacher.Action.DROP);
			// The spawn point is fixed at (0, 0, 30). The drop config turns the raw coin and exp
			// amounts into indexes before they are passed on.
			dropObjecManager.Spawn(new Vector3(0f, 0f, 30f),
				this.treasureType,
				SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.dropConfig.GetLupiIndex(this.coinAmount),
				SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.dropConfig.GetExpIndex(this.expAmount),
				0,
				this.monster.gameObject);
		}

		GUILayout.EndArea();
	}
}
