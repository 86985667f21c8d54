using System.Collections;
using App.Model.Artifact;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using App.View.Status;
using UnityEngine;

namespace App.Controller.Status
{
	/// <summary>
	/// 装備詳細 (SceneManager.Prefabs.EquipDetail): one artifact's name and level. The player's own
	/// artifact ("isOther" false) can be locked or unlocked; opened from the equipment dialog
	/// ("equipmentDialogController"), it can be put on there. "closeEvent" runs as the dialog closes,
	/// and an "EquipmentIcon" that showed the artifact is redrawn after a lock change.
	/// </summary>
	public class EquipDetailController : DialogController
	{
		[SerializeField]
		TextView nameText;
		[SerializeField]
		TextView levelText;
		[SerializeField]
		GameObject lockMark;
		[SerializeField]
		ButtonBase lockButton;
		[SerializeField]
		ButtonBase equipButton;

		Artifact artifact;
		EquipmentDialogController equipmentDialogController;
		EquipmentIconView equipmentIcon;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			artifact = request.Get<Artifact>("artifact");
			equipmentDialogController = request.Get<EquipmentDialogController>("equipmentDialogController");
			equipmentIcon = request.Get<EquipmentIconView>("EquipmentIcon");
			onCloseStart = request.Get<OnCloseStart>("closeEvent");

			nameText.text = artifact.Master.GetNameForGender(artifact.GetGender());
			levelText.text = artifact.levelLabel;
			lockMark.SetActive(artifact.isLock);
			lockButton.gameObject.SetActive(!request.Get<bool>("isOther"));
			equipButton.gameObject.SetActive(equipmentDialogController != null);
			yield break;
		}

		IEnumerator OnClickLockButton()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestLock(artifact.artifactId, !artifact.isLock));
			artifact.isLock = !artifact.isLock;
			lockMark.SetActive(artifact.isLock);
			if (equipmentIcon != null)
			{
				equipmentIcon.UpdateWidget(artifact);
			}
		}

		void OnClickEquipButton()
		{
			equipmentDialogController.EquipArtifact(artifact);
			Close();
		}
	}
}
