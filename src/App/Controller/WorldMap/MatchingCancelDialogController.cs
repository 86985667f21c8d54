/*
 * Takes two coroutine factories from the request and starts onOk on a challenge click or onCancel
 * on a cancel click; the request's onClose callback is stored in the base's onCloseStart.
 */
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using System;
using System.Collections;
using App.Util;

namespace App.Controller.WorldMap
{
	public class MatchingCancelDialogController: DialogController
	{
		private Func<IEnumerator> onOk;
		private Func<IEnumerator> onCancel;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onCloseStart = request.Get<OnCloseStart>("onClose");
			onOk = request.Get<Func<IEnumerator>>("onOk");
			onCancel = request.Get<Func<IEnumerator>>("onCancel");

			yield return 0;
		}

		public void OnClickChallenge()
		{
			CoroutineWrapper.BeginCoroutine(onOk(), null);
		}
		
		public void OnClickCancel()
		{
			CoroutineWrapper.BeginCoroutine(onCancel(), null);
		}
	}
}
