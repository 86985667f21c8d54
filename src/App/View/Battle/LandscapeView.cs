/*
 * Rebuilds a battle background under this view from the "landscape" model and controls a shader
 * intensity on it. UpdateView looks up the model, and UpdateWidget destroys every current
 * descendant and then asks for the resource to load. When the load callback fires, TryInstantiate
 * clones the prefab, places it under this transform and keeps it in instanceMap. SetIntensity
 * writes "_Intensity" to every child renderer, and FadeIntensity runs Fade as a coroutine that
 * moves linearly from the last value set.
 */
#region Namespace

using App.Model;
using App.Model.Master;
using App.Util;
using Sy.Util;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#endregion
namespace App.View.Battle
{
    public class LandscapeView : ViewBase
    {
        #region Properties

        /// <summary>
        /// Assigned only at the end of a successful TryInstantiate, so it holds the most recently
        /// created background.
        /// </summary>
        public GameObject instanceMap { get; protected set; }

        #endregion

        /// <summary>
        /// Last value passed to SetIntensity; Fade starts its interpolation from here, and it is 0
        /// before any call.
        /// </summary>
        float intensity;

        #region Unity methods

        void ReloadShadersInEditor(GameObject obj)
        {
        }

        public override void UpdateView()
        {
            ModelBase landscape = this.GetByPath("landscape") as ModelBase;
            this.UpdateWidget(landscape);
        }

        public virtual void UpdateWidget(ModelBase model)
        {
            // Becomes true only in the load callback; it stays false when the model is not a
            // Landscape or terrain_id is empty, because those paths never start a load.
            this.ready = false;
            // GetComponentsInChildren also returns this object's own Transform, which is why it is
            // skipped below.
            var transList = GetComponentsInChildren<Transform>();

            // 子供のリセット
            // NOTE: クエスト起動中に、背景マスタを更新すると、Null.refが出るのを防ぐために、一旦消す。
            foreach (var t in transList)
            {
                if (t == transform)
                    continue;

                // Destroy is deferred to the end of the frame, so the old objects still exist for
                // the rest of this call.
                Destroy (t.gameObject);
            }

            // インスタンス化
            Landscape landscape = model as Landscape;
            if (landscape != null)
            {
                var id = landscape.terrain_id;

                // Returning here leaves the view empty, since the old children are already queued
                // for destruction.
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }

                var fullpath = landscape.GetResourcePath();
                var filename = landscape.GetResourceFileName();
                SySingleton<SyResourcesSlot>.Instance.Landscape.Request(fullpath, false, null);
                SyResources.LoadRequest(fullpath, false, handle =>
                {
                    // Set before instantiating, so ready is true even when TryInstantiate finds no
                    // prefab of that name.
                    this.ready = true;
                    this.TryInstantiate(handle, filename);
                });
            }
        }

        void TryInstantiate(SyResources.Handle h, string aname)
        {
            GameObject prefab = h.GetObject<GameObject>(aname, true);
            // A missing asset leaves instanceMap and the children unchanged.
            if (prefab == null)
            {
                return;
            }

            //生成
            GameObject obj = Instantiate(prefab) as GameObject;
            // The whole clone takes this view's layer first, and the "2D" subtree is then moved to
            // UI2D; reversing the order would let the recursive call overwrite the UI layer.
            UnityUtil.ChangeLayersRecursively(obj.transform, this.gameObject.layer);

            // UIについてのみレイヤー変更
            var child2D = obj.transform.FindChild("2D");
            if (child2D != null)
            {
                UnityUtil.ChangeLayersRecursively(child2D, LayerMask.NameToLayer("UI2D"));
            }

            // Parenting first makes the position, rotation and scale below local to this view.
            obj.transform.parent = this.transform;
            obj.transform.localPosition = Vector3.zero;

            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.localScale = Vector3.one;

            obj.SetActive(true);

            ReloadShadersInEditor(obj);

            // 影がでっぱらないようにするためのオブジェクトを消す
            var o = obj.transform.Find("rimlight_target");
            if (o != null)
            {
                o.gameObject.SetActive(false);
            }

            instanceMap = obj;
        }

        public void SetIntensity(float val)
        {
            // Reading Renderer.material gives each renderer its own material instance, so the
            // value is set per renderer and not on a shared asset.
            var list = GetComponentsInChildren<Renderer>();

            foreach (var r in list)
            {
                r.material.SetFloat("_Intensity", val);
            }
            // Stored so that a later Fade starts from this value.
            intensity = val;
        }

        public void FadeIntensity(float intensity, float time)
        {
            CoroutineWrapper.BeginCoroutine(Fade(intensity, time), this);
        }

        /// <summary>
        /// Linear interpolation over real time; e.g. from 0 to 1 over 0.5 s, a step at timer 0.25
        /// sets 0.5. The do-while always applies at least one step.
        /// </summary>
        IEnumerator Fade(float newIntensity, float timeLength)
        {
            var startIntensity = intensity;
            var timer = 0f;
            do
            {
                var normalizeTime = timer / timeLength;
                var currentIntensity = startIntensity + (newIntensity - startIntensity) * normalizeTime;
                this.SetIntensity(currentIntensity);

                // Waits one frame before adding that frame's deltaTime.
                yield return 0;
                timer += Time.deltaTime;
            }
            while (timer < timeLength);

            // The last loop step stops short of the end, so the target is set exactly here.
            SetIntensity(newIntensity);
        }


        #endregion
    }
}
