/*
 * Fetches the login bonus list and keeps the response so screens can decide whether to show it.
 * canStart stays false until RequestBonusList has stored a response, and again once IsStarted is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	public class LoginBonusService : ServiceBase
	{
		bool is_started;
		public bool IsStarted {
			get {
				return is_started;
			}
			set {
				is_started = value;
			}
		}
		
		public bool canStart {
			get {
				if( is_started ) return false;
				if( response == null ) return false;
				// For example, 0 total and 2 continuing bonuses gives true; both arrays must be
				// non-null or this throws.
				return (response.total_bonus.Length + response.continue_bonus.Length > 0);
			}
		}
		
        #region 累計ボーナス
        public ResponseList response;
		#endregion
		
		
		BulletinBoardCount bulletin_board_count;
		public BulletinBoardCount bulletinBoardCount {
			// When nothing is set, each read returns a new empty object that is not stored, so
			// changes made to it are lost.
			get { return bulletin_board_count ?? new BulletinBoardCount(); }
			set { bulletin_board_count = value; }
		}
		
		public IEnumerator RequestBonusList()
		{
			var url = "/start/login";
			var client = new HttpClient<ResponseList>( url );
			var data = new Dictionary<string, string>();
			// A placeholder field so the request carries post data.
			data.Add( "dummy", "data" );
			yield return client.Execute( data, true, true, null, true );
			response = client.GetResult();
			
			// Written through Global rather than this, so it lands on this object only if
			// Global.LoginBonusService is this instance.
			Global.LoginBonusService.bulletinBoardCount = response.bulletin_board_count;
		}
		
		public class ResponseList
		{
			public BonusContent[] total_bonus;
			public BonusContent[] continue_bonus;
			public BonusContent[] next_bonus;
			public LoginStampList[] stamp;
			public BulletinBoardCount bulletin_board_count;
			public int total_sequence;
			public int continue_sequence;
			public bool together_show;
			public bool is_news;
			public string[] achievement;
			[JsonFx.JsonName(Name="helper_report")]
			public App.Model.Helper.HelperReport helperReport;
		}
		
		public class LoginStampList
		{
			public Bonus[] bonus;
			public int sequence;
			public string type;
			public string title;
			public string description;
		}
		
		public class Bonus
		{
			public BonusContent[] rewards;
			public int sequence;
			public bool special;
		}
	}
}
