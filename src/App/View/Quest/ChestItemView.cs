/*
 * A row for one reward in a chest's content list. It hands the BonusContent to the icon view and
 * writes a name label. For lupi and orb the amount goes into the name and the quantity label is
 * hidden. Any other type shows a separate "x{n}" label.
 */
using UnityEngine;
using App.Model;
using App.View.Common;

namespace App.View.Quest {
	public class ChestItemView : ListViewBase {
		[SerializeField]
		private BonusContentView view;
		[SerializeField]
		private TextView name, quantity;

		/// <summary>
		/// 表示内容を設定します。
		/// </summary>
		/// <param name="model">モデル</param>
		public override void UpdateWidget( ModelBase model ) {
			if (model != null) {
				base.UpdateWidget( model );
			}
			BonusContent bonusContent = model as BonusContent;	// null でも続行
			view.content = bonusContent;
			// For example, 500 lupi shows as "500" followed by the localized "Lupi". Unlike
			// PresentItemView, other items show "x1" even for a single unit.
			if (bonusContent.type == BonusContentType.lupi) {
				quantity.gameObject.SetActive( false );
				name.text = string.Format( "{0}{1}", bonusContent.quantity, Localization.Get( "Lupi" ) );
			} else if (bonusContent.type == BonusContentType.orb) {
				quantity.gameObject.SetActive( false );
				name.text = string.Format( "{0}{1}", bonusContent.quantity, Localization.Get( "Orb" ) );
			} else {
				quantity.gameObject.SetActive( true );
				name.text = view.bonusContentName;
				quantity.text = string.Format( "x{0}", bonusContent.quantity );
			}
		}
	}
}
