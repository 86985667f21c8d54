/*
 * Shows one artifact's details in a confirmation dialog: its name, element, type, stats at level 1
 * against max level, skills (plus a feature boost whose period is running), jobs and rune slots.
 * OnLoad reads the request, raises the caller's button panel above this dialog and starts ShowData
 * without waiting for it. ShowData fills the widgets and hands rarity, artifact and gender to the
 * dispatcher. It waits for the dispatcher's async notify, then lays the table out again and hides
 * it for one frame to make the scroll bar resync.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using App.Model;
using App.Model.Master;
using App.Util;
using App.View.Common;
using App.View.Gacha;
using BattleServer.Shared.Logic;
using App.View.ItemList;
using App.Service;
using App.NGUI;

namespace App.Controller.Gacha
{
	/// <summary>
	/// ガチャ確認ダイアログ
	/// </summary>
	public class GachaResultConfirmDialogController : DialogController
	{
		private const float upOffsetY   = -40;
		private const float downOffsetY = 65;

		[SerializeField]
		private UILabel labelArtifactName;
		
		[SerializeField]
		private GachaResultParameterView[] viewParameters;

		[SerializeField]
		private GachaResultParameterView viewSubtype;

		[SerializeField]
		private ScrollView jobScrollView;

		[SerializeField]
		private ScrollView skillScrollView;

		[SerializeField]
		private GameObject skillObject;

		[SerializeField]
		private TextView element;

		[SerializeField]
		private UITable table;

		[SerializeField]
		private UIPanel panel;

		[SerializeField]
		private GameObject runeIcons;

		public override IEnumerator Start()
		{
			// The callback ignores the loaded list, so this only makes sure the "Gacha" atlases
			// are loaded before the base Start runs.
			yield return IconAtlasList.LoadAtlasList("Gacha", (IconAtlasList ia) => {});
			yield return base.Start();
		}


		/// <summary>
		/// Raises the load event.
		/// </summary>
		/// <param name="request">
		/// 必須キー:
		/// *artifact* [Model/Master/Artifact]アーティファクト
		/// '''
		/// </param>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// GachaResultDialogController sets onCloseEvent only when the dialog is opened from a
			// list of several results, so that closing restores that list.
			this.onCloseStart     = request.Get<OnCloseStart>("onCloseEvent");
			var artifact    = request.Get<Model.Master.Artifact>("artifact");
			var runes 		= request.Get<Model.Master.Rune[]>("runes");
			var gender		= request.Get<int>("gender");
			UIPanel buttonPanel = request.Get<UIPanel>("buttonPanel");

			// ShowData runs as its own coroutine, so OnLoad ends after one frame while the view is
			// still being filled.
			CoroutineWrapper.BeginCoroutine(ShowData(artifact,gender,runes), this);
			// Setting the depth one above this dialog's panel keeps the shared button panel drawn
			// on top of the dialog.
			buttonPanel.depth = this.panel.depth + 1;

			yield return 0;
		}

		public IEnumerator ShowData(Model.Master.Artifact artifact, int gender, Model.Master.Rune[] runes)
		{
			this.labelArtifactName.text = artifact.GetNameForGender(gender);

			this.ApplyArtifactViewParameter(artifact);
			this.element.text           = Localization.Get(artifact.GetElementLocalizeKey());

			var artifactSkills = ArtifactManager.GetArtifactSkillList(artifact);
			// boosts may be null; otherwise this takes the first boost whose artifactId matches
			// this artifact.
			var boost = Global.FeatureService.boosts == null ? null : Array.Find(Global.FeatureService.boosts, a => a.artifactId == artifact.id);
			if (boost != null)
			{
				var now = HttpClient.ServerTimeNow;
				// The boost is shown only if its feature exists and the server time lies within
				// sessionFrom..to, both ends included.
				var feature = Array.Find(Global.FeatureService.featureList, a => a.id == boost.featureId && a.sessionFrom <= now && now <= a.to);
				if (feature != null)
				{
					artifactSkills.Add(boost);
				}
			}
			this.skillObject.SetActive(artifactSkills.Count > 0);
			if (artifactSkills.Count > 0)
			{
				this.skillScrollView.UpdateView(artifactSkills, false);
				
				var height = !(artifactSkills.Count > 0) ? 30: 0;
				// Adds up the heights of the skill views just created, so the panel can be sized
				// to fit them.
				foreach (var view in this.skillScrollView.GetViews())
				{
					height += (view as SkillDetailItemView).height;
				}
				var panel = this.skillScrollView.GetComponentInParent<UIPanel>();
				// Moves the panel's bottom anchor below its top by the total height plus a 20
				// margin; e.g. top 0 with views of 80 and 60 gives bottom -160.
				panel.bottomAnchor.absolute = panel.topAnchor.absolute - height - 20;
				
				
				this.skillObject.SetActive(true);
				table.padding = Vector2.zero;
			}
			else
			{
				this.skillObject.SetActive(false);
				// With no skill block the table gets 30x30 padding instead of none.
				table.padding = new Vector2(30, 30);
			}

			SetRunes(artifact,runes);

			dispatcher.Set("rarity", artifact.rarity);
			dispatcher.Set("artifact", artifact);
			dispatcher.Set("gender", gender);
			// Waiting here lets listeners finish updating their widgets before the table is
			// repositioned.
			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(),this);

			this.table.Reposition(); //再度レイアウトを並び替えて位置を同期

			//ここからスクロールバーを無理やり表示と非表示を繰り返し同期
			this.table.gameObject.SetActive(false);
			yield return 0;
			this.table.gameObject.SetActive(true);
			this.table.GetComponentInParent<NGUIUIScrollView>().ForceUpdateVerticalScrollBar();
			this.table.GetComponentInParent<NGUIUIScrollView>().OnScrollBar();
		}

		/// <summary>
		/// Artifactの情報をViewに表示
		/// </summary>
		/// <param name="artifact">Artifact.</param>
		private void ApplyArtifactViewParameter(Model.Master.Artifact artifact)
		{
			// basic holds stats at level 1 and basic2 at level_max, both computed with the
			// artifact's growth exponent.
			float exponent = artifact.GetExponent();
			var basic      = artifact.growthParams.basicStatus.CalcParams(1, artifact.level_max, exponent);
			var copy       = Model.Artifact.Artifact.CopyArtifact(artifact);
			copy.level = copy.Master.level_max;
			var basic2 		= copy.Master.growthParams.basicStatus.CalcParams(copy.Master.level_max, copy.Master.level_max, exponent);
			
			// Pairs each parameter view with its index; views past the end of viewParam are
			// hidden, e.g. 4 views and 3 aliases hides the fourth.
			foreach(var view in this.viewParameters.Select((GachaResultParameterView view, int index) => new {view = view, index = index}))
			{
				//viewParametersが設定数オーバー
				if(artifact.viewParam.Length <= view.index) {
					view.view.gameObject.SetActive(false);
					continue;
				} else {
					view.view.gameObject.SetActive(true);
				}
				
				// The alias is both the field read by reflection from the stat objects and the key
				// for its localized label.
				var alias = artifact.viewParam[view.index];

				var parameterNameTemp   = Localization.Get(Model.Master.Artifact.AliasToLocalizeKey[alias]);
				view.view.parameterName = parameterNameTemp;
				// A stat the parameters object returns no value for hides its row.
				if(UnityUtil.GetFieldValue(basic, alias) == null)
				{
					view.view.gameObject.SetActive(false);
				}
				else
				{
					var value = (float)UnityUtil.GetFieldValue(basic, alias);
					var value2 = (float)UnityUtil.GetFieldValue(basic2, alias);

					// NGUI colour markup: white level-1 value, an arrow, then the max-level value
					// in pale yellow.
					view.view.value = string.Format("[ffffffff]{0}[-] [cdd4afff]▶[-] [FFFEB4FF]{1}[-]", value, value2);
					this.viewSubtype.value  = Localization.Get(artifact.GetTypeLocalizeKey());
				}
			}
			JobManager.SetJobs(artifact, jobScrollView);
		}

		public override IEnumerator OnUnload()
		{		
			// The scroll bar is refreshed once more before the base unload runs.
			this.table.GetComponentInParent<NGUIUIScrollView>().ForceUpdateVerticalScrollBar();
			yield return base.OnUnload();
		}

		private void SetRunes(Artifact artifact, Rune[] runes)
		{
			// runeIcons must have five child slots; slots at or past runeSlotNum are hidden, e.g.
			// runeSlotNum 3 shows slots 0 to 2.
			for (var i = 0; i < 5; i++)
			{
				var slot = this.runeIcons.transform.GetChild(i).GetComponent<UISprite>();
				if (i >= artifact.runeSlotNum)
				{
					slot.gameObject.SetActive(false);
					continue;
				}
				slot.gameObject.SetActive(true);
				// Forbidden slots use a different hole sprite from open ones.
				var spriteName = artifact.IsForbiddenSlot(i) ? "btn_hole_002" : "btn_hole_003";
				slot.SetSprite(spriteName);
				
				var icon = slot.transform.FindChild("Sprite");
				
				Rune rune = null;
				var detail = Localization.Get("RuneNotEquip");
				// A rune is looked up only when the runes array has an entry at this index; if it
				// has none, or the lookup finds nothing, the slot stays empty and shows the
				// "RuneNotEquip" text.
				if (i < artifact.runeSlotNum &&
				    runes != null &&
				    runes.Length - 1 >= i)
				{
					rune = MasterCacher<RuneCacher, Model.Master.Rune>.Instance().FindFromID(runes[i].id);
				}
				if (rune != null)
				{
					icon.gameObject.SetActive(true);
					var runeBase = icon.GetComponent<UISprite>();
					// The base and icon sprites both come from the rune atlas, and the label shows
					// the rune skill's description.
					runeBase.atlas = Rune.Atlas;
					runeBase.SetSprite(rune.BaseSprite);
					var runeIcon = icon.transform.FindChild("Sprite").GetComponent<UISprite>();
					runeIcon.atlas = Rune.Atlas;
					runeIcon.SetSprite(rune.IconSprite);
					detail = rune.Skill.description;
				}
				else // ルーン空き
				{
					icon.gameObject.SetActive(false);
				}

				var label = slot.transform.FindChild("Label").GetComponent<TextView>();
				label.text = detail;
			}
		}

	}
}
