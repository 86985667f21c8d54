/*
 * Shows one selectable sub job row in a job change dialog. UpdateWidget stores the Job and calls
 * SetJobData, which either shows the "none" row for id 0 or fills the icon, name and level and
 * decides whether the radio button is visible. The radio button's visibility then drives the
 * colours, the unlock button and whether OnClick does anything. ToSelectedJob switches the checked
 * mark and shine effect on or off, and IsSelected reads that state back.
 */
namespace App.View.Job
{
	using App.Controller.Job;
	using App.Model;
	using App.Model.Master;
	using App.View.Common;
	using System;
	using System.Runtime.CompilerServices;
	using UnityEngine;

	public class SubJobDetailItemView : ListViewBase
	{
		[SerializeField]
		private JobIconSpriteView jobIcon;
		[SerializeField]
		private TextView jobName;
		[SerializeField]
		private TextView jobLevel;
		[SerializeField]
		private GameObject radioButton;
		[SerializeField]
		private GameObject radioChecked;
		[SerializeField]
		private GameObject unlockButton;
		[SerializeField]
		private GameObject shineEffect;
		[SerializeField]
		private GameObject jobNone;
		[SerializeField]
		private GameObject[] jobObjs;
		private JobChangeDialogController _jobChangeDialogController;
		private Job jobModel;

		public override void UpdateView()
		{
		}

		/// <summary>
		/// Looks up the controller on first use and caches it; if the cast fails the field stays
		/// null and the lookup is tried again on the next access.
		/// </summary>
		private JobChangeDialogController jobChangeDialogController
		{
			get
			{
				if (this._jobChangeDialogController == null)
				{
					this._jobChangeDialogController = base.GetController() as JobChangeDialogController;
				}
				return this._jobChangeDialogController;
			}
		}

		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				base.UpdateWidget(model);
				Job job = model as Job;
				this.jobModel = job;
				this.SetJobData();
			}
		}

		public void OnClick()
		{
			if (this.radioButton.activeSelf)
			{
				this.jobChangeDialogController.ToSelectedSubJob(this.jobModel.id);
			}
		}

		public void SetJobData()
		{
			// An id of 0 is shown as the "none" entry, which is always selectable and hides every
			// job-specific object.
			if (this.jobModel.id == 0)
			{
				this.jobNone.SetActive(true);
				this.radioButton.SetActive(true);
				foreach (GameObject jobObj in this.jobObjs)
				{
					jobObj.SetActive(false);
				}
			}
			else
			{
				this.jobNone.SetActive(false);
				this.jobIcon.gameObject.SetActive(true);
				this.jobIcon.JobID = this.jobModel.id;
				this.jobName.text = this.jobModel.name;
				// Null when the user's status has no entry for this job, so the level below falls
				// back to 1.
				JobModel model = Array.Find<JobModel>(Global.UserService.OwnUser.status.jobs, a => a.job_id == this.jobModel.id);
				if (this.jobModel.CanChange(Global.UserService.OwnUser.status.jobs))
				{
					int level = (model != null) ? model.job_level : 1;
					// The level is shown as "Max" only when it equals level_max: with level_max
					// 50, level 50 gives "Lv.Max" and level 12 gives "Lv.12".
					this.jobLevel.text = "Lv." + ((this.jobModel.level_max != level) ? level.ToString() : "Max");
					JobModel mainJob = this.jobChangeDialogController.MainJob;
					// Selectable only when this job is below max level and there is a main job
					// that is a different job and is itself at max level; a main job at level 49
					// of 50 disables every row.
					this.radioButton.SetActive((this.jobModel.level_max > level) && ((mainJob != null) && ((mainJob.job_id != this.jobModel.id) && mainJob.isMaxLevel)));
				}
				else
				{
					this.jobLevel.text = "Lv.--";
					this.radioButton.SetActive(false);
				}
				if (this.radioButton.activeSelf)
				{
					this.jobIcon.SetIconToWhite();
					this.jobName.SetTextColor(TextViewSetting.FontColor.White);
					this.jobLevel.SetTextColor(TextViewSetting.FontColor.Gray);
				}
				else
				{
					this.jobIcon.SetIconToGray();
					this.jobName.SetTextColor(TextViewSetting.FontColor.Gray);
					this.jobLevel.SetTextColor(TextViewSetting.FontColor.Gray);
				}
				// The unlock button is always the opposite of the radio button, so exactly one of
				// the two shows for a real job.
				this.unlockButton.SetActive(!this.radioButton.activeSelf);
			}
		}

		public int JobId
		{
			get
			{
				return this.jobModel.id;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.radioChecked.activeSelf;
			}
		}

		public void ToSelectedJob(bool value)
		{
			if (value)
			{
				this.shineEffect.SetActive(true);
				this.radioChecked.SetActive(true);
			}
			else
			{
				this.shineEffect.SetActive(false);
				this.radioChecked.SetActive(false);
			}
		}
	}
}
