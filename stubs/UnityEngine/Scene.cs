// Stands in for the Unity engine's scene loading (SceneManagement.SceneManager, Application.LoadLevel). A scene is
// what the host registers by name with Engine.RegisterScene(name, build): build creates the scene's root objects.
// Loading (at the end of the current frame, or at once with Engine.LoadSceneNow) destroys every root object that is
// not DontDestroyOnLoad, then runs build. An unknown name logs Unity's error and loads nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string sceneName;
		internal int index;
		public string name { get { return sceneName ?? ""; } }
		public int buildIndex { get { return sceneName == null ? -1 : index; } }
		public bool isLoaded { get { return sceneName != null; } }
		public bool IsValid() { return sceneName != null; }
		public string path { get { return sceneName == null ? "" : "Assets/Scenes/" + sceneName + ".unity"; } }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects()
		{
			// Any Scene value, even an invalid one, gives the same set here: every live root
			// object that is not DontDestroyOnLoad. Unity gives only that scene's roots and throws
			// for a scene that is not loaded.
			return GameObject.live.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName; }
		public static bool operator !=(Scene a, Scene b) { return !(a == b); }
		public override bool Equals(object o) { return o is Scene s && s == this; }
		public override int GetHashCode() { return name.GetHashCode(); }
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static Scene active;
		static string pending;
		static AsyncOperation pendingOperation;

		public static int sceneCount { get { return active.isLoaded ? 1 : 0; } }
		public static int sceneCountInBuildSettings { get { return scenes.Count; } }

		public static Scene GetActiveScene() { return active; }
		/// <summary>
		/// The index is ignored and the active scene is always returned, unlike Unity, which throws
		/// for an index out of range.
		/// </summary>
		public static Scene GetSceneAt(int index) { return active; }
		public static Scene GetSceneByName(string name) { return active.name == name ? active : new Scene(); }

		public static void LoadScene(string sceneName) { Request(sceneName); }
		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
			{
				Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + sceneBuildIndex);
				return;
			}
			Request(scenes[sceneBuildIndex].Key);
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Request(sceneName); }

		static AsyncOperation Request(string sceneName)
		{
			if (!scenes.Any(s => s.Key == sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
				return null;
			}
			pending = sceneName;
			pendingOperation = new AsyncOperation { done = false };
			return pendingOperation;
		}

		internal static void Register(string name, Action build)
		{
			int i = scenes.FindIndex(s => s.Key == name);
			if (i >= 0) scenes[i] = new KeyValuePair<string, Action>(name, build);
			else scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static void LoadPending()
		{
			if (pending == null) return;
			string name = pending;
			AsyncOperation op = pendingOperation;
			pending = null;
			pendingOperation = null;
			LoadNow(name);
			if (op != null) op.done = true;
		}

		internal static void LoadNow(string name)
		{
			int index = scenes.FindIndex(s => s.Key == name);
			if (index < 0) { Request(name); return; }
			foreach (GameObject go in active.GetRootGameObjects()) go.DestroyNow();
			active = new Scene { sceneName = name, index = index };
			Time.levelLoadTime = Time.time;
			scenes[index].Value?.Invoke();
		}

		internal static void Clear()
		{
			scenes.Clear();
			active = new Scene();
			pending = null;
			pendingOperation = null;
		}
	}
}
