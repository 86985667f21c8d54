/*
 * Base for scene roots. On Awake it registers with the scene manager and prepares panels, either
 * from prefabs set in the inspector or from named assets loaded asynchronously from the Panel
 * bundle. IsInitialize lets callers poll until panels are ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sy.Util;

using App.Util;

namespace App.Controller
{
    public class SceneController : ControllerBase
    {
        public List<GameObject> panelPrefabs;
        /// <summary>アセットバンドルから読み込むパネル</summary>
        public List<string> assetBundlePanels;
        public App.Util.SceneManager.Panel firstViewPanel;

        private bool initialize = false;
        private SyResources.Handle handle;

        public SceneController()
            : base()
        {
        }

        public virtual void Awake()
        {
            Global.SceneManager.RegistScene(this);
            // Set once the prefab loop has run over at least one entry, null or not.
            var other = false;
            foreach (var prefab in this.panelPrefabs)
            {
                if (prefab != null)
                {
                    Global.SceneManager.PreparePanel(this, prefab, this.transform);
                }
                other = true;
            }

            foreach (var name in assetBundlePanels)
            {
                if (name != null)
                {
                    // The callback prepares the panel and marks the scene initialized. The handle
                    // field keeps only the latest request, which OnUnload disposes.
                    this.handle = SyResources.LoadRequest("Panel", false, (a) =>
                        {
                            var panel = a.GetObject<GameObject>(name, true);
                            Global.SceneManager.PreparePanel(this, panel, this.transform);
                            this.initialize = true;
                        });
                }
            }

            if (other)
            {
                this.initialize = true;
            }
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return 0;
            // The first panel is shown only when prefab panels exist.
            if (this.panelPrefabs.Count > 0) { Global.SceneManager.LoadPanel(this.firstViewPanel); }
        }

        public override IEnumerator OnUnload()
        {
            this.handle.Dispose();
            this.handle = null;
            yield break;
        }

        public bool IsInitialize()
        {
            return this.initialize;
        }
    }
}
