/*
 * Converts between three horizontal scales: a virtual screen of chosen size, the real safe-area
 * pixel width from SafeScreen, and the target camera's view extent. It also projects screen
 * offsets into world positions. SetScreenWidth or SetScreenHeight must run first. Each derives the
 * other virtual dimension from SafeScreen.aspectInverse, sets the virtual/real factors, and then
 * calls SetTargetCamera, which picks the camera and computes the camera factors. The two WorldPos
 * methods read targetCamera, which stays null until a setter has run.
 */
using UnityEngine;

namespace App.Util {
	public class VirtualScreen {
		/// <summary>
		/// The width defaults to 1136 and the height to zero until a setter runs, and every factor
		/// starts at 1.
		/// </summary>
		private Vector2 _screenSize = new Vector2 (1136, 0);
		private float _screenRate = 1;
		private float _V2R = 1;
		private float _R2V = 1;

		public Vector2 screenSize { get { return _screenSize; } }
		public float VIRTUAL2REAL { get { return _V2R; } }
		public float REAL2VIRTUAL { get { return _R2V; } }
		public float CAMERA2VIRTUAL { get { return _C2V; } }
		public float CAMERA2REAL { get { return _C2R; } }
		public float VIRTUAL2CAMERA { get { return _V2C; } }
		public float REAL2CAMERA { get { return _R2C; } }

		Vector2 _cameraSize = Vector2.zero;
		float _V2C = 1;
		float _C2V = 1;
		float _R2C = 1;
		float _C2R = 1;
		Camera targetCamera;

		public Vector2 SetScreenWidth(float width, Camera camera) {
			_screenSize.x = width;
			_screenRate = SafeScreen.aspectInverse;
			// The rate is height over width, so a width of 1136 on a 16:9 area gives a height of
			// 639.
			_screenSize.y = _screenSize.x * _screenRate;
			_V2R = SafeScreen.width/_screenSize.x;
			_R2V = _screenSize.x/SafeScreen.width;
			SetTargetCamera(camera);
			return _screenSize;
		}

		// 縦でサイズを固定する場合
		public Vector2 SetScreenHeight(float height, Camera camera = null) {
			_screenSize.y = height;
			_screenRate = SafeScreen.aspectInverse;
			// Dividing by the rate recovers the width, so height 640 at rate 0.5625 gives about
			// 1137.8.
			_screenSize.x = _screenSize.y * (1 / _screenRate);
			_V2R = SafeScreen.width / _screenSize.x;
			_R2V = _screenSize.x / SafeScreen.width;
			SetTargetCamera(camera);
			return _screenSize;
		}

		private void SetTargetCamera(Camera target_camera) {
			if (target_camera == null) {
				targetCamera = Camera.main;
			}else {
				targetCamera = target_camera;
			}

			// If no camera is passed and there is no main camera, the camera factors keep their
			// previous values.
			if (targetCamera == null) { return; }

			// An orthographic camera uses orthographicSize as its vertical extent. Otherwise the
			// vertical extent is normalised to 1, and the ratios below compare widths only.
			if (targetCamera.orthographic) {
				_cameraSize.x = targetCamera.orthographicSize / _screenRate;
				_cameraSize.y = targetCamera.orthographicSize;
			}else {
				_cameraSize.x = 1 / _screenRate;
				_cameraSize.y = 1;
			}
			_V2C = _cameraSize.x/_screenSize.x;
			_R2C = _cameraSize.x/SafeScreen.width;
			_C2V = _screenSize.x/_cameraSize.x;
			_C2R = SafeScreen.width/_cameraSize.x;
		}

		// screen座標からワールドの位置を計算。
		// 光線を飛ばして当たった座標つまりカメラから引き伸ばした先の座標となる
		public Vector3 Real2WorldPos(Vector3 pos) {
			Vector3 result = Vector3.zero;
			// The offset is scaled by depth pos.z and by the tangent of half the field of view, so
			// the same screen offset spreads wider the farther along the view axis it lies.
			float scl = Mathf.Tan(Mathf.Deg2Rad * (targetCamera.fieldOfView / 2));
			result.x = pos.x * REAL2CAMERA * pos.z * scl;
			result.y = pos.y * REAL2CAMERA * pos.z * scl;
			result.z = pos.z;

			// The point is placed from the camera position along its forward, right and up axes,
			// so pos is an offset from the screen centre rather than from a corner.
			Vector3 retW = targetCamera.transform.position;
			retW += targetCamera.transform.forward * result.z;
			retW += targetCamera.transform.right * result.x;
			retW += targetCamera.transform.up * result.y;

			return retW;
		}

		// 仮想スクリーン座標からワールドの位置を計算。
		// 光線を飛ばして当たった座標つまりカメラから引き伸ばした先の座標となる
		// 仮想スクリーン座標はスクリーン中央座標を原点とした比率座標を想定
		public Vector3 Virtual2WorldPos(Vector3 pos) {
			Vector3 result = Vector3.zero;
			float scl = Mathf.Tan(Mathf.Deg2Rad * (targetCamera.fieldOfView / 2));
			result.x = pos.x * VIRTUAL2CAMERA * pos.z * scl;
			result.y = pos.y * VIRTUAL2CAMERA * pos.z * scl;
			result.z = pos.z;

			Vector3 retW = targetCamera.transform.position;
			retW += targetCamera.transform.forward * result.z;
			retW += targetCamera.transform.right * result.x;
			retW += targetCamera.transform.up * result.y;

			return retW;
		}
	}
}
