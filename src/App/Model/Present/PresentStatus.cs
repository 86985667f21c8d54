/*
 * One present: bonus content, message, insertion date and expiry date.
 */
using System;

namespace App.Model.Present
{

	public class PresentStatus : ModelBase
	{

		public int id;
		public BonusContent content;
		public string message;
		public DateTime ins_date;
		public DateTime expiration_date;

	}
}
