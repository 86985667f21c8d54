using UnityEngine;

/// <summary>
/// Rotates the object attached to this script proportionally to how far the mouse moved.
/// </summary>

public class SpinWithDrag : MonoBehaviour
{
	/// <summary>
    /// ターゲットオブジェクト。 省略したら自身。
    /// </summary>
    public Transform target;

    private Transform mTrans;
    public float speed = 1f;

    void Start()
    {
        mTrans = transform;
    }

    /// <summary>
    /// Spin the object around.
    /// </summary>

    void OnDrag(Vector2 delta)
    {
        // A drag must not also fire a click when the touch is released.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
        if (target != null)
        {
            // Multiplying on the left turns about the parent's Y axis: delta.x 10 with speed 1
            // turns -5 degrees.
            target.localRotation = Quaternion.Euler(0f, -0.5f * delta.x * speed, 0f) * target.localRotation;
        }
        else
        {
            mTrans.localRotation = Quaternion.Euler(0f, -0.5f * delta.x * speed, 0f) * mTrans.localRotation;
        }
    }
}
