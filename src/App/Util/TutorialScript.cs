/*
 * Runs a tutorial script on the markup-language base, adding four pause flags that IsWait reports
 * and that Update honours before stepping the base. Prefabs loaded by key raise WaitCount until
 * their bundle request calls back. They are then registered as camera focus objects, and are
 * destroyed when replaced or on Dispose.
 */
using System;
using System.Collections.Generic;
using Sy.Util;
using UnityEngine;
using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// チュートリアル用スクリプト。TutorialMessageWindow が持ち、表示は各アクションに任せる
	/// </summary>
	public class TutorialScript : AdventureMarkupLanguageBase
	{
		public bool isTouchBlock;
		public bool isFocusTouchWait;
		public bool isSceneLoading;
		public bool isWaitSceneLoad;

		public Action<string> OnUpdateTeller;
		public Action<bool, string> OnWindowVisible;
		public Action<bool> OnTouchEnabled;
		public Action<bool> OnWindowFlip;

		readonly GameObject owner;
		readonly MarkupLanguageCommandList commands = new TutorialCommandManager();
		readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
		bool sceneLoadStarted;

		public override MarkupLanguageCommandList commandList { get { return commands; } }

		public override bool IsWait
		{
			get { return base.IsWait || isTouchBlock || isFocusTouchWait || isSceneLoading || isWaitSceneLoad; }
		}

		public TutorialScript(GameObject owner)
		{
			this.owner = owner;
		}

		public override bool Update(float deltaTime)
		{
			// The scene-load wait has two phases: sceneLoadStarted records that loading was seen,
			// and the flag clears only on the first idle frame after that. Example: idle, loading,
			// idle clears on the third update.
			if (isWaitSceneLoad)
			{
				// 次のシーンの読み込みが始まり、終わるまで待つ
				bool loading = Global.SceneManager.loadingScene || Global.SceneManager.loadingPanel;
				if (loading)
				{
					sceneLoadStarted = true;
				}
				else if (sceneLoadStarted)
				{
					sceneLoadStarted = false;
					isWaitSceneLoad = false;
				}
				return true;
			}
			// Returning early skips base.Update, so the script does not advance.
			if (isTouchBlock || isFocusTouchWait || isSceneLoading)
			{
				return true;
			}
			return base.Update(deltaTime);
		}

		public override void OnKeyPress()
		{
			// Presses are dropped, not queued; isSceneLoading does not block them.
			if (isTouchBlock || isFocusTouchWait)
			{
				return;
			}
			base.OnKeyPress();
		}

		public override void Dispose()
		{
			base.Dispose();
			OnUpdateTeller = null;
			OnWindowVisible = null;
			OnTouchEnabled = null;
			OnWindowFlip = null;
			// Keys are copied first because DestroyObject removes entries during the loop.
			foreach (var key in new List<string>(objects.Keys))
			{
				DestroyObject(key);
			}
		}

		/// <summary>
		/// bundle の prefab を生成し、key でフォーカスオブジェクトとして登録する
		/// </summary>
		public void LoadObject(string key, string bundle, string prefabName, int depth, Action<GameObject> callback)
		{
			++WaitCount;
			SyResources.LoadRequest(bundle.ToLower(), handle =>
			{
				// WaitCount drops before the prefab check, so a missing prefab still ends the
				// wait, but the callback never runs.
				--WaitCount;
				var prefab = handle.GetObject<GameObject>(prefabName, true);
				if (prefab == null)
				{
					return;
				}
				DestroyObject(key);
				var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
				go.name = key;
				CameraMask.AddFocusObject(key, go, depth);
				objects[key] = go;
				if (callback != null)
				{
					callback(go);
				}
			});
		}

		public GameObject GetObject(string key)
		{
			GameObject go;
			if (objects.TryGetValue(key, out go))
			{
				return go;
			}
			// スクリプト外のオブジェクトはシーンから探す
			return GameObject.Find(key);
		}

		public void DestroyObject(string key)
		{
			GameObject go;
			// Only objects this script registered are destroyed; scene objects found by GetObject
			// are ignored.
			if (!objects.TryGetValue(key, out go))
			{
				return;
			}
			objects.Remove(key);
			CameraMask.RemoveFocusObject(key);
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
	}
}
