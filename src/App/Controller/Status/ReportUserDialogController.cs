/*
 * Dialog for reporting another user. On load it stores the target id, clears the text box and puts
 * the user's name into the title. The report button sends the typed text for that id, waits for a
 * confirmation dialog, then closes.
 */
using System.Collections;
using UnityEngine;

namespace App.Controller.Status
{
    public class ReportUserDialogController : DialogController
    {
        [SerializeField]
        private App.View.Common.TextView titleView;
        [SerializeField]
        private App.View.Common.TextView textView;

        private int cid;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return Util.CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            // Stored so the report sent later goes to the user the dialog was opened for.
            this.cid = request.Get<int>("cid");
            this.textView.text = string.Empty;
            this.titleView.text = string.Format(Localization.Get("ReportFriendDialogTitle"), request.Get<string>("name"));
        }

        public IEnumerator OnClickReportButton()
        {
            yield return Util.CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendReport(this.cid, this.textView.text));
            yield return Util.CoroutineWrapper.BeginCoroutine(Util.ConfirmDialogManager.Instance.ShowDialog("FriendReported", "OK"));
            Close();
        }
    }
}
