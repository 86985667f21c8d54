// Stands in for the Unity engine's player loop. This file holds the stand-in's own host-facing members.
//
// How a host (host/ or a test) drives the engine:
//   Engine.DataPath = ".../src/Assets";             // Application.dataPath; Resources/ folders are searched below it
//   Engine.PersistentDataPath = ".../save";          // Application.persistentDataPath; PlayerPrefs.json is kept there
//   Engine.RegisterScene("Top", () => { ... });      // a scene: an action that builds its root GameObjects;
//                                                    // the first registered scene has build index 0, and so on
//   Engine.Prefab("Panel");                          // a prefab asset built by the host: in no scene, no Awake until
//                                                    // Instantiate copies it
//   Engine.RunInitializeOnLoadMethods();             // calls every [RuntimeInitializeOnLoadMethod] in loaded assemblies
//   SceneManager.LoadScene("Top");                   // (or Engine.LoadSceneNow("Top") to load at once)
//   Engine.Frame(1f / 30f);                          // one frame: Start, FixedUpdate, Update, coroutines, LateUpdate,
//                                                    // OnGUI, end of frame (destroys, WaitForEndOfFrame, scene loads)
//   Engine.GuiPress("OK"); Engine.GuiType(0, "12");  // a press / typed text for the next OnGUI pass; Engine.GuiShown
//   Engine.RunUntil(() => done, 30f);                // frames of 1/30 s until done() or 30 s of wall clock pass
//   Engine.Pause(true); Engine.Quit();               // OnApplicationPause(bool) / OnApplicationQuit to every behaviour
//   Engine.QuitRequested                             // true once the game called Application.Quit (the host stops)
//   Engine.OpenedUrls                                // the URLs the game handed to Application.OpenURL
//   Engine.Hosts["name"] = "127.0.0.1:18080";      // a host name the game fetches from, resolved to this machine's server
//   Engine.Reset();                                  // destroys every object and coroutine, clears time (between tests)
// The host may also set Application.platform (default LinuxPlayer), Application.version, Screen.width/height
// (default 640x1136) and Input.location's fields; everything else is read-only as in Unity.
// Time.deltaTime is the host's frame time times Time.timeScale; Time.realtimeSinceStartup is the wall clock.
// Debug.Log* write to the console (Log to stdout, warnings and errors to stderr).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		static string dataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "Assets");
		static string persistentDataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "PersistentData");

		/// <summary>Application.dataPath: the folder whose Resources/ subfolders Resources.Load searches.</summary>
		public static string DataPath { get { return dataPath; } set { dataPath = value; Resources.ClearCache(); } }
		/// <summary>Application.persistentDataPath: PlayerPrefs are kept in PlayerPrefs.json there.</summary>
		public static string PersistentDataPath { get { return persistentDataPath; } set { persistentDataPath = value; PlayerPrefs.Reload(); } }

		/// <summary>A new prefab asset: in no scene, its components wake only in the copies Instantiate makes.</summary>
		public static GameObject Prefab(string name) { return new GameObject(name, true); }

		/// <summary>True once the game has called Application.Quit: the host stops its frame loop.</summary>
		public static bool QuitRequested { get; set; }
		/// <summary>The URLs the game handed to Application.OpenURL, in order (nothing is opened here).</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>Host names resolved to another HOST:PORT, as a device's hosts file resolves them (WWW, UnityWebRequest).</summary>
		public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		static int mainThread;
		internal static bool OnMainThread { get { return mainThread == 0 || mainThread == Environment.CurrentManagedThreadId; } }

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>Registers a scene by name: build makes its root GameObjects. Build index = registration order.</summary>
		public static void RegisterScene(string name, Action build) { SceneManager.Register(name, build); }
		/// <summary>Loads a registered scene at once (SceneManager.LoadScene waits for the end of the frame).</summary>
		public static void LoadSceneNow(string name) { SceneManager.LoadNow(name); }

		/// <summary>Calls every static method marked [RuntimeInitializeOnLoadMethod] in the loaded script assemblies (those built on UnityEngine).</summary>
		public static void RunInitializeOnLoadMethods()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")))
				foreach (Type t in SafeTypes(a))
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0) Invoke(m, null, null);
		}

		/// <summary>Runs one frame of deltaTime seconds (before Time.timeScale).</summary>
		public static void Frame(float deltaTime)
		{
			mainThread = Environment.CurrentManagedThreadId;
			Time.Advance(deltaTime);
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started || !mb.awoken || mb.destroyed || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (Message(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
			}
			Each("FixedUpdate");
			Each("Update");
			Coroutines.ResumeFrame();
			Each("LateUpdate");
			Pass.Begin();
			Each("OnGUI");
			Pass.End();
			// The frame's destroys come before its end-of-frame coroutines, then those these queued.
			RunDestroys();
			Coroutines.ResumeEndOfFrame();
			RunDestroys();
			SceneManager.LoadPending();
		}

		static void RunDestroys()
		{
			foreach (var timed in timedDestroys.ToArray())
				if (timed.Key <= Time.time) { timedDestroys.Remove(timed); QueueDestroy(timed.Value); }
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch) if (!Object.IsNull(o)) o.DestroyNow();
			}
		}

		/// <summary>The next OnGUI pass's first button, toggle or grid cell with this text answers as pressed.</summary>
		public static void GuiPress(string text) { Pass.pressed.Add(text); }
		/// <summary>The next OnGUI pass's text field number n (from 0, in the order they are drawn) gives back text.</summary>
		public static void GuiType(int n, string text) { Pass.typed[n] = text; }
		/// <summary>What the last OnGUI pass showed, in order: "label TEXT" (labels, boxes), "button TEXT", "field N = TEXT".</summary>
		public static IReadOnlyList<string> GuiShown { get { return Pass.last; } }

		/// <summary>Runs frames of deltaTime until condition() is true or maxSeconds of wall clock pass; true if it became true.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 1f / 30f)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > maxSeconds) return false;
				Frame(deltaTime);
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour.</summary>
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }
		/// <summary>Sends OnApplicationQuit to every active behaviour and saves PlayerPrefs.</summary>
		public static void Quit() { Broadcast("OnApplicationQuit", null); PlayerPrefs.Save(); }

		/// <summary>Destroys every object and coroutine and clears time and registered state (between tests).</summary>
		public static void Reset()
		{
			// Again for what the teardown itself makes (a singleton asked for in an OnDisable), so none outlives the reset.
			for (int pass = 0; pass < 3 && GameObject.live.Any(go => !go.destroyed && go.transform.parent == null); pass++)
				foreach (GameObject go in GameObject.live.ToArray()) if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
			GameObject.live.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			timedDestroys.Clear();
			Coroutines.Clear();
			ScriptableObject.live.Clear();
			SceneManager.Clear();
			Resources.ClearCache();
			Time.Reset();
			QuitRequested = false;
			OpenedUrls.Clear();
			Pass.pressed.Clear();
			Pass.typed.Clear();
			Pass.last = new List<string>();
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.isActiveAndEnabled) Message(mb, message, arg);
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Message(mb, message);
		}

		internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
		internal static void DestroyAt(Object o, float time) { timedDestroys.Add(new KeyValuePair<float, Object>(time, o)); }

		// --- lifecycle ---
		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			behaviours.Add(mb);
			if (c.gameObjectValue.activeInHierarchy) Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Message(mb, "Awake");
			}
			if (mb.enabledValue && !mb.enabledCalled && !mb.destroyed && mb.gameObjectValue.activeInHierarchy)
			{
				mb.enabledCalled = true;
				Message(mb, "OnEnable");
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.enabledCalled) return;
			mb.enabledCalled = false;
			Message(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
		{
			if (enabled) Activate(mb); else Deactivate(mb);
		}

		internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (active) Activate(mb);
				else { Deactivate(mb); Coroutines.StopAll(mb); }
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObjectValue.activeSelfValue) HierarchyActiveChanged(child.gameObjectValue, active);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) DestroyGameObject(child.gameObjectValue);
			bool active = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray()) if (!c.destroyed && !(c is Transform)) DestroyComponent(c, active);
			go.transform.parentValue?.children.Remove(go.transform);
			go.transform.parentValue = null;
			go.transform.destroyed = true;
			go.destroyed = true;
			GameObject.live.Remove(go);
		}

		internal static void DestroyComponent(Component c) { DestroyComponent(c, true); }
		static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour mb)
			{
				if (active) Deactivate(mb);
				Coroutines.StopAll(mb);
				if (mb.awoken) Message(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.gameObjectValue.components.Remove(c);
			c.destroyed = true;
		}

		// --- messages by name ---
		internal static MethodInfo[] FindMethods(Type type, string name)
		{
			lock (methodCache)
			{
				if (methodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
							&& !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
				}
				found = list.ToArray();
				methodCache[(type, name)] = found;
				return found;
			}
		}

		internal static MethodInfo FindMethod(Type type, string name) { return FindMethods(type, name).FirstOrDefault(); }

		/// <summary>Calls the message method name on target (no argument, or arg when it takes one); null if it has none.</summary>
		internal static object Message(Object target, string name, object arg = null)
		{
			MethodInfo[] methods = FindMethods(target.GetType(), name);
			if (methods.Length == 0) return null;
			MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == (arg == null ? 0 : 1)) ?? methods[0];
			return Invoke(m, target, Args(m, arg));
		}

		static object[] Args(MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) return null;
			Type pt = ps[0].ParameterType;
			return new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
		}

		internal static object Invoke(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		/// <summary>SendMessage to every MonoBehaviour on go; true if any received it.</summary>
		internal static bool Send(GameObject go, string name, object value)
		{
			if (go.destroyed || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo[] methods = FindMethods(c.GetType(), name);
				if (methods.Length == 0) continue;
				// Sent without a value, the method without a parameter is called first, as the engine picks it among overloads.
				MethodInfo none = methods.FirstOrDefault(x => x.GetParameters().Length == 0);
				MethodInfo m = (value == null ? none : null) ?? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value))) ?? none;
				if (m == null) continue;
				received = true;
				// A handler that returns IEnumerator runs as a coroutine of its behaviour, as the engine starts it.
				if (Invoke(m, c, Args(m, value)) is IEnumerator routine) mb.StartCoroutine(routine);
			}
			return received;
		}

		// --- types by full name, over the loaded assemblies ---
		internal static Type FindType(string fullName)
		{
			lock (typeCache)
			{
				if (typeCache.TryGetValue(fullName, out Type t)) return t;
				t = Type.GetType(fullName);
				if (t == null)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					{
						t = a.GetType(fullName);
						if (t != null) break;
					}
				// A type of an assembly not loaded yet (the plug-ins' NGUI before any of it ran).
				if (t == null)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						foreach (AssemblyName r in a.GetReferencedAssemblies())
							if (t == null) try { t = Assembly.Load(r).GetType(fullName); } catch (Exception) { }
				if (t != null) typeCache[fullName] = t;
				return t;
			}
		}

		static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}
	}
}
