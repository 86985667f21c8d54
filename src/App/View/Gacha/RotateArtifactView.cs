/*
 * Shows one artifact model for rotation on a render-texture layer, using one of two child model
 * views depending on the artifact type. UpdateView reads "artifact" and "gender" from the view's
 * data and moves the whole hierarchy onto the named layer. It then starts Build as a coroutine,
 * and the building flag makes later UpdateView calls return until that build ends. OnDisable tears
 * down whatever either model view currently holds.
 */
namespace App.View.Gacha
{
	using App.Model.Master;
	using App.Util;
	using App.View.Common;
	using System.Collections;
	using UnityEngine;

	public class RotateArtifactView : ViewBase
	{
		private const string layerName = "RenderTexture";

		[SerializeField]
		private ArtifactModelView modelView;

		[SerializeField]
		private NpcModelView npcModelView;

		/// <summary>
		/// Set at the start of Build and cleared only after the animation starts, so UpdateView
		/// calls that overlap a build are ignored.
		/// </summary>
		private bool building;

		public override void UpdateView()
		{
			if (this.building)
			{
				return;
			}

			if (this.gameObject.layer != LayerMask.NameToLayer(layerName))
			{
				UnityUtil.ChangeLayersRecursively(this.gameObject.transform, LayerMask.NameToLayer(layerName));
			}

			Artifact artifact = this.Get("artifact") as Artifact;

			object obj = this.Get("gender");
			// Without a gender value nothing is built, even when an artifact is present.
			if (obj == null)
			{
				return;
			}

			int gender = (int)obj;

			CoroutineWrapper.BeginCoroutine(this.Build(artifact, gender), null);
		}

		public IEnumerator Build(Artifact artifact, int gender)
		{
			this.building = true;
			GameObject gameObject = null;
			// anima artifacts use the NPC model view, and the other view is emptied first so only
			// one model stays visible; every other type does the reverse.
			if (artifact.type == Artifact.Type.anima)
			{
				if (this.modelView != null)
				{
					UnityUtil.ClearChild(this.modelView.gameObject);
				}

				gameObject = this.npcModelView.gameObject;
				yield return CoroutineWrapper.BeginCoroutine(this.npcModelView.Build(artifact, gender), this);
				this.npcModelView.ApplyArtifactOffset();
			}
			else
			{
				if (this.npcModelView != null)
				{
					this.npcModelView.RemoveAvatarFromScene();
				}

				gameObject = this.modelView.gameObject;
				yield return CoroutineWrapper.BeginCoroutine(this.modelView.Build(artifact, gender), this);
				this.modelView.ApplyArtifactOffset();
			}

			// Runs after the build so the newly created model renders on the same layer as this
			// view.
			UnityUtil.ChangeLayersRecursively(gameObject.transform, this.gameObject.layer);

			Animator component = gameObject.transform.parent.GetComponent<Animator>();
			// Plays the artifact's state on Animator layer 0, starting at normalized time 0.6, on
			// the Animator of the chosen model view's parent.
			component.Play(artifact.AnimationStateName, 0, 0.6f);
			this.building = false;
		}

		private void OnDisable()
		{
			if (this.modelView != null)
			{
				UnityUtil.ClearChild(this.modelView.gameObject);
			}

			if (this.npcModelView != null)
			{
				this.npcModelView.RemoveAvatarFromScene();
			}
		}
	}
}
