/*
 * Builds request URLs for API calls and image resources. An instance fixes a domain and protocol
 * at construction. GetApiUrl passes these, with the instance's auth flag, to the static
 * GenerateUrl, which adds a version prefix, the json format and platform query, and the session id
 * when auth is needed. Paths on the image domain go to GenerateImageUrl instead, which yields an
 * http URL carrying the image version. requestCount and authFailCount are static, so every
 * instance shares them.
 */
using System;
using System.Collections;
using System.Diagnostics;

using UnityEngine;

namespace Sy
{
    /// <summary>
    /// APIアクセス用の基底クラス
    /// </summary>
    public class SyApi
    {
        public const string HTTP_PROTOCOL = "http";
        public const string HTTPS_PROTOCOL = "https";

        private const string RESOURCE_DOMAIN = "sl.resource-host.example";
        protected const int ALLOW_AUTH_FAIL_COUNT = 3;

        protected int requestId;
        protected bool showAlert;
        protected bool isAnalyzed;
        protected String userAgent;
        protected String rawResult;
        protected Hashtable result = null;
        protected SyApiError error = null;

        protected String domain;
        protected String protocol;

        public static int requestCount = 0;
        protected bool needAuth = true;
        public bool sendOAuthHeader = true;
        protected int retryCount = 1;
        protected static int authFailCount = 0;

        /// <summary>
        /// Protocol defaults to http. Any protocol other than http picks the SSL app domain, so
        /// only an explicit domain argument avoids that choice.
        /// </summary>
        public SyApi(String domain = null, String protocol = null)
        {
            if (protocol == null)
                protocol = HTTP_PROTOCOL;

            if (domain == null)
                domain = protocol == HTTP_PROTOCOL ? SyConfig.DomainApp : SyConfig.DomainAppSSL;

            this.domain = domain;
            this.protocol = protocol;

            this.userAgent = SyDevice.GetPlatform();
        }

        public bool NeedAuth
        {
            get
            {
                return this.needAuth;
            }
            set
            {
                this.needAuth = value;
            }
        }

        public bool SendOAuthHeader
        {
            get
            {
                return this.sendOAuthHeader;
            }
            set
            {
                this.sendOAuthHeader = value;
            }
        }

        public static string GenerateUrl(string path, string domain, string protocol = "https", bool needAuth = true)
        {
            string url = string.Empty;
            if (domain == SyConfig.DomainImg)
            {
                url = GenerateImageUrl(path);
            }
            else
            {
                url = protocol + "://" + domain + path;
                
                string apiVersion = "1.13.5";
                if (!string.IsNullOrEmpty(apiVersion)) {
                    // The version's dots become underscores, so "1.13.5" puts "/v1_13_5" in front
                    // of path.
                    url = protocol + "://" + domain + "/v" + apiVersion.Replace('.', '_') + path;
                }
            }

            // Picks the separator so that query text already in path, or the "?v=" of an image
            // URL, is extended rather than given a second "?".
            if (url.Contains("?"))
            {
                url = url + "&";
            }
            else
            {
                url = url + "?";
            }
            string platform = SyDevice.GetPlatform();
            url = url + "format=json&_pf=" + platform;
            // The URL is copied for logging before "&_ss=" is appended, so the session id never
            // reaches the log.
            string logUrl = url;
            if (needAuth)
            {
                url = url + "&_ss=" + SyCert.ApiSessionId;
            }

            UnityEngine.Debug.Log(logUrl);
            return url;
        }

        public static string ImageRevision
        {
            get
            {
                return "0";
            }
        }

        public string GetApiUrl(string path)
        {
            return SyApi.GenerateUrl(path, this.domain, this.protocol, this.needAuth);
        }

        public static string GenerateImageUrl(params string[] paths)
        {
            // Segments are joined with "/", so ("a", "b.png") gives ".../img/a/b.png?v=" followed
            // by the current image version.
            return GetProductionResourceUrl(string.Join("/", paths), App.Service.HttpClient.ImageVersion);
        }

        private static string GetProductionResourceUrl(string path, int version)
        {
            return "http://" + SyConfig.DomainImg + "/od/develop/img/" + path + "?v=" + version;
        }
    }
}
