// The engine's part for the game: data paths, the start-up hooks, the scenes the start loads, frames and taps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Controller;
using App.Util;
using UnityEngine;

namespace Host
{
	public static partial class Player
	{
		static readonly Assembly game = Assembly.Load("Game");

		/// <summary>Sets the data paths, calls the start-up hooks, registers the scenes and loads "Top", or the debug scene of
		/// the behaviour named (host/DebugScene.cs).</summary>
		public static void Start(string assets, string run, string first = "Top")
		{
			Directory.CreateDirectory(run);
			Engine.DataPath = assets;
			Engine.PersistentDataPath = run;
			Engine.RunInitializeOnLoadMethods();
			Engine.RegisterScene("Top", () => Scene<App.Controller.TopController>("Top", SceneManager.Panel.TopPanel));
			foreach (var (scene, panel) in new[] {
				("Main", SceneManager.Panel.QuestTopPanel), ("CharaMake", SceneManager.Panel.CharaMakeTopPanel), ("Event", SceneManager.Panel.EventPanel),
				("Gacha", SceneManager.Panel.GachaTopPanel), ("QuestLobby", SceneManager.Panel.QuestLobbyPanel), ("QuestProcess", SceneManager.Panel.QuestProcessPanel),
				("GuildEvent", SceneManager.Panel.GuildEventTopPanel), ("Labyrinth", SceneManager.Panel.LabyrinthTopPanel) })
				Engine.RegisterScene(scene, () => Scene<SceneController>(scene, panel));
			if (first != "Top") DebugScene(first);
			Engine.LoadSceneNow(first);
		}

		/// <summary>A scene: its root holds the scene controller and its panel, the prefab Resources/Panels/NAME, which the
		/// title's scene holds as a child and the others list in panelPrefabs.</summary>
		static void Scene<T>(string name, SceneManager.Panel panel) where T : SceneController
		{
			var root = new GameObject(name);
			root.SetActive(false);
			T scene = root.AddComponent<T>();
			scene.firstViewPanel = panel;
			scene.panelPrefabs = new List<GameObject>();
			scene.assetBundlePanels = new List<string>();
			var prefab = Resources.Load<GameObject>("Panels/" + panel);
			if (typeof(T) == typeof(SceneController)) scene.panelPrefabs.Add(prefab);
			else UnityEngine.Object.Instantiate(prefab, root.transform).name = prefab.name;
			root.SetActive(true);
		}

		/// <summary>A typed line: a tap, typed text, a drag or the screen (host/Taps.cs), else a method name: the click goes to
		/// that method of the active behaviours that have it.</summary>
		public static bool Tap(string method)
		{
			if (Line(method) is bool done) return done;
			var targets = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
				.Where(b => b.isActiveAndEnabled && b.GetType().Assembly == game && b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null) != null)
				.Select(b => b.gameObject).Distinct().ToList();
			foreach (GameObject go in targets) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
			return targets.Count > 0;
		}
	}
}
