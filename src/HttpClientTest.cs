/*
 * Tests the HTTP client. Start authorizes with the device, waits for a session, requests a
 * certificate and stores its session id and OAuth token pair. A hook on the client holds failed
 * responses until Retry is pressed. The Request button fetches the player's own user and sets
 * isCompleted when the request returns.
 */
using App;
using System;
using System.Collections;
using Sy;
using Sollevik;
using BattleServer.Shared.Logic;
using UnityEngine;
using App.Controller;
using App.Service;
using System.Security.Cryptography;
using App.Util;

/// <summary>
/// APIリクエストユニットテスト
/// </summary>
public class HttpClientTest : MonoBehaviour {
	
	bool isCompleted;
	
	bool isError;

	bool retry;

	/// <summary>
	/// On an error it sets isError, which shows the Retry button, and waits for retry. It then
	/// clears retry so the next failure waits again, and reruns the request through delegateRetry.
	/// </summary>
	IEnumerator CoroutineCommonSequence(HttpResponse response, HttpRequestParameter request, Func<HttpRequestParameter, IEnumerator> delegateRetry) {
		if (response.isError) {
			isError = true;
			while (!retry) {
				yield return 0;
			}
			retry = false;
			yield return StartCoroutine(delegateRetry (request));
		}
		else {
			yield return 0;
		}
		isError = false;
	}
	
	IEnumerator Start () {
		// The hook is installed before any request, so responses from the calls below pass through
		// it.
		HttpClient.CoroutineCommonResponseSequence = CoroutineCommonSequence;

		Session session = null;
		string lang = "ja";
		Sy.SyPlayerPrefs.Initialize ();
		IAuthorizationService authorizationService = Sollevik.Service.GetService<IAuthorizationService> ();
		authorizationService.AuthorizeWithDevice (lang, (s) => {
			session = s;
		}, null, null);

		// Checks once per frame until the authorization callback provides a session.
		while (session == null) {
			yield return 0;
		}

		var service = new CertService ();
		yield return CoroutineWrapper.BeginCoroutine (service.RequestCert (session.SessionId));

		Sy.SyCert.SetCertInfo (service.SessionId,
		                      service.OAuthToken,
		                      service.OAuthTokenSecret);
	}
	
	void OnGUI() {
		GUILayout.BeginHorizontal ();
		GUILayout.BeginVertical ();
		if (GUILayout.Button ("Request")) {
			isCompleted = false;
			StartCoroutine(RequestUser());
		}
		GUILayout.Label ("completed:" + isCompleted);
		if (isError) {
			if (GUILayout.Button ("Retry")) {
				isError = false;
				retry = true;
			}
		}
		GUILayout.EndVertical ();
		GUILayout.EndHorizontal ();
	}
	
	IEnumerator RequestUser() {
		var service = new UserService ();
		yield return StartCoroutine (service.RequestOwnUser());
		
		isCompleted = true;
	}
}
