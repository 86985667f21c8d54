// Stands in for the game's server: the bulletin boards of areas, stages and artifacts, and the
// friend invitation campaign, kept in the stored data.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddBoardRoutes()
		{
			Route("/bulletinboard/list", request => Board(request));
			Route("/bulletinboard/post", request =>
			{
				var status = Status;
				Section("bulletinboard").Add(new JObject
				{
					["id"] = NextId("post"),
					["sender"] = new JObject { ["cid"] = status["cid"], ["job_id"] = status["job_id"], ["level"] = CurrentJob()["jl"], ["name"] = status["nickname"], ["avatar"] = status["avatar"].DeepClone(), ["is_gm"] = status["is_gm"] },
					["text"] = request["message"], ["like_count"] = 0, ["ins_date"] = Now(), ["type"] = request["type"], ["target_id"] = request.Int("target_id"), ["liked_by"] = new JArray(),
				});
				return Board(request);
			});
			Route("/bulletinboard/delete", request =>
			{
				var post = Need(Section("bulletinboard"), "id", request.Int("id"), "post");
				if ((int)post["sender"]["cid"] != (int)Status["cid"])
				{
					throw new Refusal(7, "post " + post["id"] + " is not the player's");
				}
				post.Remove();
				return Board(request);
			});
			Route("/bulletinboard/like", request => Like(request, true));
			Route("/bulletinboard/likecancel", request => Like(request, false));
			Route("/invitation/index", request => data["invitation"].DeepClone());
			Route("/invitation/list", request =>
			{
				var list = new JArray();
				foreach (JObject other in Section("others"))
				{
					if ((bool?)other["invited"] == true)
					{
						list.Add(Profile(other));
					}
				}
				return new JObject { ["list"] = list };
			});
			Route("/invitation/candidate", request =>
			{
				var list = new JArray();
				foreach (JObject other in Section("others"))
				{
					if ((string)other["friend_status"] == "friend" && (bool?)other["invited"] != true)
					{
						list.Add(Profile(other));
					}
				}
				return new JObject { ["list"] = list };
			});
			Route("/invitation/invite", request => new JObject { ["message"] = data["invitation"]["sns_message"], ["url"] = "http://127.0.0.1:" + Port + "/invite/" + Privacy["friend_invite_code"], ["store_url"] = "" });
			Route("/invitation/process", request =>
			{
				// The id is the inviting user's cid.
				foreach (JObject other in Section("others"))
				{
					if ((int)other["status"]["cid"] == request.Int("id"))
					{
						other["invited"] = true;
						return new JObject { ["ret"] = true };
					}
				}
				return new JObject { ["ret"] = false };
			});
			Route("/sns/invite", request => new JObject { ["message"] = data["sns"]["invite_message"], ["url"] = "http://127.0.0.1:" + Port + "/invite/" + Privacy["invite_code"] });
		}

		/// <summary>
		/// The posts on one board, and per type the number of posts on each target.
		/// </summary>
		JObject Board(Request request)
		{
			var list = new JArray();
			var counts = new JObject { ["status"] = false, ["area"] = new JObject(), ["stage"] = new JObject(), ["artifact"] = new JObject(), ["artifact_series"] = new JObject() };
			int me = (int)Status["cid"];
			foreach (JObject post in Section("bulletinboard"))
			{
				var perType = (JObject)counts[(string)post["type"]];
				string target = (string)post["target_id"];
				perType[target] = ((int?)perType[target] ?? 0) + 1;
				if ((string)post["type"] == request["type"] && (int)post["target_id"] == request.Int("target_id"))
				{
					var shown = (JObject)post.DeepClone();
					shown["like"] = ((JArray)post["liked_by"]).FirstOrNull(me) == null;
					shown.Remove("liked_by");
					list.Add(shown);
				}
			}
			foreach (var pair in counts)
			{
				if (pair.Value is JObject perType)
				{
					foreach (var count in perType)
					{
						perType[count.Key] = count.Value.ToString();
					}
				}
			}
			return new JObject { ["list"] = list, ["bulletin_board_count"] = counts };
		}

		JObject Like(Request request, bool like)
		{
			var post = Need(Section("bulletinboard"), "id", request.Int("id"), "post");
			var likers = (JArray)post["liked_by"];
			int me = (int)Status["cid"];
			var mine = likers.FirstOrNull(me);
			if (like && mine == null)
			{
				likers.Add(me);
			}
			if (!like && mine != null)
			{
				likers.Remove(mine);
			}
			post["like_count"] = likers.Count;
			return Board(request);
		}
	}
}
