// Stands in for the game's server: the debug menu's paths (/debug/*), which change the stored player as each asks.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddDebugRoutes()
		{
			// A bonus of the type, id and quantity sent (exp goes to the job the id names).
			Route("/debug/addbonus", request =>
			{
				if (request["type"] == "exp")
				{
					GiveExp(request.Int("quantity", 1), ((JArray)Status["jobs"]).FirstOrDefault(j => (int)j["ji"] == request.Int("id")) as JObject);
				}
				else
				{
					Grant(new JObject { ["type"] = request["type"], ["id"] = request.Int("id"), ["quantity"] = request.Int("quantity", 1) });
				}
				return null;
			});
			Route("/debug/apmax", request =>
			{
				Privacy["ap"] = Privacy["ap_max"];
				Privacy["last_ap_date"] = Now();
				return null;
			});
			Route("/debug/tutorialclear", request =>
			{
				(Player["progress_ids"] as JArray)?.Where(t => (string)t == request["progress_id"]).ToList().ForEach(t => t.Remove());
				return null;
			});
			// The debug menu's Reset User: the player and the gear go back to the data file's, the player keeping its ids.
			Route("/user/reset", request =>
			{
				var file = Load(dataFile);
				foreach (var key in new[] { "uid", "cid", "nickname" })
				{
					file["player"]["status"][key] = Status[key];
				}
				foreach (var key in new[] { "player", "artifacts", "artifact_sets" })
				{
					data[key] = file[key];
				}
				return null;
			});
			// A map of the stage's explore mission (`explore_masters` mirrors Master/MissionAsset's explore rows).
			Route("/debug/addmap", request =>
			{
				var master = Need(Section("explore_masters"), "stage_id", request.Int("stage_id"), "explore mission");
				((JArray)data["missions"]["explore"]).Add(new JObject { ["id"] = NextId("explore"), ["master_id"] = master["id"], ["type"] = "explore", ["term"] = Now(), ["is_new"] = true, ["rewards"] = new JArray() });
				return null;
			});
			// The current job forgets its learned skills and gets their points back.
			Route("/debug/skillreset", request =>
			{
				ResetSkills(CurrentJob());
				return SkillList();
			});
			// Every skill of the type sent (`skill_costs` rows, active unless typed): active ones the current job learns,
			// passive ones the player.
			Route("/debug/learnall", request =>
			{
				var learned = request["type"] == "passive" ? (JArray)Status["passive_skills"] : (JArray)CurrentJob()["learned"];
				foreach (var skill in Section("skill_costs").Where(s => ((string)s["type"] ?? "active") == request["type"] && Find(learned, "id", (int)s["id"]) == null))
				{
					learned.Add(new JObject { ["id"] = skill["id"] });
				}
				return SkillList();
			});
			Route("/debug/terrainstages", request => new JObject
			{
				["list"] = new JArray(Section("stages").Select(s => new JObject { ["terrain_id"] = s["terrain_id"] ?? "", ["stage_id"] = s["stage_id"], ["stage_name"] = s["name"] ?? "" }))
			});
		}
	}
}
