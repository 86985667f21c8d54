/*
 * Sends a join request, with the typed message, to the guild whose id arrives under "id". During a
 * feature whose sub_type is "maze", OnLoad shows a caution naming the feature and moves three
 * layout objects to fixed heights. Sending waits for RequestJoinRequest, fetches that guild again
 * with RequestOtherGuild, refreshes the other-user guild top dialog from OtherGuild and closes.
 */
using System.Collections;
using App.View.Common;
using App.Controller.Common;
using App.View.Guild;
using App.Util;
using Sy.Util;
using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace App.Controller.Guild
{
	//ギルド加入申請ダイアログ
	public class GuildRequestDialogController : DialogController
	{
		[SerializeField] private TextView txtMessage;
        [SerializeField] private TextView caution;

		[SerializeField] private GameObject roomName;
		[SerializeField] private GameObject textName;
		[SerializeField] private GameObject textFrame;

		private int guild_id;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			int id = request.Get<int>("id");
			// The id is kept in a field because sendRequestMessage reads it later, after the
			// request object is gone.
			guild_id = id;
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

			var feature = Global.FeatureService.CurrentFeature;
			if(feature != null && feature.sub_type == "maze") {
				caution.text = string.Format(Localization.Get("GuildEventRequestCaution"), feature.title);
				caution.gameObject.SetActive(true);

				var pos = roomName.transform.localPosition;
				// Only y changes; x and z are kept from each object's current local position. The
				// three y values become 120, 100 and 18.5, whatever the prefab held.
				roomName.transform.localPosition = new Vector3( pos.x, 120.0f, pos.z );
				pos = textName.transform.localPosition;
				textName.transform.localPosition = new Vector3( pos.x, 100.0f, pos.z );
				pos = textFrame.transform.localPosition;
				textFrame.transform.localPosition = new Vector3( pos.x, 18.5f, pos.z );
			}
		}

		public IEnumerator sendRequestMessage()
		{
			int guild_id = this.guild_id;
			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoinRequest(guild_id, txtMessage.text));

			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(guild_id));

			var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildOtherUserTopDialog) as GuildTopDialogController;
			dialog.InitializeGuildStatus(Global.UserService.OtherGuild, false);
			Close();
		}
	}
}
