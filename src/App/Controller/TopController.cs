/*
 * Start creates the audio system, requests the system SE and BGM resources, resets the
 * QuestTopWebViewDate preference to -1 and saves it.
 */
using App.Util;
using System.Collections;
using Sy.Util;
using UnityEngine;

namespace App.Controller
{
	public class TopController : SceneController 
	{
		public override IEnumerator Start()
		{
			SyAudio.Create();

			SySingleton<SyResourcesSlot>.Instance.SystemSe.Request("InBuild/Audio/SystemSE", true);
			SySingleton<SyResourcesSlot>.Instance.Music.Request("InBuild/Audio/BGM", true);

			Sy.SyPlayerPrefs.SetInt("QuestTopWebViewDate", -1);
			Sy.SyPlayerPrefs.Save();

			yield return 0;
		}
	}
}
