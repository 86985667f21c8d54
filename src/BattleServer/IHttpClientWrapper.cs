/*
 * Wraps HTTP GET and POST behind callbacks: neither method returns a value, so each result arrives
 * as a string through successCallback or failCallback.
 */
using System;
using System.Collections.Generic;

namespace BattleServer
{
    public interface IHttpClientWrapper
    {
        void HttpGet(string url, string sessionId, string userAgent, Dictionary<string, string> headers, Action<string> successCallback, Action<string> failCallback);

        void HttpPost(string url, string sessionId, string userAgent, Dictionary<string, string> postData, Dictionary<string, string> headers, Action<string> successCallback, Action<string> failCallback);
    }
}
