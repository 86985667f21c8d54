/*
 * Debug panel for the gacha screen that lists artifact master entries 100 per page and replays the
 * gacha animation for a chosen artifact and gender. GUIMain draws nothing unless the artifact
 * cache has entries and the current panel is the gacha top panel. Clicking an artifact stores its
 * list position in artifactIndex and starts GachaPlayAsync, which sets running. While running is
 * set, the list is hidden and the menu column shows Prev, Now and Next buttons around
 * artifactIndex in place of the page buttons. Only the Return button clears running.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class DebugGUIItem_Gacha : DebugGUIItem
{
	Vector2 scrollPosition;
	/// <summary>
	/// Zero-based page number; page p covers list indices p*num through p*num+num-1.
	/// </summary>
	int pageIndex;
	bool running;
	/// <summary>
	/// Position in the full artifact list, not within the page, of the artifact last played; Prev,
	/// Now and Next are placed relative to it.
	/// </summary>
	int artifactIndex;
	/// <summary>
	/// Each further button in the menu column moves down by buttonSize.y+buttonSpace, which is 64
	/// pixels.
	/// </summary>
	float buttonSpace=34f;
	Vector2 buttonSize=new Vector2(300f,30f);
	/// <summary>
	/// Page size: with 250 artifacts the pages cover indices 0..99, 100..199 and 200..249.
	/// </summary>
	int num=100;
	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain ()
	{
		if(!BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher,App.Model.Master.Artifact>.Instance().Any())
		{
			return;
		}
		
		// The replay code casts the current panel to the gacha top panel, so the menu is drawn
		// only on that screen.
		if(!(App.Global.SceneManager.GetCurrentPanel() is App.Controller.Gacha.GachaTopPanelController))
		{
			return;
		}
		
		List<App.Model.Master.Artifact> artifactList=BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher,App.Model.Master.Artifact>.Instance().ToList();
		
		ShowArtifactList(artifactList);
	
		ShowMenuButton(artifactList);
	}
	
	void ShowArtifactList(List<App.Model.Master.Artifact> artifactList)
	{
		// While a replay is active the list is hidden, and ShowMenuButton draws the Prev/Now/Next
		// controls instead.
		if(running)
		{
			return;
		}
		Rect artifactButtonArea=new Rect(area.x+200f,area.y,area.width,area.height);
		
		GUILayout.BeginArea(artifactButtonArea);
		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(400));
		// The loop stops at the page end or the list end, whichever comes first, so the last page
		// may be short.
		for(int i=pageIndex*num;i<(pageIndex+1)*num&&i<artifactList.Count;i++)
		{
			App.Model.Master.Artifact artifact=artifactList[i];
			string allString="All";
			// The model dictionary is keyed by the gender enum's integer value written as a
			// string.
			string maleIndex=((int)App.Model.Master.Artifact.GenderString.male).ToString();
			string femaleIndex=((int)App.Model.Master.Artifact.GenderString.female).ToString();
			// An entry that has models but lacks either gender key is skipped; an entry with no
			// models at all still gets a button.
			if(artifact.model.Count>0&&(!artifact.model.ContainsKey(maleIndex)||!artifact.model.ContainsKey(femaleIndex)))
			{
				continue;
			}
			// One "All" button, played as male, when there are no models or both genders share the
			// same model; otherwise separate male and female buttons.
			if(artifact.model.Count==0||artifact.model[maleIndex]==artifact.model[femaleIndex])
			{
				if (GUILayout.Button (string.Format("{0}({1})({2})",artifact.GetNameForGender((int)App.Model.Master.Artifact.GenderString.male),artifact.id,allString), GUILayout.Height(30f)))
				{
					artifactIndex=i;
					GachaPlay(artifact,App.Model.Master.Artifact.GenderString.male);
				}
			}
			else
			{
				if (GUILayout.Button (string.Format("{0}({1})({2})",artifact.GetNameForGender((int)App.Model.Master.Artifact.GenderString.male),artifact.id,Localization.Get("Male")), GUILayout.Height(30f)))
				{
					artifactIndex=i;
					GachaPlay(artifact,App.Model.Master.Artifact.GenderString.male);
				}
				if (GUILayout.Button (string.Format("{0}({1})({2})",artifact.GetNameForGender((int)App.Model.Master.Artifact.GenderString.female),artifact.id,Localization.Get("Female")), GUILayout.Height(30f)))
				{
					artifactIndex=i;
					GachaPlay(artifact,App.Model.Master.Artifact.GenderString.female);
				}
			}

		}
		
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	
	void GachaPlay(App.Model.Master.Artifact artifact,App.Model.Master.Artifact.GenderString genderString)
	{
		// GUI callbacks cannot yield, so the replay runs as a coroutine started through
		// CoroutineWrapper.
		App.Util.CoroutineWrapper.BeginCoroutine(GachaPlayAsync(artifact,genderString));
	}
	
	IEnumerator GachaPlayAsync(App.Model.Master.Artifact artifact, App.Model.Master.Artifact.GenderString genderString)
	{
		// Never cleared here, so the list stays hidden after the animation ends until Return is
		// pressed.
		running=true;
		var gachaPanel = App.Global.SceneManager.GetCurrentPanel() as App.Controller.Gacha.GachaTopPanelController;
		// The chosen artifact reaches the panel's dispatcher before the animation view is fetched
		// and the panel is hidden.
		gachaPanel.Dispatcher.Set("artifact", artifact);
		gachaPanel.Dispatcher.Notify();

		var gachaAnimationView = gachaPanel.GetGachaAnimationView();
		gachaPanel.GachaPanelHidden();
		
		// If a result dialog from an earlier replay is still open, waits for its skipped-result
		// handling before starting the next one.
		if (App.Global.SceneManager.DialogIsActive(App.Util.SceneManager.Prefabs.GachaResultDialog)) {
			yield return App.Util.CoroutineWrapper.BeginCoroutine(gachaPanel.GetGachaAnimationView().OnSkippedGachaResult());
		}
		
		// An animation still running from an earlier click is stopped, and the dialog background
		// depth is swapped.
		if (gachaAnimationView != null && gachaAnimationView.isPlaying) {
			gachaAnimationView.Stop();
			App.Global.SceneManager.SwapDialogBackgroundDepth();
		}

		gachaPanel.GachaBackgroundHidden();
		
		gachaPanel.GachaTopController.gameObject.SetActive(false);
		
		gachaAnimationView.Play(artifact, null,(int)genderString);

	}
	
	void ShowArtifactButton(List<App.Model.Master.Artifact> artifactList)
	{
		Rect artifactPrevButton=new Rect(buttonSpace,buttonSpace,buttonSize.x,buttonSize.y);
		var nowArtifact =artifactList[artifactIndex];
		// Prev appears only when artifactIndex is past the first index of the current page, for
		// example index 101 or later on page 1.
		if(artifactIndex>pageIndex*num)
		{
			artifactPrevButton.y+=buttonSize.y+buttonSpace;
			var artifact=artifactList[artifactIndex-1];
			// Prev always plays the female version; an entry lacking either gender key is
			// labelled "All".
			if (GUI.Button(artifactPrevButton, string.Format("Show Prev({0})({1})", artifact.id, (artifact.model.Count==0||!artifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.male).ToString())||!artifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.female).ToString())||artifact.model[((int)App.Model.Master.Artifact.GenderString.male).ToString()]==artifact.model[((int)App.Model.Master.Artifact.GenderString.female).ToString()]?"All":Localization.Get("Female"))),DebugGUIItem.styleButton))
			{
				artifactIndex--;
				GachaPlay(artifact,App.Model.Master.Artifact.GenderString.female);
					
			}
		}
		
		// Now buttons appear only for an entry with distinct male and female models; an "All"
		// entry is not offered again.
		if(nowArtifact.model.Count>0&&nowArtifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.male).ToString())&&nowArtifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.female).ToString()))
		{
			if(nowArtifact.model[((int)App.Model.Master.Artifact.GenderString.male).ToString()]!=nowArtifact.model[((int)App.Model.Master.Artifact.GenderString.female).ToString()])
			{
				artifactPrevButton.y+=buttonSize.y+buttonSpace;
				if (GUI.Button(artifactPrevButton, string.Format("Show Now({0})({1})", nowArtifact.id, Localization.Get("Male")),DebugGUIItem.styleButton))
				{
					GachaPlay(nowArtifact,App.Model.Master.Artifact.GenderString.male);
				}
				artifactPrevButton.y+=buttonSize.y+buttonSpace;
				if (GUI.Button(artifactPrevButton, string.Format("Show Now({0})({1})", nowArtifact.id, Localization.Get("Female")),DebugGUIItem.styleButton))
				{
					GachaPlay(nowArtifact,App.Model.Master.Artifact.GenderString.female);
				}
			}
		}
		
		// Next needs a following entry in the list and plays it as male; like Prev, it does not
		// skip entries that lack a gender key.
		if(artifactIndex<(pageIndex+1)*num && artifactIndex+1<artifactList.Count)
		{
			artifactPrevButton.y+=buttonSize.y+buttonSpace;
			
			var artifact =artifactList[artifactIndex+1];
			if (GUI.Button(artifactPrevButton, string.Format("Show Next({0})({1})", artifact.id, (artifact.model.Count==0||!artifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.male).ToString())||!artifact.model.ContainsKey(((int)App.Model.Master.Artifact.GenderString.female).ToString())||artifact.model[((int)App.Model.Master.Artifact.GenderString.male).ToString()]==artifact.model[((int)App.Model.Master.Artifact.GenderString.female).ToString()]?"All":Localization.Get("Male"))),DebugGUIItem.styleButton))
			{
				artifactIndex++;
				GachaPlay(artifact,App.Model.Master.Artifact.GenderString.male);
			}
		}
		
	}
	
	void ShowMenuButton(List<App.Model.Master.Artifact> artifactList)
	{
		Rect menuButton=new Rect(buttonSpace,buttonSpace,buttonSize.x,buttonSize.y);
		// Shows the one-based page and the page count; 250 artifacts on page 0 read "Return
		// (1/3)", since Ceil(250/100) is 3.
		if (GUI.Button(menuButton, string.Format("Return ({0}/{1})",pageIndex+1,Mathf.Ceil((float)artifactList.Count/num)), DebugGUIItem.styleButton))
		{
			running=false;
		}
		// While a replay is running, only Return and the replay buttons are drawn, so paging is
		// off.
		if(running)
		{
			ShowArtifactButton(artifactList);
			return;
		}
		if(pageIndex>0)
		{
			menuButton.y+=buttonSize.y+buttonSpace;
			if (GUI.Button(menuButton, string.Format("Prev Page({0})",pageIndex-1), DebugGUIItem.styleButton))
			{
				pageIndex--;
				// A page change resets artifactIndex to 0, the first index of the whole list
				// rather than of the new page.
				artifactIndex=0;
			}
		}

		// With 250 entries, pages 0 and 1 offer Next Page and page 2 does not.
		if(pageIndex+1<Mathf.Ceil((float)artifactList.Count/num))
		{
			menuButton.y+=buttonSize.y+buttonSpace;
			if (GUI.Button(menuButton, string.Format("Next Page({0})",pageIndex+1), DebugGUIItem.styleButton))
			{
				pageIndex++;
				artifactIndex=0;
			}
		}
	}
}
