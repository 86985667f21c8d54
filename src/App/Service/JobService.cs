/*
 * Posts job changes, skill command layouts and experience gains as coroutines. None of them reads
 * a response or keeps state, and unlike the other services this class does not derive from
 * ServiceBase.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Model.Master;

namespace App.Service
{
	public class JobService
	{
		#region 職業変更
		public IEnumerator ChangeUserJob( int job_id, int sub_job_id )
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add( "job_id", job_id.ToString() ); 
			postData.Add( "sub_job_id", sub_job_id.ToString() ); 
			string url = "/job/change";
			var client = new VoidHttpClient( url );
			yield return client.Execute( postData, true, true, null, true );
		}
		#endregion

		public IEnumerator RequestSetcommand( List<int[]> skillids )
		{
			string url = "/job/setcommand";
			Dictionary<string, string> postData = new Dictionary<string, string>();
			// The whole list goes out as a single "command" field holding the JsonEncode output of
			// the arrays; a null list throws before any request is made.
			postData[ "command" ] = BattleServer.Shared.Util.Util.JsonEncode( skillids.ToArray() );
			var client = new VoidHttpClient( url );
			yield return client.Execute( postData, true, true, null, true );
		}
		
		#region EXPを増やす
		public IEnumerator AddExp( int exp )
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add( "exp", exp.ToString() ); 
			string url = "/debug/addexp";
			var client = new VoidHttpClient( url );
			yield return client.Execute( postData, true, true, null, true );
		}
		#endregion
	}
}
