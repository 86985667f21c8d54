/*
 * Confirm dialog for learning one skill from a skill tree node. OnLoad reads the node, its Enable
 * state and the job id, looks up the master Skill, fills the icon, name, MP cost and description,
 * and then has SetButtonEnabled map the Enable state onto the button and SP labels.
 * OnClickLearnButton sends the learn request, reloads the user, sets isLearn and closes the
 * dialog. After the close animation, OnUnloadAnimationCompleted runs onSkillLearn only when
 * isLearn is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Controller;
using App.Model;
using App.Model.Master;
using App.Service;
using App.Util;
using Sy.Util;
using BattleServer.Shared.Logic;
using App.View.Common.Button;
using App.View.Common;
using UnityEngine;

namespace App.Controller
{
    using Skill = App.Model.Master.Skill;
public class SkillLearnConfirmDialog : DialogController
{
	[SerializeField]
	private UISprite icon;
	[SerializeField]
	private TextView name;
	[SerializeField]
	private TextView mp;
	[SerializeField]
	private TextView description;
	[SerializeField]
	private ButtonBase button;
	[SerializeField]
	private TextView buttonText;
	[SerializeField]
	private TextView spLabel;
	[SerializeField]
	private TextView sp;
	
	/// <summary>
	/// Must be assigned before a learn succeeds, because it is invoked without a null check once
	/// the dialog closes.
	/// </summary>
	public Func<SkillTree, IEnumerator> onSkillLearn;
	private bool isLearn = false;
	private SkillTree skillTree;
	private Skill skill;
    private int jobId;


	public override IEnumerator OnLoad(ControllerRequest request)
	{
        skillTree = request.Get<SkillTree>("tree");
        SkillTree.Enable enable = request.Get<SkillTree.Enable>("enable");
        jobId = request.Get<int>("jobId");
        skill = SkillCacher.Instance().FindMasterFromID(skillTree.skill_id);
		// Reset on every load, so a reopened dialog does not replay an earlier learn.
		isLearn = false;
		
		icon.atlas = skill.GetAtlas(null);
		icon.spriteName = skill.icon;
		name.text = skill.name;
		mp.text = Localization.Get("MpCostLable") + skill.mp.ToString();
		// Passive skills show no MP cost.
		if (skill.type == Skill.Type.passive)
		{
			mp.text = string.Empty;
		}
		description.text = skill.description;
		button.GetComponent<UIButtonAnimation>().enabled = true;
		this.SetButtonEnabled(enable);
		
		yield return 0;
	}

	private void SetButtonEnabled(SkillTree.Enable enable)
	{
		bool enabled = false;
		string buttonTextString = Localization.Get("SkillLearn");
		string spLabelText = Localization.Get("cost_learn_sp");
		TextViewSetting.FontColor spLabelColor = TextViewSetting.FontColor.LightGreen;
		string spNumber = string.Empty;
		TextViewSetting.FontColor spColor = TextViewSetting.FontColor.White;
		// can/read: enabled, SP cost shown. done: disabled, "learned" text, no label or number.
		// lack: disabled, cost in red. restrict: disabled, unreached text in red, no number.
		switch (enable)
		{
			case SkillTree.Enable.can:
			case SkillTree.Enable.read:
				enabled = true;
                spNumber = skillTree.point.ToString();
				break;
			case SkillTree.Enable.done:
				buttonTextString = Localization.Get("SkillLearned");
				spLabelText = string.Empty;
				break;
			case SkillTree.Enable.lack:
                spColor = TextViewSetting.FontColor.Red;
                spNumber = skillTree.point.ToString();
				break;
			case SkillTree.Enable.restrict:
				spLabelText = Localization.Get("SkillUnreached");
                spLabelColor = TextViewSetting.FontColor.Red;
				break;
		}

		button.buttonEnabled = enabled;
		button.Text = buttonTextString;
		this.buttonText.SetTextColor(enabled ? TextViewSetting.FontColor.Black : TextViewSetting.FontColor.White);
		spLabel.text = spLabelText;
		spLabel.SetTextColor(spLabelColor);
		sp.text = spNumber;
		sp.SetTextColor(spColor);
		// Centres the label and the number as one block. Empty texts count as width 0; for
		// example, widths 80 and 40 give x = -60.
		spLabel.transform.localPosition = new Vector3(((string.IsNullOrEmpty(spLabel.text) ? 0 : spLabel.width) + (string.IsNullOrEmpty(sp.text) ? 0 : sp.width)) * -0.5f, 0f, 0f);
	}

	public IEnumerator OnClickLearnButton()
	{
		// Disabling the close button first stops a second tap from sending the request twice.
		if (!closeDialogButton.buttonEnabled)
        {
            yield break;
        }
		closeDialogButton.buttonEnabled = false;

        SkillService skillService = new SkillService();
        yield return CoroutineWrapper.BeginCoroutine(skillService.RequestLearn(new Dictionary<string, string>
        { { "skill_id", skill.id.ToString() }, {"job_id", jobId.ToString() } }), this);
		yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);

		this.isLearn = true;
        // Clears the read mark for this node after learning.
        SySkill.SetIsRead(this.skillTree.job_id, this.skillTree.node_id, false);
		Global.SceneManager.CloseDialog(this);
    }
	
	protected override IEnumerator OnUnloadAnimationCompleted()
	{
		// When the dialog is already inactive, only the background and the dialog state are reset;
		// the learn callback and the base unload are skipped.
		if (!gameObject.activeInHierarchy)
		{
			Global.SceneManager.SwapDialogBackgroundDepth();
			Global.SceneManager.DisableDialog(this);
			yield break;
		}

		if (this.isLearn)
		{
			yield return CoroutineWrapper.BeginCoroutine(this.onSkillLearn(this.skillTree), this);
		}
		yield return CoroutineWrapper.BeginCoroutine(base.OnUnloadAnimationCompleted(), this);
	}
}
}
