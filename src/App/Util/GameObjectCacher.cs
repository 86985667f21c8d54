/*
 * Pools instances per prefab: each prefab key maps to its instances, each with a flag that is true
 * while the instance is handed out. GetObject reuses a free instance (or, with isUnique, any
 * existing one), otherwise instantiates one, then reparents it under the caller's object, resets
 * its transform and optionally copies the layer and activates it. DisableObject deactivates an
 * instance and, if it belongs to the given prefab's pool, parks it under a persistent root and
 * marks it free. Clear destroys every pooled instance and empties the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace App.Util
{
public class GameObjectCacher : SySingleton<GameObjectCacher>
{
    private static GameObject parent;
    public static GameObject Parent
    {
        get
        {
            if (GameObjectCacher.parent == null) {
                GameObjectCacher.parent = new GameObject();
                // The parking root sits far from the scene origin, and DontDestroyOnLoad below
                // keeps parked instances alive across scene loads.
                GameObjectCacher.parent.transform.localPosition = new Vector3(10000f, 10000f, 10000f);
                GameObjectCacher.parent.name = "GameObjectCacher";
                GameObjectCacher.parent.AddComponent<UIRoot>();
                GameObjectCacher.parent.AddComponent<UIPanel>();

                GameObject.DontDestroyOnLoad(GameObjectCacher.parent);
            }
            return GameObjectCacher.parent;
        }
    }

    private Dictionary<GameObject, Dictionary<GameObject, bool>> cacheObjects = new Dictionary<GameObject, Dictionary<GameObject, bool>>();

    public GameObject FindPrefab(string name)
    {
        // Matches the first cached prefab with this name, or returns null; it searches prefabs,
        // not instances.
        return cacheObjects.Keys.FirstOrDefault(a => a.name == name);
    }

    public GameObject GetObject(GameObject parent, GameObject prefab, bool changeLayer = true, bool isUnique = false, bool forceActive = true)
    {
        GameObject instance = null;

        if (this.cacheObjects.ContainsKey(prefab) == false) {
            this.cacheObjects.Add(prefab, new Dictionary<GameObject, bool>());
        }

        if (isUnique) {
            if (this.cacheObjects[prefab].Count >= 1) {
                // The predicate holds for every entry, so a unique prefab always returns its first
                // instance, even while it is still in use elsewhere.
                instance = this.cacheObjects[prefab].First(a => a.Value || !a.Value).Key;
            }
        }
        else {
            if (this.cacheObjects[prefab].ContainsValue(false)) {
                instance = this.cacheObjects[prefab].First(a => !a.Value).Key;
            }
        }
        
        if (instance == null) {
            instance = GameObject.Instantiate(prefab) as GameObject;
            // New instances start inactive and are only switched on below when forceActive is set.
            instance.SetActive(false);
            this.cacheObjects[prefab].Add(instance, true);
        }

        instance.transform.parent = parent.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        if (changeLayer) {
            UnityUtil.ChangeLayersRecursively(instance.transform, parent.layer);
        }

        if (forceActive) {
            instance.SetActive(true);
        }

        // Marks the instance as in use, so non-unique requests skip it until DisableObject frees
        // it.
        this.cacheObjects[prefab][instance] = true;

        return instance;
    }

    public void DisableObject(GameObject obj, GameObject baseObj)
    {
        obj.SetActive(false);
        
        // With a null prefab the object is only deactivated; it is neither reparented nor returned
        // to the pool.
        if (baseObj == null) {
            return;
        }

        if (this.cacheObjects.ContainsKey(baseObj) &&
            this.cacheObjects[baseObj].ContainsKey(obj)) {
            obj.transform.parent = GameObjectCacher.Parent.transform;
            // Only instances created through GetObject for this prefab are freed; any other object
            // just stays inactive under its current parent.
            this.cacheObjects[baseObj][obj] = false;
        }
    }

    public void Clear()
    {
        foreach (var objects in this.cacheObjects.Values) {
            foreach (var obj in objects.Keys) {
                GameObject.Destroy(obj);
            }
        }

        this.cacheObjects.Clear();
    }
}

}
