/*
 * Keeps a pooled effect replayable. On its first Start it turns off auto-destroy on the listed
 * XffectComponent objects and collects every XffectEndParticleHide beneath it. Child scripts such
 * as Slash, TextuerSheet, Timer and XTrail_StopSmoothly add the objects they switch off to
 * reuseObjects. On a later enable, OnEnable reactivates those objects and raises onEnableFlg, and
 * the next Update rescales and resets the Xffect objects. Each Update also deactivates the effect
 * once no direct child is active, and OnDisable hands the object to EffectManager's pool.
 */
using UnityEngine;
using System.Collections.Generic;
using Xft;

namespace Effect
{
    [DisallowMultipleComponent]
    public class ReuseManager : MonoBehaviour
    {
        [HideInInspector]
        public bool startFlg = false;
        [HideInInspector]
        public bool onEnableFlg = false;

        public List<XffectComponent> xfxCompo = new List<XffectComponent>();
        /// <summary>
        /// GetStartScale reads this list at the same index as xfxCompo, so it needs an entry for
        /// every index of xfxCompo that is looked up.
        /// </summary>
        public List<float> startScale = new List<float>();
        public List<GameObject> reuseObjects = new List<GameObject>();

        public List<GameObject> xfxCompoObjects = new List<GameObject>();

        public List<XffectEndParticleHide> xffectEndParticleHides = new List<XffectEndParticleHide>();

        /// <summary>
        /// Finds the component by reference in xfxCompo and returns the startScale entry at that
        /// position. When the component is not listed, it logs an error naming this effect and
        /// returns 1.
        /// </summary>
        public float GetStartScale(XffectComponent component)
        {
            int findIndex = xfxCompo.FindIndex(a => a == component);
            if (findIndex == -1)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("Cannot find component, effect name={0}", this.gameObject.name);
                return 1f;
            }

            return startScale[findIndex];
        }

        void Start()
        {
            if (startFlg) return;

            startFlg = true;

            //XffectComponent use Reset status
            foreach (var a in xfxCompo)
            {
                if (a != null)
                {
                    // With AutoDestroy off, the Xffect objects stay alive when they finish, so
                    // Update can Reset and reactivate them on the next use.
                    a.AutoDestroy = false;
                    if (!xfxCompoObjects.Contains(a.gameObject))
                    {
                        xfxCompoObjects.Add(a.gameObject);
                    }
                }
            }

            // When any of these are found, Update calls their ResetStatus instead of doing its own
            // xftmesh rescale.
            var hides = this.gameObject.GetComponentsInChildren<XffectEndParticleHide>();
            foreach (var a in hides)
            {
                xffectEndParticleHides.Add(a);
            }
        }

        void Update()
        {
            if (onEnableFlg)
            {
                //XffectEndParticleHide ResetStatus
                if (xffectEndParticleHides.Count != 0)
                {
                    foreach (var a in xffectEndParticleHides)
                    {
                        a.ResetStatus();
                    }
                }
                else
                {
                    //XffectComponent
                    for (int i = 0; i < xfxCompo.Count; i++)
                    {
                        if (xfxCompo[i] == null)
                        {
                            continue;
                        }


                        foreach (Transform tr in xfxCompo[i].transform)
                        {
                            //Xft.XffectComponent
                            if (tr.name.Contains("xftmesh"))
                            {
                                // Cancels the parent's world scale on each axis so the xftmesh
                                // child ends up at the component's Scale. An axis whose lossy
                                // scale is not above float.Epsilon stays 0. Example: parent
                                // lossyScale (2, 0.5, 0) and Scale 3 give (0.5, 2, 0) times 3 =
                                // (1.5, 6, 0).
                                Vector3 newScale = Vector3.zero;
                                if (tr.parent.lossyScale.x > float.Epsilon)
                                {
                                    newScale.x = 1 / tr.parent.lossyScale.x;
                                }
                                if (tr.parent.lossyScale.y > float.Epsilon)
                                {
                                    newScale.y = 1 / tr.parent.lossyScale.y;
                                }
                                if (tr.parent.lossyScale.z > float.Epsilon)
                                {
                                    newScale.z = 1 / tr.parent.lossyScale.z;
                                }

                                tr.localScale = newScale * xfxCompo[i].Scale;
                            }
                        }
                    }
                }

                //XffectComponent ResetStatus
                foreach (var obj in xfxCompoObjects)
                {
                    if (obj != null)
                    {
                        var xfxC = obj.GetComponent<XffectComponent>();
                        if (xfxC != null)
                        {
                            xfxC.Reset();
                        }
                        obj.SetActive(true);
                    }
                }

                // Cleared here so the rescale and reset run only once, on the first Update after
                // each enable.
                onEnableFlg = false;
            }


            //Check end
            int activeCount = 0;
            // Counts only direct children whose own active flag is set. When all of them have
            // switched themselves off, or there are no children, the effect deactivates itself,
            // which runs OnDisable.
            foreach (Transform tr in this.transform)
            {
                if (tr.gameObject.activeSelf)
                {
                    activeCount++;
                }
            }


            if (activeCount == 0) this.gameObject.SetActive(false);

        }

        private void OnEnable()
        {
            // On the first enable, Start has not run yet, so startFlg is still false. Only later
            // enables reactivate the registered objects and request the reset.
            if (startFlg)
            {

                foreach (var obj in reuseObjects)
                {
                    if (obj != null)
                    {
                        obj.SetActive(true);
                    }
                }

                onEnableFlg = true;
            }
        }

        private void OnDisable()
        {
            if (!App.Util.EffectManager.IsInPool(gameObject))
            {
                App.Util.EffectManager.SetPool(gameObject);
            }
        }
    }
}
