/*
 * Drives a camera from an animated child transform: the Animation plays a clip on this object, and
 * UpdateCameraDetail copies the child locator's pose and its scale-encoded lens values onto a
 * given camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MayaCamera_Locator : MonoBehaviour
{
    [SerializeField]
    private Transform locator;
    private Animation cameraAnimation;

    public float NormalizedTime
    {
        get { return cameraAnimation[cameraAnimation.clip.name].normalizedTime; }
        set { cameraAnimation[cameraAnimation.clip.name].normalizedTime = value; }
    }

    /// <summary>
    /// AddComponent runs Awake before the Animation and locator exist, so Create fills both in
    /// afterwards; the clip is registered under its own name, which is the key NormalizedTime uses.
    /// </summary>
    public static MayaCamera_Locator Create(AnimationClip clip)
    {
        var l = new GameObject(clip.name).AddComponent<MayaCamera_Locator>();
        l.cameraAnimation = l.gameObject.AddComponent<Animation>();
        l.cameraAnimation.clip = clip;
        l.cameraAnimation.AddClip(clip, clip.name);

        l.locator = new GameObject("toUnity_Locator").transform;
        l.locator.parent = l.transform;

        return l;
    }

    public bool IsPlaying
    {
        get
        {
            if( cameraAnimation == null )
            {
                return false;
            }
            return cameraAnimation.isPlaying;
        }
    }

    private void Awake()
    {
        this.cameraAnimation = GetComponent<Animation>();
        if (locator == null && transform.childCount > 0)
        {
            locator = transform.GetChild(0);
        }
    }
    
    public void Restart()
    {
        cameraAnimation.Stop();
        cameraAnimation.Play();
    }

    public void UpdateCameraDetail(Camera camera)
    {
        if (camera == null) return;

        // The locator's scale carries lens data: a scale of (0.3, 1000, 40) gives near 0.3, far
        // 1000 and field of view 40. The camera is also turned 180 degrees around its own Y axis.
        camera.transform.position = locator.position;
        camera.transform.rotation = locator.rotation;
        camera.transform.Rotate(0, 180, 0);
        camera.nearClipPlane = locator.localScale.x;
        camera.farClipPlane = locator.localScale.y;
        camera.fieldOfView = locator.localScale.z;
    }
}
