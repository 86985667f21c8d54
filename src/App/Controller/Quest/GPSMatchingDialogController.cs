/*
 * Runs GPS-based party matching inside a dialog. OnLoad reads the lobby flag, member cids and room
 * id from the request, records the start time and starts two coroutines: one counts down the
 * title, the other gets a location fix and polls the server. Both coroutines share isCancel,
 * titleText and MatchingStartTime. CancelButtonClick sets isCancel and swaps the title text, and
 * the polling loop and its final message react to that. OnUnload stops both coroutines.
 */
namespace App.Controller.Quest
{
    using App.Service;
    using App.Util;
    using BattleClient.Logic;
    using BattleServer.Shared.Message;
    using BattleServer.Shared.Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class GPSMatchingDialogController : DialogController
    {
        /// <summary>
        /// Both limits are seconds counted from MatchingStartTime, so time spent waiting for GPS is
        /// also taken from the 30-second matching budget.
        /// </summary>
        private const int GPSInitTimeOut = 20;
        private const int MatchingTimeOut = 30;
        [SerializeField]
        private View.Common.TextView title;
        [SerializeField]
        private View.Common.TextView[] memberTexts;
        /// <summary>
        /// True when opened from a quest lobby. In that case matching reopens the existing room
        /// with the lobby's cids rather than asking for a new room, and users already in the lobby
        /// are left out of the member labels.
        /// </summary>
        private bool isLobby;
        private List<int> cids;
        private string roomId;
        private bool isCancel;
        private string titleText;
        private float MatchingStartTime;
        private Coroutine UpateTitleViewProcess;
        private Coroutine GPS_MatchingProcess;

        /// <summary>
        /// The guard makes repeated taps send only one request. Outside a lobby the pending match
        /// is cancelled; in a lobby the room is closed by its id. The polling loop notices isCancel
        /// at its next check and ends with the cancel message.
        /// </summary>
        public void CancelButtonClick()
        {
            if (this.isCancel)
            {
                return;
            }
            this.isCancel = true;
            this.titleText = Localization.Get("GPSMatchingProcessCancel");
            if (!this.isLobby)
            {
                CoroutineWrapper.BeginCoroutine(Global.QuestService.CancelMatch(0), null);
            }
            else
            {
                CoroutineWrapper.BeginCoroutine(Global.QuestService.CloseMatch(this.roomId), null);
            }
        }

        private IEnumerator GPS_Matching()
        {
            this.isCancel = false;
            // If the user has location turned off, an error is shown and the dialog closes without
            // ever starting the service.
            if (!Input.location.isEnabledByUser)
            {
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GPSMatchingErrorDisabled", "ok", null, true, false), null);
                this.Close();
                yield break;
            }
            Input.location.Start();
            // Checks once a second while the service initializes. The 20-second limit is measured
            // from dialog load, not from Start.
            while (Input.location.status == LocationServiceStatus.Initializing && (Time.time - this.MatchingStartTime) < GPSInitTimeOut)
            {
                yield return new WaitForSeconds(1f);
            }
            // Either the wait ran out or initialization failed. The service is stopped before the
            // error dialog so it does not keep running.
            if ((Time.time - this.MatchingStartTime) >= GPSInitTimeOut || Input.location.status == LocationServiceStatus.Failed)
            {
                Input.location.Stop();
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GPSMatchingErrorPosition", "ok", null, true, false), null);
                this.Close();
                yield break;
            }
            // A single fix is read and the service is stopped at once, so every poll below sends
            // these same coordinates.
            float longitude = Input.location.lastData.longitude;
            float latitude = Input.location.lastData.latitude;
            Input.location.Stop();
            // After each request, the result is read from this local service's gpsMatchingInfo. A
            // null result ends polling, and the code after the loop then reports a timeout.
            QuestService service = new QuestService();
            GPSMatchingInfo info = null;
            while (!this.isCancel)
            {
                if (!this.isLobby)
                {
                    yield return CoroutineWrapper.BeginCoroutine(service.GPSMatchRoom(longitude, latitude), null);
                    info = service.gpsMatchingInfo;
                    if (info == null)
                    {
                        break;
                    }
                }
                else
                {
                    yield return CoroutineWrapper.BeginCoroutine(service.GPSMatchReopen(this.roomId, longitude, latitude, this.cids.ToArray()), null);
                    info = service.gpsMatchingInfo;
                    if (info == null)
                    {
                        break;
                    }
                }
                // textViewIndex counts filled labels separately from i. Skipped members take no
                // label: the own user outside a lobby, and users already in the lobby room inside
                // one.
                int textViewIndex = 0;
                if (info.members != null)
                {
                    for (int i = 0; i < info.members.Length; i++)
                    {
                        if (!this.isLobby)
                        {
                            if (info.members[i].cid == Global.UserService.OwnUser.cid)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            bool noList = false;
                            foreach (QuestLobbyUserStatus user in Room.Instance.Users.Values)
                            {
                                if (user.status.cid == info.members[i].cid)
                                {
                                    noList = true;
                                    break;
                                }
                            }
                            if (noList)
                            {
                                continue;
                            }
                        }
                        if (i >= this.memberTexts.Length)
                        {
                            break;
                        }
                        this.memberTexts[textViewIndex++].text = info.members[i].name;
                    }
                    // Blanks the remaining labels, so names from an earlier poll do not linger
                    // when fewer members come back.
                    while (textViewIndex < this.memberTexts.Length)
                    {
                        this.memberTexts[textViewIndex].text = string.Empty;
                        textViewIndex++;
                    }
                }
                // Checked again because a cancel can arrive while the request was being awaited.
                if (this.isCancel)
                {
                    break;
                }
                // Any non-default completion state ends polling. Whether it means done is decided
                // after the loop.
                if (info.completed != default(MatchingState))
                {
                    break;
                }
                // After each 3-second pause the shared 30-second limit is checked before the next
                // request.
                yield return new WaitForSeconds(3f);
                if ((Time.time - this.MatchingStartTime) >= MatchingTimeOut)
                {
                    break;
                }
            }
            // The outcome order matters. Cancel wins over timeout, timeout wins over a missing or
            // unfinished result, and only a done result proceeds to connect.
            if (this.isCancel)
            {
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GPSMatchingErrorCancel", "ok", null, true, false), null);
            }
            else if ((Time.time - this.MatchingStartTime) >= MatchingTimeOut)
            {
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GPSMatchingErrorTimeout", "ok", null, true, false), null);
            }
            else if (info == null || info.completed != MatchingState.done)
            {
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GPSMatchingErrorTimeout", "ok", null, true, false), null);
            }
            else if (!this.isLobby)
            {
                // The cast gives null unless the quest top panel is current, so outside a lobby
                // this dialog has to be opened from that panel.
                QuestTopPanelController controller = Global.SceneManager.GetCurrentPanel() as QuestTopPanelController;
                controller.GPSConnectRoom(info.room_id);
            }
            else
            {
                Room.Instance.SendGPSMatching();
            }
            this.Close();
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // The keys must match what the opener sets. cids is used only in lobby mode, by
            // GPSMatchReopen.
            this.isLobby = request.Get<bool>("is_lobby");
            this.cids = request.Get<List<int>>("cids");
            this.roomId = request.Get<string>("room_id");
            foreach (View.Common.TextView view in this.memberTexts)
            {
                view.text = string.Empty;
            }
            this.isCancel = false;
            this.titleText = Localization.Get("GPSMatchingProcess");
            this.MatchingStartTime = Time.time;
            Array.ForEach<View.Common.TextView>(this.memberTexts, delegate(View.Common.TextView a) {
                a.text = string.Empty;
            });
            // The handles are kept so OnUnload can stop both coroutines if the dialog closes
            // early.
            this.UpateTitleViewProcess = this.StartCoroutine(this.UpateTitleView());
            this.GPS_MatchingProcess = this.StartCoroutine(this.GPS_Matching());
            yield return 0;
        }

        public override IEnumerator OnUnload()
        {
            // The null checks cover an unload that happens before OnLoad started the coroutines.
            if (this.UpateTitleViewProcess != null)
            {
                this.StopCoroutine(this.UpateTitleViewProcess);
            }
            if (this.GPS_MatchingProcess != null)
            {
                this.StopCoroutine(this.GPS_MatchingProcess);
            }
            return base.OnUnload();
        }

        /// <summary>
        /// Counts down whole seconds. For example, at 12.7 s elapsed, 30 - 12 = 18 goes into
        /// placeholder {0} of titleText. A cancel swaps the text, but the count keeps running. The
        /// loop stops after showing 0.
        /// </summary>
        private IEnumerator UpateTitleView()
        {
            while (true)
            {
                int sec = Mathf.Max(MatchingTimeOut - (int) (Time.time - this.MatchingStartTime), 0);
                this.title.text = string.Format(this.titleText, sec);
                if (sec == 0)
                {
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
