/*
 * Spins a target around its vertical axis when the pointer drags, pauses the controller's
 * auto-rotation while pressed, and treats presses under 0.3 seconds as clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Gacha3DAvatarRotator : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public Transform targetTransform;

	[SerializeField]
	private Gacha3DController gacha3DController;

	private float time;

	public bool enableRotate = true;

	public void OnDrag(PointerEventData data)
	{
		if (!enableRotate) {
			return;
		}

		if (targetTransform != null) {
			// Each pixel of horizontal drag turns the target one degree, so a 10-pixel drag to the
			// right lowers the yaw by 10 degrees.
			targetTransform.eulerAngles -= Vector3.up * data.delta.x;
		}
	}

	public void OnPointerDown(PointerEventData data)
	{
		time = Time.realtimeSinceStartup;

		gacha3DController.StopRotate ();
	}

	public void OnPointerUp(PointerEventData data)
	{
		gacha3DController.StartRotate ();

		if (Time.realtimeSinceStartup - time < 0.3f) {
			gacha3DController.OnClickRenderTexture ();
		}
	}
}
