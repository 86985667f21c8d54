using UnityEngine;

namespace App.View.Common {
    /// <summary>
    /// Moves this object from a start to an end position along a Bezier curve with the control
    /// points p0, p1 and p2, over duration seconds, then calls back.
    /// </summary>
    public class BezierCurveMoveQuad : MonoBehaviour {
        public Vector3 p0 = Vector3.zero;

        public Vector3 p1 = Vector3.zero;

        public Vector3 p2 = Vector3.zero;

        [SerializeField]
        protected float duration = 1f;

        private Vector3[] points;
        private float elapsed;
        private System.Action callback;

        public void Play(Vector3 startPosition, Vector3 endPosition, System.Action callback = null) {
            points = new Vector3[] { startPosition, p0, p1, p2, endPosition };
            elapsed = 0f;
            this.callback = callback;
            transform.localPosition = startPosition;
        }

        private void Update() {
            if (points == null) {
                return;
            }
            elapsed += Time.deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            transform.localPosition = GetPoint(t);
            if (t >= 1f) {
                points = null;
                if (callback != null) {
                    callback();
                }
            }
        }

        // de Casteljau
        private Vector3 GetPoint(float t) {
            Vector3[] work = (Vector3[])points.Clone();
            for (int n = work.Length - 1; n > 0; n--) {
                for (int i = 0; i < n; i++) {
                    work[i] = Vector3.Lerp(work[i], work[i + 1], t);
                }
            }
            return work[0];
        }
    }
}
