using System;

namespace App.Service
{
	/// <summary>
	/// ショップのティッカー: the text shown on the shop tab of its type between its dates.
	/// </summary>
	public class ShopTicker
	{
		public string type;
		public string ticker_text;
		public DateTime start_date;
		public DateTime end_date;
	}
}
