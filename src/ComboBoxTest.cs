/*
 * Fills the ComboBox found among the children with keyed items, selects one by key, initialises it
 * and then notifies the dispatcher; the Reset button repeats this with a cleared box and four new
 * items.
 */
using UnityEngine;
using App.View;
using App.Util;

public class ComboBoxTest : App.Controller.ControllerBase {

	private void Start() {
		var combo1 = gameObject.GetComponentInChildren<ComboBox>();

		combo1.AddItem("0","000", "000");
		combo1.AddItem("1", "000", "111");
		combo1.AddItem("2", "000", "222");
		combo1.AddItem("3", "000", "333");
		combo1.AddItem("4", "000", "444");
		combo1.AddItem("5", "000", "555");
		combo1.AddItem("6", "000", "666");
		combo1.AddItem("7", "000", "777");
		combo1.AddItem("8", "000", "888");
		combo1.AddItem("9", "000", "999");
		combo1.AddItem("a", "000", "aaa");
		// The value is set to one of the added keys before Init runs.
		combo1.value = "0";

		combo1.Init();

		dispatcher.Notify();
	}

	void OnGUI() {
		if(GUILayout.Button("Reset ComboBox")) {
			var combo = gameObject.GetComponentInChildren<ComboBox>();
			combo.Clear();
			combo.AddItem("00", "0000", "0000");
			combo.AddItem("11", "0001", "1111");
			combo.AddItem("22", "0002", "2222");
			combo.AddItem("33", "0003", "3333");
			combo.value = "00";
			combo.Init();

			dispatcher.Notify();
		}
	}
}
