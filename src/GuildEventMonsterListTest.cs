/*
 * Debug scene that initializes the app, loads the monster transform list, and then renders
 * raid-boss monsters into textures shown in copies of a UI view. Each monster id gets one
 * raid-boss instance, kept in dictView and reused by later calls, so GetMonster only finds
 * monsters that were shown before.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Controller;
using Sy.Util;
using App.Util;
using App.NGUI;
using App.View.Common;
using UnityEngine.UI;
using App.Model;
using App.View.Guild;

public class GuildEventMonsterListTest : App.Controller.SceneController
{
	[SerializeField]
	GameObject prefabRaidBoss;

	[SerializeField]
	GameObject originalView;

	Dictionary<int, GuildEventRaidBossView> dictView = new Dictionary<int, GuildEventRaidBossView>();

	public override IEnumerator OnLoad (ControllerRequest request)
	{
		yield return CoroutineWrapper.BeginCoroutine(AppInitialize.Setting());
		yield return AppInitialize.Initialize();

		yield return CoroutineWrapper.BeginCoroutine(GuildEventMonsterModelTransformListObject.LoadList(GuildEventMonsterModelTransformListObject.SetList));

		// Notify runs only after setup and list loading have both finished.
		dispatcher.Notify();

	}

	public void ShowMonster(int monsterId)
	{
		var tex = this.CreateMonsterTexture(monsterId);
		var view = GameObject.Instantiate(originalView) as GameObject;
		var tr = view.GetComponent<RectTransform>();
		tr.SetParent(this.transform, false);
		var raw = view.GetComponentInChildren<RawImage>();
		raw.texture = tex;
	}

	public GameObject GetMonster(int monsterId)
	{
		if (this.dictView.ContainsKey(monsterId))
		{
			// Gives null for any id that has not been shown yet.
			return this.dictView[monsterId].actor.gameObject;
		}
		return null;
	}

	RenderTexture CreateMonsterTexture(int monsterId)
	{
		if (this.dictView.ContainsKey(monsterId))
		{
			// A repeated id returns the existing texture and makes no second instance.
			return this.dictView[monsterId].Texture;
		}
		var go = Instantiate(this.prefabRaidBoss) as GameObject;
		var comp = go.GetComponent<GuildEventRaidBossView>();
		this.dictView.Add(monsterId, comp);
		// Each new instance moves 100 units along its local x for every cached entry, so the third
		// monster sits at 300 and the bosses stay apart.
		comp.transform.Translate(new Vector3(this.dictView.Count*100, 0f, 0f), Space.Self);
		return comp.Initialize(monsterId, width: 128, height: 128);
	}
}
