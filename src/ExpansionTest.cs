/*
 * Debug panel with three buttons that open the expansion dialog for artifacts, runes or items.
 * Each button first refreshes the matching list, then counts what the player holds against the
 * stored limit. The dialog gets these values under maxNumber, nowNumber and possessionType.
 */
using System;
using UnityEngine;
using System.Collections;
using App.Controller;
using App.Controller.Common;
using App.Model;
using App.Model.Artifact;
using App.Service;
using App.View.Common;
using App;
using App.Util;
using App.Model.Master;
using Rune = App.Model.Artifact.Rune;

public class ExpansionTest : PanelController
{
	[SerializeField]
	ExpansionDialogController expansionDialog;

	void OnGUI()
	{
		if(GUI.Button(new Rect(10, 10, 300, 30), "load expansionDialog artfact"))
		{
			CoroutineWrapper.BeginCoroutine(LoadDialog(ExpansionCostType.artifact));
		}

		if(GUI.Button(new Rect(10, 90, 300, 30), "load expansionDialog rune"))
		{
			CoroutineWrapper.BeginCoroutine(LoadDialog(ExpansionCostType.rune));
		}
		
		if(GUI.Button(new Rect(10, 170, 300, 30), "load expansionDialog item"))
		{
			CoroutineWrapper.BeginCoroutine(LoadDialog(ExpansionCostType.item));
		}
	}

	public IEnumerator LoadDialog(ExpansionCostType type)
	{
		// A type with no case below keeps both counts at zero.
		int maxNumber = 0;
		int nowNumber = 0;

		switch(type)
		{
			case ExpansionCostType.artifact:
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());
				maxNumber = Global.UserService.OwnUser.privacyData.max_af_num;
				// Artifacts count one per entry. Runes and items below are summed by quantity
				// instead, so runes with quantities 3 and 4 give 7.
				nowNumber = Global.ArtifactService.artifacts.Length;
				break;
			}
			case ExpansionCostType.rune:
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.RuneService.RequestRuneList());
				maxNumber = Global.UserService.OwnUser.privacyData.max_rune_num;
				nowNumber = 0;
				foreach(Rune r in Global.RuneService.list)
				{
					nowNumber += r.quantity;
				}
				break;
			}
			case ExpansionCostType.item:
			{
				// A new ItemService is made here, so its items come only from this request.
				ItemService service = new ItemService();
				yield return StartCoroutine(service.RequestItemList());
				maxNumber = Global.UserService.OwnUser.privacyData.max_item_num;
				// Only material and evolve items count toward the item limit. Any other item type
				// is left out of nowNumber.
				App.Model.Item[] items = Array.FindAll(service.items, a => a.Master.type == App.Model.Master.Item.Type.material || a.Master.type == App.Model.Master.Item.Type.evolve);
				nowNumber = 0;
				foreach(App.Model.Item it in items)
				{
					nowNumber += it.quantity;
				}
				break;
			}
			default:
				break;

		}

		ControllerRequest request = ControllerRequest.Create("maxNumber", maxNumber, "nowNumber", nowNumber, "possessionType", type);

		Global.SceneManager.LoadDialog(expansionDialog, request, true);
	}
}
