using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App;
using App.Controller;
using App.Service;
using App.Util;
using App.View.Common;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>
	/// A failed request through the app's common answer sequence (set by AppInitialize.Setting):
	/// the error dialog, its retry, and the server's refusal message that leads back to the title.
	/// </summary>
	[Collection("Engine")]
	public class ServerErrorTest
	{
		static ConfirmDialogController WaitForDialog(GameObject scene)
		{
			ConfirmDialogController dialog = null;
			Assert.True(Engine.RunUntil(() => (dialog = scene.GetComponentInChildren<ConfirmDialogController>()) != null && dialog.InLoadingProgress, 10f));
			return dialog;
		}

		static Func<bool> Run(IEnumerator routine)
		{
			bool done = false;
			IEnumerator Wrap()
			{
				yield return CoroutineWrapper.BeginCoroutine(routine);
				done = true;
			}
			CoroutineWrapper.BeginCoroutine(Wrap());
			return () => done;
		}

		[Fact]
		public void NoAnswerIsRetriedFromTheDialogAndARefusalShowsTheServersMessage()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "network-servererror");
			AppInitialize.InitializeFields();
			Assert.True(Engine.RunUntil(Run(AppInitialize.Setting()), 10f));
			var scene = new GameObject("Scene");
			scene.SetActive(false);
			var sceneController = scene.AddComponent<SceneController>();
			sceneController.panelPrefabs = new System.Collections.Generic.List<GameObject>();
			sceneController.assetBundlePanels = new System.Collections.Generic.List<string>();
			sceneController.enabled = false;
			scene.SetActive(true);

			int port = Play.FreePort();
			SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
			GameServer.Server server = null;
			try
			{
				// No server yet: the connection-failed dialog; its OK sends the request again.
				var users = new UserService();
				var ownUser = Run(users.RequestOwnUser(false));
				var dialog = WaitForDialog(scene);
				Assert.Equal("HttpStatusDialogBodyConnectionFailed", dialog.transform.Find("Panel/Message").GetComponent<TextView>().text);
				server = GameServer.Server.Start(port);
				dialog.transform.Find("Panel/Yes").gameObject.SendMessage("OnClick");
				Assert.True(Engine.RunUntil(ownUser, 10f));
				Assert.Equal(1001, users.OwnUser.cid);

				// A refusal: the server's message, and OK goes back to the title instead of sending it again.
				bool top = false;
				Engine.RegisterScene("Top", () => top = true);
				Run(new GachaService().RequestLot(99, App.Model.Feature.Gacha.PayType.orb));
				Assert.True(Engine.RunUntil(() => !dialog.gameObject.activeSelf, 10f));
				dialog = WaitForDialog(scene);
				Assert.Equal("gacha 99 not found", dialog.transform.Find("Panel/Message").GetComponent<TextView>().text);
				dialog.transform.Find("Panel/Yes").gameObject.SendMessage("OnClick");
				Assert.True(Engine.RunUntil(() => top, 10f));
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server?.Stop();
			}
		}
	}
}
