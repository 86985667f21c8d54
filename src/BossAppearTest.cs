/*
 * Each press of Play adds a new instance of the boss-appear prefab under parent through
 * NGUITools.AddChild, so repeated presses stack instances.
 */
using UnityEngine;
using App.View.Actor;
using BattleServer.Shared.Model;

public class BossAppearTest : MonoBehaviour
{
	[SerializeField] private GameObject bossAppearPrefab;

	[SerializeField] private GameObject parent;

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200, 200, 400, 400));

		if (GUILayout.Button("Play"))
		{
			NGUITools.AddChild(parent,bossAppearPrefab);
		}

		GUILayout.EndArea();
	}
}
