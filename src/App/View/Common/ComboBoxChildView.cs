/*
 * Displays one row of a combo box list. UpdateWidget stores the row's ComboBoxItem and shows
 * either a single label or a left and right pair. SetType picks which child button art is active
 * for a combo box type and gives it to the ButtonBase on the same object. UpdateLabelRight changes
 * only the right text afterwards.
 */
using UnityEngine;

namespace App.View.Common
{
	public class ComboBoxChildView : ListViewBase
	{
		[SerializeField] private TextView lblSingle;
		[SerializeField] private TextView lblLeft;
		[SerializeField] private TextView lblRight;
		[SerializeField] private GameObject[] buttons;

		private ComboBoxItem itemData;

		public void SetType(ComboBox.ComboBoxType type)
		{
			if (this.buttons == null || this.buttons.Length == 0) {
				return;
			}
			// Children are found by name, as "Enabled" or "Disabled" followed by the type's name;
			// if no matching enabled child exists, the current buttons are kept.
			if (this.transform.FindChild("Enabled" + type) == null) {
				return;
			}

			var button = GetComponent<Button.ButtonBase>();

			var enabledButton = this.transform.FindChild("Enabled" + type).gameObject;
			var disabledButton = this.transform.FindChild("Disabled" + type).gameObject;

			// Every object in buttons is hidden first, so only the matching enabled child stays
			// visible.
			foreach (var b in buttons) {
				b.SetActive(false);
			}
			enabledButton.SetActive(true);
			button.enabledButton = enabledButton;
			button.disabledButton = disabledButton;
		}

		public override void UpdateWidget(Model.ModelBase model)
		{
			base.UpdateWidget(model);
			// The item property returns itemData, so the label branch below depends on this cast;
			// a model that is not a ComboBoxItem leaves it null.
			this.itemData = model as ComboBoxItem;
			if (this.item.isSingleLabel) {
				this.lblSingle.text = this.item.lblSingle;
				this.lblLeft.gameObject.SetActive(false);
				this.lblRight.gameObject.SetActive(false);
				this.lblSingle.gameObject.SetActive(true);
			} else {
				this.lblLeft.text = this.item.lblLeft;
				this.lblRight.text = this.item.lblRight;
				this.lblLeft.gameObject.SetActive(true);
				this.lblRight.gameObject.SetActive(true);
				this.lblSingle.gameObject.SetActive(false);
			}
		}

		public void UpdateLabelRight(string text)
		{
			this.lblRight.text = text;
		}

		public ComboBoxItem item {
			get {
				return this.itemData;
			}
		}
	}
}
