/*
 * Reads an HTTP response's header fields from a dictionary keyed by upper-case names into typed
 * properties, and keeps the dictionary for ToString. It turns a status line into an
 * HttpStatusCode. Static properties build instances with an empty dictionary that carry only a
 * status, for timeouts, master version changes and parse failures.
 */
using System;
using System.Collections.Generic;

namespace BattleServer.Shared.Logic
{
    public class HttpResponseHeader
    {
		public HttpStatusCode StatusCode { get; protected set; }
		public string ContentType { get; protected set;  }
		public int ContentLength { get; protected set;  }
		public string Date { get; protected set;  }
		public string ErrorMessage { get; protected set; }
		
		private Dictionary<string, string> mDict;
        /// <summary>
        /// Fields are read in order, and the first one that throws ends the try. For example, a
        /// CONTENT-LENGTH of "abc" fails int.Parse, so ErrorMessage, read after it, keeps its
        /// default.
        /// </summary>
        public HttpResponseHeader(Dictionary<string, string> dict)
        {
			mDict = dict;
            try
			{
				string str; 
				dict.TryGetValue("STATUS", out str);
				StatusCode = ParseStatusCode(str);

				string date; 
                dict.TryGetValue("DATE", out date);
				Date = date;

				string type; 
                dict.TryGetValue("CONTENT-TYPE", out type);
				ContentType = type;

				string length; 
				dict.TryGetValue("CONTENT-LENGTH", out length);
				// A missing or empty length counts as 0.
				ContentLength = string.IsNullOrEmpty(length) ? 0 : int.Parse(length);
				
				string message; 
				dict.TryGetValue("ERROR-MESSAGE", out message);
				ErrorMessage = message;
			}
			catch {}
        }
		
		/// <summary>
		/// Each access builds a new instance; the object initializer can set StatusCode because the
		/// protected setter is reachable inside the class.
		/// </summary>
		public static HttpResponseHeader Timeout { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = HttpStatusCode.RequestTimeout }; } }
		public static HttpResponseHeader MasterVersionUp { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = HttpStatusCode.MasterVersionUp }; } }
		public static HttpResponseHeader ParserFailed { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = HttpStatusCode.ParserFailed }; } }
		
		public override string ToString()
		{
			string str = string.Empty;
			// Yields each pair as key:value followed by a comma, so the result ends with a
			// trailing comma; pairs come in the dictionary's enumeration order.
			foreach (KeyValuePair<string, string> p in mDict)
			{
				str += (p.Key + ":" + p.Value + ",");
			}
			return str;
		}
		
		public static HttpStatusCode ParseStatusCode(string str)
		{
			if (string.IsNullOrEmpty(str))
				return HttpStatusCode.Unknown;

			// For "HTTP/1.1 404 Not Found", "HTTP/1.1" fails to parse and "404" is the first
			// number token, giving status 404; a line with no number token gives Unknown.
			var parts = str.Split(new[] { ' ' });
			int number = 0;
			var num = Array.Find(parts, s => int.TryParse(s, out number));
			if (string.IsNullOrEmpty(num))
				return HttpStatusCode.Unknown;

			// Enum.ToObject does not check that the number names a member, so an unlisted code
			// still yields a value.
			return (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), int.Parse(num));
		}
     }
}
