/*
 * Yellow debug panel with two battle toggles: battle UI visibility through
 * QuestProcessController.IsUiDisabled, and the monster parameter display through
 * BattleDebug.IsMonsterParamDebug.
 */
using UnityEngine;
using App.Controller.Quest;
using BattleServer.Shared.UnityWrap;


public class DebugGUIItem_Quest : DebugGUIItem
{
	int skillId;
	int userId;
	bool isOwner;
	bool initialized;

	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain()
	{
		GUI.color = Color.yellow;
		GUILayout.BeginArea(area);
		
		SetUIViewButton();
		
		GUILayout.Space(10);
		
		SetMonsterDebug();
		
		GUILayout.EndArea();

	}

	void SetUIViewButton()
	{
		bool isUIViewing = QuestProcessController.IsUiDisabled;
		
		//戦闘UIが呼ばれた後
		if (isUIViewing && QuestProcessWrap.IsInitialized()) {
			return;
		}
		GUILayout.Label("■バトルUI表示", GUILayout.Width(150), GUILayout.Height(25));
		// isUIViewing holds the disabled flag, so the label names the action the click performs:
		// "UI表示" (show) while the UI is disabled.
		string label = isUIViewing ?"UI表示" : "UI非表示";
		if (GUILayout.Button(label, GUILayout.Width(150), GUILayout.Height(50))) {
			//真実とは逆
			QuestProcessController.IsUiDisabled = !isUIViewing;
		}
	}
	
	void SetMonsterDebug()
	{
		GUILayout.Label("■Monster情報Debug", GUILayout.Width(150), GUILayout.Height(25));
		var label = BattleDebug.IsMonsterParamDebug ?"Debug非表示へ変更" :"Debug表示へ変更";
		if (GUILayout.Button(label, GUILayout.Width(150), GUILayout.Height(50))) {
			BattleDebug.IsMonsterParamDebug = !BattleDebug.IsMonsterParamDebug;
		}
	}
}
