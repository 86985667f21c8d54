// Stands in for the Unity engine's Object.Instantiate: a deep copy of a GameObject subtree with its components and
// their serialized field values (public and [SerializeField] fields), references inside the copied tree re-pointed
// into the copy, the copy's root named "<name>(Clone)"; Awake/OnEnable run on the copy as on any new object.
// The engine's own component holders copy all their fields; the other stand-ins (assembly Plugins) also copy the
// values of their auto-properties, which hold what their libraries keep in serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly object Skip = new object();
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceRoot == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					Engine.Message(copy, "Awake");
					Engine.Message(copy, "OnEnable");
				}
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			GameObject root = CopyAsset(sourceRoot, map);
			root.name = sourceRoot.name + "(Clone)";

			foreach (GameObject go in map.Values.OfType<GameObject>())
			{
				go.isAsset = false;
				GameObject.live.Add(go);
				foreach (Component c in go.components) if (c is MonoBehaviour mb) Engine.Register(mb);
			}
			if (parent != null) root.transform.SetParent(parent, false);
			if (place)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			if (root.activeInHierarchy) Engine.HierarchyActiveChanged(root, true);
			return map[original];
		}

		// A copy that stays an asset (a prefab nested in another): nothing registered, no Awake.
		internal static GameObject CopyAsset(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject root = CopyTree(source, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			return root;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, true, source.transform.GetType());
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			go.activeSelfValue = source.activeSelfValue;
			map[source] = go;
			Transform st = source.transform, t = go.transform;
			map[st] = t;
			CopyFields(st, t, map);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObjectValue = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.children)
			{
				if (child.destroyed) continue;
				GameObject cc = CopyTree(child.gameObjectValue, map);
				cc.transform.parentValue = t;
				t.children.Add(cc.transform);
			}
			return go;
		}

		// Copies the serialized fields of the types below the engine's base classes; the engine's own component
		// holders copy all their fields, and Behaviour its enabled flag.
		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
				if (t == typeof(Behaviour)) { ((Behaviour)target).enabledValue = ((Behaviour)source).enabledValue; continue; }
				bool engine = t.Assembly == typeof(Object).Assembly;
				bool standIn = t.Assembly.GetName().Name == "Plugins";
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (engine)
					{
						if (t == typeof(Transform) && (f.Name == "parentValue" || f.Name == "children")) continue;
						f.SetValue(target, CopyValue(f.GetValue(source), map, 0, true));
					}
					else if (IsSerialized(f) || (standIn && f.Name.EndsWith(">k__BackingField")))
					{
						object v = CopyValue(f.GetValue(source), map, 0, false);
						if (v != Skip) f.SetValue(target, v);
					}
				}
			}
		}

		static object Element(object v) { return v == Skip ? null : v; }

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool shallowOther)
		{
			switch (value)
			{
				// A null stays null in the copy; in Unity a serialized null array, List or
				// [Serializable] class field comes back from Instantiate as an empty collection or
				// a default instance.
				case null: return null;
				case Object o: return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _: return value;
			}
			Type type = value.GetType();
			// Past depth 7 the value is returned uncopied, so the clone shares that object with
			// the original; Unity's serializer copies nested serializable classes down to 10
			// levels.
			if (type.IsPrimitive || type.IsEnum || depth > 7) return value;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Element(CopyValue(array.GetValue(i), map, depth + 1, shallowOther)), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(Element(CopyValue(item, map, depth + 1, shallowOther)));
				return copy;
			}
			if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return value;
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
			{
				object copy = type.IsValueType ? Activator.CreateInstance(type) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				if (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					copy = Activator.CreateInstance(type, true);
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Fields))
						if (!f.IsInitOnly && !f.IsLiteral && IsSerialized(f))
						{
							object v = CopyValue(f.GetValue(value), map, depth + 1, shallowOther);
							if (v != Skip) f.SetValue(copy, v);
						}
				return copy;
			}
			return shallowOther ? value : Skip;
		}
	}
}
