/*
 * Keeps this object rotated toward a reference transform every frame, with the mode choosing which
 * axes follow. Start picks the reference: Obj if set, otherwise the camera of the assigned
 * xffectComponent, otherwise Camera.main. It then caches both transforms. Update and OnEnable both
 * call Camera_BillboardingMode, which does nothing until both transforms are cached.
 */
namespace Effect
{
    using UnityEngine;

    public class Billboard : MonoBehaviour
    {
        // Set the direction that the object facing
        public UnityEngine.GameObject Obj;

        public enum CameraFacingMode
        {
            BillBoard,
            Horizontal,
            Vertical,
            Never,
            Y_only
        }

        [SerializeField]
        public CameraFacingMode billboarding = CameraFacingMode.BillBoard;

        public bool Z_flip;

        // Do not change value of follows variable on runtime!
        Transform mainCamTransform, myTransform;
        Vector3 lookAtVector;
        public Xft.XffectComponent xffectComponent;
        /// <summary>
        /// Returns null when no xffectComponent is assigned, which makes Start fall back to
        /// Camera.main.
        /// </summary>
        public Camera MyCamera { get { return xffectComponent != null ? xffectComponent.MyCamera : null; } }

        // Use this for initialization
        void Start()
        {
            if (Obj == null)
            {
                if (MyCamera != null)
                {
                    mainCamTransform = MyCamera.transform;
                } 
                else
                    mainCamTransform = Camera.main.transform;
            }
            else
                mainCamTransform = Obj.transform;
            myTransform = transform;
            startFlg = true;
        }

        // Update is called once per frame
        void Update()
        {
            Camera_BillboardingMode();
        }

        void Camera_BillboardingMode()
        {
            if (myTransform == null || mainCamTransform == null)
                return;

            // Each LookAt target is the reference position minus this offset, so in BillBoard mode
            // the forward axis points straight at the reference.
            lookAtVector = myTransform.position - mainCamTransform.position;
            // Never has no case here, so it only gets the roll reset below.
            switch (billboarding)
            {
                case CameraFacingMode.BillBoard:
                    myTransform.LookAt(mainCamTransform.position - lookAtVector);
                    break;
                case CameraFacingMode.Horizontal:
                    // Example: an offset of (3,2,5) becomes (0,2,0), so the target is 2 units
                    // below the reference.
                    lookAtVector.x = lookAtVector.z = 0;
                    myTransform.LookAt(mainCamTransform.position - lookAtVector);
                    break;
                case CameraFacingMode.Vertical:
                    lookAtVector.y = lookAtVector.z = 0;
                    myTransform.LookAt(mainCamTransform.position - lookAtVector);
                    break;
                case CameraFacingMode.Y_only:
                    myTransform.LookAt(mainCamTransform.position - lookAtVector);
                    // Keeps just the yaw of the full look rotation, so the object turns only about
                    // the world up axis.
                    myTransform.eulerAngles = new Vector3(0, myTransform.eulerAngles.y, 0);
                    break;
            }
            // Z_flip negates pitch and adds 180 degrees of yaw so the opposite side faces the
            // reference; both branches force roll to 0.
            if (Z_flip) myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x * -1, myTransform.eulerAngles.y + 180f, 0);
            else myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x, myTransform.eulerAngles.y, 0);
        }

        bool startFlg;
        void OnEnable()
        {
            // Unity calls OnEnable before the first Start, so this waits for Start; on later
            // enables it re-resolves lost transforms and applies the rotation at once rather than
            // on the next Update.
            if (!startFlg)
                return;

            if (myTransform == null || mainCamTransform == null)
                Start();
            Camera_BillboardingMode();
        }
    }
}
