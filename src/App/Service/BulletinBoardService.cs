/*
 * Sends bulletin board list, post, delete, like and like-cancel requests for a given type and
 * target. Every call replaces list with the board returned by the server. The board count is
 * copied to LoginBonusService only when the response marks it with a true status, so an invalid
 * count never overwrites the stored one.
 */
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model;

using BulletinBoard = App.Model.BulletinBoard;
using BulletinBoardCount = App.Model.BulletinBoardCount;

namespace App.Service
{
    public class BulletinBoardService
    {
		/// <summary>
		/// Holds whatever the most recent request returned; it is null until the first one
		/// finishes.
		/// </summary>
		public BulletinBoard[] list;

		public IEnumerator RequestDigest(string type, int target_id)
		{
			string url = "/bulletinboard/list";
			// For example, type "guild" and target 12 produce
			// "/bulletinboard/list?type=guild&target_id=12".
			url += "?type=" + type + "&target_id=" + target_id;
			var client = new HttpClient<ResponseRequestDigest>(url);
			yield return client.Execute(null, true, true, null, true);

			ResponseRequestDigest response = client.GetResult();
			list = response.list;
			// Reads the count only after the coroutine has resumed from Execute.
			if (response.bulletin_board_count.status) {
				Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
			}
		}

		/// <summary>
		/// Sends the message as form data rather than in the URL, and receives the same
		/// list-and-count response.
		/// </summary>
		public IEnumerator RequestPost(string type, int target_id, string message)
		{
			string url = "/bulletinboard/post";
			var client = new HttpClient<ResponseRequestDigest>(url);

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("target_id", target_id.ToString());
			postData.Add("type", type);
			postData.Add("message", message);

			yield return client.Execute(postData, true, true, null, true);

			ResponseRequestDigest response = client.GetResult();
			list = response.list;
			if (response.bulletin_board_count.status) {
				Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
			}
		}

		public IEnumerator RequestDelete(int id, string type, int target_id)
		{
			string url = "/bulletinboard/delete";
			url += "?id=" + id + "&type=" + type + "&target_id=" + target_id;
			var client = new HttpClient<ResponseRequestDigest>(url);
			yield return client.Execute(null, true, true, null, true);

			ResponseRequestDigest response = client.GetResult();
			list = response.list;
			if (response.bulletin_board_count.status) {
				Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
			}
		}

		/// <summary>
		/// Like and like-cancel share one query layout: id, type and target_id.
		/// </summary>
		public IEnumerator RequestLike(int id, string type, int target_id)
		{
			string url = "/bulletinboard/like";
			url += "?id=" + id + "&type=" + type + "&target_id=" + target_id;
			var client = new HttpClient<ResponseRequestDigest>(url);
			yield return client.Execute(null, true, true, null, true);

			ResponseRequestDigest response = client.GetResult();
			list = response.list;
			if (response.bulletin_board_count.status) {
				Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
			}
		}

		public IEnumerator RequestLikeCancel(int id, string type, int target_id)
		{
			string url = "/bulletinboard/likecancel";
			url += "?id=" + id + "&type=" + type + "&target_id=" + target_id;
			var client = new HttpClient<ResponseRequestDigest>(url);
			yield return client.Execute(null, true, true, null, true);

			ResponseRequestDigest response = client.GetResult();
			list = response.list;
			if (response.bulletin_board_count.status) {
				Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
			}
		}

		/// <summary>
		/// Shared by all five requests; the field names match the response's JSON keys.
		/// </summary>
		private class ResponseRequestDigest
		{
			public BulletinBoard[] list;
			public BulletinBoardCount bulletin_board_count;
		}
	}
}
