/*
 * Swings the object back and forth on each axis. Every frame the accumulated Euler angles move by
 * speed times direction times deltaTime. When an axis passes its (min, max) limit, it is clamped
 * there and its direction flips. For example, with y speed 30, y limits (-10, 10) and direction 1,
 * y reaches 10 after about a third of a second and then turns back toward -10. With the default
 * zero limits, an axis stays at 0.
 */
namespace App.View.Gacha
{
	using UnityEngine;

	public class Swing : MonoBehaviour
	{
		/// <summary>
		/// Accumulated angles, kept separately from the transform so the clamping works on
		/// unwrapped values.
		/// </summary>
		private Vector3 rotation = Vector3.zero;

		[SerializeField]
		private Vector3 rotationSpeed = Vector3.zero;

		[SerializeField]
		private Vector2 rotationXLimit = Vector2.zero;

		[SerializeField]
		private Vector2 rotationYLimit = Vector2.zero;

		[SerializeField]
		private Vector2 rotationZLimit = Vector2.zero;

		/// <summary>
		/// Multiplies the speed per axis; after an axis first hits a limit, its component is forced
		/// to 1 or -1.
		/// </summary>
		[SerializeField]
		private Vector3 rotationDirection = Vector3.one;

		private void Update()
		{
			this.rotation += new Vector3(this.rotationSpeed.x * this.rotationDirection.x, this.rotationSpeed.y * this.rotationDirection.y, this.rotationSpeed.z * this.rotationDirection.z) * Time.deltaTime;
			if (this.rotation.x < this.rotationXLimit.x)
			{
				this.rotation.x = this.rotationXLimit.x;
				this.rotationDirection.x = 1f;
			}
			else if (this.rotation.x > this.rotationXLimit.y)
			{
				this.rotation.x = this.rotationXLimit.y;
				this.rotationDirection.x = -1f;
			}

			if (this.rotation.y < this.rotationYLimit.x)
			{
				this.rotation.y = this.rotationYLimit.x;
				this.rotationDirection.y = 1f;
			}
			else if (this.rotation.y > this.rotationYLimit.y)
			{
				this.rotation.y = this.rotationYLimit.y;
				this.rotationDirection.y = -1f;
			}

			if (this.rotation.z < this.rotationZLimit.x)
			{
				this.rotation.z = this.rotationZLimit.x;
				this.rotationDirection.z = 1f;
			}
			else if (this.rotation.z > this.rotationZLimit.y)
			{
				this.rotation.z = this.rotationZLimit.y;
				this.rotationDirection.z = -1f;
			}

			// Sets the world-space angles outright, replacing any other rotation applied to this
			// transform.
			base.transform.eulerAngles = this.rotation;
		}
	}
}
