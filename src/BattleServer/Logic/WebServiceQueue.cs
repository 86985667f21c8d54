/*
 * Sends HTTP GET and POST calls one at a time per session. Requests with a session id wait in a
 * first-in, first-out queue for that session, and only the head of the queue is sent. Requests
 * with a null session id are sent at once, with no ordering. All the protected HttpGet and
 * HttpPost overloads lead to EnqueueRequest, which sends through DependencyResolver. Each success
 * or failure callback ends in DequeueAndExecuteNext, which drops the finished head and sends the
 * next request. The queues dictionary is the only shared state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using BattleServer.Shared.Message;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Logic
{
    public class WebServiceQueue
    {
        /// <summary>
        /// Holds everything needed to send one request, because a queued request may be sent long
        /// after the call that created it.
        /// </summary>
        private class HttpRequest : IDisposable
        {
            public bool isPost;
            public string url;
            public string sessionId;
            public string userAgent;
            public Dictionary<string, string> postData;
            public Dictionary<string, string> headers;
            public System.Action<string> successCallback;
            public System.Action<string> failCallback;

            /// <summary>
            /// Called once the request has finished. It clears the callback references so the
            /// delegates and whatever they captured are no longer held.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    successCallback = null;
                    failCallback = null;
                }
            }

            ~HttpRequest()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// Maps a session id to its pending requests. The head of each queue is the request in
        /// flight, and the entry is removed when its queue becomes empty.
        /// </summary>
        Dictionary<string, Queue<HttpRequest>> queues = new Dictionary<string, Queue<HttpRequest>>();

        protected void HttpGet(string url, string sessionId, string userAgent, System.Action<string> successCallback, System.Action<string> failCallback)
        {
            HttpGet(url, sessionId, userAgent, null, successCallback, failCallback);
        }

        protected void HttpGet(string url, string sessionId, string userAgent, Dictionary<string, string> headers, System.Action<string> successCallback, System.Action<string> failCallback)
        {
            EnqueueRequest(false, url, sessionId, userAgent, null, headers, successCallback, failCallback);
        }

        protected void HttpPost(string url, string sessionId, string userAgent, Dictionary<string, string> postData, System.Action<string> successCallback, System.Action<string> failCallback)
        {
            HttpPost(url, sessionId, userAgent, postData, null, successCallback, failCallback);
        }

        protected void HttpPost(string url, string sessionId, string userAgent, Dictionary<string, string> postData, Dictionary<string, string> headers, System.Action<string> successCallback, System.Action<string> failCallback)
        {
            EnqueueRequest(true, url, sessionId, userAgent, postData, headers, successCallback, failCallback);
        }

        private void EnqueueRequest(bool isPost, string url, string sessionId, string userAgent, Dictionary<string, string> postData, Dictionary<string, string> headers, System.Action<string> successCallback, System.Action<string> failCallback)
        {
            EnqueueRequest(new HttpRequest(){isPost=isPost,url=url,sessionId=sessionId,userAgent=userAgent,postData=postData,headers=headers,successCallback=successCallback,failCallback=failCallback});
        }

        private void EnqueueRequest(HttpRequest request)
        {
            // Requests without a session id skip the queues entirely, so they can overlap with
            // anything, and DequeueAndExecuteNext ignores them when they finish.
            if(request.sessionId==null) {
                ExecuteRequest(request);
                return;
            }

            if(!queues.ContainsKey(request.sessionId)) {
                queues.Add(request.sessionId, new Queue<HttpRequest>());
            }
            Queue<HttpRequest> queue = queues[request.sessionId];
            queue.Enqueue(request);
            
            // 前のリクエストの処理がまだ終わっていなければ、現在のリクエストは実行しない
            if(queue.Count==1) {
                // Example: two requests for session A arrive one after the other. The first makes
                // Count 1 and is sent. The second makes Count 2 and waits until the first one's
                // callback dequeues it.
                ExecuteRequest(queue.Peek());
            }
        }
        
        /// <summary>
        /// Wraps both callbacks so that an exception thrown by the caller's callback is logged
        /// instead of escaping. The finally block still advances the queue; without it, a callback
        /// that throws would leave every later request for that session waiting forever.
        /// </summary>
        private void ExecuteRequest(HttpRequest request)
        {
            if(request.isPost==false) {
                DependencyResolver.HttpGet(request.url, request.sessionId, request.userAgent, request.headers, delegate(string responseBody){
                    try{
                        request.successCallback(responseBody);
                    }catch(System.Exception e){
                        DebugWrap.LogException(e);
                    }finally{
                        DequeueAndExecuteNext(request);
                    }
                }, delegate(string responseBody) {
                    try{
                        request.failCallback(responseBody);
                    }catch(System.Exception e){
                        DebugWrap.LogException(e);
                    }finally{
                        DequeueAndExecuteNext(request);
                    }
                });
            }else{
                DependencyResolver.HttpPost(request.url, request.sessionId, request.userAgent, request.postData, request.headers, delegate(string responseBody){
                    try{
                        request.successCallback(responseBody);
                    }catch(System.Exception e){
                        DebugWrap.LogException(e);
                    }finally{
                        DequeueAndExecuteNext(request);
                    }
                }, delegate(string responseBody) {
                    try{
                        request.failCallback(responseBody);
                    }catch(System.Exception e){
                        DebugWrap.LogException(e);
                    }finally{
                        DequeueAndExecuteNext(request);
                    }
                });
            }
            DebugWrap.LogFormat("WebService.ExecuteRequest isPost:{0}, url:{1}", request.isPost, request.url);
        }
        
        // このメソッドはリクエスト終了時に必ず呼び出して後続リクエストを実行する
        private void DequeueAndExecuteNext(HttpRequest request)
        {
            string sessionId = request.sessionId;
            // Dispose only clears the callbacks, so the session id copied above still finds the
            // queue.
            request.Dispose();
            
            // Requests sent without a session were never queued, so there is nothing to advance.
            if(sessionId==null
            || !queues.ContainsKey(sessionId)) {
                return;
            }

            Queue<HttpRequest> queue = queues[sessionId];
            // Removes the head. This relies on the rule that only the head of a session's queue is
            // ever sent, so the finished request is the one at the front.
            queue.Dequeue();
            if(queue.Count>0) {
                // Sends the next waiting request. Its callbacks come back here in turn, so the
                // chain continues until the queue is empty.
                ExecuteRequest(queue.Peek());
            }else{
                // 要素数0になったら辞書から消しておく
                queues.Remove(sessionId);
            }
        }
    }
}
