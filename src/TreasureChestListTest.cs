/*
 * Debug IMGUI panel with two buttons that each add one normal or rare treasure chest to the
 * serialized list view, which must be assigned in the Inspector.
 */
using UnityEngine;

using BattleServer.Shared.Model;

using App.View.Quest;

public class TreasureChestListTest : MonoBehaviour
{
    [SerializeField]
    TreasureChestListView listView;

    void OnGUI()
    {
        GUILayout.BeginArea( new Rect( 100, 100, 400, 400 ) );

        if( GUILayout.Button( "Normal" ) )
        {
            listView.AddTreasureChest( RarityType.normal );
        }

        if( GUILayout.Button( "Rare" ) )
        {
            listView.AddTreasureChest( RarityType.rare );

        }

        GUILayout.EndArea();
    }
}
