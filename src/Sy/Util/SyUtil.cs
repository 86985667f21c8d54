/*
 * Small Unity helpers: put text on the system clipboard, fetch a component or add it when absent,
 * and find a named object or create it.
 */
using UnityEngine;

namespace Sy.Util
{
    public static class SyUtil
    {
        public static void TextToClipBoard(string text)
        {
            GUIUtility.systemCopyBuffer = text;
        }

        public static T GetOrAddConponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            // Unity's overloaded != treats a destroyed component as null, so one is then added
            // anew.
            return component != null ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The root object of that name, made when missing; dontDestroy keeps a new one across scene
        /// loads.
        /// </summary>
        public static GameObject GetOrCreateGameObject(string name, bool dontDestroy)
        {
            // GameObject.Find sees only active objects, so an inactive object of that name leads
            // to a second one being made.
            GameObject gameObject = GameObject.Find(name);
            if (gameObject == null)
            {
                gameObject = new GameObject(name);
                if (dontDestroy)
                {
                    Object.DontDestroyOnLoad(gameObject);
                }
            }
            return gameObject;
        }
    }
}
