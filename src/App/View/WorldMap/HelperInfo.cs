/*
 * Shows one helper in a list: name, job and level, friend and guild badges, last login, comment,
 * status line, up to five skill names tinted by category, avatar and equipment rows. UpdateWidget
 * fills all of it from a HelperModel, keeps that model for Cid and Helper, and resets the row to
 * unselected before passing on to the base. ChangeView decides which of four content blocks is
 * visible. Select and IsSelect keep the selection in the visibility of two buttons.
 */
using App.Controller.WorldMap;
using App.Model;
using App.Model.Master;
using App.Model.Users;
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using System;
using UnityEngine;

namespace App.View.WorldMap
{
	using Job = App.Model.Master.Job;
	using Skill = App.Model.Master.Skill;

	public class HelperInfo : ListViewBase
	{
        /// <summary>
        /// Each value turns on exactly one of the four content objects in ChangeView.
        /// </summary>
        public enum InfoMode
        {
            speak,
            status,
            skill,
            equipment,
        }

        [SerializeField] private AvatarIconView avatarIcon;

        [SerializeField] private UILabel nameLabel;
        [SerializeField] private UILabel jobAndLv;
        [SerializeField] private UIWidget isFriend;
        [SerializeField] private UIWidget isGuildMember;
        [SerializeField] private UILabel lastLogin;
        [SerializeField] private UILabel talk;

        [SerializeField] private UILabel statusLabel;

        [SerializeField] private UILabel skillLabel_1;
        [SerializeField] private UILabel skillLabel_2;
        [SerializeField] private UILabel skillLabel_3;
        [SerializeField] private UILabel skillLabel_4;
        [SerializeField] private UILabel skillLabel_5;

        [SerializeField] private UIButtonAnimation buttonSelect;
        [SerializeField] private UIButtonAnimation buttonDeelect;

        [SerializeField] private GameObject userInfoContent;
        [SerializeField] private GameObject skillContent;
        [SerializeField] private GameObject speakContent;
        [SerializeField] private GameObject statusContent;
        [SerializeField] private GameObject equipmentContent;
        [SerializeField] private HelperEquipmentChild[] equipmentChilds;

        private HelperModel helperModel;

        private int _hp;
        private int _mp;

        /// <summary>
        /// Valid only after UpdateWidget has stored a model; before that helperModel is null.
        /// </summary>
        public int Cid
        {
            get { return this.helperModel.cid; }
        }
        public HelperModel Helper
        {
            get { return this.helperModel; }
        }
		public int hp { get { return _hp; } }
		public int mp { get { return _mp; } }

        public override void UpdateWidget(ModelBase model)
        {
            if (model != null)
            {
                // The model must be a HelperModel; the as cast gives null for any other type.
                HelperModel user = model as HelperModel;
				Job m = MasterCacher<JobCacher, Job>.Instance().FindFromID(user.job_id);
				
				helperModel = user;
				nameLabel.text = user.nm;
				jobAndLv.text = m.shortName + " Lv" + user.lv;

                isFriend.gameObject.SetActive(FriendManager.IsFriend(user.cid));
                // A guild id of 0 is taken as having no guild, so the badge shows only when in a
                // guild whose member list holds this cid.
                isGuildMember.gameObject.SetActive(Global.UserService.OwnGuild.id != 0 && Global.UserService.OwnGuild.member_cids.Contains(user.cid));
				lastLogin.text = UnityUtil.GetLastLoginLabel(user.ad);
				talk.text = user.cm;

                // NGUI color markup: each status entry's label in one color, then its value in
                // white, so label HP and value 1200 become [CDD4AFFF]HP[-][FFFFFF]1200[-]; entries
                // are joined with a full-width space.
                var tmplate = "[CDD4AFFF]{0}[-][FFFFFF]{1}[-]";
                var strs = new System.Collections.Generic.List<string>();

                foreach(var si in user.si)
                {
                    strs.Add(string.Format(tmplate, si.l, si.v));
                }
                statusLabel.text = string.Join("　",strs.ToArray());


                // Slots past the end of skills, or all five when skills is null, are hidden.
                UILabel[] labels = new UILabel[] {skillLabel_1, skillLabel_2, skillLabel_3, skillLabel_4, skillLabel_5};
                for (int i = 0; i < labels.Length; i++) {
                    if (user.skills != null && i < user.skills.Length) {
                        Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(user.skills[i]);
                        // A skill missing from the master skips the slot without touching it, so
                        // the label keeps its earlier state and text.
                        if (skill == null) {
                            continue;
                        }

                        labels[i].gameObject.SetActive(true);
                        labels[i].text = skill.name;
                        // The frame is the first UISprite on the label's object or its children,
                        // inactive ones included; categories not listed are tinted white.
                        UISprite frame = labels[i].gameObject.GetComponentsInChildren<UISprite>(true)[0];
                        switch (skill.category) {
                            case Skill.Category.damage:
                                frame.color = UnityUtil.ConvertToColor("#d1a8a8");
                                break;
                            case Skill.Category.buff:
                                frame.color = UnityUtil.ConvertToColor("#a8a9d1");
                                break;
                            case Skill.Category.debuff:
                                frame.color = UnityUtil.ConvertToColor("#d1a8cf");
                                break;
                            case Skill.Category.heal:
                                frame.color = UnityUtil.ConvertToColor("#a8d1ac");
                                break;
                            case Skill.Category.hate:
                                frame.color = UnityUtil.ConvertToColor("#c2d1a2");
                                break;
                            default:
                                frame.color = Color.white;
                                break;
                        }
                    }else {
                        labels[i].gameObject.SetActive(false);
                    }
                }

                avatarIcon.UpdateWidget(new App.Model.Avatar(user.ai));
                this.SetEquipments(user);
                // Each refresh leaves the row unselected.
                this.Select(false);
                base.UpdateWidget(model);
            }
        }

        /// <summary>
        /// Shows one row per equipped item in wp order and hides the rest; items beyond the number
        /// of rows are not shown.
        /// </summary>
        private void SetEquipments (HelperModel user)
        {
            for (int i = 0; i < equipmentChilds.Length; i++) {
                if (i < user.wp.Length) {
                    equipmentChilds[i].gameObject.SetActive(true);
                    equipmentChilds[i].UpdateWidget(user.wp[i]);
                } else {
                    equipmentChilds[i].gameObject.SetActive(false);
                }
            }
        }

        public void ChangeView(InfoMode mode)
        {
            speakContent.SetActive(mode == InfoMode.speak);
            statusContent.SetActive(mode == InfoMode.status);
            skillContent.SetActive(mode == InfoMode.skill);
            equipmentContent.SetActive(mode == InfoMode.equipment);

            // Only the status block moves the user info down by 18 units; every other mode puts it
            // back at the origin.
            if(mode == InfoMode.status) {
                userInfoContent.transform.localPosition = new Vector3(0f, -18f, 0f);
            }else {
                userInfoContent.transform.localPosition = new Vector3(0f, 0f, 0f);
            }
        }

        /// <summary>
        /// Selection is read back from the button state that Select sets: a hidden select button
        /// means selected.
        /// </summary>
        public bool IsSelect { get { return !buttonSelect.gameObject.activeSelf; } }

        public void Select(bool isSelect)
        {
            buttonSelect.gameObject.SetActive(!isSelect);
            buttonDeelect.gameObject.SetActive(isSelect);
        }
    }
}
