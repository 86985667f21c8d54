/*
 * Feeds typed values into an EnemyStatusView. A Change button sets the view up from the name,
 * number, max HP and HP fields, and other buttons show, hide, set strength, set the boss flag and
 * cycle no.
 */
using UnityEngine;
using App.View.Quest;

public class EnemyStatusTest : MonoBehaviour {
	
	[SerializeField]
	private EnemyStatusView enemyStatus;

	private int number;
	private int maxHp;
	private int hp;
	private string name = string.Empty;
	private int no = 1;
	
	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200,200,400,400));
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Enemy name");
        name = GUILayout.TextField(name);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Enemy number");
        number = DebugGUILayout.IntField(number, 0, 11);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Max Hp");
        maxHp = DebugGUILayout.IntField(maxHp, 0, 1000);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Hp");
        // maxHp is passed as the upper bound, so the HP field follows the current Max Hp value.
        hp = DebugGUILayout.IntField(hp, 0, maxHp);
		GUILayout.EndHorizontal();

        if( GUILayout.Button ("Change") ) {
            Debug.LogError("maxHp = " + maxHp);
			// Setup starts the view at full HP, then DamageHealth removes the difference; maxHp
			// 1000 and hp 300 give 700 damage.
			enemyStatus.Setup(name, number, maxHp, 0);
			enemyStatus.DamageHealth(maxHp - hp);
		}

        if( GUILayout.Button ("Show") ) {
			enemyStatus.Show();
		}

        if( GUILayout.Button ("Hide") ) {
			enemyStatus.Hide();
		}

        if( GUILayout.Button ("Strength 0") ) {
			enemyStatus.strength = 0;
		}

        if( GUILayout.Button ("Strength 1") ) {
			enemyStatus.strength = 1;
		}

        if( GUILayout.Button ("Strength 2") ) {
			enemyStatus.strength = 2;
		}
		
        if( GUILayout.Button ("boss true") ) {
			enemyStatus.isBoss = true;
		}

        if( GUILayout.Button ("boss false") ) {
			enemyStatus.isBoss = false;
		}

        if( GUILayout.Button ("no") ) {
            // The current value is assigned before the increment, so clicks give 1, 2, 3, 4, then
            // 1 again.
            enemyStatus.no = no++;
            if (no > 4)
            {
                no = 1;
            }
		}

		GUILayout.EndArea ();
	}
}
