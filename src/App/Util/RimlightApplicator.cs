/*
 * Loads a rim light parameter asset and applies it to the materials under a GameObject.
 * LoadRimlightParameter stores the loaded asset in the shared rimlightParameter field.
 * ApplyRimlightSettings uses that field whenever no parameter is passed, so the load has to finish
 * before callers rely on the default.
 */
using App.Controller;
using App.Model;
using App.Service;
using App.View.Common;
using BattleServer.Shared.Util;
using Sy;
using Sy.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.Util
{
    public static class RimlightApplicator
    {
        public static RimlightParameterObject rimlightParameter = null;
        private static String DefaultPath = "mypage";
        private static String DefaultResourceName = "default";

        public static IEnumerator LoadRimlightParameter()
        {
            yield return CoroutineWrapper.BeginCoroutine(LoadRimlightParameter(null, null), null);
        }

        public static IEnumerator LoadRimlightParameter(String path, String resourceName)
        {
            // If either part is missing, both fall back to the defaults, so a path given alone is
            // not used.
            if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(resourceName))
            {
                path = DefaultPath;
                resourceName = DefaultResourceName;
            }

            path = BattleServer.Shared.Util.Util.PathCombine(path, resourceName);

            bool isDone = false;
            // The load completes through a callback, and the loop below yields each frame until
            // the callback sets isDone.
            SyResources.LoadRequest(path, false, delegate (SyResources.Handle handle) {
                rimlightParameter = handle.GetObject<RimlightParameterObject>(resourceName, true);
                isDone = true;
            });

            while (!isDone)
            {
                yield return 0;
            }
        }

        public static void ApplyRimlightSettings(GameObject go, RimlightParameterObject parameter = null)
        {
            // Nothing changes when no parameter is given and none has been loaded.
            if (parameter == null && rimlightParameter == null)
            {
                return;
            }

            if (parameter == null)
            {
                parameter = rimlightParameter;
            }

            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);

            if (renderers.Length == 0)
            {
                return;
            }

            foreach (Renderer renderer in renderers)
            {
                // Renderers whose direct parent is named shadow are left untouched.
                if (renderer.transform.parent != null && renderer.transform.parent.name == "shadow")
                {
                    continue;
                }

                // Reading Renderer.material gives the renderer its own material instance, so the
                // change affects only this renderer.
                Material m = renderer.material;
                parameter.ApplyParameterToMaterial(ref m);
            }
        }
    }
}
