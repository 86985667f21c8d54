/*
 * Fetches and changes the player's skills through server endpoints. Each method is a coroutine
 * that builds an HttpClient for one path, yields on Execute and then copies the parsed reply into
 * a public field. RequestSkillList fills activeSkills and passiveSkills, while RequestLearn and
 * the two debug calls overwrite the shared Response with the server's AllSkillMaster, so callers
 * must read these fields only after the coroutine has finished. The item reset call keeps nothing
 * from its reply and changes no field.
 */
using App.Model.Master;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Service
{
	public class SkillService : ServiceBase
	{
		public Skill[] activeSkills;
		public Skill[] passiveSkills;
		public AllSkillMaster Response;
		
		/// <summary>
		/// スキル一覧の取得
		/// </summary>
		/// <param name="useCache">True: キャッシュを使う</param>
		public IEnumerator RequestSkillList(bool useCache = true)
		{
			string url = "/skill/list";

			var client = new HttpClient<SkillListResponse>(url);
			// Null posts no form data. With useCache true the client may answer from its cache,
			// which is why ResetUser calls this with false.
			yield return client.Execute(null, useCache);
			SkillListResponse response = client.GetResult();

			activeSkills = response.activeSkills;
			passiveSkills = response.passiveSkills;
		}
		
		/// <summary>
		/// スキル習得
		/// </summary>
		public IEnumerator RequestLearn(Dictionary<string, string> postData)
		{
			string url = "/skill/learn";

			var client = new HttpClient<AllSkillMaster>(url);
			yield return client.Execute(postData);
			Response = client.GetResult();
		}

		/// <summary>
		/// アイテムを使用してリセット
		/// </summary>
		public IEnumerator RequestResetSkill(int id, int jobId)
		{
			string url = "/skill/reset";
			
			var postData = new Dictionary<string, string>();
			// Both ids are sent as decimal strings because the request body is a string-to-string
			// form.
			postData.Add("item_id", id.ToString());
			postData.Add("job_id", jobId.ToString());

			var client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}

		/// <summary>
		/// 全スキルリセット
		/// </summary>
		public IEnumerator RequestResetAllSkill()
		{
			string url = "/debug/skillreset";

			var client = new HttpClient<AllSkillMaster>(url);
			yield return client.Execute();
			Response = client.GetResult();
		}
		
		/// <summary>
		/// 全習得
		/// </summary>
		public IEnumerator RequestLearnAllSkill(string type)
		{
			string url = "/debug/learnall";

			var data = new Dictionary<string, string>();
			// The indexer adds the key or replaces it, so the single type value is always posted
			// as given.
			data["type"] = type;
			var client = new HttpClient<AllSkillMaster>(url);
			yield return client.Execute(data);
			Response = client.GetResult();
		}
		
		/// <summary>
		/// Wire shape of the /skill/list reply. JsonName maps the snake_case JSON keys onto the two
		/// arrays.
		/// </summary>
		private class SkillListResponse
		{
			[JsonFx.JsonName(Name = "active_skills")]
			public Skill[] activeSkills;

			[JsonFx.JsonName(Name = "passive_skills")]
			public Skill[] passiveSkills;
		}
	}
}
