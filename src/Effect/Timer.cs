/*
 * Switches a target object on or off after a delay. In enable mode the target stays hidden until
 * timer seconds pass; in disable and kill modes it is shown and then hidden. Start does the
 * one-time setup, which may insert a new parent object, and starts WaitTimer, whose Results
 * applies the mode. On later enables, ResetStatus puts the target back in its starting state and
 * restarts the wait. In disable and kill modes the target registers with a parent ReuseManager,
 * which switches it on again when the effect is reused.
 */
using UnityEngine;
using System.Collections;
using Xft;

namespace Effect
{
    public class Timer : MonoBehaviour
    {
        public enum tMode
        {
            enable,
            disable,
            kill,
        }
        public tMode mode;
        public GameObject targetObj;
        public float timer;
        private GameObject tempObj;

        [HideInInspector]
        public bool startFlg = false;

        void Awake()
        {
            // startFlg is a public serialized field, so a copy of an object that already ran Start
            // goes straight to the reset state here.
            if (startFlg) ResetStatus();
        }

        void Start()
        {
            if (this.targetObj == null) this.targetObj = this.gameObject;

            if (this.mode == tMode.enable)
            {
                var xft = targetObj.GetComponent<XffectComponent>();

                // A target carrying an XffectComponent is wrapped in a new parent named after it,
                // and that parent becomes the target. The timer then toggles the wrapper, not the
                // Xffect object itself.
                if (xft != null)
                {
                    tempObj = new GameObject(targetObj.name + "(TimerTempObj)");

                    if (targetObj.transform.parent != null)
                        tempObj.transform.parent = targetObj.transform.parent.transform;
                    tempObj.transform.localPosition = Vector3.zero;
                    tempObj.transform.localEulerAngles = Vector3.zero;
                    tempObj.transform.localScale = Vector3.one;

                    targetObj.transform.parent = tempObj.transform;

                    targetObj = tempObj;
                }
            }


            if (this.mode == tMode.disable || this.mode == tMode.kill)
            {
                var reuseMng = this.gameObject.GetComponentInParent<ReuseManager>();

                if (reuseMng != null)
                {
                    if (!reuseMng.reuseObjects.Contains(this.targetObj))
                    {
                        reuseMng.reuseObjects.Add(this.targetObj);
                    }
                }
            }

            if (startFlg) return;

            // Temp Object
            if (this.gameObject.name == "TimerTempObj")
            {
                // Reached by the Timer added further below to the new parent. It only waits and
                // then switches its target on.
                App.Util.CoroutineWrapper.BeginCoroutine(WaitTimer(), this);

                startFlg = true;
                return;
            }

            //A parent on the first execution
            if (this.mode == tMode.enable)
            {
                // When the target is this object, the work moves to a new parent named
                // TimerTempObj that holds a fresh Timer with the same target and delay. That Timer
                // keeps the default mode, enable, and this object stays hidden until its Results
                // shows it.
                if (this.targetObj == this.gameObject)
                {
                    tempObj = new GameObject("TimerTempObj");
                    if (this.gameObject.transform.parent != null)
                        tempObj.transform.parent = this.gameObject.transform.parent.transform;
                    tempObj.transform.localPosition = Vector3.zero;
                    tempObj.transform.localEulerAngles = Vector3.zero;
                    tempObj.transform.localScale = Vector3.one;

                    this.gameObject.transform.parent = tempObj.transform;

                    var tempTimer = tempObj.AddComponent<Timer>();
                    tempTimer.targetObj = this.targetObj;
                    tempTimer.timer = this.timer;

                    this.gameObject.SetActive(false);
                    this.enabled = false;
                    return;
                }
                else
                {
                    targetObj.SetActive(false);
                }
            }


            // The wait starts only while this object is active; otherwise a later OnEnable starts
            // it through ResetStatus.
            if (this.gameObject.activeSelf)
            {
                App.Util.CoroutineWrapper.BeginCoroutine(WaitTimer(), this);
            }
            startFlg = true;
        }

        IEnumerator WaitTimer()
        {
            yield return new WaitForSeconds(this.timer);
            this.Results();
        }

        private void OnEnable()
        {
            if (startFlg)
            {
                ResetStatus();
            }
        }

        private void OnDisable()
        {
            StopCoroutine(WaitTimer());
        }

        private void ResetStatus()
        {
            switch (this.mode)
            {
                // Enable mode restarts every Xffect under the target and hides the target again
                // until the wait ends.
                case tMode.enable:
                    var xfxCompos = this.targetObj.GetComponentsInChildren<XffectComponent>();

                    foreach (var xfxCompo in xfxCompos)
                    {
                        xfxCompo.Reset();
                    }
                    targetObj.SetActive(false);
                    break;

                case tMode.disable:
                    targetObj.SetActive(true);
                    break;

                case tMode.kill:
                    targetObj.SetActive(true);
                    break;
            }

            if (this.gameObject.activeSelf)
            {
                App.Util.CoroutineWrapper.BeginCoroutine(WaitTimer(), this);
            }
        }

        /// <summary>
        /// the processing of results
        /// </summary>
        private void Results()
        {
            switch (this.mode)
            {
                case tMode.enable:
                    targetObj.SetActive(true);
                    break;

                case tMode.disable:
                    targetObj.SetActive(false);
                    break;

                case tMode.kill:
                    targetObj.SetActive(false);
                    break;
            }
        }
    }
}
