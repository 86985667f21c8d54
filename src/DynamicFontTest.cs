/*
 * Loads a dynamic font and, without end, adds a one-digit UILabel to the table every second in
 * batches of 0–9. After each batch the size grows by 5 (15, 20, 25 …), the font texture size is
 * logged and the table repositioned.
 */
using UnityEngine;
using System.Collections;

public class DynamicFontTest : MonoBehaviour {

	[SerializeField]
	private UITable table;
	private Font font;

	private IEnumerator Start()
	{
		font = Resources.Load("fonts/FOT-NewRodinPro-B") as Font;
		int size = 15;
		int index = 1;

		while(true)
		{
			for(int i=0; i<=9; i++)
			{
				GameObject obj = new GameObject();
				// Eight-digit padding, for example Label00000012.
				obj.name = "Label" + index.ToString("00000000");
				index++;
				obj.transform.parent = table.transform;
				obj.transform.localScale = Vector3.one;
				UILabel label = obj.AddComponent<UILabel>();
				label.trueTypeFont = font;
				label.overflowMethod = UILabel.Overflow.ResizeFreely;
				label.fontSize = size;
				label.text = i.ToString();
				yield return new WaitForSeconds(1);
			}

			size += 5;
			Debug.LogError(font.material.mainTexture.width + " * " + font.material.mainTexture.height);
			table.Reposition();
		}
	}
}
