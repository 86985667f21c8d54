/*
 * Handles one tab per motion type. It loads the owned poses and lists one weapon entry for each
 * type/subtype pair. It also lists the motions of the chosen weapon that match this tab's motion
 * type. Choices collect in savePoseList until SetRequest sends them and merges them into the
 * user's pose ids, replacing ids that share type, subtype and motion type. Reset clears them and
 * redraws.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

using UnityEngine;
using BattleServer.Shared.Logic;
using App.View.Common;
using App.View.Common.Button;
using App.Model.Master;
using App.View.Option;
using App.Util;
using Sy.Util;
using App.View.Actor;

namespace App.Controller.Option
{
    public class OptionPoseTabController : TabController
    {
        /// <summary>
        /// Compared by ToString name against the master motion_type string, so these names must
        /// match the master data.
        /// </summary>
        private enum MotionType
        {
            MenuIdle = 0,
            MenuTapAction,
            Pose,
        };

        [SerializeField]
        private MotionType motionType = MotionType.MenuIdle;

        [SerializeField]
        protected ScrollView motionScrollView;

        [SerializeField]
        protected ScrollView weaponScrollView;

        /// <summary>
        /// Pose highlighted in the motion list; Reset reuses it to pick which weapon group to
        /// redraw.
        /// </summary>
        private Model.Master.Pose currentPose;
        /// <summary>
        /// Unsaved choices; SelectMotion keeps at most one for each type, subtype and motion type.
        /// </summary>
        private List<Model.Master.Pose> savePoseList = new List<Model.Master.Pose>();
        /// <summary>
        /// All owned poses in server order, resolved through the master cache.
        /// </summary>
        private Model.Master.Pose[] possessionPoseList;

        /// <summary>
        /// Type and subtype together form the weapon group; motion type is not compared.
        /// </summary>
        private bool IsSameType(Model.Master.Pose pose1,Model.Master.Pose pose2)
        {
            return pose1.subtype == pose2.subtype && pose1.type == pose2.type;
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var poseService = new Service.PoseService();
            yield return CoroutineWrapper.BeginCoroutine(poseService.RequestPoseList());

            possessionPoseList = System.Array.ConvertAll(poseService.pose.list,
                a => MasterCacher<PoseCacher, Model.Master.Pose>.Instance().FindFromID(a));
            
            var poses = new List<Model.Master.Pose>();
            foreach (int id in poseService.pose.list)
            {
                var pose = MasterCacher<PoseCacher, Model.Master.Pose>.Instance().FindFromID(id);
                // Keeps the first pose seen per group. For example, A(type 1, sub 2), B(type 1,
                // sub 2), C(type 1, sub 3) gives A and C.
                if(poses.Find(a => IsSameType(a, pose)) != null)
                    continue;

                poses.Add(pose);
            }

            // With no owned poses, nothing is shown and the motion list is not filled.
            if (poses.Count == 0)
                yield break;

            this.weaponScrollView.UpdateView(poses);
            if (weaponScrollView.transform.childCount > 0)
            {
                // Highlights the first weapon entry to match poses[0], which fills the motion list
                // next.
                weaponScrollView.transform.GetChild(0).gameObject.GetComponent<OptionPoseWeaponListItemView>().Select();
            }

            UpdateMotionList(poses[0]);
        }

        public void UpdateMotionList(Model.Master.Pose pose)
		{
            // The pose to highlight is chosen in order: an unsaved choice, then the user's saved
            // poses, then the master default.
            currentPose = null;
            var poses = Array.FindAll(possessionPoseList,
                a => a.motion_type == motionType.ToString() && IsSameType(a,pose)
                );

			motionScrollView.UpdateView(poses);

            //決まったモーションが有る場合はそれ
            foreach (var p in poses)
            {
                // The first candidate that is also in savePoseList wins.
                currentPose = savePoseList.Find(a => a == p);
                if(currentPose != null)
                    break;
            }
            
			// 未保存の選択が無ければユーザー設定から探す
            if (currentPose == null)
            {
                foreach (var p in poses)
                {
                    // The user's saved pose ids are checked for each candidate in list order, and
                    // the first match is used.
                    int index = System.Array.FindIndex(Global.UserService.OwnUser.status.poses, a=> a == p.id);
                    if (index >= 0)
                    {
                        currentPose = MasterCacher<PoseCacher, Model.Master.Pose>.Instance().FindFromID(Global.UserService.OwnUser.status.poses[index]);
                        break;
                    }
                }
            }

            if(currentPose == null){
                // Stays null when no candidate is marked default, and then no row is selected.
                currentPose = Array.Find(poses, a => a.is_default != 0);
            }
		
			for(int i = 0; i < motionScrollView.transform.childCount; i++)
			{
				var obj = motionScrollView.transform.GetChild(i).gameObject;
				var view = obj.GetComponent<OptionPoseListItemView>();
				
				if(view.poseModel == currentPose)
				{
					view.Select();
					break;
				}
			}
        }

        public void SelectMotion(Model.Master.Pose pose)
        {
            // Drops the earlier choice for the same group and motion type. For example, picking X
            // and then Y in the same slot leaves only Y.
            var removedPose = savePoseList.Find(a=> IsSameType(a, pose) && a.motion_type == pose.motion_type);
            if (removedPose != null)
            {
                savePoseList.Remove(removedPose);
            }
            
            if (!savePoseList.Contains(pose))
            {
                savePoseList.Add(pose);
            }
        }

        public void Save()
        {
            ((OptionPoseController)GetParentController()).SaveAndClose();
        }

        public IEnumerator SetRequest()
        {
            var poseService = new Service.PoseService();
            // Only the unsaved choices' ids are sent; the merged list is built locally afterwards.
            yield return CoroutineWrapper.BeginCoroutine(poseService.SetPose(savePoseList.ConvertAll( a=> a.id).ToArray()));
            var newPoses = new List<int>();

            // Keeps existing ids whose slot got no new choice and drops ids the master cache
            // cannot resolve. New choices are appended after them.
            foreach (var id in Global.UserService.OwnUser.status.poses)
			{
                var pose = MasterCacher<PoseCacher, Model.Master.Pose>.Instance().FindFromID(id);
			    if (pose == null)
                    continue;
                
			    var new_pose = savePoseList.Find(a=> IsSameType(a, pose) && a.motion_type == pose.motion_type);
			    if (new_pose == null)
			    {
                    newPoses.Add(id);
			    }
			}

			savePoseList.ForEach(a => newPoses.Add(a.id));
            Global.UserService.OwnUser.status.poses = newPoses.ToArray();

            // The cached avatar is re-posed only if one exists.
            var go = SySingleton<AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid);
            if (go != null)
            {
                yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<AvatarCache>.Instance.PoseSetting(Global.UserService.OwnUser.status, go));
            }

            // Cleared so a later save sends only choices made after this one.
            savePoseList.Clear();
        }

        public void Reset()
        {
			savePoseList.Clear();
            // Redraws the current pose's group without the discarded choices. The message key is
            // built from the motion type name, for example OptionDialogPosePoseReset.
            UpdateMotionList(currentPose);

            string message = string.Format("OptionDialogPose{0}Reset", motionType.ToString());
            CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(message, "ok"));
        }
    }
}
