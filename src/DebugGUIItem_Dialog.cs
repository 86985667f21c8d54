/*
 * A debug panel that shows one button for each SceneManager.Prefabs value in a square grid centred
 * on the safe screen. Clicking a button opens that dialog through the scene manager in a
 * coroutine.
 */
using System;
using App.Util;
using UnityEngine;

public class DebugGUIItem_Dialog : DebugGUIItem
	{
		[SerializeField]
		public int numColumns = 3;
		
		[SerializeField]
		public float outerSpace = 40.0f;
	
		[SerializeField]
		public float innerSpace = 10.0f;
		
		[SerializeField]
		public Vector2 center = new Vector2( 0.0f, -100.0f );
		
	

		public override void GUIMain()
		{
			GUILayout.BeginArea( this.area );		
			
			float square = Mathf.Min( SafeScreen.width, SafeScreen.height );
			float size = square - this.outerSpace * 2.0f;
			// This is the button width. For example, on 1920x1080 with the defaults: square 1080,
			// size 1000, ratio (1000 - 20) / 3 = 326.67, and the grid starts at x 460, y 40.
			float ratio = (size - innerSpace * (numColumns - 1)) / numColumns;		
			float x = SafeScreen.width / 2.0f - square / 2.0f + this.outerSpace;
			float y = SafeScreen.height / 2.0f - square / 2.0f + this.outerSpace;
			
			int index = 0;

			Rect rect = new Rect( x, y, ratio, ratio / 2.0f );
			
			var prefabName = Enum.GetNames(typeof(SceneManager.Prefabs));
			System.Array values = System.Enum.GetValues(typeof(SceneManager.Prefabs));
			SceneManager.Prefabs[] prefabValues = values as SceneManager.Prefabs[];
			// styleButton is a static style shared by all items, so this 12-point size also
			// applies to the base close button and to other items' buttons.
			DebugGUIItem.styleButton.fontSize = 12;
			
			for( int i = 0 ; i < prefabName.Length ; ++ i )
			{
				rect.x = x;
							
				// index runs across rows, so each row consumes up to numColumns names. Rows after
				// the last name draw nothing but still advance rect.y.
				for( int j = 0 ; j < this.numColumns && index < prefabName.Length ; ++ index, ++ j )
				{
					if( GUI.Button( rect, prefabName[index], DebugGUIItem.styleButton ) )
					{						
						CoroutineWrapper.BeginCoroutine( App.Global.SceneManager.ShowDialog( prefabValues[index], null, true ), null );
					}	
					rect.x += ratio + this.innerSpace;
				}
				
				rect.y += ratio / 2.0f + this.innerSpace;
			}
			
			GUILayout.EndArea();
		}

	}
