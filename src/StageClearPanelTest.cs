/*
 * Edits up to six treasure entries and plays the stage-clear drop and hide sequence with them.
 * OnGUI resizes the entry array to the typed count, keeps existing entries, and edits rarity and
 * content for each one. DropTreasures drops each chest in order, waits, then hides each item in
 * the same order.
 */
using UnityEngine;
using System.Collections;
using App.Controller.Quest;
using System.Collections.Generic;
using BattleServer.Shared.Model;

public class StageClearPanelTest : MonoBehaviour {
	/// <summary>
	/// One chest to drop: its rarity, rare or normal, and a content key string.
	/// </summary>
	private class Treasure
	{
		public RarityType type = RarityType.normal;
		public string keyContent = string.Empty;
	}

	[SerializeField]
	private StageClearPanelController panelController;
	[SerializeField]
	private float chestDisappearAfterSec;

	private int countTreasure;
	private Treasure[] treasures = new Treasure[0];

	void OnGUI()
	{
		GUILayout.BeginArea( new Rect( 100, 100, 400, 400) );
		// The bounds 0 and 6 are passed for the count.
		this.countTreasure = DebugGUILayout.IntField( this.countTreasure, 0, 6 );
		if(this.treasures.Length != this.countTreasure)
		{
			// Resizing copies the entries that still fit and creates new normal ones for added
			// slots: going from 2 to 4 keeps entries 0 and 1 and adds two.
			var newArray = new Treasure[this.countTreasure];
			for(var i=0;i<newArray.Length;++i)
			{
				if(this.treasures.Length > i)
				{
					newArray[i] = this.treasures[i];
				}else
				{
					newArray[i] = new Treasure();
				}
			}
			this.treasures = newArray;
		}

		for(var i=0;i<countTreasure;++i)
		{
			GUILayout.BeginHorizontal();
			var isRare = (this.treasures[i].type == RarityType.rare);
			isRare = GUILayout.Toggle( isRare, "Rare" );
			// The toggle only chooses between rare and normal.
			this.treasures[i].type = isRare ? RarityType.rare : RarityType.normal;

			GUILayout.Label( "content" );
			this.treasures[i].keyContent = GUILayout.TextField( this.treasures[i].keyContent );
			GUILayout.EndHorizontal();
		}

		if ( GUILayout.Button( "Drop treasure chests" ) )
		{
			// The current array is passed. A later resize replaces the field but not this array.
			StartCoroutine( this.DropTreasures(this.treasures) );
		}

		if ( GUILayout.Button( "Show Item Level Up" ) )
		{
			StartCoroutine( this.ShowItemLevelUp() );
		}

		GUILayout.EndArea();
	}

	private IEnumerator DropTreasures(Treasure[] treasures)
	{
		var numberOfTreasure = treasures.Length;
		// Each drop finishes before the next starts, and the index serves as the chest slot.
		for(var index=0;index<numberOfTreasure;++index)
		{
			var treasureContent = treasures[index];
			yield return StartCoroutine(this.panelController.DropTreasureChest( treasureContent.type, index, treasureContent.keyContent ));
		}
		// The chests stay for the serialized delay before the items are hidden.
		yield return new WaitForSeconds( this.chestDisappearAfterSec );
		for(var index=0;index<numberOfTreasure;++index)
		{
			yield return StartCoroutine(this.panelController.HideTreasureItem( index ));
		}
	}

	private IEnumerator DropTreasure(Treasure treasure)
	{
		yield return 0;
	}

	private IEnumerator ShowItemLevelUp()
	{
		yield return StartCoroutine( this.panelController.ShowItemLevelUp() );
	}
}
