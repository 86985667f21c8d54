/*
 * Scales a group of Xffect effects to a common size and attaches an XffectHideMesh to each of
 * their effect layers. Awake disables the listed components, Start rescales them through
 * ScaleChange and enables them, and GetFxLayer adds the hide helpers one frame later. The first
 * component's Scale drives the size: either this transform or a new wrapper parent is scaled by
 * it. Each component's xftmesh children get a scale relative to it that also cancels this object's
 * world x scale. ReuseManager calls ResetStatus on reuse to reapply the stored scales.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Xft;

namespace Effect
{

    public class XffectEndParticleHide : MonoBehaviour
    {
        public XffectComponent[] xfxCompo;

        private float frame;

        [HideInInspector]
        public bool startFlg = false;

        [HideInInspector]
        public Vector3 originalScale;

        [HideInInspector]
        public Transform tempObjTransform;

        [HideInInspector]
        public float globalScale;

        private List<EffectLayer> EflList = new List<EffectLayer>();


        void Awake()
        {
            // startFlg is a public serialized field, so an object copied after setup skips
            // straight to ResetStatus.
            if (startFlg)
            {
                ResetStatus();
                return;
            }

            if (xfxCompo == null)
            {
                this.enabled = false;
                return;
            }

            if (xfxCompo.Length == 0)
            {
                this.enabled = false;
                return;
            }

            for (int i = 0; i < xfxCompo.Length; ++i)
            {
                if (xfxCompo[i] != null)
                {
                    // The components stay disabled so they cannot start before ScaleChange has set
                    // their sizes.
                    xfxCompo[i].enabled = false;
                }
            }
        }

        void Start()
        {
            if (startFlg) return;

            startFlg = true;

            if (xfxCompo[0] == null)
            {
                // Cannot find xffect...
                return;
            }

            ScaleChange();
            // Seconds per frame at the first component's MaxFps, passed to each XffectHideMesh.
            frame = 1.0f / (float)xfxCompo[0].MaxFps;

            App.Util.CoroutineWrapper.BeginCoroutine(GetFxLayer(), this);
        }

        IEnumerator GetFxLayer()
        {
            // Waits one frame before reading each component's EffectLayerList.
            yield return null;
            for (int i = 0; i < xfxCompo.Length; ++i)
            {
                if (xfxCompo[i] == null)
                {
                    continue;
                }
                EflList = xfxCompo[i].EffectLayerList;
                for (int j = 0; j < EflList.Count; j++)
                {
                    XffectHideMesh xffectHideMesh = EflList[j].gameObject.GetComponent<XffectHideMesh>();
                    if (xffectHideMesh == null)
                    {
                        xffectHideMesh = EflList[j].gameObject.AddComponent<XffectHideMesh>();
                    }
                    xffectHideMesh.el = EflList[j];
                    xffectHideMesh.frame = frame;
                }
            }
        }

        private void ScaleChange()
        {
            //XffectComponent 
            float scale = xfxCompo[0].Scale;
            globalScale = 1.0f;


            if (this.transform.lossyScale.x == 0)
            {
                globalScale = 999.99994f;
            }
            else
            {

                // Only the x axis of this object's world scale is used, and it applies to all
                // three axes of the xftmesh scale.
                this.globalScale = 1.0f / this.transform.lossyScale.x;

            }

            if (scale == 0) scale = 0.001f;

            var xfxC = this.gameObject.GetComponent<XffectComponent>();

            // If this object has no XffectComponent, its own transform is scaled. Otherwise a
            // _scaleTemp parent with the same local pose is inserted and scaled, and this object's
            // own scale is left unchanged.
            if (xfxC == null)
            {
                tempObjTransform = this.transform;
                originalScale = tempObjTransform.localScale;
                tempObjTransform.localScale *= scale;
            }
            else
            {
                //create new gameObject
                originalScale = this.gameObject.transform.localScale;
                var obj = new GameObject(this.gameObject.name + "_scaleTemp");
                var trans = this.gameObject.transform;
                tempObjTransform = obj.transform;
                if (trans.parent != null) tempObjTransform.parent = trans.parent.transform;
                tempObjTransform.localPosition = trans.localPosition;
                tempObjTransform.localEulerAngles = trans.localEulerAngles;
                tempObjTransform.localScale = trans.localScale;

                trans.parent = tempObjTransform;

                tempObjTransform.localScale = originalScale * scale;
            }

            for (int i = 0; i < xfxCompo.Length; ++i)
            {
                if (xfxCompo[i] == null)
                {
                    continue;
                }

                // Example: first Scale 2 and world x scale 4 give globalScale 0.25; a component
                // with Scale 2 then gets 0.25, and one with Scale 4 gets 0.5.
                float changedScaleValue = (xfxCompo[i].Scale / scale) * globalScale;
                foreach (Transform tr in xfxCompo[i].transform)
                {
                    if (tr.name.Contains("xftmesh"))
                    {
                        tr.localScale = new Vector3(changedScaleValue, changedScaleValue, changedScaleValue);
                    }
                }
                xfxCompo[i].enabled = true;
            }
        }

        /// <summary>
        /// Reuses the originalScale and globalScale stored by ScaleChange, so any change to this
        /// object's world scale since then is not picked up. Each component's current Scale is read
        /// again.
        /// </summary>
        public void ResetStatus()
        {
            float scale = xfxCompo[0].Scale;

            if (tempObjTransform != null)
            {
                tempObjTransform.localScale = originalScale * scale;
            }

            for (int i = 0; i < xfxCompo.Length; ++i)
            {
                if (xfxCompo[i] == null)
                {
                    continue;
                }

                float changedScaleValue = (xfxCompo[i].Scale / scale) * globalScale;
                foreach (Transform tr in xfxCompo[i].transform)
                {
                    if (tr.name.Contains("xftmesh"))
                    {
                        tr.localScale = new Vector3(changedScaleValue, changedScaleValue, changedScaleValue);
                    }
                }
                xfxCompo[i].enabled = true;
            }
        }
    }
}
