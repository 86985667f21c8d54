/*
 * Handles touch on a character model, which is the first ActorCommon found among the children. A
 * tap plays a sound. If no second tap follows within 0.4 s of real time, it can trigger a friendly
 * action. A double tap sets the Y angle to 180 and cancels the pending tap. Dragging spins the
 * model around Y, and the last drag step then decays each frame as inertia. Update and the
 * handlers share clickCount, clickTime and rotationX.
 */
using UnityEngine;
using App.Model;
using App.View.Actor;
using Sy.Util;

namespace App.View.Quest
{
	public class AvatarManager : ViewBase {
		[SerializeField]
		private bool changeActionEnabled;
		[SerializeField]
		[Range(0.0f, 1.0f)]
		private float rotationRatio = 0.2f;
		[SerializeField]
		[Range(1.0f, 2.0f)]
		private float decelerationRatio = 1.2f;
		[SerializeField]
		private float minRotationByInertia = 1.0f;
		[SerializeField]
		private bool IsRotatable = false;
		[SerializeField]
		private bool IsClickPlaySE = true;

		private int clickCount;
		private float clickTime;
		private float rotationX;
		private GameObject _avatar;

		/// <summary>
		/// クエストロードによって変わるキャラオブジェクトです。
		/// </summary>
		private GameObject avatar {
			// The lookup is cached once found. While no actor exists, it searches again on every
			// access.
			get {
				if (_avatar == null) {
					var actor = gameObject.GetComponentInChildren<ActorCommon>();
					if (actor == null) {
						return null;
					}
					_avatar = actor.gameObject;
				}
				return _avatar;
			}
		}

		/// <summary>
		/// タッチ操作が有効かどうかです。
		/// </summary>
		public bool IsTouchable { get; set; }

		private void Awake() {
			IsTouchable = true;
		}

		private void Update() {
			// With no pending tap, each frame goes to inertial rotation.
			if (clickCount == 0) {
				RotateByInertia();
				return;
			}
			// Waits out the 0.4 s window so that a double tap can still cancel the single-tap
			// action.
			if (RealTime.time - clickTime < 0.4f) {
				return;
			}

			// A count of 2 comes from OnDoubleClick, so the pending single tap is discarded
			// without an action.
			if (clickCount > 1) {
				clickCount = 0;
				return;
			}

			clickCount = 0;
			if (changeActionEnabled) {
				ChangeAction();
			}
		}

		/// <summary>
		/// キャラモーションを変更するメソッドです
		/// </summary>
		private void ChangeAction() {
			if (avatar == null) {
				return;
			}

			// An avatar actor takes precedence. A monster actor is only tried when no avatar
			// component is found.
			var actorAvater = avatar.gameObject.GetComponentInChildren<ActorAvatar>();
			if (actorAvater != null) {
				actorAvater.ChangeAction(BodyMotionType.FriendlyAction);
				return;
			}
			var actorMonster = avatar.gameObject.GetComponentInChildren<ActorMonster>();
			if (actorMonster != null) {
				actorMonster.ChangeAction(700);
				return;
			}
		}

		/// <summary>
		/// アバターを慣性で回転させるメソッドです。
		/// </summary>
		private void RotateByInertia() {
			if (avatar == null) {
				return;
			}

			// Each frame divides the spin by decelerationRatio. With 1.2, a spin of 12 becomes 10,
			// then 8.33, and so on. Once the magnitude drops below minRotationByInertia it is
			// zeroed. The check runs before the division, so the final step applied can be smaller
			// than the minimum.
			if (Mathf.Abs(rotationX) < minRotationByInertia) {
				rotationX = 0.0f;
				return;
			}

			rotationX /= this.decelerationRatio;
			avatar.transform.eulerAngles -= new Vector3(0f, rotationX, 0f);
		}

		/// <summary>
		/// タップしたときのハンドラメソッドです。
		/// 座標ブレ判定は上位で弾かれていることを前提としています。
		/// </summary>
		private void OnDoubleClick() {
			if (!IsTouchable) {
				return;
			}
			if (!IsRotatable) {
				return;
			}
			if (avatar == null) {
				return;
			}
			clickCount = 2;
			avatar.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		}

		/// <summary>
		/// タップしたときのハンドラメソッドです。
		/// 座標ブレ判定は上位で弾かれていることを前提としています。
		/// </summary>
		private void OnClick() {
			if (!IsTouchable) {
				return;
			}
			if (avatar == null) {
				return;
			}
			// Only the first tap records the time. Further single taps inside the window neither
			// reset it nor replay the sound.
			if (clickCount == 0) {
				clickCount = 1;
				clickTime = RealTime.time;
				if (IsClickPlaySE) {
					SyAudio.PlaySystemSE("sys_tap_normal_d");	// 通常タップ音（短い）
				}
			}
		}

		/// <summary>
		/// ドラッグしたときのハンドラメソッドです。
		/// 座標ブレ判定は上位で弾かれていることを前提としています。
		/// </summary>
		/// <param name="diffDelta">対象オブジェクトから見た、マウス座標の変化量</param>
		private void OnDrag(Vector2 diffDelta) {
			if (!IsTouchable) {
				return;
			}
			if (!IsRotatable) {
				return;
			}
			if (avatar == null) {
				return;
			}
			if (diffDelta.x == 0.0f) {
				return;
			}

			// The horizontal drag scales into degrees: 50 units at ratio 0.2 turn the model by 10.
			// That same value then seeds the inertia once dragging stops.
			rotationX = diffDelta.x * rotationRatio;
			avatar.transform.eulerAngles -= new Vector3(0f, rotationX, 0f);
		}
	}
}
