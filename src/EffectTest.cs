/*
 * Effect preview tool. OnGUI stacks four scrolling selection lists (landscape, spawner character,
 * receiver character and effect), followed by Spawn and Destroy All buttons. Choosing a landscape
 * activates only that one. Choosing a new effect, or pressing Spawn, hands the chosen prefab,
 * landscape, spawner and receiver to EffectManager.SpawnEffect. Each spawned instance is kept in
 * listInstantiatedEffects until Destroy All removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Util;

public class EffectTest : MonoBehaviour
{
	[SerializeField]
	private GameObject[] landscapes = null;

	[SerializeField]
	private CharacterProperty[] characters = null;

	/// <summary>
	/// Every GameObject found under the Resources folder "Effect", loaded once in Start.
	/// </summary>
	private GameObject[] effects;

	private Vector2 scrollPositionLandscape;

	private Vector2 scrollPositionEffect;

	private Vector2 scrollPositionEffectSpawner;

	private Vector2 scrollPositionEffectReceiver;

	private Vector2 scrollPositionMapLocater;

	private int selectedIndexLandscape = 0;

	private int selectedIndexEffect = 0;

	private int selectedIndexSpawner = 0;

	private int selectedIndexReceiver = 0;

	private int selectedIndexMapLocater = 0;

	/// <summary>
	/// Row height of every selection grid; a list of 5 items gets a grid 400 tall inside its
	/// 200-tall scroll view.
	/// </summary>
	private float heightButton = 80f;

	private List<GameObject> listInstantiatedEffects;

	void Start()
	{
		effects = Resources.LoadAll<GameObject>("Effect");
		listInstantiatedEffects = new List<GameObject>();
		ChangeLandscape(landscapes[0]);
	}

	/// <summary>
	/// Opens a horizontal group that EndCustomScrollView closes, so each call must be paired with
	/// one.
	/// </summary>
	private static Vector2 BeginCustomScrollView(Vector2 scrollPosition, int width, int height)
	{
		GUILayout.BeginHorizontal();
		return GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(width), GUILayout.Height(height));
	}

	/// <summary>
	/// Closes the scroll view and adds up and down buttons that move the returned position by 100;
	/// for example y 250 becomes 150 after up.
	/// </summary>
	private static Vector2 EndCustomScrollView(Vector2 scrollPosition)
	{
		GUILayout.EndScrollView();
		GUILayout.BeginVertical();

		if(GUILayout.Button("up", GUILayout.Width(100), GUILayout.Height(80)))
		{
			scrollPosition.y -= 100;
		}

		if(GUILayout.Button("down", GUILayout.Width(100), GUILayout.Height(80)))
		{
			scrollPosition.y += 100;
		}

		GUILayout.EndVertical();
		GUILayout.EndHorizontal();

		return scrollPosition;
	}

	void OnGUI()
	{
		// Select Background
		GUILayout.Label("Select Backgorund");
		scrollPositionLandscape = BeginCustomScrollView(scrollPositionLandscape, 250, 200);
		// One-column grid; the landscape is switched only when the selection differs from the
		// stored index.
		int index = GUILayout.SelectionGrid(selectedIndexLandscape, System.Array.ConvertAll(landscapes, a => a.name), 1, GUILayout.Height(landscapes.Length * heightButton));
		if(index != selectedIndexLandscape)
		{
			selectedIndexLandscape = index;
			ChangeLandscape(landscapes[index]);
		}
		scrollPositionLandscape = EndCustomScrollView(scrollPositionLandscape);

		// Select Character for Spawner
		GUILayout.Label("Select Character for Spawner");
		scrollPositionEffectSpawner = BeginCustomScrollView(scrollPositionEffectSpawner, 250, 200);
		int indexSpawner = GUILayout.SelectionGrid(selectedIndexSpawner, System.Array.ConvertAll(characters, a => a.obj.name), 1, GUILayout.Height(characters.Length * heightButton));
		// Spawner and receiver choices only update the stored indices; they take effect at the
		// next spawn.
		if(indexSpawner != selectedIndexSpawner)
		{
			selectedIndexSpawner = indexSpawner;
		}
		scrollPositionEffectSpawner = EndCustomScrollView(scrollPositionEffectSpawner);

		// Select Character for Receiver
		GUILayout.Label("Select Character for Receiver");
		scrollPositionEffectReceiver = BeginCustomScrollView(scrollPositionEffectReceiver, 250, 200);
		int indexReceiver = GUILayout.SelectionGrid(selectedIndexReceiver, System.Array.ConvertAll(characters, a => a.obj.name), 1, GUILayout.Height(characters.Length * heightButton));
		if(indexReceiver != selectedIndexReceiver)
		{
			selectedIndexReceiver = indexReceiver;
		}
		scrollPositionEffectReceiver = EndCustomScrollView(scrollPositionEffectReceiver);

		// Select Effect
		GUILayout.Label("Select Effect");
		scrollPositionEffect = BeginCustomScrollView(scrollPositionEffect, 250, 200);
		int indexEffect = GUILayout.SelectionGrid(selectedIndexEffect, System.Array.ConvertAll(effects, a => a.name), 1, GUILayout.Height(effects.Length * heightButton));
		// Picking a different effect spawns it at once; picking the already selected one does
		// nothing, which is what the Spawn button is for.
		if(indexEffect != selectedIndexEffect)
		{
			selectedIndexEffect = indexEffect;
			// indexSpawner equals selectedIndexSpawner here, since the spawner grid above assigned
			// it in this same call.
			bool isSpawnerAllPlayers = (characters[indexSpawner].category == CharacterCategory.player);
			bool isTargetAllPlayers = (characters[selectedIndexReceiver].category == CharacterCategory.player);
			SpawnEffect(effects[selectedIndexEffect], characters[selectedIndexSpawner].obj, characters[selectedIndexReceiver].obj, isSpawnerAllPlayers, isTargetAllPlayers);
		}
		scrollPositionEffect = EndCustomScrollView(scrollPositionEffect);

		// Spawn
		if(GUILayout.Button("Spawn", GUILayout.Height(100)))
		{
			bool isSpawnerAllPlayers = (characters[indexSpawner].category == CharacterCategory.player);
			bool isTargetAllPlayers = (characters[selectedIndexReceiver].category == CharacterCategory.player);
			SpawnEffect(effects[selectedIndexEffect], characters[selectedIndexSpawner].obj, characters[selectedIndexReceiver].obj, isSpawnerAllPlayers, isTargetAllPlayers);
		}

		// Destroy
		if(GUILayout.Button("Destroy All", GUILayout.Height(100)))
		{
			// Destroys every tracked instance, then empties the list so later spawns start a fresh
			// set.
			foreach(var effect in listInstantiatedEffects)
			{
				Destroy(effect);
			}
			listInstantiatedEffects.Clear();
		}
	}

	/// <summary>
	/// Only the target stays active; a target not in the array leaves every landscape inactive.
	/// </summary>
	private void ChangeLandscape(GameObject target)
	{
		foreach(GameObject landscape in landscapes)
		{
			landscape.SetActive(landscape == target);
		}
	}

	/// <summary>
	/// The currently selected landscape is passed along with spawner and target, and the returned
	/// instance is tracked for Destroy All.
	/// </summary>
	private void SpawnEffect(GameObject prefab, GameObject spawner, GameObject target, bool isSpawnerAllPlayers = false, bool isTargetAllPlayers = false)
	{
		GameObject instance = EffectManager.SpawnEffect(prefab, landscapes[selectedIndexLandscape], spawner, target, isSpawnerAllPlayers, isTargetAllPlayers);
		listInstantiatedEffects.Add(instance);
	}
}
