/*
 * Debug panel that reads an amount and a duration from float fields. Change passes both to the
 * battle gauge, and Stop halts its change.
 */
using UnityEngine;
using App.View.Battle;

public class GaugeTest : MonoBehaviour 
{
	[SerializeField]
	BattleGauge gaugeBattle;
	
	private float amount;
	private float duration;

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200, 200, 400, 400));
		GUILayout.BeginHorizontal();
		GUILayout.Label("Amount");
		amount = DebugGUILayout.FloatField(amount);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Duration");
		duration = DebugGUILayout.FloatField(duration);
		GUILayout.EndHorizontal();

		if(GUILayout.Button("Change"))
		{
			gaugeBattle.ChangeValue(amount, duration);
		}

		if(GUILayout.Button("Stop"))
		{
			gaugeBattle.StopChange();
		}
		GUILayout.EndArea();
	}
}
