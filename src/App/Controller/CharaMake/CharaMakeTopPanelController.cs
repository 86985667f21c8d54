/*
 * Hosts character creation. OnLoad logs a tutorial event and loads male and female avatar sets
 * from master data. It copies the user's equipped artifacts except main and sub weapons, builds
 * both preview avatars, requests voice and background assets, and hands off to the tutorial. Child
 * tabs read the shared gender, avatar_set, avatars and artifacts fields. They move on by calling
 * FadeOut with the next tab, which is loaded once the mask is opaque, and call FadeIn to reveal
 * themselves.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using App.View.Common;
using App.Model.Master;
using App.Util;
using BattleServer.Shared.Logic;

namespace App.Controller.CharaMake
{
	public class CharaMakeTopPanelController : PanelController
	{
		[SerializeField] SelectGenderTabController tab;
		[SerializeField] UITexture fadeMask;
		[SerializeField] App.View.Common.Avatar male;
		[SerializeField] App.View.Common.Avatar female;
		[SerializeField] UITexture background;
		/// <summary>
		/// Set by the gender tab to "male" or "female". Later tabs use it as the key into
		/// avatar_set and avatars.
		/// </summary>
		[HideInInspector] public string gender;
		[HideInInspector] public string nickname;
		
		[HideInInspector] public Dictionary<string, List<AvatarSet>> avatar_set = new Dictionary<string, List<AvatarSet>>();
		[HideInInspector] public Dictionary<string, App.View.Common.Avatar> avatars = new Dictionary<string, App.View.Common.Avatar>();
		[HideInInspector] public Dictionary<string, App.Model.Artifact.Artifact> artifacts;
		
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			BattleServer.Shared.Util.ActLog.AddEvent("tutorial::act::spare", new Dictionary<string, string>() {
				{"page", "1"},
				{"version", "1"}
			});
			
			// The mask starts opaque, so the avatars built below stay hidden until a tab calls
			// FadeIn.
			fadeMask.alpha = 1;

			// キャラ作成に必要なデータをマスターから取る
			List<AvatarSet> male_list = MasterCacher<AvatarSetCacher, App.Model.Master.AvatarSet>.Instance().GetList((int)App.Model.Master.Artifact.GenderString.male);
			List<AvatarSet> female_list = MasterCacher<AvatarSetCacher, App.Model.Master.AvatarSet>.Instance().GetList((int)App.Model.Master.Artifact.GenderString.female);
			avatar_set["male"] = male_list;
			avatar_set["female"] = female_list;
			avatars["male"] = male;
			avatars["female"] = female;
			
			artifacts = new Dictionary<string, App.Model.Artifact.Artifact>();
			// Weapon slots are skipped so the previews carry only non-weapon equipment; ShowWeapon
			// is also switched off after building.
			foreach (string type in Global.UserService.OwnUser.status.artifacts.Keys) {
				if(type == global::App.Model.Master.Artifact.Position.mainweapon.ToString() || type == global::App.Model.Master.Artifact.Position.subweapon.ToString()) {
					continue;
				}
				
				artifacts[type] = Global.UserService.OwnUser.status.artifacts[type];
			}
			
			yield return CoroutineWrapper.BeginCoroutine( RimlightApplicator.LoadRimlightParameter(), this );
			// Each avatar is first built with the first set in its list, so an empty list makes
			// First throw.
			yield return male.Build(artifacts, male_list.First().avatar, Global.UserService.OwnUser.job_id);
			yield return female.Build(artifacts, female_list.First().avatar, Global.UserService.OwnUser.job_id);
			SySingleton<SyResourcesSlot>.Instance.Voice.Request("audio/voice/charamake");
			male.ShowWeapon = false;
			female.ShowWeapon = false;

			SySingleton<SyResourcesSlot>.Instance.Gacha.Request("charamake");
			// The background texture is set in the load callback, whenever the "charamake"
			// resources are ready.
			SyResources.LoadRequest("charamake", false, req => {
				background.SetTexture("charamake", "charamake_cp", false, req.GetObject<Texture2D>("charamake_cp"));
			});
			
			// When the tutorial finishes, the scene is re-activated and the gender tab is loaded
			// as the first step.
			TutorialManager.Instance.OnFinish = () => {
				// ちびキャラ登場
				Global.SceneManager.CurrentScene.gameObject.SetActive(true);
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTab(tab));
			};
			
			if (App.Service.AchievementService.IsAuthorized) {
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID", 100, null);
			}
			
			// OnLoad completes only when the tutorial's character-make sequence returns.
			yield return TutorialManager.Instance.StartCharaMakeScene();
		}

		public void FadeIn()
		{
			HOTween.To(fadeMask, 0.5f,
				new TweenParms().Prop("alpha", 0f)
			);
		}

		/// <summary>
		/// With no tab the screen only fades to opaque. With a tab, that tab loads in the tween's
		/// completion callback, after the 0.3 s fade.
		/// </summary>
		public void FadeOut(TabController tab = null)
		{
			HOTween.To(fadeMask, 0.3f,
				new TweenParms().Prop("alpha", 1f).OnComplete(() => {
					if(tab != null) {
						CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTab(tab), this);
					}
				})
			);
		}
    }
}
