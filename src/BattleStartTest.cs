/*
 * A single debug button activates the serialized battleStart object. Nothing here ever deactivates
 * it again.
 */
using UnityEngine;
using App.Controller;
using static App.Global;

public class BattleStartTest : MonoBehaviour
{
	[SerializeField] private GameObject battleStart;

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200, 200, 400, 400));

		if (GUILayout.Button("Battle Start"))
		{
			battleStart.SetActive(true);
		}

		GUILayout.EndArea();
	}
}
