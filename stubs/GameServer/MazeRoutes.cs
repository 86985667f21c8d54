// Stands in for the game's server: the guild raid, a maze event's world of areas (/maze/*), answered from the
// stored `maze` world while the event named in the path is in session and the leader asked for is in a guild.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddMazeRoutes()
		{
			Route("/maze/world/", request =>
			{
				var world = (JObject)MazeWorld(request).DeepClone();
				foreach (JObject area in (JArray)world["areas"])
				{
					// The world lists its areas; an area's stages come with /maze/area.
					area.Remove("stages");
				}
				return new JObject { ["world"] = world };
			});
			Route("/maze/area/", request =>
			{
				var area = Need((JArray)MazeWorld(request)["areas"], "id", request.Int("id"), "maze area");
				var reward = new JObject
				{
					["first_reward"] = area["first_rewards"].DeepClone(), ["boss_reward"] = area["boss_rewards"].DeepClone(),
					["boss_bonus_reward"] = area["boss_bonus_rewards"].DeepClone(), ["treasure_reward"] = new JArray(),
				};
				return new JObject { ["area"] = area.DeepClone(), ["reward"] = reward, ["first_clear"] = (string)area["status"] != "clear" };
			});
		}

		/// <summary>
		/// The stored maze world, for the feature id the path ends with (a maze event in session) and a leader in a guild.
		/// </summary>
		JObject MazeWorld(Request request)
		{
			int featureId = int.Parse(request.Path.Substring(request.Path.LastIndexOf('/') + 1));
			var feature = Need(Section("features"), "id", featureId, "feature");
			if ((string)feature["sub_type"] != "maze" || DateTime.Now < (DateTime)feature["session_from"] || DateTime.Now > (DateTime)feature["session_to"])
			{
				throw new Refusal(1, "feature " + featureId + " is no maze event in session");
			}
			int leader = request.Int("leader_cid");
			bool inGuild = leader == (int)Status["cid"] ? (int)data["guild"]["id"] != 0 : Array.Exists(Section("guilds").ToObject<JObject[]>(), g => ((JArray)g["member_cids"]).Values<int>().Contains(leader));
			if (!inGuild)
			{
				throw new Refusal(1, "leader " + leader + " is in no guild");
			}
			return (JObject)data["maze"]["world"];
		}

		/// <summary>
		/// A stage of the maze world's areas that is not locked, or null: entered as a world's open stage is.
		/// </summary>
		JObject MazeStage(int stageId)
		{
			foreach (JObject area in (JArray)data["maze"]["world"]["areas"])
			{
				var stage = Find((JArray)area["stages"], "stage_id", stageId);
				if (stage != null && (string)stage["status"] != "locked")
				{
					return stage;
				}
			}
			return null;
		}
	}
}
