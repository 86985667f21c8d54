/*
 * Displays one equipment slot row in an item list: the artifact's name, level and transcend label,
 * or a grayed placeholder when the artifact has no name for its gender. UpdateWidget sets the slot
 * artifact and clears any dress; SetDress then overlays a dress artifact on the same row, and
 * GetArtifact returns either one.
 */
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.Model.Users;
using App.View.Common;
using System.Collections.Generic;
using UnityEngine;

using Artifact = App.Model.Artifact.Artifact;
using MasterArtifact = App.Model.Master.Artifact;

namespace App.View.ItemList
{
	public class EquipmentItemView : ListViewBase
    {
		[SerializeField]
		TextView weaponName;

		[SerializeField]
		TextView weaponLevel;

		[SerializeField]
		TextView transcendLevel;

		[SerializeField]
		UISprite weaponIcon;

		[SerializeField]
		UISprite weaponIconBg;

		[HideInInspector]
		public Artifact artifact;

		/// <summary>
		/// Dress shown over the slot artifact; cleared by each UpdateWidget and set by SetDress.
		/// </summary>
		[HideInInspector]
		public Artifact dress;

        public override void UpdateWidget(ModelBase model)
        {
            if (model == null) { return; }

			artifact = model as Artifact;
			dress = null;

			weaponIcon.spriteName = MasterArtifact.GetArtifactPositionSpriteName(artifact.Master.position);
			weaponIcon.MakePixelPerfect();

			// A nameless artifact is treated as an empty slot. The equipped set comes from the
			// Dispatcher's EquipArtifacts entry or, when that is absent, the current job's
			// equipment. An empty subweapon slot shows the main weapon's name when that weapon is
			// held in both hands.
			if (string.IsNullOrEmpty(artifact.Master.GetNameForGender(artifact.GetGender())))
			{
				MasterArtifact mainweapon = null;
				var status = GetController().Dispatcher.Get<UserStatus>("status");
				var artis = GetController().Dispatcher.Get<Dictionary<string, Artifact>>("EquipArtifacts");
				if (artis == null)
				{
                    artis = status.CurrentJob.equipment.artifacts;
				}

				if (artis.ContainsKey(MasterArtifact.Position.mainweapon.ToString()))
				{
					mainweapon = artis[MasterArtifact.Position.mainweapon.ToString()].Master;
				}

				if (artifact.Master.position == MasterArtifact.Position.subweapon &&
					mainweapon != null && mainweapon.IsInBothHands)
				{
					weaponName.text = mainweapon.GetNameForGender(artifact.GetGender());
				}
				else
				{
					weaponName.text = Localization.Get("NoArtifact");
				}

				weaponName.color = Color.gray;
				weaponIcon.color = Color.gray;
				weaponIconBg.color = Color.gray;
				weaponLevel.gameObject.SetActive(false);
			    transcendLevel.gameObject.SetActive(false);
			}
			else
			{
				weaponName.SetText(artifact.Master.GetNameForGender(artifact.GetGender()));
				weaponName.color = Color.white;
				weaponIcon.color = Color.white;
				weaponIconBg.color = Color.white;
				weaponLevel.gameObject.SetActive(true);
				weaponLevel.SetText(artifact.levelLabel);
			    transcendLevel.gameObject.SetActive(!string.IsNullOrEmpty(artifact.transcendLabel));
                transcendLevel.text = artifact.transcendLabel;
			}
        }

		public Artifact GetArtifact(bool isDress)
		{
			return isDress ? dress : artifact;
		}

		public string GetPositionString(ListViewBase[] parents)
		{
			var names = new List<string>();
			foreach (MasterArtifact.Position name in System.Enum.GetValues(typeof(MasterArtifact.Position)))
			{
				if (!MasterArtifact.IsHidePosition(name))
				{
					names.Add(name.ToString());
				}
			}

			// The row's index in parents must follow the order of the non-hidden Position values:
			// the row at index 2 gets the third visible position name.
			var index = System.Array.IndexOf(parents, this);
			return names[index];
		}

        /// <summary>
        /// The level line is hidden either way; a null dress grays the row, while a dress shows its
        /// own name in LemonChiffon and its transcend label.
        /// </summary>
        public void SetDress(Artifact artifact)
		{
			dress = artifact;

			if (artifact == null)
			{
				weaponName.color = Color.gray;
				weaponIcon.color = Color.gray;
				weaponIconBg.color = Color.gray;
				transcendLevel.gameObject.SetActive(false);
			}
			else
			{
				weaponName.SetText(artifact.Master.GetNameForGender(artifact.GetGender()));
				weaponName.SetTextColor(TextViewSetting.FontColor.LemonChiffon);
				weaponIcon.color = Color.white;
				weaponIconBg.color = Color.white;
				transcendLevel.gameObject.SetActive(!string.IsNullOrEmpty(artifact.transcendLabel));
				transcendLevel.text = artifact.transcendLabel;
			}

			weaponLevel.gameObject.SetActive(false);
		}

		public void ChangeDressColor()
		{
			weaponName.SetTextColor(TextViewSetting.FontColor.LemonChiffon);
		}
	}
}
