/*
 * Holds one combo box entry: a value plus either a single label or a left and right label pair.
 * The constructor used decides which kind it is.
 */
using UnityEngine;

namespace App.View.Common{
	public class ComboBoxItem : App.Model.ModelBase{
		public string value;
		public string lblSingle;
		public string lblLeft;
		public string lblRight;
		private bool singleLabel = true;
		public ComboBoxItem( string value , string lblSingle ){
			this.value = value;
			this.lblSingle = lblSingle;
			this.singleLabel = true;
		}
		
		public ComboBoxItem( string value , string lblLeft ,  string lblRight ){
			this.value = value;
			this.lblLeft = lblLeft;
			this.lblRight  = lblRight;
			this.singleLabel = false;
		}
		
		public bool isSingleLabel{ get{ return this.singleLabel; }}
		
		/// <summary>
		/// Copies the value and all three labels but not the label kind, so isSingleLabel keeps
		/// this item's own setting.
		/// </summary>
		public void copyData( ComboBoxItem item ){
			value = item.value;
			lblSingle = item.lblSingle;
			lblLeft = item.lblLeft;
			lblRight = item.lblRight;
		}
	}
}
