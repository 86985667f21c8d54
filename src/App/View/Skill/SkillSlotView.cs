/*
 * Shows one skill slot's icon, its artifact light and its frame from a master skill model.
 */
using App.Model;
using App.Model.Master;
using App.View.Common;
using App.View.Quest;


namespace App.View.Skill
{
	public class SkillSlotView : ListViewBase
	{
		[UnityEngine.SerializeField] private UISprite icon;
		[UnityEngine.SerializeField] private UISprite frame;
		[UnityEngine.SerializeField] private CommandIconLightView light;   //アーティファクトならば表示させる光,一応  共通が見つからなかったので個別。

		public override void UpdateWidget(ModelBase model)
		{
			this.model = model;

			var master = model as App.Model.Master.Skill;
			// An id of 0 marks an empty slot, such as a skill missing from the master data, so the
			// icon and light are hidden.
			if (master.id == 0)
			{
				icon.gameObject.SetActive(false);
				light.gameObject.SetActive(false);
			}
			else
			{
				icon.atlas = master.GetAtlas();
				icon.spriteName = master.icon;
				icon.gameObject.SetActive(true);
				// The light is shown only for skills used as artifacts, and the frame only for
				// anima skills.
				light.gameObject.SetActive(master.use_type == App.Model.Master.Skill.SkillUseType.artifact);
				frame.gameObject.SetActive(master.isAnimaSkill);
			}
			
		}

	}
}
