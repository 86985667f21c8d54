/*
 * Defines serializable transform data for placing monster models in a render texture, plus a list
 * asset that maps monster IDs to that data. LoadList loads the asset from its bundle and passes an
 * instantiated copy to the callback. SetList stores a list as the static cache that
 * GetRenderTextureTransform searches, so SetList must run before any lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Util;
using Sy.Util;

namespace App.View.Common {
    [Serializable]
    public class RenderTextureVector3 {
        public float x;
        public float y;
        public float z;
    }

    [Serializable]
    public class RenderTextureTransform {
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scale;
    }

    [Serializable]
    public class MonsterModelTransform {
        [SerializeField]
        public int MonsterId;

        [SerializeField]
        public RenderTextureTransform Transform;
    }

    public class GuildEventMonsterModelTransformListObject : ScriptableObject {
        static GuildEventMonsterModelTransformListObject cache = null;

        [SerializeField]
        public MonsterModelTransform[] list;

        private static string ObjectPath = "GuildEvent";
        private static string ObjectName = "monsterlist";
        public static IEnumerator LoadList(System.Action<GuildEventMonsterModelTransformListObject> callback) {
            string path = ObjectPath;

            // The loaded copy is only handed to callback; storing it for lookups is left to the
            // caller through SetList.
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false, handle => {
                GuildEventMonsterModelTransformListObject result = GameObject.Instantiate(handle.GetObject(ObjectName)) as GuildEventMonsterModelTransformListObject;
                callback(result);
            }), null);
        }

        public static void SetList(GuildEventMonsterModelTransformListObject obj) {
            cache = obj;
        }

        public static RenderTextureTransform GetRenderTextureTransform(int monsterId) {
            // FirstOrDefault returns the first entry with the ID, so a later duplicate is never
            // used. A missing ID logs an error and returns null.
            var list = cache.list.FirstOrDefault(a => a.MonsterId == monsterId);
            if(list == null) {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("RenderTextureTransform: monster id {0} not found in {1}/{2}", monsterId, ObjectPath, ObjectName);
                return null;
            }
            return list.Transform;
        }
    }
}
