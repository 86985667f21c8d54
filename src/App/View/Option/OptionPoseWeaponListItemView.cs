/*
 * A list row for a pose's weapon type. It shows type_name, and when touched it asks the parent
 * OptionPoseTabController to rebuild the motion list for that type. It then highlights itself and
 * clears sibling rows of the same type. The tap sound plays only when the row was not already
 * highlighted.
 */
using UnityEngine;
using App.Model;
using App.View.Common;
using App.Controller.Option;

namespace App.View.Option
{
	public class OptionPoseWeaponListItemView : ListViewBase {
		[SerializeField] private TextView Caption;
		[SerializeField] private GameObject EnableObject;
		[SerializeField] private GameObject DisableObject;

		private App.Model.Master.Pose poseModel;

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
			Caption.text = poseModel.type_name;
		}

		public void Select() {
			var c = GetComponentInParent<OptionPoseTabController>();
			if (c == null) {
				return;
			}
			c.UpdateMotionList(poseModel);
			// Siblings that lack this component, such as other row types, are skipped. Only
			// weapon-type rows lose their highlight.
			for (var i = 0; i < transform.parent.childCount; i++) {
				var child = transform.parent.GetChild(i);
				if (child == transform) {
					continue;
				}
				var poseWeaponView = child.gameObject.GetComponent<OptionPoseWeaponListItemView>();
				if (poseWeaponView == null) {
					continue;
				}
				poseWeaponView.Enabled = false;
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
