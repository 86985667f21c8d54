/*
 * Runs a story script through the markup-language base with a fixed set of scenario commands, and
 * keeps a keyed table of characters whose objects commands can fetch. Display is left to whoever
 * listens on the public callbacks; Dispose drops those callbacks, destroys each character object
 * still set and empties the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using UnityEngine;

namespace App.Util.Scenario
{
	/// <summary>
	/// ストーリー用スクリプト。ScenarioScriptView が持ち、表示は各アクションに任せる
	/// </summary>
	public class ScenarioScript : AdventureMarkupLanguageBase
	{
		public class Character
		{
			public string Name;
			public GameObject Object;
			public string VoiceId;
		}

		class ScenarioCommandList : MarkupLanguageCommandList
		{
			override public List<MarkupLanguageCommandBase> GenerateCommandList()
			{
				return new List<MarkupLanguageCommandBase>
				{
					new CommandPlayBGM(),
					new CommandPlaySE(),
					new CommandPlayCV(),
					new CommandBGEffectSE(),
					new CommandColor(),
					new CommandRotate(),
					new CommandScale(),
					new CommandScreenShake(),
				};
			}
		}

		public MonoBehaviour owner;

		public Action<string> OnUpdateTeller;
		public Action<bool> OnWindowVisible;
		public Action OnLogClear;
		public Action<GameObject> OnCreateObject;
		public Action<string> OnNextPage;
		public Action<float, float> OnScreenShake;

		readonly MarkupLanguageCommandList commands = new ScenarioCommandList();
		readonly Dictionary<string, Character> characters = new Dictionary<string, Character>();

		public override MarkupLanguageCommandList commandList { get { return commands; } }

		public ScenarioScript(MonoBehaviour owner)
		{
			this.owner = owner;
		}

		public override void Dispose()
		{
			base.Dispose();
			OnUpdateTeller = null;
			OnWindowVisible = null;
			OnLogClear = null;
			OnCreateObject = null;
			OnNextPage = null;
			OnScreenShake = null;
			foreach (var c in characters.Values)
			{
				if (c.Object != null) UnityEngine.Object.Destroy(c.Object);
			}
			characters.Clear();
		}

		public void AddCharacter(string key, string name, GameObject obj)
		{
			// Adding under an existing key replaces the entry without destroying the old object.
			characters[key] = new Character { Name = name, Object = obj };
		}

		public Character GetCharacter(string key)
		{
			Character c;
			// An unknown key gives null rather than throwing, and GetObject passes that null on.
			return characters.TryGetValue(key, out c) ? c : null;
		}

		public GameObject GetObject(string key)
		{
			var c = GetCharacter(key);
			return c != null ? c.Object : null;
		}

		public void RemoveObject(string key)
		{
			// Only forgets the entry; the object stays in the scene, and Dispose no longer
			// destroys it.
			characters.Remove(key);
		}

		public void PlayDelaySE(float delay, string name)
		{
			// The delay runs on owner, so it stops if owner is destroyed or disabled; with owner
			// null it runs on the wrapper's hidden object.
			CoroutineWrapper.BeginCoroutine(DelaySE(delay, name), owner);
		}

		IEnumerator DelaySE(float delay, string name)
		{
			yield return new WaitForSeconds(delay);
			SyAudio.PlaySE(name);
		}

		public override void NextPage()
		{
			base.NextPage();
			// Listeners are told after the base has moved to the next page.
			if (OnNextPage != null) OnNextPage(string.Empty);
		}
	}
}
