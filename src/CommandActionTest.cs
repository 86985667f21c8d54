/*
 * Debug panel for the battle DamageSpawner. Text fields and toggles set the amount, screen offset,
 * background, critical and weak flags, and each button spawns one popup of a DamageCommandType
 * with those settings.
 */
using UnityEngine;
using App.View.Battle;
using BattleServer.Shared.Model;

public class CommandActionTest : MonoBehaviour {

	[SerializeField]
	private DamageSpawner spawner;

	private bool showBackground = false;
	private bool critical = false;
	private bool weak = false;
	private int amount = 100;
	/// <summary>
	/// The offsets become the x and y of the Vector3 handed to Spawn, with z fixed at 0.
	/// </summary>
	private int offsetX = 300;
	private int offsetY = -300;

	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200, 200, 400, 400));

		//amount
		GUILayout.BeginHorizontal();
		GUILayout.Label("Amount");
		// IntField's upper bound is exclusive, so amount accepts 0 to 9999 and each offset accepts
		// -1000 to 999; out-of-range input keeps the old value.
		amount = DebugGUILayout.IntField(amount, 0, 10000);
		GUILayout.EndHorizontal();

		//offset
		GUILayout.BeginHorizontal();
		GUILayout.Label("Offset");
		offsetX = DebugGUILayout.IntField(offsetX, -1000, 1000);
		offsetY = DebugGUILayout.IntField(offsetY, -1000, 1000);
		GUILayout.EndHorizontal();

		//background
		GUILayout.BeginHorizontal();
		showBackground = GUILayout.Toggle(showBackground, "Show background");
		GUILayout.EndHorizontal();

		//space
		GUILayout.BeginHorizontal();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		critical = GUILayout.Toggle(critical, "Critical");
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		weak = GUILayout.Toggle(weak, "Weak");
		GUILayout.EndHorizontal();

		if(GUILayout.Button("Health Damage")) {
			// Only health damage passes a multiplier, 0.8 when Weak is ticked and 1.0 otherwise;
			// the other buttons call the overload without it.
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, weak ? 0.8f : 1.0f, DamageCommandType.HealthDamage);
		}

		if(GUILayout.Button("Health Heal")) {
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, DamageCommandType.HealthHeal);
		}

		if(GUILayout.Button("Magic Damage")) {
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, DamageCommandType.MagicDamage);
		}

		if(GUILayout.Button("Magic Heal")) {
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, DamageCommandType.MagicHeal);
		}

		if(GUILayout.Button("Miss Owner")) {
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, DamageCommandType.MissOwner);
		}

		if(GUILayout.Button("Miss Other")) {
			spawner.Spawn(amount, new Vector3(offsetX, offsetY, 0f), showBackground, critical, DamageCommandType.MissOther);
		}

		GUILayout.EndArea();
	}
}
