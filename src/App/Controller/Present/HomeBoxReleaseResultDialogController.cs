/*
 * Shows the rewards after a chest is shortened or a chest or salary is received: the request made
 * depends on the type passed in, and the service's chestReceive result then fills the scroll view.
 * The close callback is set before anything else, so it stays registered even when an id of 0
 * stops the load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Service;
using App.Util;
using App.Model.Chest;
using App.Model.Master;
using App.View.Common;

namespace App.Controller.Present
{
	public class HomeBoxReleaseResultDialogController : DialogController
	{
		[SerializeField] private ScrollView scrollView;
		
		override public IEnumerator OnLoad(ControllerRequest request)
		{
			onCloseStart = request.Get<DialogController.OnCloseStart>("closeEvent");
			var id = request.Get<int>("id");
			if (id == 0)
			{
				yield break;
			}
			// Empties the list before the request, so no earlier rewards show while waiting.
			scrollView.UpdateView(null,false,0);
			string type = request.Get<string>("type");
			CoroutineWrapper.BeginCoroutine(GetData(type, id), this);
		}
		public IEnumerator GetData(string type,int id)
		{
			var service = Global.TreasureboxService;
			if (string.IsNullOrEmpty(type))
			{
				//退減
				yield return CoroutineWrapper.BeginCoroutine(service.RequestTreasureboxShorten(id), this);
				// The own user is fetched again after a shorten, so the header update below shows
				// the orb count that follows it.
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(), this);

				//ヘッダーを更新
				HeaderManager.DispatcherNotify();
			}
			else
			{
				//宝箱 or 給与
				yield return CoroutineWrapper.BeginCoroutine(service.RequestTreasureboxReceive(type, id), this);
			}
			//報酬リストを取得
			var contents = service.chestReceive.result;

			//UISctollViewに表示
			scrollView.UpdateView(contents);
		}
	}
}
