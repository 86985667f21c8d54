/*
 * Drives the friend entrance dialog. OnLoad shows and lays out one of two button rows, chosen by
 * whether the own user's arrival counts flag inspection, then tells the view whether an invitation
 * campaign is running. Each click handler closes this dialog before opening its follow-up dialog.
 */
namespace App.Controller.Quest
{
    using App.Model.Master;
    using App.Util;
    using System;
    using System.Collections;
    using UnityEngine;

    public class FriendEntranceDialogController : EntranceDialogController
    {
        [SerializeField]
        private GameObject[] inspectionList;
        [SerializeField]
        private GameObject[] noInspectionList;
        [SerializeField]
        private View.Common.Button.ButtonBase buttonInvite;
        private float[] inspectionPosition = new float[] { -173.5f, 173.5f };
        private float[] noInspectionPosition = new float[] { -173.5f, 0f, 173.5f };

        public void FootPrintButtonClick()
        {
            this.Close();
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.FootPrintDialog, null, true), null);
        }

        public void FriendButtonClick()
        {
            this.Close();
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.FriendDialog, null, true), null);
        }

        public void InviteButtonClick()
        {
            this.Close();
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.FriendInviteDialog, null, true), null);
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // All no-inspection buttons are hidden first, so in the inspection case the three-slot
            // row stays off.
            foreach (GameObject button in this.noInspectionList)
            {
                button.SetActive(false);
            }
            if (Global.UserService.OwnUser.arrival_counts.isInspection)
            {
                int i = 0;
                while (i < this.inspectionList.Length)
                {
                    GameObject target;
                    target = this.inspectionList[i];
                    target.SetActive(true);
                    // Only x is taken from the table; y is kept and z is forced to 0. For example,
                    // two inspection buttons land at x -173.5 and 173.5.
                    target.transform.localPosition = new Vector3(this.inspectionPosition[i], target.transform.localPosition.y, 0f);
                    i++;
                }
            }
            else
            {
                int i = 0;
                while (i < this.noInspectionList.Length)
                {
                    GameObject target;
                    target = this.noInspectionList[i];
                    target.SetActive(true);
                    target.transform.localPosition = new Vector3(this.noInspectionPosition[i], target.transform.localPosition.y, 0f);
                    i++;
                }
            }
            int campaignIndex;
            // A campaign counts as running when its type and sub_type match and server time lies
            // in [sessionFrom, to]. Both ends are inclusive because the strict comparisons are
            // negated. FindIndex gives -1 when nothing matches, which turns into false below.
            campaignIndex = Array.FindIndex<App.Model.Master.Feature>(Global.FeatureService.featureList, child =>
                child.type == "campaign"
                && child.sub_type == "invitation"
                && !(App.Service.HttpClient.ServerTimeNow < child.sessionFrom)
                && !(App.Service.HttpClient.ServerTimeNow > child.to));
            // The view reads is_campaign from the dispatcher; Notify follows Set so the new value
            // is published.
            this.dispatcher.Set("is_campaign", campaignIndex >= 0);
            this.dispatcher.Notify();
            yield return 0;
        }
    }
}
