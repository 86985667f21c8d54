/*
 * A confirmation dialog whose close callback, title and two message lines all come from the
 * request keys read in OnLoad.
 */
using System.Collections;
using UnityEngine;
using App.View.Common;
using BattleServer.Shared.Message;
using App.View;
using App.Util;

namespace App.Controller.Event
{
		public class EventConfirmDialogController : DialogController {
				[SerializeField]
				private TextView dialogTitle;
				[SerializeField]
				private TextView dialogMessageCenter;
				[SerializeField]
				private TextView dialogMessageEnd;

				public override IEnumerator OnLoad (ControllerRequest request) {
						// Get returns default for missing keys, so onCloseStart becomes null and
						// the texts receive null.
						onCloseStart = request.Get<OnCloseStart> ("closeEvent");
						dialogTitle.text = request.Get<string> ("dialogTitle");
						dialogMessageCenter.text = request.Get<string> ("dialogMessageCenter");
						dialogMessageEnd.text = request.Get<string> ("dialogMessageEnd");
						yield break;
				}
		}
}
