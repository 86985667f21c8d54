/*
 * Shows a quest-result event screen. Loading fetches feature info if it is missing, then points
 * the web view at the feature's result page for the requested quest id. Update counts two timers
 * while no dialog is loading. Once the close timer passes the wait constant, CloseWebView may hide
 * the web view and set up the event view, and the auto-advance timer calls it unprompted when
 * auto-play allows. AnimationEnd sends Next to a QuestResultController parent, or closes this
 * dialog under any other parent.
 */
using System.Collections;
using UnityEngine;

namespace App.Controller.Event
{
    public class QuestEventController : DialogController
    {
        /// <summary>
        /// CloseWebView does nothing until timeClose reaches 0.75 s, which is about 45 frames at 60
        /// fps.
        /// </summary>
        const float END_AINATION_WAIT_TIME = 0.75f;
        
        [SerializeField]
        private App.View.Event.EventView eventView;
        
        public WebviewWrapper webviewWrapper;

        private float timeClose;
        private float timeToNext;
        
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return base.OnLoad(request);
            
            // Feature info is requested only when the service exists but holds none; the URL below
            // reads CurrentFeatureId either way.
            if (Global.FeatureService != null && Global.FeatureService.featureInfo == null) {
                yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FeatureService.RequestFeatureInfo(Global.FeatureService.CurrentFeatureId), this);
            }
            if (webviewWrapper != null) {
                int questId = request.Get<int>("questId");
                webviewWrapper.Initialize("feature/result/" + Global.FeatureService.CurrentFeatureId + "?id=" + questId, this);
                webviewWrapper.Show();
            }
        }
        
        public void AnimationEnd()
        {
            ControllerBase parentController = GetParentController();
            if (parentController is App.Controller.Quest.QuestResultController) {
                ((App.Controller.Quest.QuestResultController)parentController).SendMessage("Next", this);
            } else {
                Close(true);
            }
        }
        
        private bool CanCloseWebView()
        {
            return timeClose >= QuestEventController.END_AINATION_WAIT_TIME;
        }

        public void CloseWebView()
        {
            if (!CanCloseWebView()) return;
            
            if (webviewWrapper != null) {
                webviewWrapper.Hide();
            }
            eventView.SetEvent();
        }

        void Update()
        {
            // Both timers pause while a dialog is loading, so the close wait and the auto-advance
            // interval count only time the screen is shown.
            if (Global.SceneManager.dialogLoading) return;
            timeClose += Time.deltaTime;
            timeToNext += Time.deltaTime;
            // Auto-advance waits four times the configured result play speed; for example, a speed
            // of 1.5 gives 6 seconds. The timer resets only when the close actually happens.
            if (this.timeToNext > BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.autoPlaySpeed.result * 4f)
            {
                if (CanCloseWebView() && App.Controller.Quest.QuestProcessWrap.CanAutoMoveNextResult())
                {
                    CloseWebView();
                    this.timeToNext = 0.0f;
                }
            }
        }

    }
}
