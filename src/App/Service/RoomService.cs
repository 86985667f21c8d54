/*
 * Posts room entry and room exit for a stage. Neither call keeps an answer, so nothing in this
 * class changes when they finish.
 */
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	/// <summary>
	/// ルームSVC: enters the stage's room picked by the server, or quits it.
	/// </summary>
	public class RoomService : ServiceBase
	{
		public IEnumerator RequestEntryAutoRoom(int stageId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			var client = new VoidHttpClient("/room/autoentry");
			yield return client.Execute(postData);
		}

		public IEnumerator RequestQuitRoom(int stageId, int roomId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			// The room id is an int here, posted as its decimal text.
			postData.Add("room_id", roomId.ToString());
			var client = new VoidHttpClient("/room/quit");
			yield return client.Execute(postData);
		}
	}
}
