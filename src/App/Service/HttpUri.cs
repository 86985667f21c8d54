/*
 * Holds the parts of an endpoint address; urlPath asks SyApi to assemble them into a URL again on
 * every read, so nothing is cached.
 */
using Sy;

namespace App.Service
{
	public class HttpUri
	{		
		public HttpUri(string path, string domain, string protocol, bool needOAuth)
		{
			this.path = path;
			this.domain = domain;
			this.protocol = protocol;
			this.needOAuth = needOAuth;
		}
		public string path { get; protected set; }
		public string domain { get; protected set; }
		public string protocol { get; protected set; }
		public bool needOAuth { get; protected set; }
		public string urlPath {
			get {
				return SyApi.GenerateUrl(path, domain, protocol, needOAuth);
			}
		}
	}
}
