/*
 * Converts an artifact into a rune. OnLoad finds the artifact by id, resets the create button,
 * result panel and effect alpha, and SetData publishes the name, cost, owned lupi and the runes it
 * can yield. OnClickCreate picks a confirmation by whether the artifact is in use or rare; the
 * cost then goes to Util.Lupi.Execute, which runs RuneCreateRun. The conversion then refreshes
 * artifacts and the user, publishes the new rune, and plays an effect that a full-screen tap can
 * skip or that ends after 2 s, before the result panel appears.
 */
using System.Collections;
using UnityEngine;

namespace App.Controller.Status
{
	public class RuneCreateController : DialogController
	{
		[SerializeField]
		GameObject resultDialog = null;

		[SerializeField]
		App.View.Common.XffectLoaderOnNgui xffectLoader = null;

		[SerializeField]
		UIButton createButton = null;

		[SerializeField]
		App.View.Common.ScrollView scrollView = null;

		Model.Artifact.Artifact artifact;
		/// <summary>
		/// Caller's close callback; it becomes onCloseStart only after a conversion completes, so
		/// closing before that runs nothing.
		/// </summary>
		OnCloseStart closeEvent_;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			int artifactId = request.Get<int> ("artifactId");
			artifact = System.Array.Find (Global.ArtifactService.artifacts, a => a.artifactId == artifactId);

			var closeEvent = request.Get<OnCloseStart> ("closeEvent");
			if(null != closeEvent)
			{
				this.closeEvent_ = closeEvent;
			}
			this.onCloseStart = null;

			// Restores the create button, which RuneCreateRunAsync disables.
			createButton.transform.Find("BaseEnabled").gameObject.SetActive(true);
			createButton.enabled = true;

			resultDialog.SetActive(false);
			// RuneCreateAnimation sets this alpha to 0, so it is restored for each load.
			xffectLoader.xffectParent.GetComponent<UIWidget>().alpha = 1.0f;

			yield return App.Util.CoroutineWrapper.BeginCoroutine (SetData (), this);

			scrollView.GetComponentInParent<UIScrollView> ().ResetPosition();
		}

		public IEnumerator SetData()
		{
			Dispatcher.Set ("artifact", artifact);
			Dispatcher.Set ("artifactName", string.Format ("{0}　{1}", artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender), artifact.levelLabel));
			Dispatcher.Set ("needRupi", artifact.Master.runeLupi);
			Dispatcher.Set ("lupi", Global.UserService.OwnUser.lupi);

			var runePotential = new System.Collections.Generic.List<Model.Artifact.Rune> ();
			// A missing potential group logs an error and leaves the scroll view empty.
			if (false == Global.MasterService.runePotential.ContainsKey (artifact.Master.runePotentialGroupId.ToString ()))
			{
				BattleServer.Shared.UnityWrap.DebugWrap.LogError( "runePotentialGroupId(" + artifact.Master.runePotentialGroupId + ") is not found!!" );
			}
			else
			{
				foreach (var potential in Global.MasterService.runePotential[artifact.Master.runePotentialGroupId.ToString()])
				{
					var rune = new Model.Artifact.Rune ();
					rune.id = potential.runeId;
					rune.artifact = artifact;
					rune.potentialGroupId = artifact.Master.runePotentialGroupId;
					runePotential.Add (rune);
				}
			}


			scrollView.UpdateView (runePotential);
			
			yield return App.Util.CoroutineWrapper.BeginCoroutine (Dispatcher.NotifyAsync (), null);
		}


		public void OnClickCreate()
		{
			// The first match wins: in use by the current job, then isUsed with 0 as the job id,
			// then rarity 3 or more. Each case confirms before converting; any other artifact
			// converts straight away.
			if(true == this.artifact.isUsed(Global.UserService.OwnUser.status.jobs, Global.UserService.OwnUser.job_id))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RuneCreateConfirmTitle", "RuneCreateUsingConfirmText", "ok", "Cancel", () => RuneCreate()), null);				
			}
			else if(true == this.artifact.isUsed(Global.UserService.OwnUser.status.jobs, 0))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RuneCreateConfirmTitle", "RuneCreateOtherUsingConfirmText", "ok", "Cancel", () => RuneCreate()), null);				
			}
			else if(3 <= artifact.Master.rarity)
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RuneCreateConfirmTitle", "RuneCreateConfirmText", "ok", "Cancel", () => RuneCreate()), null);
			}
			else
			{
				App.Util.CoroutineWrapper.BeginCoroutine(RuneCreate(), this);
			}
		}

		IEnumerator RuneCreate()
		{
			// Reads back the cost that SetData published as needRupi.
			int lupi = (int)dispatcher.Get ("needRupi");
			Util.Lupi.Execute(lupi, RuneCreateRun);

			yield break;
		}

		/// <summary>
		/// Starts the real work as a separate coroutine owned by this controller and returns at
		/// once.
		/// </summary>
		IEnumerator RuneCreateRun()
		{
			App.Util.CoroutineWrapper.BeginCoroutine(RuneCreateRunAsync(), this);
			yield break;
		}

		IEnumerator RuneCreateRunAsync()
		{
			this.closeDialogButton.buttonEnabled = false;
			createButton.transform.Find("BaseEnabled").gameObject.SetActive(false);
			createButton.enabled = false;
			yield return App.Util.CoroutineWrapper.BeginCoroutine (Global.ArtifactService.RequestConvertrune (artifact.artifactId), null);
			
			yield return App.Util.CoroutineWrapper.BeginCoroutine (Global.ArtifactService.RequestList (true), null);
			BattleServer.Shared.Logic.UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

			yield return App.Util.CoroutineWrapper.BeginCoroutine (Global.UserService.RequestOwnUser (true), null);
			var controller = Global.SceneManager.GetCurrentPanel();
			controller.Dispatcher.Set("user", Global.UserService.OwnUser);
			controller.Dispatcher.Notify();

			var rune = new App.Model.Artifact.Rune();
			// The first id returned by the conversion is shown as the new rune.
			rune.id = Global.ArtifactService.convertruneIds[0];
			dispatcher.Set("newRune", rune);
			yield return App.Util.CoroutineWrapper.BeginCoroutine (Dispatcher.NotifyAsync (), null);

			this.onCloseStart = closeEvent_;

			App.Util.CoroutineWrapper.BeginCoroutine(RuneCreateAnimation(), null);
		}

		IEnumerator RuneCreateAnimation()
		{
			Sy.Util.SyAudio.PlaySystemSE("sys_itemtorune");
			xffectLoader.LoadEffect("ui_item_to_rune");
			while (null == xffectLoader.GetXffectComponent()) yield return 0;

			// A screen-sized collider with a ControllerEventButton lets a tap call OnCLickSkip,
			// looked up by name, so the string must match that method's spelling.
			var collider = gameObject.AddComponent<BoxCollider>();
			collider.size = new UnityEngine.Vector3(Screen.width, Screen.height, 0f);
			collider.center = new Vector3(0.0f, 0.0f, 0.0f);
			var btn = gameObject.AddComponent<App.View.Common.Button.ControllerEventButton>();
			btn.MethodName = "OnCLickSkip";
			this.effectSkip = false;
			var startDt = System.DateTime.Now;
			// Checks every 0.1 s and stops once a skip is seen or more than 2000 ms have passed.
			while (true)
			{
				var endDt = System.DateTime.Now;
				var ts = endDt - startDt;
				if (this.effectSkip == true || ts.TotalMilliseconds > 2.0 * 1000)
				{
					break;
				}
				yield return new WaitForSeconds (0.1f);
			}
			// Removes the effect, collider and button and hides the effect parent, then shows the
			// result 0.3 s later.
			UnityEngine.Object.Destroy(this.xffectLoader.GetXffectComponent());
			UnityEngine.Object.Destroy(collider);
			UnityEngine.Object.Destroy(btn);
			xffectLoader.xffectParent.GetComponent<UIWidget>().alpha = 0.0f;
			yield return new WaitForSeconds (0.3f);

			resultDialog.SetActive (true);
			this.closeDialogButton.buttonEnabled = true;
		}

		private bool effectSkip;

		public void OnCLickSkip()
		{
			this.effectSkip = true;
		}
	}
}
