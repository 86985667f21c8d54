/*
 * Shows the name and level of the artifact that the bound user has equipped at the configured
 * position. Artifacts are looked up by the position's name as a string key. When nothing is
 * equipped there, a localized "NoArtifact" text appears in grey and the level is hidden.
 */
using static App.Global;
using App.Model;
using App.Model.Artifact;
using App.Util;
using BattleServer.Shared.Logic;
using App.View.Common;
using App.View.Common.Bind;
using BattleServer.Shared.UnityWrap;


namespace App.View.Status
{
	public class ArtifactView : BindSingleView
	{
		[UnityEngine.SerializeField] private TextView name;
		[UnityEngine.SerializeField] private TextView level;
		[UnityEngine.SerializeField] private App.Model.Master.Artifact.Position position;

		public override void UpdateView()
		{
			var user = Get(BindPath) as User;
			if(user == null)
			{
				return;
			}

			var status = user.equipment;
			// A missing key gives null instead of an exception, which selects the empty display
			// below.
			var artifact = status.artifacts.ContainsKey(position.ToString()) ? status.artifacts[position.ToString()] : null;

			if(artifact != null)
			{
				// The displayed name depends on the gender reported by the artifact itself.
				name.text = artifact.Master.GetNameForGender(artifact.GetGender());
				name.color = UnityEngine.Color.white;
				level.text = "Lv." + artifact.level;
				level.gameObject.SetActive(true);
			}
			else
			{
				name.text = Localization.Get("NoArtifact");
				name.color = UnityEngine.Color.gray;
				level.gameObject.SetActive(false);
			}
		}
	}
}
