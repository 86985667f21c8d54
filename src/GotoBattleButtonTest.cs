/*
 * Debug controller whose buttons flip each state of the go-to-battle button view: enabled, leader,
 * ready and the chosen stage.
 */
using System.Linq;
using App.View.Quest;
using UnityEngine;

public class GotoBattleButtonTest : App.Controller.ControllerBase
{
	[SerializeField]
	GotoBattleButtonView button;

	public void OnClickGotoBattle()
	{
		button.IsReadyToBattle = !button.IsReadyToBattle;
	}

	public void OnGUI()
	{
		if (GUILayout.Button("Enable Button"))
		{
			button.buttonEnabled = !button.buttonEnabled;
		}
		if (GUILayout.Button("Select Stage"))
		{
			if (button.Stage == null)
			{
				// Picks the first cached stage whose ap is above zero. Pressing the button again
				// clears the stage.
				var stage = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.StageCacher, App.Model.Master.Stage>.Instance().First(_stage => _stage.ap > 0);
				button.Stage = stage;
			}
			else
			{
				button.Stage = null;
			}
		}
		if (GUILayout.Button("Leader"))
		{
			button.IsLeader = !button.IsLeader;
		}
		if (GUILayout.Button("Ready To Battle"))
		{
			button.IsReadyToBattle = !button.IsReadyToBattle;
		}
	}
}
