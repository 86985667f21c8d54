using System;
using System.IO;
using App;
using App.Controller;
using App.Service;
using App.View.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests.Core
{
	[Collection("Engine")]
	public class ControllerBaseTest
	{
		[Fact]
		public void AControllersStartRunsTheAppsSettingBeforeItsOnLoad()
		{
			Engine.Reset();
			string root = Play.Root();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "core-controllerbase");
			// As on a return to the title: Setting runs again on the next start.
			AppInitialize.InitializeFields();
			HttpClient.CoroutineCommonResponseSequence = null;

			var dialog = new GameObject("Dialog");
			dialog.SetActive(false);
			var yes = new GameObject("Yes");
			yes.transform.parent = dialog.transform;
			var sprite = new GameObject("BaseEnabled").AddComponent<UISprite>();
			sprite.transform.parent = yes.transform;
			var label = new GameObject("Label").AddComponent<TextView>();
			label.transform.parent = yes.transform;
			var controller = dialog.AddComponent<ConfirmDialogController>();
			controller.yesButtonText = label;
			dialog.SetActive(true);

			bool settingDoneAtOnLoad = false;
			Assert.True(Engine.RunUntil(() =>
			{
				if (sprite.spriteName == "btn_010")
				{
					settingDoneAtOnLoad = HttpClient.CoroutineCommonResponseSequence != null;
					return true;
				}
				return false;
			}, 10f));
			Assert.True(settingDoneAtOnLoad);
			Assert.True(Engine.RunUntil(() => controller.InLoadingProgress, 10f));
		}
	}
}
