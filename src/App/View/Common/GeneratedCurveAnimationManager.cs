/*
 * Starts a quadratic Bezier move on a target. It copies three control points into the
 * BezierCurveMoveQuad found on the target or its children, then calls that component's Play with
 * start and end positions. The parameterless overload uses the serialized fields; the other
 * overloads take their points from the caller.
 */
using UnityEngine;

namespace App.View.Common {
    public class GeneratedCurveAnimationManager : MonoBehaviour {
        [SerializeField]
        protected Vector3 startPosition = Vector3.zero;

        [SerializeField]
        protected Vector3 endPosition = Vector3.zero;

        [SerializeField]
        protected Vector3 p0 = Vector3.zero;

        [SerializeField]
        protected Vector3 p1 = Vector3.zero;

        [SerializeField]
        protected Vector3 p2 = Vector3.zero;

        public void Play(GameObject target, System.Action callback = null) {
            // The serialized fields are passed by ref, and the overloads shown only read them and
            // never assign them.
            Play(target, ref startPosition, ref endPosition, ref p0, ref p1, ref p2, callback);
        }

        public void Play(GameObject target, ref Vector3 startPosition, ref Vector3 endPosition, ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, System.Action callback = null) {
            Play(target, ref startPosition, ref endPosition, ref p0, ref p1, ref p2, false, callback);
        }

        /// <summary>
        /// GetComponentInChildren also searches the target itself, so the target or one of its
        /// children must carry a BezierCurveMoveQuad. The callback is passed through to that
        /// component's Play.
        /// </summary>
        public void Play(GameObject target, ref Vector3 startPosition, ref Vector3 endPosition, ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, bool relativePosition, System.Action callback = null) {
            BezierCurveMoveQuad moveQuad = target.GetComponentInChildren<BezierCurveMoveQuad>();
            moveQuad.p0 = p0;
            moveQuad.p1 = p1;
            moveQuad.p2 = p2;
            moveQuad.Play(startPosition, endPosition, callback);
        }
    }
}
