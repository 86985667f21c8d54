/*
 * Supplies per-monster render transforms for labyrinth display from a ScriptableObject asset. Load
 * fetches the asset and hands it to a callback, and Set stores it in a static cache, which the
 * caller must do before lookups can use it. GetRenderTransform searches the cache by monster id.
 * When the cache or the entry is missing, it falls back to a size-based position with the
 * monster's uniform scale.
 */
namespace App.View.Quest
{
    using App.Model.Master;
    using App.Util;
    using Sy.Util;
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    [Serializable]
    public struct RenderTransform
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
        /// <summary>
        /// Every transform built here gets the fixed rotation (0, -173, 0).
        /// </summary>
        public RenderTransform(Vector3 pos, Vector3 sca)
        {
            this.position = pos;
            this.rotation = new Vector3(0f, -173f, 0f);
            this.scale = sca;
        }
    }

    public class LabyrinthMonsterTransformObject : ScriptableObject
    {
        private const string OBJECT_PATH = "Labyrinth";
        private const string OBJECT_NAME = "monsterlist";
        [SerializeField]
        public MonsterModelTransform[] list;
        private static LabyrinthMonsterTransformObject cache;

        private static Vector3 GetMonsterPosition(int size)
        {
            // Two fixed placements split at size 1; for example, size 2 takes the second vector.
            return ((size <= 1) ? new Vector3(0f, -7.5f, 27f) : new Vector3(0f, -13f, 42f));
        }

        public static RenderTransform GetRenderTransform(Monster monster)
        {
            if (cache == null || cache.list == null)
            {
                return new RenderTransform(GetMonsterPosition(monster.size), Vector3.one * monster.scale);
            }
            // A result whose monsterId is 0 counts as no entry and is replaced by the size-based
            // default.
            MonsterModelTransform transform = Enumerable.FirstOrDefault<MonsterModelTransform>(cache.list, a => a.monsterId == monster.id);
            if (transform.monsterId == 0)
            {
                transform.transform = new RenderTransform(GetMonsterPosition(monster.size), Vector3.one * monster.scale);
            }
            return transform.transform;
        }

        public static IEnumerator Load(Action<LabyrinthMonsterTransformObject> callback)
        {
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(OBJECT_PATH, false, new Action<SyResources.Handle>(handle =>
            {
                // The named asset is cast with as, so the callback receives null if the object is
                // not this type.
                callback(handle.GetObject(OBJECT_NAME, true) as LabyrinthMonsterTransformObject);
            })), null);
        }

        public static void Set(LabyrinthMonsterTransformObject obj)
        {
            cache = obj;
        }
    }
}
