/*
 * Keeps a 3D renderer's materials sorted relative to an NGUI widget by following the render queue
 * of the widget's draw call. Awake stores the renderer's shared materials as templates. In each
 * Update where the draw call's queue differs from the last one seen, every template is cloned with
 * its queue set to that value plus depth. The clones replace the renderer's materials and the
 * previous clones are destroyed. OnDestroy releases the last set.
 */
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.View.Common
{
    public class RenderQueueManager : MonoBehaviour
    {
        [SerializeField]
        protected int depth = 0;
        [SerializeField]
        protected UIWidget widget;

        private Material[] defaultMaterials;
        private Material[] createdMaterials;
        /// <summary>
        /// Last draw-call queue applied; this starting value makes the first frame with a draw call
        /// rebuild, unless the queue happens to equal it.
        /// </summary>
        private int saveRenderQueue = -1000;

        private void Awake()
        {
            defaultMaterials = GetComponent<Renderer>().sharedMaterials;
        }

        private void OnDestroy()
        {
            DestroyMaterials(createdMaterials);
            createdMaterials = null;
        }

        private static void DestroyMaterials(Material[] mats)
        {
            if (mats == null)
            {
                return;
            }

            for (int i = 0; i < mats.Length; ++i)
            {
                if (mats[i] != null)
                {
                    Destroy(mats[i]);
                }
            }
        }

        private void Update()
        {
            if (widget == null)
            {
                DebugWrap.LogError("RenderQue widget is null :" + gameObject.name);
                return;
            }

            // Without a draw call there is no queue to follow; the check repeats each frame.
            if (widget.drawCall == null)
            {
                return;
            }

            var batch = widget.drawCall.dynamicMaterial;

            if (batch == null)
            {
                DebugWrap.LogError("RenderQue dynamicMaterial is null :" + gameObject.name);
                return;
            }

            if (saveRenderQueue != batch.renderQueue)
            {
                saveRenderQueue = widget.drawCall.dynamicMaterial.renderQueue;

                var materials = new Material[defaultMaterials.Length];

                for (int i = 0; i < defaultMaterials.Length; ++i)
                {
                    // 新しいマテリアルを作成
                    var m = new Material(defaultMaterials[i]);

                    m.hideFlags = HideFlags.DontSave;
                    m.CopyPropertiesFromMaterial(defaultMaterials[i]);

                    // Example: a draw-call queue of 3000 and depth 2 gives 3002 for every clone. A
                    // change of depth alone takes effect only once the draw-call queue changes.
                    m.renderQueue = widget.drawCall.dynamicMaterial.renderQueue + depth;

                    materials[i] = m;
                }

                GetComponent<Renderer>().materials = materials;
                // Old clones are destroyed only after the renderer points at the new array.
                // createdMaterials then holds the set currently assigned, so OnDestroy frees
                // exactly that set.
                DestroyMaterials(createdMaterials);
                createdMaterials = materials;
            }
        }

        public void SetWidget(UIWidget widget)
        {
            this.widget = widget;
        }

        public void SetDepth(int depth)
        {
            this.depth = depth;
        }
    }
}
