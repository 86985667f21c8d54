/*
 * Shows a text in one of four prepared labels, picked by the text's character count. All four
 * label containers are hidden first, so exactly one ends up visible.
 */
using UnityEngine;


public class GachaContentTypeNameInitializer : MonoBehaviour {
	[SerializeField] private UnityEngine.UI.Text label1;
	[SerializeField] private UnityEngine.UI.Text label2;
	[SerializeField] private UnityEngine.UI.Text label3;
	[SerializeField] private UnityEngine.UI.Text label4;

	public void Initialize(string txt) {
		label1.transform.parent.gameObject.SetActive(false);
		label2.transform.parent.gameObject.SetActive(false);
		label3.transform.parent.gameObject.SetActive(false);
		label4.transform.parent.gameObject.SetActive(false);

		// Lengths 1, 2 and 3 select label1 to label3. Any other length, including an empty string
		// or four or more characters, falls through to label4. txt must not be null.
		if (txt.Length == 1) {
			label1.transform.parent.gameObject.SetActive(true);
			label1.text = txt;
			return;
		}
		if (txt.Length == 2) {
			label2.transform.parent.gameObject.SetActive(true);
			label2.text = txt;
			return;
		}
		if (txt.Length == 3) {
			label3.transform.parent.gameObject.SetActive(true);
			label3.text = txt;
			return;
		}
		label4.transform.parent.gameObject.SetActive(true);
		label4.text = txt;
	}
}
