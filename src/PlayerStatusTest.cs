/*
 * Drives a battle player status view from debug controls. OnLoad puts every status type except 0
 * and COUNT into a name-to-type map and a matching name array for the selection grid. It then
 * publishes one icon model per type under "statusIcons" and sets up the view with the own avatar.
 * OnGUI draws nothing until that map is filled. After that it changes HP and MP, sets or removes
 * status icons, and switches the AI and leader flags, opening at most one picker grid at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Controller;
using App.Model;
using BattleServer.Shared.Model;
using UnityEngine;
using App.View.Battle;
public class PlayerStatusTest : ControllerBase {
	[SerializeField]
	private PlayerStatusView playerStatus;
	/// <summary>
	/// A signed amount passed to both DamageHealth and DamageMagic.
	/// </summary>
	private int amount;
	private int moodID;
	private int statusValue;
	private int statusValueIndex;
	private float statusTimeLimit = 10;

	/// <summary>
	/// Status value choices kept as text. Each frame the selected entry is parsed into statusValue,
	/// so index 1 gives -2.
	/// </summary>
	private string[] statusValues = new string[]{ "-1", "-2", "1", "2" };

	/// <summary>
	/// Keyed by enum name, so the string picked in the grid maps back to its StatusType.
	/// </summary>
	private Dictionary<string, BattleServer.Shared.Model.StatusType> statusTypes = new Dictionary<string, BattleServer.Shared.Model.StatusType>();

	private BattleServer.Shared.Model.StatusType selectStatusType;
	/// <summary>
	/// These two flags choose which picker grid OnGUI draws. Each change button sets one flag and
	/// clears the other.
	/// </summary>
	private bool selectStatus = false;
	private bool selectStatusValue = false;
	/// <summary>
	/// The index into toolbarStatus picked in the status grid.
	/// </summary>
	private int toolbarStatusValue;
	private string[] toolbarStatus;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
		var icons = new List<StatusIconChildModel>();
		foreach(BattleServer.Shared.Model.StatusType status in Enum.GetValues(typeof(BattleServer.Shared.Model.StatusType)))
		{
			if(status == BattleServer.Shared.Model.StatusType.COUNT || status == 0)
			{
				continue;
			}

			this.statusTypes.Add(status.ToString(), status);
			var icon = new StatusIconChildModel(status);
			icons.Add(icon);
		}

		this.toolbarStatus = new string[this.statusTypes.Count];
		// The dictionary's key order becomes the button order in the grid.
		this.statusTypes.Keys.CopyTo(this.toolbarStatus,0);

		this.selectStatusType = BattleServer.Shared.Model.StatusType.AtkPhyUp;
		Dispatcher.Set("statusIcons", icons);
		Dispatcher.Notify();
		// Points the grid's first selection at AtkPhyUp, so the grid and selectStatusType agree on
		// the first draw.
		this.toolbarStatusValue = Array.FindIndex( toolbarStatus, a => a == selectStatusType.ToString() );

		var avatar = App.Global.UserService.OwnUser.avatar;
		playerStatus.Setup("hoge",avatar,100,100,1,1);
        yield return StartCoroutine(base.OnLoad(request));
    }

	void OnGUI()
	{
		// The map lookups below need OnLoad to have filled statusTypes, so nothing is drawn before
		// that.
		if(statusTypes.Count == 0)
		{
			return;
		}

		GUILayout.BeginArea( new Rect( 50, 230, 400, 400 ) );
		GUILayout.BeginHorizontal();
		GUILayout.Label( "Amount" );
		amount = DebugGUILayout.IntField( amount, int.MinValue, int.MaxValue );
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label( "mood ID" );
		moodID = DebugGUILayout.IntField( moodID, 0, 9);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label( "status" );
		// When the grid index no longer matches the selected type, the type is taken from the grid
		// and the grid is closed.
		if(this.selectStatusType != this.statusTypes[ this.toolbarStatus[ this.toolbarStatusValue ] ] )
		{
			this.selectStatusType = this.statusTypes[ this.toolbarStatus[ this.toolbarStatusValue ] ];
			this.selectStatus = false;
		}

		GUILayout.TextField( this.selectStatusType.ToString() );
		if(GUILayout.Button( "change" ))
		{
			this.selectStatus = true;
			this.selectStatusValue = false;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label( "status value" );
		// Same pattern for values: a new pick in the value grid updates statusValue and closes
		// that grid.
		if(this.statusValue != Int32.Parse( this.statusValues[this.statusValueIndex] ) )
		{
			this.statusValue = Int32.Parse( this.statusValues[this.statusValueIndex] );
			this.selectStatusValue = false;
		}
		GUILayout.TextField( this.statusValues[this.statusValueIndex] );
		if(GUILayout.Button( "change" ))
		{
			this.selectStatus = false;
			this.selectStatusValue = true;
		}
		GUILayout.Label( "Time Limit" );
		statusTimeLimit = GUILayout.HorizontalSlider( statusTimeLimit, 0, 60f);

		GUILayout.EndHorizontal();

		GUILayout.BeginVertical("box");
		if ( GUILayout.Button( "Change HP" ) )
		{
			playerStatus.DamageHealth( amount );
		}

		if ( GUILayout.Button( "Change MP" ) )
		{
			playerStatus.DamageMagic( amount );
		}

		if ( GUILayout.Button( "Set StatusIcon" ) )
		{
			// The ability is built from the selected type and value, with null as the third
			// argument.
			playerStatus.SetStatus(Ability.Create( selectStatusType, statusValue, null ));
		}
		if ( GUILayout.Button( "Remove StatusIcon" ) )
		{
			// Removal uses the group id of a new ability with the same type and value, so it
			// targets the icon that Set StatusIcon added with those settings.
			playerStatus.RemoveStatus(Ability.Create( selectStatusType, statusValue, null ).GroupId);
		}

		if ( GUILayout.Button( "Set Ai Icon" ) )
		{
			playerStatus.isAi = true;
		}
		if ( GUILayout.Button( "Remove Ai Icon" ) )
		{
			playerStatus.isAi = false;
		}

		if ( GUILayout.Button( "Set Leader Icon" ) )
		{
			playerStatus.isLeader = true;
		}
		if ( GUILayout.Button( "Remove Leader Icon" ) )
		{
			playerStatus.isLeader = false;
		}
		GUILayout.EndVertical();

		GUILayout.EndArea();

		// Drawn after EndArea, so the picker sits outside the control area. At most one grid shows
		// at a time.
		if(selectStatus)
		{
			showAllMood();
		}else if(selectStatusValue)
		{
			showAllMoodValue();
		}
	}

	private void showAllMood()
	{
		GUILayout.BeginArea( new Rect( 350, 50, 400, 500 ) );
		GUILayout.BeginVertical("box");
		// A grid of four columns. GUI.SelectionGrid uses a fixed rectangle inside the area instead
		// of layout.
		this.toolbarStatusValue = GUI.SelectionGrid( new Rect(0,0,400,400) ,this.toolbarStatusValue, this.toolbarStatus, 4);
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void showAllMoodValue()
	{
		GUILayout.BeginArea( new Rect( 350, 50, 400, 50 ) );
		GUILayout.BeginVertical("box");
		this.statusValueIndex = GUI.SelectionGrid( new Rect(0,0,400,50) ,this.statusValueIndex, this.statusValues, 4);
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
