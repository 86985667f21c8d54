/*
 * Drives the lobby depart button. Three setters store state and then rebuild the label from the
 * combined ready, leader and stage values. The ready flag flips an icon with a tween, and a leader
 * with a stage selected sees that stage's AP cost in place of the label. For labyrinth stages the
 * cost comes from a server request, and a result that arrives after Stage has changed is dropped.
 */
namespace App.View.Quest
{
    using App.Model.Master;
    using App.Util;
    using System.Collections;
    using App.View.Common;
    using App.View.Common.Button;
    using Holoville.HOTween;
    using UnityEngine;

    public class GotoBattleButtonView : ButtonBase
    {
        /// <summary>
        /// Duration in seconds of the icon flip tween.
        /// </summary>
        private const float SPEED = 0.28f;
        [SerializeField]
        private GameObject costObject;
        [SerializeField]
        private TextView departureLabel;
        [SerializeField]
        private GameObject departuresButtonIcon;
        [SerializeField]
        private TextView costLabel;
        private bool isReady;
        private bool isLeader;
        private Stage stage;

        /// <summary>
        /// A leader sees either the depart text or a not-selected prompt, depending on the stage,
        /// and the ready flag is ignored. Other members toggle between enter and cancel according
        /// to their ready state.
        /// </summary>
        private static string GetDepaturesButtonLabelText(bool isReadyToDepart, bool isLeader, bool isSelectedStage)
        {
            if (isLeader)
            {
                return Localization.Get(isSelectedStage ? "QuestLobbyButtonLabelDepart" : "QuestLobbyButtonLabelNotSelectedStage");
            }
            return Localization.Get(isReadyToDepart ? "QuestLobbyButtonLabelCancel" : "QuestLobbyButtonLabelEnter");
        }

        public void ChangeText(bool isReadyToDepart, bool isLeader, bool isSelectedStage)
        {
            this.departureLabel.text = GetDepaturesButtonLabelText(isReadyToDepart, isLeader, isSelectedStage);
        }

        /// <summary>
        /// Any running tween is killed and the scale reset to one, so each flip starts from a known
        /// state. Ready mirrors the icon to x scale -1; not ready returns it to 1.
        /// </summary>
        private void ChangeReadyState(bool isReady)
        {
            if (HOTween.IsTweening(this.departuresButtonIcon.transform))
            {
                HOTween.Kill(this.departuresButtonIcon.transform);
                this.departuresButtonIcon.transform.localScale = Vector3.one;
            }
            HOTween.To(this.departuresButtonIcon.transform, SPEED, new TweenParms().Prop("localScale", new Vector3(isReady ? -1f : 1f, 1f, 1f), false).Ease(EaseType.EaseInBack));
        }

        private void UnselectStage()
        {
            this.costObject.SetActive(false);
            this.departureLabel.gameObject.SetActive(true);
        }

        private IEnumerator SelectStage(Stage stage)
        {
            // Non-leaders never see the cost, and the IsLeader setter hides it again when
            // leadership is lost.
            if (!this.isLeader)
            {
                yield break;
            }
            this.costObject.SetActive(true);
            this.departureLabel.gameObject.SetActive(false);
            int num = 0;
            if (stage.area.world.IsLabyrinthWorld)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestLabyrinthStage(stage.id), this);
                // Stage may have been reassigned during the request. The reference comparison
                // drops the answer for an earlier selection, so it cannot overwrite the cost of
                // the newer one.
                if (this.stage != stage)
                {
                    yield break;
                }
                num = Global.QuestService.labyrinthStage.useAP;
            }
            else
            {
                num = stage.ap;
            }
            // The AP number is wrapped in the label's inline markup and followed by the localized
            // depart text.
            this.costLabel.text = "[FFFF00]" + num.ToString() + "[-]" + Localization.Get("QuestLobbyButtonLabelDepart");
            yield return null;
        }

        public bool IsReadyToBattle
        {
            get
            {
                return this.isReady;
            }
            set
            {
                this.isReady = value;
                this.ChangeReadyState(this.isReady);
                this.ChangeText(this.isReady, this.isLeader, this.stage != null);
            }
        }

        public Stage Stage
        {
            get
            {
                return this.stage;
            }
            set
            {
                // The field is set before SelectStage starts, so the staleness check inside
                // compares against this value. For a non-leader, SelectStage returns at once.
                this.stage = value;
                if (value == null)
                {
                    this.UnselectStage();
                }
                else
                {
                    CoroutineWrapper.BeginCoroutine(this.SelectStage(value), this);
                }
                this.ChangeText(this.isReady, this.isLeader, this.stage != null);
            }
        }

        public bool IsLeader
        {
            get
            {
                return this.isLeader;
            }
            set
            {
                // Becoming leader does not show the cost by itself; that only happens on the next
                // Stage assignment.
                this.isLeader = value;
                if (!this.isLeader)
                {
                    this.UnselectStage();
                }
                this.ChangeText(this.isReady, this.isLeader, this.stage != null);
            }
        }
    }
}
