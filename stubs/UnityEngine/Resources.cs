// Stands in for the Unity engine's Resources, TextAsset, AssetBundle and Caching. Resources.Load reads every folder
// named "Resources" below Application.dataPath (Engine.DataPath), in the project's content formats:
//   Name.prefab.json  a GameObject tree: {"name", "active", "layer", "tag", "localPosition":[x,y,z],
//                     "localScale":[x,y,z], "localEulerAngles":[x,y,z], "components":[{"$type":"Full.Type.Name",
//                     field: value ...}], "children":[ same shape ]}. A field naming a GameObject or Component inside
//                     the prefab is {"$ref":"Child/Grandchild"} ("" is the root; "Path:Full.Type.Name" picks a
//                     component there; a component's "$id":"x" lets {"$ref":"x"} name it); {"$resource":"A/B"}
//                     names another Resources asset. A child {"$prefab":"A/B", "name", "active"} is a copy of that prefab.
//   Name.asset.json   a ScriptableObject, or an engine asset made blank (Mesh, Material, RuntimeAnimatorController):
//                     {"$type":"Full.Type.Name", field: value ...}, same value rules.
//   any other file    a TextAsset (text and bytes).
// Serialized fields are public fields and [SerializeField] non-public ones (the stand-ins' components, in
// assemblies UnityEngine and Plugins, also take their public properties). Values: numbers, strings, bools, enums by
// name or number, Vector2/3/4 and Quaternion as arrays, Color as [r,g,b,a] (Color32 as 0-255), Rect as [x,y,w,h],
// arrays and List<T> as arrays, [Serializable] classes as objects; a script's serialized string, array or list left
// out is empty, as the engine's serializer leaves it. Loaded assets are kept: a second Load returns the
// same object. A path with no file gives null. Prefabs are assets: no Awake until Instantiate copies them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset { get { return loaded; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] known = { ".prefab.json", ".asset.json" };

		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (string file in Candidates(path))
			{
				Object asset = Fit(LoadFile(file), systemTypeInstance);
				if (asset != null) return asset;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		/// <summary>
		/// The asset is loaded before the request returns, where Unity finishes the load on a later
		/// frame.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { loaded = Load(path, type) }; }

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var result = new List<Object>();
			foreach (string root in Roots())
			{
				string dir = FindDirectory(root, path);
				var files = new List<string>();
				if (dir != null) files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				files.AddRange(Candidates(path).Where(f => f.StartsWith(root)));
				foreach (string file in files.Distinct().OrderBy(f => f, StringComparer.Ordinal))
				{
					if (file.EndsWith(".meta")) continue;
					Object asset = Fit(LoadFile(file), systemTypeInstance);
					if (asset != null) result.Add(asset);
				}
			}
			return result.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var all = new List<Object>(Object.FindObjectsOfType(type));
			foreach (GameObject go in GameObject.live) if (!go.activeInHierarchy) AddMatches(go, type, all);
			foreach (Object asset in cache.Values)
				if (asset is GameObject prefab) foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true)) AddMatches(t.gameObject, type, all);
				else if (type.IsInstanceOfType(asset)) all.Add(asset);
			return all.Distinct().ToArray();
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
		static void AddMatches(GameObject go, Type type, List<Object> into)
		{
			if (type.IsInstanceOfType(go)) into.Add(go);
			into.AddRange(go.GetComponents(type));
		}

		/// <summary>
		/// Nothing is unloaded: the cache keeps every loaded asset, where Unity frees assets that
		/// are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object assetToUnload) { }

		// --- files ---
		static IEnumerable<string> Roots()
		{
			string dataPath = Engine.DataPath;
			if (!Directory.Exists(dataPath)) return Enumerable.Empty<string>();
			return Directory.GetDirectories(dataPath, "Resources", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal);
		}

		// Asset paths ignore case, as in Unity.
		static string FindDirectory(string root, string relative)
		{
			string dir = root;
			foreach (string part in relative.Split('/'))
			{
				if (part.Length == 0) continue;
				// When two folders differ only in case, the first in ordinal order wins, so
				// "Icons" is taken before "icons".
				dir = Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal)
					.FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
				if (dir == null) return null;
			}
			return dir;
		}

		static IEnumerable<string> Candidates(string path)
		{
			int slash = path.LastIndexOf('/');
			string name = path.Substring(slash + 1);
			foreach (string root in Roots())
			{
				string dir = FindDirectory(root, slash < 0 ? "" : path.Substring(0, slash));
				if (dir == null) continue;
				foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
				{
					string fileName = Path.GetFileName(file);
					if (fileName.EndsWith(".meta")) continue;
					string stem = known.Where(k => fileName.EndsWith(k)).Select(k => fileName.Substring(0, fileName.Length - k.Length)).FirstOrDefault()
						?? Path.GetFileNameWithoutExtension(fileName);
					// The extension is ignored, so "Hero" matches Hero.prefab.json,
					// Hero.asset.json and Hero.png alike; Load returns the first of these, in
					// ordinal file order, whose asset fits the asked type.
					if (string.Equals(stem, name, StringComparison.OrdinalIgnoreCase)) yield return file;
				}
			}
		}

		static Object Fit(Object asset, Type type)
		{
			if (asset == null || type == null || type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		static Object LoadFile(string file)
		{
			// Assets are cached by full file path. A file that failed to read is not cached, so
			// each later Load reads it again and logs again.
			if (cache.TryGetValue(file, out Object loaded) && loaded != null) return loaded;
			string fileName = Path.GetFileName(file);
			Object asset;
			try
			{
				if (fileName.EndsWith(".prefab.json")) asset = ContentReader.ReadPrefab(File.ReadAllText(file), fileName.Substring(0, fileName.Length - ".prefab.json".Length));
				else if (fileName.EndsWith(".asset.json")) asset = ContentReader.ReadAsset(File.ReadAllText(file), fileName.Substring(0, fileName.Length - ".asset.json".Length));
				else asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(fileName) };
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
			{
				Debug.LogError("Resources: cannot read " + file + ": " + e.Message);
				return null;
			}
			cache[file] = asset;
			return asset;
		}
	}

	// Builds prefabs and ScriptableObjects from the JSON formats above.
	internal static class ContentReader
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		[ThreadStatic] static Dictionary<string, Component> ids;

		internal static GameObject ReadPrefab(string json, string name)
		{
			using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			var pending = new List<(Component component, JsonElement data)>();
			GameObject root = BuildObject(doc.RootElement, null, pending);
			if (!doc.RootElement.TryGetProperty("name", out _)) root.name = name;
			// A $resource field can load another prefab while this one is being filled; saving and
			// restoring ids keeps each prefab's $id names apart.
			Dictionary<string, Component> outer = ids;
			ids = new Dictionary<string, Component>();
			try
			{
				foreach (var (component, data) in pending)
					if (data.TryGetProperty("$id", out JsonElement id)) ids[id.GetString()] = component;
				// Fields are filled only after every object and component exists and every $id is
				// known, so a reference may name a child or component that appears later in the
				// file.
				foreach (var (component, data) in pending) { Fill(component, data, root); Empty(component); }
			}
			finally { ids = outer; }
			return root;
		}

		static GameObject BuildObject(JsonElement e, Transform parent, List<(Component, JsonElement)> pending)
		{
			if (e.TryGetProperty("$prefab", out JsonElement nested))
			{
				var source = Resources.Load(nested.GetString(), typeof(GameObject)) as GameObject ?? throw new InvalidOperationException("no prefab " + nested.GetString());
				GameObject copy = Cloner.CopyAsset(source, new Dictionary<Object, Object>());
				if (e.TryGetProperty("name", out JsonElement copyName)) copy.name = copyName.GetString();
				if (e.TryGetProperty("active", out JsonElement copyActive)) copy.activeSelfValue = copyActive.GetBoolean();
				// Only name and active can be changed on the copy; components and children given
				// beside $prefab are not read.
				if (parent != null) { copy.transform.parentValue = parent; parent.children.Add(copy.transform); }
				return copy;
			}
			string typeName = e.TryGetProperty("components", out JsonElement cs) && cs.ValueKind == JsonValueKind.Array
				? cs.EnumerateArray().Select(c => c.TryGetProperty("$type", out JsonElement t) ? t.GetString() : null).FirstOrDefault(t => t == "UnityEngine.RectTransform")
				: null;
			// When the component list holds a RectTransform, the object is created with one as its
			// transform, and that transform is then filled rather than a second one being added.
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", true, typeName != null ? typeof(RectTransform) : null);
			if (e.TryGetProperty("active", out JsonElement a)) go.activeSelfValue = a.GetBoolean();
			if (e.TryGetProperty("layer", out JsonElement l)) go.layer = l.GetInt32();
			if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
			Transform t = go.transform;
			if (parent != null) { t.parentValue = parent; parent.children.Add(t); }
			if (e.TryGetProperty("localPosition", out JsonElement p)) t.localPosition = (Vector3)Value(p, typeof(Vector3), null);
			if (e.TryGetProperty("localScale", out JsonElement s)) t.localScale = (Vector3)Value(s, typeof(Vector3), null);
			if (e.TryGetProperty("localEulerAngles", out JsonElement r)) t.localEulerAngles = (Vector3)Value(r, typeof(Vector3), null);
			if (cs.ValueKind == JsonValueKind.Array)
				foreach (JsonElement c in cs.EnumerateArray())
				{
					string name = c.GetProperty("$type").GetString();
					Type type = Engine.FindType(name) ?? throw new InvalidOperationException("no type " + name);
					Component component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
					pending.Add((component, c));
				}
			if (e.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray()) BuildObject(child, t, pending);
			return go;
		}

		internal static Object ReadAsset(string json, string name)
		{
			using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			string typeName = doc.RootElement.GetProperty("$type").GetString();
			Type type = Engine.FindType(typeName) ?? throw new InvalidOperationException("no type " + typeName);
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			Fill(asset, doc.RootElement, null);
			if (!(asset is ScriptableObject)) return asset;
			Engine.Message(asset, "Awake");
			Engine.Message(asset, "OnEnable");
			return asset;
		}

		static void Fill(object target, JsonElement data, GameObject root)
		{
			foreach (JsonProperty p in data.EnumerateObject())
			{
				if (p.Name.StartsWith("$")) continue;
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f != null) { f.SetValue(target, Value(p.Value, f.FieldType, root)); continue; }
				PropertyInfo prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
				Assembly owner = target.GetType().Assembly;
				// Every behaviour's enabled is serialized, a script's too.
				if (prop != null && prop.CanWrite && (owner == typeof(Object).Assembly || owner.GetName().Name == "Plugins" || prop.DeclaringType == typeof(Behaviour))) prop.SetValue(target, Value(p.Value, prop.PropertyType, root));
				else throw new InvalidOperationException("no serialized field " + p.Name + " in " + target.GetType().FullName);
			}
		}

		// As the engine's serializer does, a script's serialized string, array or list that the file leaves out is empty, not null.
		static void Empty(Component component)
		{
			for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					// Fields that already hold a value, whether set from the file or by an
					// initializer, are left unchanged.
					if (f.IsInitOnly || !Cloner.IsSerialized(f) || f.GetValue(component) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(component, "");
					else if (ft.IsArray) f.SetValue(component, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(component, Activator.CreateInstance(ft));
				}
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Fields);
				if (f != null && !f.IsStatic && (Cloner.IsSerialized(f) || t.Assembly == typeof(Object).Assembly)) return f;
			}
			return null;
		}

		static object Value(JsonElement e, Type type, GameObject root)
		{
			if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (e.TryGetProperty("$resource", out JsonElement res)) return Resources.Load(res.GetString(), type);
				string path = e.GetProperty("$ref").GetString();
				// In an asset file there is no prefab root, so $ref is read as a Resources path.
				if (root == null) return Resources.Load(path, type);
				return Reference(root, path, type);
			}
			if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (type == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetInt32() != 0 : e.GetBoolean();
			if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
			if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? (object)e.GetString() : e.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
			if (type == typeof(Vector2)) { float[] v = Floats(e, 2); return new Vector2(v[0], v[1]); }
			if (type == typeof(Vector3)) { float[] v = Floats(e, 3); return new Vector3(v[0], v[1], v[2]); }
			if (type == typeof(Vector4)) { float[] v = Floats(e, 4); return new Vector4(v[0], v[1], v[2], v[3]); }
			if (type == typeof(Quaternion)) { float[] v = Floats(e, 4); return new Quaternion(v[0], v[1], v[2], v[3]); }
			if (type == typeof(Rect)) { float[] v = Floats(e, 4); return new Rect(v[0], v[1], v[2], v[3]); }
			if (type == typeof(Color)) { float[] v = Floats(e, 4, 1f); return new Color(v[0], v[1], v[2], v[3]); }
			// Missing channels are filled, so [255,0,0] reads as Color32 (255,0,0,255) and [1,0,0]
			// as Color (1,0,0,1); numbers past the fourth are dropped.
			if (type == typeof(Color32)) { float[] v = Floats(e, 4, 255f); return new Color32((byte)v[0], (byte)v[1], (byte)v[2], (byte)v[3]); }
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				JsonElement[] items = e.EnumerateArray().ToArray();
				Array array = Array.CreateInstance(element, items.Length);
				for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i], element, root), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Value(item, type.GetGenericArguments()[0], root));
				return list;
			}
			object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
			Fill(obj, e, root);
			return obj;
		}

		static float[] Floats(JsonElement e, int count, float fill = 0f)
		{
			float[] v = Enumerable.Repeat(fill, count).ToArray();
			int i = 0;
			foreach (JsonElement x in e.EnumerateArray()) if (i < count) v[i++] = x.GetSingle();
			return v;
		}

		static object Reference(GameObject root, string path, Type type)
		{
			// An $id name is tried before any child path; a GameObject field that names an $id
			// gets that component's object.
			if (ids != null && ids.TryGetValue(path, out Component byId))
				return type == typeof(GameObject) ? (object)byId.gameObject : byId;
			string typeName = null;
			int colon = path.IndexOf(':');
			if (colon >= 0) { typeName = path.Substring(colon + 1); path = path.Substring(0, colon); }
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null) throw new InvalidOperationException("no object " + path + " in prefab " + root.name);
			if (typeName != null) return t.gameObject.GetComponent(Engine.FindType(typeName) ?? throw new InvalidOperationException("no type " + typeName));
			if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
			return t.gameObject.GetComponent(type);
		}
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public string[] GetAllAssetNames() { return assets.Keys.ToArray(); }
		/// <summary>
		/// Nothing adds to the asset table, so LoadAsset gives null and GetAllAssetNames gives an
		/// empty list, unlike a bundle loaded in Unity.
		/// </summary>
		public Object LoadAsset(string name) { assets.TryGetValue(name, out Object o); return o; }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name) as T; }
		public Object LoadAsset(string name, Type type) { Object o = LoadAsset(name); return type.IsInstanceOfType(o) ? o : null; }
		public Object[] LoadAllAssets() { return assets.Values.ToArray(); }
		public bool Contains(string name) { return assets.ContainsKey(name); }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	// Bundles are switched off here: the cache is always ready and holds nothing.
	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool enabled { get; set; } = true;
		public static int expirationDelay { get; set; } = 12960000;
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool compressionEnabled { get; set; } = true;
		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }
		public static long spaceOccupied { get { return 0; } }
		public static bool CleanCache() { return true; }
		public static bool IsVersionCached(string url, int version) { return false; }
		public static bool IsVersionCached(string url, Hash128 hash) { return false; }
	}
}
