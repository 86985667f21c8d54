/*
 * Shows a confirmation panel for one artifact: its position icon, type, level and gender-specific
 * name, plus a before/after comparison row for each stat key the artifact's master lists in
 * viewParam. SetArtifact works out both stat sets by briefly swapping the current job's equipment
 * for the controller's pending equipment status, then restoring it. It then passes each stat key
 * to SetViewParam, which fills one preconfigured row. The after-stats are computed only when the
 * user's job and avatar gender can equip the artifact; otherwise every row shows a disabled label
 * instead of a target value.
 */
using UnityEngine;
using App.Model.Master;
using App.Util;
using App.View.Common;
using System;

namespace App
{
	namespace View.Equip
	{
		public class EquipmentConfirmView : ViewBase
		{
			[SerializeField]
			private UISprite icon;
			[SerializeField]
			private TextView typeText;
			[SerializeField]
			private TextView levelText;
			[SerializeField]
			private TextView nameText;
			[SerializeField]
			private GameObject[] viewParamObjects;

			public void SetArtifact(Model.Artifact.Artifact artifact)
			{
				icon.spriteName = Artifact.GetArtifactPositionSpriteName(artifact.Master.position);
				typeText.text = Localization.Get(artifact.Master.GetTypeLocalizeKey());
				levelText.text = artifact.levelLabel;
				nameText.text = artifact.Master.GetNameForGender(artifact.GetGender());
				// The cast expects this view to sit under an EquipmentDialogController, whose
				// equipmentStatus is the proposed loadout being compared.
				Controller.Status.EquipmentDialogController controller = GetController() as Controller.Status.EquipmentDialogController;

				Model.Artifact.EquipmentStatus newStatus = controller.equipmentStatus;
				// GetStatus reads the current job's equipment, so the pending status is installed
				// here and the original is put back only after both GetStatus calls; skipping the
				// restore would leave the proposed loadout on the user.
				Model.Artifact.EquipmentStatus tmpStatus = Global.UserService.OwnUser.CurrentJob.equipment;
				Global.UserService.OwnUser.CurrentJob.equipment = newStatus;
				Model.BattleParams beforeStatus = Global.UserService.OwnUser.GetStatus();

				Model.BattleParams afterStatus = null;
				if (artifact.Master.CanEquipByJobId(Global.UserService.OwnUser.job_id) &&
					artifact.Master.CanEquipByGender(Global.UserService.OwnUser.avatar.gender))
				{
					nameText.SetTextColor(TextViewSetting.FontColor.White);
					// The two branches call GetStatus differently: with a null artifact and this
					// artifact's position when the pending loadout already holds it, or with the
					// artifact itself and Position.none when it does not.
					if (newStatus.artifacts.ContainsValue(artifact))
					{
						afterStatus = Global.UserService.OwnUser.GetStatus(null, artifact.Master.position);
					}
					else
					{
						afterStatus = Global.UserService.OwnUser.GetStatus(artifact, Artifact.Position.none);
					}
				}
				else
				{
					nameText.SetTextColor(TextViewSetting.FontColor.DarkGray);
				}

				// Restores the saved equipment before any row is drawn, so the user's real loadout
				// is unchanged whichever branch ran.
				Global.UserService.OwnUser.CurrentJob.equipment = tmpStatus;

				// Rows are filled in viewParam order, one per key, and any rows left over are
				// hidden; viewParamObjects needs at least as many entries as viewParam.
				for(int i = 0; i < artifact.Master.viewParam.Length; i++)
				{
					SetViewParam(viewParamObjects[i], artifact.Master.viewParam[i], beforeStatus, afterStatus);
				}
				for(int i = artifact.Master.viewParam.Length; i < viewParamObjects.Length; i++)
				{
					viewParamObjects[i].SetActive(false);
				}
			}

			/// <summary>
			/// Fills one row through its children named Name, Icon, From and To; a null afterParams
			/// means the artifact cannot be equipped.
			/// </summary>
			private void SetViewParam(GameObject viewParamObject, string key, Model.BattleParams beforeParams, Model.BattleParams afterParams)
			{
				bool isResistance = false;
				float currentParam = 0f;
				float afterParam = 0f;

				viewParamObject.SetActive(true);
				TextView nameText = viewParamObject.transform.FindChild("Name").GetComponent<TextView>();
				UISprite elementIcon = viewParamObject.transform.FindChild("Icon").GetComponent<UISprite>();
				TextView fromText = viewParamObject.transform.FindChild("From").GetComponent<TextView>();
				TextView toText = viewParamObject.transform.FindChild("To").GetComponent<TextView>();

				// A key that has no value among the basicStatus fields is read from resistance
				// instead, and resistance values are shown as percentages, for example 0.125
				// becomes "12.5%".
				if (UnityUtil.GetFieldValue(beforeParams.basicStatus, key) == null)
				{
					currentParam = (float)UnityUtil.GetFieldValue(beforeParams.resistance, key);
					if (afterParams != null)
					{
						afterParam = (float)UnityUtil.GetFieldValue(afterParams.resistance, key);
						isResistance = true;
					}
				}
				else
				{
					currentParam = (float)UnityUtil.GetFieldValue(beforeParams.basicStatus, key);
					if (afterParams != null)
						afterParam = (float)UnityUtil.GetFieldValue(afterParams.basicStatus, key);
				}

				var nameStr = Localization.Get(Artifact.AliasToLocalizeKey[key]);
				// Element keys get an element sprite, and the localized "Resistance" word is
				// removed from their name; the temporary Artifact exists only to turn the element
				// into a sprite name.
				if (Artifact.ElementIcons.ContainsKey(key))
				{
					nameStr = nameStr.Replace(Localization.Get("Resistance"), string.Empty);
					elementIcon.gameObject.SetActive(true);
					Artifact artifact = new Artifact();
					artifact.element = Artifact.ElementIcons[key];
					elementIcon.spriteName = artifact.ElementIcon;
				}
				else
				{
					elementIcon.gameObject.SetActive(false);
				}
				nameText.text = nameStr;
				fromText.text = (isResistance ? string.Format ("{0}%", Math.Round (currentParam * 100f, 2)) : currentParam.ToString ());
				if (afterParams != null)
				{
					toText.text = (isResistance ? string.Format ("{0}%", Math.Round (afterParam * 100f, 2)) : afterParam.ToString ());
				}
				else
				{
					// Returns early so the disabled label keeps its dark gray color and skips the
					// comparison coloring below.
					toText.SetTextColor (TextViewSetting.FontColor.DarkGray);
					toText.text = Localization.Get ("EquipmentConfirmDisabled");
					return;
				}

				// A drop shows in red, a gain in light purple and no change in white; for example,
				// 10 going to 12 is light purple.
				if (currentParam > afterParam)
				{
					toText.SetTextColor(TextViewSetting.FontColor.Red);
				}
				else if (currentParam < afterParam)
				{
					toText.SetTextColor(TextViewSetting.FontColor.LightPurple);
				}
				else
				{
					toText.SetTextColor(TextViewSetting.FontColor.White);
				}
			}
		}
	}
}
