/*
 * Fills one equipment row of a helper's info from a HelperArtifact, looking up its artifact master
 * by id to show the localized type, the name for the own user's avatar gender, the level and the
 * transcend count.
 */
using App.Model.Artifact;
using App.Model;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using UnityEngine;

namespace App.View.WorldMap
{
	using Artifact = App.Model.Master.Artifact;
	public class HelperEquipmentChild : ListViewBase
	{
		
		[SerializeField] private UILabel typeLabel;
		[SerializeField] private UILabel nameLabel;
		[SerializeField] private UILabel lvLabel;
		[SerializeField] private UILabel transcendLabel;

		public override void UpdateWidget (ModelBase model)
		{
			var equipment = model as HelperArtifact;
			Artifact m = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(equipment.a);
			typeLabel.text = Localization.Get(m.GetTypeLocalizeKey());
			nameLabel.text = m.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
			// A level equal to the master's level_max reads "Lv.Max"; otherwise a level of 12
			// reads "Lv.12".
			lvLabel.text = string.Format("Lv.{0}", equipment.l == m.level_max ? "Max" : equipment.l.ToString());
			// Hidden when tc is zero or less, though its text is still set.
			transcendLabel.gameObject.SetActive(equipment.tc > 0);
			transcendLabel.text = equipment.tc.ToString();
		}
	}
}
