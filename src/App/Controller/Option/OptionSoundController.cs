using System.Collections;
using App.View.Common.Button;
using Sy.Util;
using UnityEngine;

namespace App.Controller.Option
{
	/// <summary>
	/// The sound settings (SceneManager.Prefabs.OptionSoundDialog): music, sound effects and voice
	/// switched on or off, saved as the volumes the sound manager reads.
	/// </summary>
	public class OptionSoundController : DialogController
	{
		[SerializeField]
		private ToggleSwitchButton bgmToggle = null;
		[SerializeField]
		private ToggleSwitchButton seToggle = null;
		[SerializeField]
		private ToggleSwitchButton voiceToggle = null;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			bgmToggle.SetToggleButton(SyAudio.BGMVolume > 0f);
			seToggle.SetToggleButton(SyAudio.SEVolume > 0f);
			voiceToggle.SetToggleButton(SyAudio.CVVolume > 0f);
			yield break;
		}

		public void SaveSettings()
		{
			SyAudio.BGMVolume = bgmToggle.IsSwitchEnabled() ? 1f : 0f;
			SyAudio.SEVolume = seToggle.IsSwitchEnabled() ? 1f : 0f;
			SyAudio.CVVolume = voiceToggle.IsSwitchEnabled() ? 1f : 0f;
			SyAudio.SaveConfig();
			Close();
		}
	}
}
