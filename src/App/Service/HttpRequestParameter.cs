/*
 * Collects what one HTTP call needs: the target HttpUri, the request headers and the form body.
 * The constructor copies the post values into the text-field table, and Add can put more text or
 * binary fields in later. data turns both tables into a WWWForm only when it is read. Whether post
 * data was given decides the method, the content type and, through GenerateHttpHeader, the
 * headers, which ChangeUri rebuilds for a new address.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sy;
using App.Util;

namespace App.Service
{
	public class HttpRequestParameter
	{
		/// <summary>
		/// A null dictionary, not an empty one, is what makes the request a GET with no body.
		/// </summary>
		private Dictionary<string, string> postData;
		
		private Dictionary<string, string[]> dict;
		private Dictionary<string, RawData> rawDict;
		
		private bool needOAuth;
		
		public HttpRequestParameter(Dictionary<string, string> postData, HttpUri uri, bool needOAuth, string[] progressIds, bool useCache, bool isUpdateMaster, bool isResponseByteFormat)
		{
			this.uri = uri;
			this.needOAuth = needOAuth;
			// Must be assigned before the headers are built, because contentType and method read
			// postData; if it were still null there, the headers would be made for a GET with no
			// content type.
			this.postData = postData;
			this.isUpdateApi = isUpdateMaster;
			this.useCache = useCache;
			this.isResponseByteFormat = isResponseByteFormat;
			this.progressIds = progressIds;
			this.headers = GenerateHttpHeader(this.contentType, this.userAgent, uri.urlPath, this.method, postData, progressIds, needOAuth);
			this.dict = new Dictionary<string, string[]>();
			this.rawDict = new Dictionary<string, RawData>();
			if(postData != null)
			foreach (KeyValuePair<string, string> d in postData) 
			{
				Add( d.Key, d.Value );
			}
		}
		
		protected static HttpHeader GenerateHttpHeader(string contentType, string userAgent, string url, string httpMethod, Dictionary<string, string> parameters, string[] progressIds, bool needOAuth = false )
        {
            var header = new HttpHeader();
            // The OAuth signature covers the full URL, the method and the plain post values, so a
            // change to any of these needs new headers.
            var oAuth = needOAuth ? SySingleton<SyOAuth>.GetInstance().GenerateAuthorizationHeader(new System.Uri(url), SyConfig.ConsumerKey, SyConfig.ConsumerSecret, SyCert.OauthToken, httpMethod, parameters) : null;
            if (contentType != null) header["Content-Type"] = contentType;
            if (oAuth != null) header["Authorization"] = oAuth;

            if (!needOAuth)
            {
                header["Authorization-Simulate"] = "landania debug";
            }
            if (userAgent != null) header["User-Agent"] = userAgent;

            if (progressIds != null && progressIds.Length > 0) 
            {
                // For example { "3", "7" } becomes "3,7"; a null or empty array leaves the header
                // out.
                header["Progress-Ids"] = string.Join(",", progressIds);
            }
            
            // リクエストキーを生成
            header["Request-Id"] = DateTime.UtcNow.Ticks.ToString();
            
            // バージョン生成
            string appVersion = "1.13.5";
            if (!string.IsNullOrEmpty(appVersion)) header["App-Version"] = appVersion;

            return header;
        }
		
		public void ChangeUri(HttpUri uri)
		{
			this.uri = uri;
			// Headers are rebuilt because the OAuth signature depends on the URL.
			this.headers = GenerateHttpHeader(this.contentType, this.userAgent, uri.urlPath, this.method, postData, progressIds, needOAuth);
		}
		
		public void Add( string key, string value )
		{
			// Dictionary.Add throws ArgumentException if the key is already there, including keys
			// copied from the constructor's post data.
			dict.Add( key, new string[] { value } );
		}
		public void Add( string key, string[] value )
		{
			dict.Add( key, value );
		}
		public void Add( string key, byte[] bytes, string fileName = null, string mimeType = null)
		{
			rawDict.Add( key, new RawData(bytes, fileName, mimeType) );
		}
		public byte[] data 
		{
			get {
				// The form is rebuilt on every read, and the body is null for a GET even if fields
				// were added.
				WWWForm form = GenerateForm();
				return postData != null ? form.data : null;
			}
		}
		public HttpUri uri { get; protected set; }
		public string urlPath {
			get {
				return uri.urlPath;
			}
		}
		public string method {
			get {
				return postData != null ? "POST" : "GET";
			}
		}
		public bool useCache { get; protected set; }
		public bool isResponseByteFormat { get; protected set; }
		public string contentType {
			get {
				return postData != null ? @"application/x-www-form-urlencoded" : null;
			}
		}
		public string userAgent { get { return UserAgentGen.UserAgent; } }
		public bool isUpdateApi { get; private set; }
		public string[] progressIds { get; private set; }
		public HttpHeader headers { get; protected set; }
		
		private WWWForm GenerateForm()
		{
			var form = new WWWForm();
			if (dict.Count > 0)
			{
				foreach (KeyValuePair<string, string[]> kvp in dict)
				{
					// An array adds one field per element under the same key, e.g. "ids" with {
					// "1", "2" } adds two "ids" fields; a null element is sent as an empty string.
					foreach (var value in kvp.Value)
					{
						if (value == null) {
							form.AddField(kvp.Key, string.Empty);
						} else { 
							form.AddField(kvp.Key, value);
						}
					}
				}
			} 
			
			// Binary parts come after all text fields.
			foreach (KeyValuePair<string, RawData> kvp in rawDict)
			{
				form.AddBinaryData(kvp.Key, kvp.Value.bytes, kvp.Value.fileName, kvp.Value.mimeType);
			}
			return form;
		}
		
		private class RawData
		{
			public byte[] bytes;
			public string fileName;
			public string mimeType;
			public RawData(byte[] bytes, string fileName, string mimeType)
			{
				this.bytes = bytes;
				this.fileName = fileName;
				this.mimeType = mimeType;
			}
		}
	}
}
