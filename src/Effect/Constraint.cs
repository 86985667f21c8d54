/*
 * Copies targetObj's world position, rotation or both onto this object each frame, as set by pos
 * and rot. Start caches both transforms, or disables the component when there is no target.
 */
namespace Effect
{
    using UnityEngine;
    public class Constraint : MonoBehaviour
    {
        public bool rot;
        public bool pos = true;

        public UnityEngine.GameObject targetObj;
        // Do not change value of follows variable on runtime!
        Transform myTransform, tTransform;
        bool startFlg;
        void Start()
        {
            if (targetObj != null)
            {
                myTransform = gameObject.transform;
                tTransform = targetObj.transform;
            }
            else
                enabled = false;
            startFlg = true;
        }

        void Update()
        {
            ConstraintMain();
        }

        void ConstraintMain()
        {
            // The implicit bool check is also false for a destroyed object, so this stops before a
            // dead transform is read.
            if (!targetObj)
            {
                enabled = false;
                return;
            }
            if (pos) myTransform.position = tTransform.position;
            if (rot) myTransform.rotation = tTransform.rotation;
        }
        void OnEnable()
        {
            // Skips the enable that precedes Start; later enables re-cache if needed and snap to
            // the target at once.
            if (!startFlg)
                return;
            if (myTransform == null || tTransform == null)
                Start();
            ConstraintMain();
        }
    }
}
