/*
 * Binds an array of equipped skills to a fixed list of slot views. The array is walked from its
 * last element to its first, while slots fill from index 0, and unused slots are hidden. ready
 * stays false until the pass completes, and it remains false when the bound data is null.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using App.Model;
using App.View.Common.Bind;
using BattleServer.Shared.Logic;


namespace App.View.Skill
{
	[RequireComponent(typeof(UIGrid))]
	public class SkillIconsView : BindSingleView
	{
		[SerializeField] private List<SkillSlotView> skillIcons;
		
		public override void Awake()
		{
			base.Awake();
		}

		public override void UpdateView()
		{
			
			ready = false;
			var data = (Model.Skill[])Get(BindPath);
			if (data == null)
			{ 
				return;
			}

			int count = 0;
			// 複数のスキルを装備していた場合、下から詰める
			var length = (data.Length > skillIcons.Count) ? skillIcons.Count : data.Length;
			// For example, 3 skills and 4 slots give slot 0 = data[2], slot 1 = data[1], slot 2 =
			// data[0], and slot 3 hidden.
			for (int i = length - 1; i >= 0; i--)
				{
				var master = MasterCacher<SkillCacher, Model.Master.Skill>.Instance().FindMasterFromID(data[i].id);
				if(master == null)
				{
					// An id of 0 makes SkillSlotView hide the icon and light.
					master = new Model.Master.Skill();
					// スキルDBにない場合は強制で空表示にする
					master.id = 0;
				}
				skillIcons[count].UpdateWidget(master);
				skillIcons[count].gameObject.SetActive(true);
				count++;
			}
			for (var i = count; i < skillIcons.Count; i++)
			{
				skillIcons[i].gameObject.SetActive(false);
			}
			ready = true;
		}
	}
}
