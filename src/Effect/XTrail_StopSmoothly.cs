/*
 * Extends XWeaponTrail so the trail appears after delay, follows its two points for life seconds,
 * then fades over fadeTime and switches its object off. Start saves the original points,
 * initialises the trail held back, and starts two coroutines: XTrailStop for the timeline, and
 * Loop, which keeps the trail width equal to the distance between the points. OnDisable resets the
 * fade, the spline and the points so that OnEnable can run both coroutines again. The object
 * registers with a parent ReuseManager, which switches it on when the effect is reused.
 */
using UnityEngine;
using System.Collections;
using Xft;

namespace Effect
{
    public class XTrail_StopSmoothly : XWeaponTrail
    {
        public float life = 1.0f;
        public float delay;
        public float fadeTime = 0.5f;
        public bool constraint;
        public bool killAfterUse;

        private float deltaTime;
        private Transform stTransform;
        private Transform edTransform;
        private Transform tempPointStart;
        private Transform tempPointEnd;

        [HideInInspector]
        private bool startFlg = false;

        void Start()
        {
            var reuseMng = this.gameObject.GetComponentInParent<ReuseManager>();

            if (reuseMng != null)
            {
                if (!reuseMng.reuseObjects.Contains(this.gameObject))
                {
                    reuseMng.reuseObjects.Add(this.gameObject);
                }
            }


            tempPointStart = PointStart;
            tempPointEnd = PointEnd;

            Init();
            // mInited is cleared right after Init, so the trail stays inactive until XTrailStop's
            // delay has passed.
            mInited = false;

            mMeshObj.transform.parent = gameObject.transform;

            if (!constraint)
            {
                stTransform = new GameObject("st").transform;
                stTransform.parent = gameObject.transform;
                edTransform = new GameObject("ed").transform;
                edTransform.parent = gameObject.transform;
            }

            App.Util.CoroutineWrapper.BeginCoroutine(XTrailStop(), this);
            App.Util.CoroutineWrapper.BeginCoroutine(Loop(), this);

            startFlg = true;
        }

        IEnumerator XTrailStop()
        {
            yield return new WaitForSeconds(delay);

            mInited = true;
            // Moving all snapshots to the current points first keeps the trail from starting with
            // a streak from stale positions.
            SplineReset();
            mMeshObj.SetActive(true);

            yield return new WaitForSeconds(life);

            if (!constraint)
            {
                // From here the trail stops following the moving points. Their current world
                // positions are copied into the helper transforms, which replace them until
                // OnDisable restores the originals.
                stTransform.position = PointStart.position;
                edTransform.position = PointEnd.position;

                PointStart = stTransform;
                PointEnd = edTransform;
            }


            while (mFadeT > 0 && fadeTime > 0)
            {
                deltaTime += Time.deltaTime;
                // Example: fadeTime 0.5 with 0.25 seconds elapsed gives t 0.5 and mFadeT 0.5. A
                // fadeTime of 0 or less skips the fade.
                float t = deltaTime / fadeTime;

                mFadeT = 1.0f - t;
                yield return null;
            }

            this.gameObject.SetActive(false);
        }

        IEnumerator Loop()
        {
            while (true)
            {
                mTrailWidth = (PointStart.position - PointEnd.position).magnitude;
                yield return null;
            }
        }

        /// <summary>
        /// Sets each snapshot's endpoints, and the matching spline control point's position and
        /// normal, from the current points, or from the origin when zero is true. It expects at
        /// least as many control points as snapshots.
        /// </summary>
        private void SplineReset(bool zero = false)
        {
            Vector3 pStart = PointStart.position;
            Vector3 pEnd = PointEnd.position;

            if (zero)
            {
                pStart = Vector3.zero;
                pEnd = Vector3.zero;
            }

            for (int i = 0; i < mSnapshotList.Count; ++i)
            {
                mSnapshotList[i].PointStart = pStart;
                mSnapshotList[i].PointEnd = pEnd;


                mSpline.ControlPoints[i].Position = mSnapshotList[i].Pos;
                mSpline.ControlPoints[i].Normal = (mSnapshotList[i].PointEnd - mSnapshotList[i].PointStart);
            }
        }

        /// <summary>
        /// This also runs before Start on the first enable, so the trail coroutines are started
        /// here only on later enables and by Start on the first.
        /// </summary>
        private void OnEnable()
        {
            if (!startFlg) return;
            App.Util.CoroutineWrapper.BeginCoroutine(XTrailStop(), this);
            App.Util.CoroutineWrapper.BeginCoroutine(Loop(), this);
        }

        private void OnDisable()
        {
            if (startFlg)
            {
                mFadeT = 1;
                deltaTime = 0;
                mInited = false;
                SplineReset(true);
                mMeshObj.SetActive(false);

                // With killAfterUse, the mesh object is destroyed on disable instead of being kept
                // for reuse.
                if (killAfterUse) Destroy(mMeshObj);

                PointStart = tempPointStart;
                PointEnd = tempPointEnd;

                StopCoroutine(XTrailStop());
                StopCoroutine(Loop());
            }
        }
    }
}
