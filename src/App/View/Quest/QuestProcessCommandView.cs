using System.Collections.Generic;
using UnityEngine;
using BattleClient.Logic;

namespace App.View.Quest
{
	using Artifact = App.Model.Artifact.Artifact;
	/// <summary>
	/// The player's command slot in battle: a row of skill icons, the weapon's special skill icons
	/// and the auto attack icon. Each shown icon keeps the index of its skill in the player's skill
	/// list (SlotIndex), which is the index the other members take.
	/// </summary>
	public class QuestProcessCommandView : QuestProcessCommandViewBase
	{
		[SerializeField]
		private QuestProcessCommandIconView[] commandIcons;			// 通常スキル.
		[SerializeField]
		private QuestProcessCommandIconView[] specialCommandIcons;	// 武器の特技.
		[SerializeField]
		private QuestProcessAutoAttackIconView autoAttackIcon;

		private bool canUseSkill = true;
		private int mp;
		private int skillTokenCount;

		public QuestProcessAutoAttackIconView AutoAttackIcon
		{
			get { return autoAttackIcon; }
		}

		/// <summary>
		/// False while the buttons are disabled (SetButtonsEnabled).
		/// </summary>
		public bool CanUseSkill
		{
			get { return canUseSkill; }
		}

		/// <summary>
		/// Shows the skill list: the skills of the main weapon come last and go to the special
		/// icons, the others to the normal icons in order; an empty skill hides its icon, as do
		/// icons past the list.
		/// </summary>
		public void ShowAllCommandIcons(BattleSkill[] skills, Dictionary<string, Artifact> artifacts, int mp, int skillTokenCount)
		{
			int specialCount = 0;
			Artifact weapon;
			if (artifacts != null && artifacts.TryGetValue(App.Model.Master.Artifact.Position.mainweapon.ToString(), out weapon) &&
				weapon != null && weapon.Master.activeSkillIds != null)
			{
				specialCount = weapon.Master.activeSkillIds.Length;
			}
			int normalCount = Mathf.Max(skills.Length - specialCount, 0);

			for (int i = 0; i < commandIcons.Length; i++)
			{
				if (i < normalCount && skills[i] != null)
				{
					ShowCommandIcon(i, skills[i], !skills[i].Model.Data.IsOpen);
				}
				else
				{
					HideCommandIcon(i);
				}
			}
			for (int i = 0; i < specialCommandIcons.Length; i++)
			{
				var skill = normalCount + i < skills.Length ? skills[normalCount + i] : null;
				if (skill != null)
				{
					ShowSpecialCommandIcon(i, skill, !skill.Model.Data.IsOpen);
				}
				else
				{
					specialCommandIcons[i].skillId = -1;
					specialCommandIcons[i].Hide();
				}
			}
			SetMP(mp);
			SetSkillTokenCount(skillTokenCount);
		}

		public void ShowCommandIcon(int index, BattleSkill skill, bool isLock)
		{
			SetIcon(commandIcons[index], skill, isLock, false);
		}

		public void ShowSpecialCommandIcon(int index, BattleSkill skill, bool isLock)
		{
			SetIcon(specialCommandIcons[index], skill, isLock, true);
		}

		public void HideCommandIcon(int index)
		{
			commandIcons[index].skillId = -1;
			commandIcons[index].Hide();
		}

		/// <summary>
		/// The tutorial shows a slot with only an icon, before its skill is there.
		/// </summary>
		public void ShowTutorialIcon(int index, string iconName)
		{
			var icon = commandIcons[index];
			icon.IsOpen = true;
			icon.SetIcon(iconName);
			icon.Show();
		}

		public void HideTutorialIcon(int index)
		{
			var icon = commandIcons[index];
			icon.IsOpen = false;
			icon.Hide();
		}

		/// <summary>
		/// The skill index of the shown icon that is obj, or -1 when obj is none of them.
		/// </summary>
		public int FindSlotIndex(GameObject obj)
		{
			var icon = FindIcon(a => a.gameObject == obj);
			return icon != null ? icon.SlotIndex : -1;
		}

		public bool IsLock(int index)
		{
			var icon = FindIcon(a => a.SlotIndex == index);
			return icon != null && icon.IsLock;
		}

		public void SetLockIcon(int skillId, bool isLock)
		{
			foreach (var icon in ShownIcons())
			{
				if (icon.skillId == skillId)
				{
					icon.IsLock = isLock;
				}
			}
			UpdateButtons();
		}

		/// <summary>
		/// Locks again every skill that is not open by itself (one that another skill releases).
		/// </summary>
		public void SetLockAllCloseSkills()
		{
			if (character == null) return;
			foreach (var skill in character.SkillList)
			{
				if (skill != null && !skill.Model.Data.IsOpen)
				{
					SetLockIcon(skill.Model.Data.id, true);
				}
			}
		}

		public void SetButtonsEnabled(bool enabled)
		{
			canUseSkill = enabled;
			autoAttackIcon.IsGrayOut = !enabled;
			UpdateButtons();
		}

		public void SetMP(int mp)
		{
			this.mp = mp;
			UpdateButtons();
		}

		public void SetSkillTokenCount(int count)
		{
			skillTokenCount = count;
			UpdateButtons();
		}

		public void UpdateItemCount(int index, int count)
		{
			var icon = FindIcon(a => a.SlotIndex == index);
			if (icon == null) return;
			icon.ItemCount = count;
			UpdateButtons();
		}

		/// <summary>
		/// Every shown icon waits the common wait; the icon of index waits its own cool wait when
		/// that is longer.
		/// </summary>
		public void Recharge(float commonWait, float coolWait, int index)
		{
			foreach (var icon in ShownIcons())
			{
				icon.Recharge(icon.SlotIndex == index ? Mathf.Max(commonWait, coolWait) : commonWait);
			}
		}

		/// <summary>
		/// Drops the charge of the icon of index, so that the next Recharge starts it anew.
		/// </summary>
		public void CommandCancel(int index)
		{
			var icon = FindIcon(a => a.SlotIndex == index);
			if (icon != null) icon.ChargeFull();
		}

		public void RechargeAutoAttack(float duration)
		{
			autoAttackIcon.Recharge(duration);
		}

		private void SetIcon(QuestProcessCommandIconView icon, BattleSkill skill, bool isLock, bool isSpecial)
		{
			var data = skill.Model.Data;
			icon.IsSpecial = isSpecial;
			icon.IsLock = isLock;
			icon.SlotIndex = skill.Model.SlotID;
			icon.skillId = data.id;
			icon.CommandName = data.name;
			icon.Description = data.description;
			if (data.isItem)
			{
				icon.ItemCount = skill.Model.ItemCount;
			}
			else
			{
				icon.MagicCost = data.mp;
			}
			icon.SkillTokenCount = data.skill_token_cost;
			icon.Show();
			UpdateButtons();
		}

		/// <summary>
		/// A shown icon can be pressed while the buttons are enabled and the player has the MP,
		/// the skill tokens or the items that its skill costs.
		/// </summary>
		private void UpdateButtons()
		{
			foreach (var icon in ShownIcons())
			{
				bool enough = icon.SkillTokenCount <= skillTokenCount &&
					(icon.CommandType == QuestProcessCommandIconView.Type.Item ? icon.ItemCount > 0 : icon.MagicCost <= mp);
				icon.buttonEnabled = canUseSkill && enough;
			}
		}

		private QuestProcessCommandIconView FindIcon(System.Predicate<QuestProcessCommandIconView> match)
		{
			return ShownIcons().Find(match);
		}

		private List<QuestProcessCommandIconView> ShownIcons()
		{
			var icons = new List<QuestProcessCommandIconView>(commandIcons);
			icons.AddRange(specialCommandIcons);
			return icons.FindAll(a => a.gameObject.activeSelf && a.skillId >= 0);
		}
	}
}
