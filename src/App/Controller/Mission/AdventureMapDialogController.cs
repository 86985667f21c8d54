/*
 * Loads the player's explore missions and shows them in tabs next to a detail panel. OnLoad
 * requests the list from MissionService, passes it to the tab controller and refreshes the views
 * bound to the dispatcher key "missionitem". ShowDetailed later sets that key to the picked map.
 * Deleting asks for confirmation and then runs DeleteMissionMapRun, which keeps the close button
 * disabled until the delete, the list update and the user request finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using App.Controller;
using App.Controller.Mission;
using App.Model;
using App.Model.Master;
using App.Service;
using App.Util;

namespace App.Controller.Mission
{
	public class AdventureMapDialogController : DialogController
	{
		private const string BANA_NAME = "omes000041_CP";
		
		[SerializeField]
		private App.View.Common.ScrollView mapList;
		[SerializeField]
		private AdventureMapTabController tabController;
		[SerializeField]
		private App.View.Common.Button.TabChangeButton tabChangeButton;
		[SerializeField]
		private UISprite background;
		[SerializeField]
		private App.View.Common.TextView message;

		private MissionService missionService = new MissionService();
		[SerializeField]
		private App.View.Common.TextureView banaImg;

		public override void Awake()
		{
			// The banner texture is loaded without waiting and copied with Instantiate before it
			// is assigned; base.Awake runs right after the load starts.
			CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load("WorldMap", false, (handle) =>
				{
					Texture2D bana = GameObject.Instantiate(handle.GetObject<Texture2D>(BattleServer.Shared.Util.Util.PathCombine("background", BANA_NAME), true)) as Texture2D;
					this.banaImg.mainTexture = bana;
				}), null);

			base.Awake();
		}

		public override IEnumerator Start()
		{
			var camera = NGUITools.FindCameraForLayer(this.gameObject.layer);

			// The background is anchored to the camera that renders this object's layer.
			this.background.SetAnchor(camera.gameObject);
			this.background.UpdateAnchors();

			return base.Start();
		}

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onLoadComplete = request.Get<OnLoadComplete>("onLoadComplete");
			
			message.text = Localization.Get("AdventureMapLoading");
			yield return CoroutineWrapper.BeginCoroutine(missionService.RequestMissionExplore(), this);

			// Triggers the serialized tab button without a sound effect before the list is filled.
			tabChangeButton.OnClickWithoutSE();
			// The detail key is cleared first, and UpdateMapList then publishes a selection
			// through ShowDetailed.
			dispatcher.Set("missionitem", null);
			tabController.UpdateMapList(missionService.list);
			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), null);

			// The loading text is swapped for the no-map text once loading ends.
			message.text = Localization.Get("AdventureMapNotExist");
		}

		/// <summary>
		/// 選択したマップの情報を表示
		/// </summary>
		public void ShowDetailed(App.View.Mission.AdventureMapListItem map)
		{
			// A null map clears the detail; otherwise the map's item is published and bound views
			// are notified.
			dispatcher.Set("missionitem", map == null ? null : map.item);
			dispatcher.Notify();
		}

		/// <summary>
		/// ミッションマップ削除 API
		/// </summary>
		public void DeleteMissionMap(int mapId)
		{
			// Ignored while a delete is running, because DeleteMissionMapRun disables the close
			// button for its whole duration.
			if (!closeDialogButton.buttonEnabled)
			{
				return;
			}

			// 表示しているマップ依頼情報
			var mapMaster = Array.Find(Global.MasterService.missionExplore, a => a.id == tabController.selectedMasterId);

			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("Confirmation", string.Format(Localization.Get("DeleteMapNote"), mapMaster.name), "ok", "Cancel", () =>
			{
				CoroutineWrapper.BeginCoroutine(DeleteMissionMapRun(mapId), null);
				// Returns an empty enumerator so the confirm callback finishes at once while the
				// delete runs as its own coroutine.
				return new System.Collections.ArrayList().GetEnumerator();
			}
			, null, true, false), this);
		}

		public IEnumerator DeleteMissionMapRun(int mapId)
		{
			closeDialogButton.buttonEnabled = false;
			// コルーチンで呼び出し
			yield return CoroutineWrapper.BeginCoroutine(missionService.RequestMissionDelete(mapId), this);

			// The tab controller receives the service's list as it stands after the delete.
			tabController.DeleteAndUpdateMissionMap(mapId, missionService.list);

			// The user request and the header refresh both finish before the close button is
			// enabled again.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
			HeaderManager.DispatcherNotify();
			closeDialogButton.buttonEnabled = true;
		}
	}
}
