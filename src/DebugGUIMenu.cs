/*
 * Top-level debug menu that lays out one button per child item prefab in a square grid centred on
 * the safe screen and, on click, instantiates that prefab under this object and stores it in
 * currentItem. It also shows the user's uid once loaded, a fixed environment label, toggles for
 * two smoke-test flags kept in SyPlayerPrefs, and a button that calls the sleep handler's pause
 * callback with false.
 */
using System.Security;
using UnityEngine;
using Sy;
using App;
using static App.Global;
using App.Util;

public class DebugGUIMenu : DebugGUIItem
{
	private const string ServerEnvironment = "Production";

	[SerializeField]
	protected GameObject[] childItems;

	[SerializeField]
	public int numColumns = 2;
	
	[SerializeField]
	public float outerSpace = 50;
	
	[SerializeField]
	public float innerSpace = 10;
	
	[SerializeField]
	public Vector2 center = new Vector2(0,-100);
	
	public override void GUIMain()
	{
		if (App.Global.UserService.OwnUser != null)
		{
			int uid = App.Global.UserService.OwnUser.uid;
			GUI.Box(new Rect(100, 5, 100, 20), "uid: " + uid.ToString());
		}

		if(childItems.Length == 0)
		{
			return;
		}
		
		// The grid fits the shorter screen side; for 1920x1080, two columns and the default
		// spacing: itemSize 1080, width 980, itemSizeX (980-10)/2 = 485, itemSizeY about 161.7,
		// start at (470, 50).
		float itemSize = Mathf.Min(SafeScreen.width, SafeScreen.height);
		float width = itemSize - outerSpace * 2;
		float itemSizeX = (width - innerSpace * (numColumns - 1)) / numColumns;
		float startX = SafeScreen.width/2f - itemSize/2 + outerSpace;
		float startY = SafeScreen.height/2f - itemSize/2 + outerSpace;
		
		int tmpIndex = 0;
		float itemSizeY = itemSizeX / 3;
		
		Rect rect = new Rect(startX, startY, itemSizeX, itemSizeY);
		// Runs childItems.Length times, but the inner loop stops at the array's end, so later
		// passes only move rect.y; each row holds up to numColumns buttons.
		for(int i=0; i<childItems.Length; i++)
		{
			rect.x = startX;
			for(int x=0; x<numColumns && tmpIndex < childItems.Length; tmpIndex++, x++)
			{
				// Every prefab needs a DebugGUIItem component, whose itemName labels the button.
				if( GUI.Button(rect, childItems[tmpIndex].GetComponent<DebugGUIItem>().itemName, styleButton) ) {
					CreateItem(tmpIndex);
				}
				rect.x += itemSizeX + innerSpace;
			}
			rect.y += itemSizeY + innerSpace;
		}

		GUI.Label(new Rect(10, 30, 150, 30), "[" + ServerEnvironment + "]");

		// The label shows the stored flag and a click stores its negation.
		if (GUI.Button(new Rect(10, 60, 150, 30), "SmokeTest : " + SyPlayerPrefs.GetBool("IsSmokeTest", false)))
		{
			SyPlayerPrefs.SetBool("IsSmokeTest", !SyPlayerPrefs.GetBool("IsSmokeTest", false));
		}
		if (GUI.Button(new Rect(10, 100, 150, 30), "SmokeTestLastStage : " + SyPlayerPrefs.GetBool("IsSmokeTestLast", false)))
		{
			SyPlayerPrefs.SetBool("IsSmokeTestLast", !SyPlayerPrefs.GetBool("IsSmokeTestLast", false));
		}
		if (GUI.Button(new Rect(10, 140, 200, 20), "AppSleepHandler OnAwake"))
		{
			SySingleton<AppSleepHandler>.GetInstance().OnApplicationPause(false);
		}
	}

	void CreateItem(int inIndex)
	{
		// Guards the index before instantiating; out-of-range values only log an error.
		if(inIndex < childItems.Length)
		{
			currentItem = (GameObject)Instantiate(childItems[inIndex]);
			currentItem.transform.parent = this.transform;
		}
		else
		{
			Debug.LogError("Out of range CreateItem(" + inIndex.ToString() + ")");
		}
	}
}
