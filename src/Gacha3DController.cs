using UnityEngine;

/// <summary>
/// Turns the 3D model shown in the gacha render texture slowly about the world Y axis. Holding a
/// finger on the texture stops the turn (Gacha3DAvatarRotator drags it instead); a tap turns the
/// model back to face the camera.
/// </summary>
public class Gacha3DController : MonoBehaviour
{
	[SerializeField]
	private Transform targetTransform;

	// Degrees per second.
	[SerializeField]
	private float rotateSpeed = 30f;

	private bool isRotating = true;

	private Vector3 initialEulerAngles;

	void Start()
	{
		if (targetTransform != null) {
			initialEulerAngles = targetTransform.eulerAngles;
		}
	}

	void Update()
	{
		if (isRotating && targetTransform != null) {
			targetTransform.eulerAngles += Vector3.up * rotateSpeed * Time.deltaTime;
		}
	}

	public void StopRotate()
	{
		isRotating = false;
	}

	public void StartRotate()
	{
		isRotating = true;
	}

	public void OnClickRenderTexture()
	{
		if (targetTransform != null) {
			targetTransform.eulerAngles = initialEulerAngles;
		}
	}
}
