/*
 * A list row for one pose. It shows the pose name, and when touched it tells the parent
 * OptionPoseTabController to select that motion. It then highlights itself and clears the
 * highlight on every sibling row of the same type. The tap sound plays only when the row was not
 * already highlighted.
 */
using UnityEngine;
using App.Model;
using App.View.Common;
using App.Controller.Option;

namespace App.View.Option
{
	public class OptionPoseListItemView : ListViewBase {
		[SerializeField] private TextView Caption;
		[SerializeField] private GameObject EnableObject;
		[SerializeField] private GameObject DisableObject;
		public App.Model.Master.Pose poseModel { get; protected set; }

		/// <summary>
		/// Exactly one of the two objects is active: the enabled look or the disabled look.
		/// </summary>
		public bool Enabled {
			set {
				EnableObject.SetActive(value);
				DisableObject.SetActive(!value);
			}
		}

		public override void UpdateWidget(ModelBase model) {
			if (model == null) {
				return;
			}
			base.UpdateWidget(model);
			poseModel = model as App.Model.Master.Pose;
			Caption.text = poseModel.name;
		}

		public void Select() {
			var c = GetComponentInParent<OptionPoseTabController>();
			// Outside a pose tab controller, selecting the row does nothing, not even highlighting
			// it.
			if (c == null) {
				return;
			}
			c.SelectMotion(poseModel);
			for (var i = 0; i < transform.parent.childCount; i++) {
				var child = transform.parent.GetChild(i);
				if (child == transform) {
					continue;
				}
				var poseView = child.gameObject.GetComponent<OptionPoseListItemView>();
				if (poseView == null) {
					continue;
				}
				poseView.Enabled = false;
			}
			Enabled = true;
		}

		public void OnTouch() {
			if (!EnableObject.activeSelf) {
				Sy.Util.SyAudio.PlaySystemSE("sys_shorttap");
			}
			Select();
		}
	}
}
