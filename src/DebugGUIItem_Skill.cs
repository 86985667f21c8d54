/*
 * Debug panel with buttons that reset all skills or learn every active or passive skill through
 * SkillService requests, plus a scroll list of the user's passive skills. The list is rebuilt on
 * each GUI call from three sources: the status passive skills, passive skill ids on the masters of
 * artifacts in the user's status, and passive skills of artifact series whose bonus the user's
 * artifacts satisfy. Only skills whose CanPassiveSkill check passes for the current artifacts and
 * job are shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Service;
using App.Model;
using App.Model.Master;
using JsonFx;

// skill
public class DebugGUIItem_Skill : DebugGUIItem
{
#region Private member
	private SkillService             skillService = new SkillService();
	private Vector2                  scrollPosition = Vector2.zero;
	private List<App.Model.Master.Skill> passiveSkills = new List<App.Model.Master.Skill>(); // own passive skills
#endregion
	
#region Private method
	IEnumerator ResetAllSkill()
	{
		yield return StartCoroutine(this.skillService.RequestResetAllSkill());
	}
	
	IEnumerator LearnAllSkill(string type)
	{
		yield return StartCoroutine(this.skillService.RequestLearnAllSkill(type));
	}
#endregion

#region MonoBehaviour method 

	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain()
	{
		GUILayout.BeginArea(area);
		// These rects are relative to the area opened above, so the three request buttons sit at
		// x=350 inside it.
		if (GUI.Button(new Rect(350, 0, 200, 50), "reset All Skills")) {
			StartCoroutine(ResetAllSkill());
		}
		if (GUI.Button(new Rect(350, 100, 200, 50), "learn All active Skills")) {
			StartCoroutine(LearnAllSkill(App.Model.Master.Skill.Type.active.ToString()));
		}
		if (GUI.Button(new Rect(350, 200, 200, 50), "learn All passive Skills")) {
			StartCoroutine(LearnAllSkill(App.Model.Master.Skill.Type.passive.ToString()));
		}

		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.Width(300), GUILayout.Height(500));
		
		App.Model.Skill[] status_passiveSkills = App.Global.UserService.OwnUser.status.passiveSkills;
		// The list is cleared each call so that sources are not appended again. There is no
		// de-duplication, so a skill reached through two sources appears twice.
		this.passiveSkills.Clear();
		this.passiveSkills.AddRange( System.Array.ConvertAll(status_passiveSkills, (App.Model.Skill obj) => { return obj.Master; }));

		foreach(App.Model.Artifact.Artifact artf in App.Global.UserService.OwnUser.status.artifacts.Values) {
			foreach(var id in artf.Master.passiveSkillIds) {
				// Ids with no master entry are dropped.
				var s = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(id);
				if (s != null) {
					this.passiveSkills.Add(s);
				}
			}
		}
		foreach(var series in BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactSeriesCacher, App.Model.Master.ArtifactSeries>.Instance()) {
			if (series.CanGetSeriesBonus(App.Global.UserService.OwnUser.artifacts)) {
				foreach(var id in series.contents) {
					var s = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(id);
					// Series contents may hold unknown or non-passive skill ids; only passive
					// masters are kept.
					if (s == null || s.type != App.Model.Master.Skill.Type.passive) continue;
					this.passiveSkills.Add(s);
				}
			}
		}

		foreach(App.Model.Master.Skill passive in this.passiveSkills) {
			if (!passive.CanPassiveSkill(App.Global.UserService.OwnUser.status.artifacts, App.Global.UserService.OwnUser.status.job_id)) {
				continue;			
			}
			string buttonText = "id: " + passive.id;
			buttonText += "\nname: " + passive.name;
			buttonText += "\njob id: " + passive.restriction_job_id;
			buttonText += "\nartifact types: " + JsonWriter.Serialize(passive.artifact_types);
			// These buttons only show skill details; clicking one does nothing.
			if (GUILayout.Button(buttonText)) {
				
			}
		}

		GUILayout.EndScrollView();

		
		GUILayout.EndArea();
	}
#endregion	
}
