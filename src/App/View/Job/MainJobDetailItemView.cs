/*
 * Shows one main job in the job change list, as learned or locked, and reports selection to the
 * job change dialog. UpdateWidget stores the master job and clears the optional panels.
 * checkButtonStatus then decides from the player's learned jobs which display to build. Locked
 * jobs list up to two parent-job requirements and hide the radio button, which makes OnClick
 * ignore them. ToSelectedJob and IsSelected both use the radio-checked object as the selection
 * state.
 */
using App.Controller;
using App.Model;
using App.Util;
using UnityEngine;

using SceneManager = App.Util.SceneManager;
using System;
using App.View.Common;
using App.Controller.Job;
using BattleServer.Shared.Logic;
using App.Model.Master;

namespace App.View.Job
{
    public class MainJobDetailItemView : ListViewBase
    {
        [SerializeField] private JobIconSpriteView jobIcon;
        [SerializeField] private TextView jobName;
        [SerializeField] private TextView jobLevel;
        [SerializeField] private TextView jobNextExpLabel;
        [SerializeField] private TextView jobNextExp;
        [SerializeField] private UnityEngine.GameObject jobNextExpIcon;
        [SerializeField] private UnityEngine.GameObject radioButton;
        [SerializeField] private UnityEngine.GameObject radioChecked;
        [SerializeField] private UnityEngine.GameObject unlockButton;
        [SerializeField] private TextView JobUnlockConditionJob1;
        [SerializeField] private TextView JobUnlockConditionJob2;
        [SerializeField] private TextView JobUnlockConditionLevel1;
        [SerializeField] private TextView JobUnlockConditionLevel2;
        [SerializeField] private TextView jobUnlockLabel;
        [SerializeField] private TextView jobUnlockLabel2;
        [SerializeField] private UITable infoTable;
        [SerializeField] private UnityEngine.GameObject panel1;
        [SerializeField] private UnityEngine.GameObject panel2;
        [SerializeField] private UnityEngine.GameObject panel3;
        [SerializeField] private UnityEngine.GameObject panel4;
        [SerializeField] private UnityEngine.GameObject unlockIconSprite;
        [SerializeField] private UnityEngine.GameObject shineEffect;
        #region Model
        private Model.Master.Job jobModel;
        #endregion

        #region Controller
        private JobChangeDialogController _jobChangeDialogController;
        /// <summary>
        /// Looks up the owning controller once and caches it. If the owner is not a
        /// JobChangeDialogController, the cached value stays null and is looked up again on each
        /// access.
        /// </summary>
        private JobChangeDialogController jobChangeDialogController
        {
            get
            {
                if(this._jobChangeDialogController == null)
                {
                    this._jobChangeDialogController = this.GetController() as JobChangeDialogController;
                }
                return this._jobChangeDialogController;
            }
        }
        #endregion

        /// <summary>
        /// Re-evaluates learned or locked state without clearing the radio check, so a selected row
        /// keeps its check mark but loses its shine effect.
        /// </summary>
        public override void UpdateView() 
        {
            checkButtonStatus();
        }

        public override void UpdateWidget(ModelBase model)
        {
            // A null model leaves the row as it was. The job from the previous binding is still
            // used by UpdateView and OnClick.
            if (model == null) return;
            base.UpdateWidget(model);

            // Panels 2 to 4 and the check mark are hidden so that a reused row starts clean. The
            // display builders turn on only the panels they need.
            panel2.SetActive(false);
            panel3.SetActive(false);
            panel4.SetActive(false);
            radioChecked.SetActive(false);

            var viewmodel = model as Model.Master.Job;
            this.jobModel = viewmodel;

            jobIcon.JobID = viewmodel.id;
            jobName.text = viewmodel.name;

            checkButtonStatus();
        }

        /// <summary>
        /// Resets the button states first, then looks up the learned entry for this job. The job's
        /// CanChange rule, applied to the player's jobs, decides between the learned display and
        /// the locked display.
        /// </summary>
        private void checkButtonStatus()
        {
            this.radioButton.SetActive(true);
            this.unlockButton.SetActive(false);
            this.unlockIconSprite.SetActive(true);
            this.shineEffect.SetActive(false);
            
            var learnedJob = Array.Find(Global.UserService.OwnUser.status.jobs, a => a.job_id == jobModel.id);
           
            if (jobModel.CanChange(Global.UserService.OwnUser.status.jobs))
            {
                setLearnedJobDisplay(learnedJob,jobModel);
            }
            else
            {
                setLockJobDisplay(jobModel);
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

        /// <summary>
        /// A changeable job that has no learned entry is shown as level 1 with 0 exp. At max level
        /// the row turns yellow and shows " - ". Otherwise it shows the exp still needed for the
        /// next level. For example, at level 3 with 150 exp and 400 exp in the level 4 record, it
        /// shows 250. An empty label means no record exists for the next level.
        /// </summary>
        private void setLearnedJobDisplay(JobModel job, Model.Master.Job job_master)
        {
            this.jobLevel.gameObject.SetActive(true);
            int currentLevel = job == null?1:job.job_level;
            int currentExp = job == null?0:job.exp;
            
            jobLevel.text = "Lv." + (job_master.level_max == currentLevel? "Max" : currentLevel.ToString());

            this.jobNextExpLabel.gameObject.SetActive(true);
            unlockButton.SetActive(false);

            if (job_master.level_max == currentLevel)
            {
                jobNextExpIcon.SetActive(false);
                jobName      .SetTextColor(TextViewSetting.FontColor.Yellow);
                jobLevel     .SetTextColor(TextViewSetting.FontColor.Yellow);
                jobNextExpLabel.SetTextColor(TextViewSetting.FontColor.Yellow);

                jobNextExp   .SetText(" - ").SetTextColor(TextViewSetting.FontColor.Yellow);
            }
            else
            {
                jobNextExpIcon.SetActive(true);
                jobName      .SetTextColor(TextViewSetting.FontColor.White);
                JobLevel master_w = ArrayMasterCacher<JobLevelCacher, JobLevel>.Instance().FindFromJobIdAndLevel(job_master.id,currentLevel+1);
                this.jobNextExp.enabled = true;
                this.jobNextExp.text = master_w == null ? string.Empty : (master_w.exp - currentExp).ToString();
            }

            jobIcon.SetIconToWhite();

            panel4.SetActive(true);
        }

        /// <summary>
        /// Hiding the radio button is what blocks selection in OnClick.
        /// </summary>
        private void setLockJobDisplay(Model.Master.Job job_master)
        {
            this.unlockButton.SetActive(true);
            this.radioButton.SetActive(false);

            setJobUnlockConditionDisplay(job_master);

            jobName.SetTextColor(TextViewSetting.FontColor.Gray);
            jobIcon.SetIconToGray();

            unlockButton.GetComponentInChildren<TextView>().SetTextColor(TextViewSetting.FontColor.DimGray);
        }

        /// <summary>
        /// Parent requirement 1 fills panel 2 and requirement 2 fills panel 3. Any further parents
        /// are not shown. A requirement is drawn red when the player has not learned that parent
        /// job or has a lower level than required, and white otherwise.
        /// </summary>
        private void setJobUnlockConditionDisplay(Model.Master.Job job_master)
        {
            this.jobLevel.gameObject.SetActive(false);

            if (job_master.parents.Length > 0)
            {
                this.jobUnlockLabel.gameObject.SetActive(true);

                panel2.SetActive(true);

                Model.Master.Job parentJob = MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(job_master.parents[0].parent_id);
                this.JobUnlockConditionJob1.text = parentJob.name;
                this.JobUnlockConditionLevel1.text = "Lv." + job_master.parents[0].parent_level.ToString();

                var learned_job = Array.Find(Global.UserService.OwnUser.status.jobs, a => a.job_id == job_master.parents[0].parent_id);

                TextViewSetting.FontColor masterFontColor = TextViewSetting.FontColor.White;
                if (learned_job == null || learned_job.level < job_master.parents[0].parent_level)
                {
                    masterFontColor = TextViewSetting.FontColor.Red;
                }
                this.JobUnlockConditionJob1.SetTextColor(masterFontColor);
                this.JobUnlockConditionLevel1.SetTextColor(masterFontColor);
            }

            if (job_master.parents.Length > 1)
            {
                this.panel3.SetActive(true);

                // With a second requirement row, the info table's padding and vertical position
                // are changed to make room for it.
                this.infoTable.padding.y = 2;
                var position2 = this.infoTable.transform.localPosition;
                position2.y = 29;
                this.infoTable.transform.localPosition = position2;

                this.jobUnlockLabel2.gameObject.SetActive(true);

                Model.Master.Job parentJob = MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(job_master.parents[1].parent_id);
                this.JobUnlockConditionJob2.text = parentJob.name;
                this.JobUnlockConditionLevel2.text = "Lv." + job_master.parents[1].parent_level.ToString();

                var learned_job = Array.Find(Global.UserService.OwnUser.status.jobs, a => a.job_id == job_master.parents[1].parent_id);

                TextViewSetting.FontColor masterFontColor2 = TextViewSetting.FontColor.White;
                 if (learned_job == null || learned_job.level < job_master.parents[1].parent_level)
                 {
                     masterFontColor2 = TextViewSetting.FontColor.Red;
                 }
                this.JobUnlockConditionJob2.SetTextColor(masterFontColor2);
                this.JobUnlockConditionLevel2.SetTextColor(masterFontColor2);
            }
        }

        /// <summary>
        /// Taps on locked jobs are ignored. Learned jobs are passed to the dialog controller by job
        /// id.
        /// </summary>
        public void OnClick()
        {
            if (!this.radioButton.activeSelf) return;

            this.jobChangeDialogController.ToSelectedMainJob(this.jobModel.id);
        }

        public int JobId {
            get {
                return this.jobModel.id;
            }
        }
        public bool IsSelected {
            get {
                return this.radioChecked.activeSelf;
            }
        }
    }
}
