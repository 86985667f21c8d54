/*
 * Loads an ActorCommonObject asset by name from a path through SyResources and passes its motion
 * settings to a callback, with null entries dropped; if the object is missing, the callback gets
 * null.
 */
using System.Collections;
using UnityEngine;
using Sy.Util;
using App.Util;
using App.View.Actor;

namespace App.View.Common
{
    [System.Serializable]
    public class MotionSetting
    {
        public ActorCommon.MotionType motionType;       // モーションの種類
        public float[] delaylist;                       // モーション単位のディレイ
        public string cameraClipName = null;            // モーションと同期するカメラクリップ名
    }

    public class ActorCommonObject : ScriptableObject
    {
        public const string MonsterMotionObjectPath = "Monster/Motion";

        [SerializeField] private MotionSetting[] settings;

        /// <summary>
        /// オブジェクトのロード.
        /// </summary>
        /// <param name="path">ロードするパス.</param>
        /// <param name="callback">ロード後に呼ばれるコールバック.</param>
        public static IEnumerator Load(string path, string name, System.Action<MotionSetting[]> callback)
        {
            // Yielding on the wrapped load keeps this coroutine running until the load coroutine
            // ends; the callback is invoked from within the load handler.
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false, handle =>
            {
                ActorCommonObject obj = handle.GetObject<ActorCommonObject>(name, true);
                if (obj == null)
                {
                    callback(null);
                    return;
                }
                // nullを取り除く.
                obj.settings = System.Array.FindAll(obj.settings, a => a != null);
                callback(obj.settings);
            }));
        }
    }
}
