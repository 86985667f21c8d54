using System;
using System.Collections;
using System.IO;
using App;
using App.Controller;
using App.Util;
using UnityEngine;
using Xunit;

namespace Game.Tests.Core
{
	[Collection("Engine")]
	public class ConfirmDialogManagerTest
	{
		[Fact]
		public void AConfirmDialogComesFromItsPrefabAndItsYesAndNoReachTheCallersCallbacks()
		{
			Engine.Reset();
			string root = Play.Root();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "core-confirmdialog");
			var scene = new GameObject("Scene");
			scene.SetActive(false);
			var sceneController = scene.AddComponent<SceneController>();
			sceneController.panelPrefabs = new System.Collections.Generic.List<GameObject>();
			sceneController.assetBundlePanels = new System.Collections.Generic.List<string>();
			sceneController.enabled = false;
			scene.SetActive(true);

			var answers = "";
			foreach (var (tap, heard) in new[] { ("Panel/No", "no"), ("Panel/Yes", "noyes") })
			{
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("Title", "Message", "Yes", "No",
					() => Answer(() => answers += "yes"), () => Answer(() => answers += "no")));
				ConfirmDialogController dialog = null;
				Assert.True(Engine.RunUntil(() => (dialog = scene.GetComponentInChildren<ConfirmDialogController>()) != null && dialog.InLoadingProgress, 10f));
				Assert.StartsWith("ConfirmDialog", dialog.name);

				dialog.transform.Find(tap).gameObject.SendMessage("OnClick");
				Assert.True(Engine.RunUntil(() => answers == heard && !dialog.gameObject.activeSelf, 10f));
			}
		}

		static IEnumerator Answer(Action answer)
		{
			answer();
			yield break;
		}
	}
}
