// The debug scenes: each *Test behaviour of the game (and DebugNPCAvatarController) was the root of an editor scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Controller;
using UnityEngine;

namespace Host
{
	public static partial class Player
	{
		/// <summary>Registers the scene of the behaviour named (by class name or full name): its root holds the behaviour,
		/// whose serialized fields get what the scene gave them; a scene whose objects the code reads is the prefab
		/// Resources/DebugScenes/NAME, whose root holds the behaviour.</summary>
		static void DebugScene(string name)
		{
			Type type = game.GetTypes().FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract)
				?? throw new ArgumentException("no behaviour named " + name);
			Engine.RegisterScene(name, () =>
			{
				var prefab = Resources.Load<GameObject>("DebugScenes/" + type.Name);
				prefab?.SetActive(false);
				var root = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject(type.Name);
				prefab?.SetActive(true);
				root.name = type.Name;
				root.SetActive(false);
				Fill(root.GetComponent(type) ?? root.AddComponent(type), 0);
				if (typeof(PanelController).IsAssignableFrom(type))
				{
					// A panel's scene: its scene controller holds it, as in the host's other scenes.
					var scene = new GameObject("Scene");
					scene.SetActive(false);
					var controller = scene.AddComponent<SceneController>();
					controller.panelPrefabs = new List<GameObject>();
					controller.assetBundlePanels = new List<string>();
					root.transform.parent = scene.transform;
					root.SetActive(true);
					root = scene;
				}
				root.SetActive(true);
			});
		}

		/// <summary>Each empty serialized field gets what the scene's objects gave it: a child holding the component (or the
		/// child itself for a GameObject), empty strings, arrays and lists; a view's controller stays empty, as the view finds
		/// it in its parents.</summary>
		static void Fill(Component target, int depth)
		{
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null || f.FieldType == typeof(App.Controller.ControllerBase)) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
					else if (depth < 2 && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					{
						var go = new GameObject(f.Name);
						go.transform.parent = target.transform;
						if (ft == typeof(GameObject)) { f.SetValue(target, go); continue; }
						Component added = go.AddComponent(ft);
						f.SetValue(target, added);
						Fill(added, depth + 1);
					}
				}
		}
	}
}
