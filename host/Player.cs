// The engine's part for the game: data paths, the start-up hooks, the scenes the start loads, frames and taps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static partial class Player
	{
		static readonly Assembly game = Assembly.Load("Game");

		/// <summary>Sets the data paths, calls the start-up hooks, registers the scenes and loads "Top".</summary>
		public static void Start(string assets, string run)
		{
			Directory.CreateDirectory(run);
			Engine.DataPath = assets;
			Engine.PersistentDataPath = run;
			Engine.RunInitializeOnLoadMethods();
			Engine.RegisterScene("Top", () => Scene("Top", "App.Controller.TopController", "TopPanel", ("TopPanel", "App.Controller.TopPanelController")));
			foreach (var (scene, panel, type) in new[] {
				("Main", "QuestTopPanel", "Quest.QuestTopPanelController"), ("CharaMake", "CharaMakeTopPanel", "CharaMake.CharaMakeTopPanelController"),
				("Event", "EventPanel", "Event.EventController"), ("Gacha", "GachaTopPanel", "Gacha.GachaTopPanelController"),
				("QuestLobby", "QuestLobbyPanel", "Quest.QuestLobbyPanelController"), ("QuestProcess", "QuestProcessPanel", "Quest.QuestProcessController"),
				("GuildEvent", "GuildEventTopPanel", "Guild.GuildEventTopPanelController"), ("Labyrinth", "LabyrinthTopPanel", "Quest.LabyrinthTopPanelController") })
				Engine.RegisterScene(scene, () => Scene(scene, "App.Controller.SceneController", panel, null, (panel, "App.Controller." + type)));
			Engine.LoadSceneNow("Top");
		}

		/// <summary>A scene: its root holds the scene controller; the panel is a child (shown) or a prefab in panelPrefabs.</summary>
		static void Scene(string name, string controller, string firstPanel, (string name, string type)? child, params (string name, string type)[] prefabs)
		{
			var root = new GameObject(name);
			root.SetActive(false);
			Component scene = root.AddComponent(game.GetType(controller, true));
			Fill(scene, 0);
			Set(scene, "firstViewPanel", Enum.Parse(game.GetType("App.Util.SceneManager+Panel", true), firstPanel));
			var list = (IList)Get(scene, "panelPrefabs");
			foreach (var p in prefabs) list.Add(Panel(p.name, p.type, null));
			if (child != null) Panel(child.Value.name, child.Value.type, root.transform).SetActive(true);
			root.SetActive(true);
		}

		static GameObject Panel(string name, string type, Transform parent)
		{
			var go = parent == null ? Engine.Prefab(name) : new GameObject(name);
			if (parent != null) go.SetActive(false);
			go.transform.parent = parent;
			go.AddComponent(game.GetType("App.View.Animation.PanelAnimation", true));
			Fill(go.AddComponent(game.GetType(type, true)), 0, parent == null);
			return go;
		}

		/// <summary>Gives each empty serialized field what the engine's serializer would: a child with the component, empty lists.</summary>
		static void Fill(object target, int depth, bool asset = false)
		{
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
					else if (target is Component c && depth < 3 && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					{
						var go = asset ? Engine.Prefab(f.Name) : new GameObject(f.Name);
						go.transform.parent = c.transform;
						if (ft == typeof(GameObject)) { f.SetValue(target, go); continue; }
						Component added = go.AddComponent(ft);
						f.SetValue(target, added);
						Fill(added, depth + 1, asset);
					}
				}
		}

		static object Get(object o, string field) { return Field(o, field).GetValue(o); }
		static void Set(object o, string field, object value) { Field(o, field).SetValue(o, value); }
		static FieldInfo Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			throw new MissingFieldException(o.GetType().Name, name);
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
