/*
 * Fills a present-box row from a PresentStatus. It sets the reward icon and message, a name and
 * quantity label whose format depends on the reward type, and a remaining-time label whose color
 * grows more urgent as the deadline nears. The shown content is also kept in the public
 * bonusContent field.
 */
using UnityEngine;
using System;
using App.Model;
using App.Model.Present;
using App.Util;
using App.View.Common;

namespace App.View.Present {
	public class PresentItemView : ListViewBase {

		[SerializeField] private BonusContentView bonusContentView;
		[SerializeField] private TextView txtQuantity;
		[SerializeField] private TextView message;
		[SerializeField] private TextView name;
		[SerializeField] private TextView time;

		public BonusContent bonusContent;

		public override void UpdateWidget(ModelBase model) {
			base.UpdateWidget(model);
			var status = model as PresentStatus;
			var presentContent = status.content;
			bonusContentView.content = presentContent;
			bonusContentView.QuantityHide();
			message.text = status.message;
			bonusContent = presentContent;

			// For orb and lupi the amount goes into the name, e.g. quantity 300 with the localized
			// "Orb" word, and the quantity label is blanked. Exp shows as "Exp120". Other items
			// show "x3", or nothing when the quantity is 1 or less.
			if (presentContent.type == BonusContentType.orb) {
				name.text = string.Format("{0}{1}", presentContent.quantity, Localization.Get("Orb"));
				txtQuantity.text = string.Empty;
			} else if (presentContent.type == BonusContentType.lupi) {
				name.text = string.Format("{0}{1}", presentContent.quantity, Localization.Get("Lupi"));
				txtQuantity.text = string.Empty;
			} else {
				name.text = bonusContentView.bonusContentName;
				if (presentContent.type == BonusContentType.exp) {
					txtQuantity.text = string.Format("Exp{0}", presentContent.quantity);
				} else {
					txtQuantity.text = presentContent.quantity > 1 ? string.Format("x{0}", presentContent.quantity) : string.Empty;
				}
			}

			// When UnityUtil.IsEverlasting accepts the date, the no-deadline text is shown instead
			// of a countdown.
			if (UnityUtil.IsEverlasting(status.expiration_date)) {
				time.text = Localization.Get( "NoDeadline" );
				time.fontColor = TextViewSetting.FontColor.LightGreen;
			} else {
				// The time left is measured against the local clock and reported in its largest
				// unit. For example, 1 day 5 hours shows the day text in light green, 0 days 2
				// hours shows the hour text in yellow, and 40 minutes shows in red. A past date
				// has no positive days or hours, so it falls into the minute branch with a zero or
				// negative value.
				var timeSpan = new TimeSpan(status.expiration_date.Ticks - DateTime.Now.Ticks);
				if (timeSpan.Days > 0) {
					time.text = string.Format( Localization.Get( "PresentBoxDialogPeriodDay" ), timeSpan.Days);
					time.fontColor = TextViewSetting.FontColor.LightGreen;
				} else if (timeSpan.Hours > 0) {
					time.text = string.Format( Localization.Get( "PresentBoxDialogPeriodHour" ), timeSpan.Hours);
					time.fontColor = TextViewSetting.FontColor.Yellow;
				} else {
					time.text = string.Format( Localization.Get( "PresentBoxDialogPeriodMinute" ), timeSpan.Minutes);
					time.fontColor = TextViewSetting.FontColor.Red;
				}
			}
		}
	}
}
