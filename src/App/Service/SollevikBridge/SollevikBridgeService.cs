/*
 * Coroutine wrappers around Sollevik service calls for device or code authorization, session
 * reset, inherit-code creation and terms status. Each method sets a local request flag and starts
 * the asynchronous call with callbacks that clear it. It then yields once per frame until a
 * callback clears the flag, so the coroutine ends only after a callback has run. A successful
 * authorization stores the session in Global.bridgeSession and saves the returned reset token in
 * PlayerPrefs with a one-day expiry; RequestReset later reads that token and clears it.
 */
namespace App.Service.SollevikBridge {
	public class AuthorizationService {
		/// <summary>
		/// PlayerPrefs key under which the JSON-serialized ResetToken is stored.
		/// </summary>
		private const string RESETTOKEN_KEY = "ResetToken";

		public class ResetToken {
			public string	token;
			/// <summary>
			/// Local device time, set one day after saving and compared with DateTime.Now in
			/// CanUseResetToken.
			/// </summary>
			public System.DateTime	expireDate;
		}

		Sollevik.Session session_;

		public static System.Collections.IEnumerator RequestAutorizeWithDevice() {
			// An existing session means authorization has already happened, so the coroutine ends
			// without calling the service.
			if(Global.bridgeSession != null) {
				yield break;
			}

			bool request = true;
			// The language code is fixed here rather than read from settings.
			string lang = "ja";
			Sollevik.IAuthorizationService authorizationService = Sollevik.Service.GetService<Sollevik.IAuthorizationService>();
			authorizationService.AuthorizeWithDevice (lang, 
				(Sollevik.Session session)=>{
					// 認証に成功
					if(session != null && session.SessionId != null) {
						BattleServer.Shared.UnityWrap.DebugWrap.Log("Bridge auth success", false);
						Global.bridgeSession = session;
						SetResetToken(session.ResetToken);
						request = false;
					}
					else {
						BattleServer.Shared.UnityWrap.DebugWrap.Log("Bridge auth failed", false);

						request = false;
						App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("ErrorBridgeAuth", "ok") );
					}
				},
				()=>{
					// キャンセルした時の処理
					request = false;
				},
				(Sollevik.Error error)=>{
					// 失敗した時の処理
					BattleServer.Shared.UnityWrap.DebugWrap.LogError("Bridge auth error: " + error.Message);
					request = false;
					// The error dialog starts as a separate coroutine, and this coroutine does not
					// wait for it.
					App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("接続に失敗しました", "リトライ") );
				}
			);

			// The flag is captured by the lambdas; the loop polls it every frame until a callback
			// clears it.
			while (request) {
				BattleServer.Shared.UnityWrap.DebugWrap.Log("Bridge auth requesting", false);
				yield return 0;
			}
		}

		public static System.Collections.IEnumerator RequestReset() {
			// Empty when no token is stored or it has expired; even then it is passed to Reset.
			string token = GetResetToken();
			bool request = true;
			Sollevik.IAuthorizationService service = Sollevik.Service.GetService<Sollevik.IAuthorizationService>();
			service.Reset (
				token,
				(Sollevik.Session session)=>{
					// 引き継ぎに成功
					BattleServer.Shared.UnityWrap.DebugWrap.Log("Success!!", false);
					request = false;
					Global.bridgeSession = session;
					// The token is removed only on success; after a cancel or an error it stays
					// usable until it expires.
					ClearResetToken();
				},
				()=>{
					// キャンセルした時の処理
					request = false;
				},
				(Sollevik.Error error)=>{
					// 失敗した時の処理
					request = false;
					BattleServer.Shared.UnityWrap.DebugWrap.Log("<color=red>[Error]</color>" + error.Message, false);
				}
			);
			while (request) {
				yield return 0;
			}
		}

		public static System.Collections.IEnumerator RequestAuthorizeWithCode(string code, string password,
		                                                                      System.Func<System.Collections.IEnumerator> close) {
			bool request = true;
			string lang = "ja";
			Sollevik.IAuthorizationService authorizationService = Sollevik.Service.GetService<Sollevik.IAuthorizationService>();
			authorizationService.AuthorizeWithCode (
				code,
				password,
				lang, 
				(Sollevik.Session session)=>{
					// 引き継ぎに成功
					request = false;
					Global.bridgeSession = session;
					SetResetToken(session.ResetToken);
					App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RequestAuthorizeWithCodeSuccess", "ok", close) );
				},
				()=>{
					// キャンセルした時の処理
					request = false;
				},
				(Sollevik.Error error)=>{
					// 失敗した時の処理
					request = false;
					App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RequestAuthorizeWithCodeError", "ok") );
				}
			);

			while (request) {
				BattleServer.Shared.UnityWrap.DebugWrap.Log("AuthorizeWithDevice requesting", false);
				yield return 0;
			}
		}

		static void SetResetToken(string resetToken) {
			// A null or empty token leaves any previously stored token in place.
			if (string.IsNullOrEmpty(resetToken)) return;

			var t = new ResetToken();
			t.token = resetToken;
			// For example, a token saved at 10:00 today is usable until just before 10:00
			// tomorrow; at exactly 10:00, CanUseResetToken returns false.
			t.expireDate = System.DateTime.Now.AddDays(1);

			var s = JsonFx.JsonWriter.Serialize(t);
			UnityEngine.PlayerPrefs.SetString(RESETTOKEN_KEY, s);
		}

		public static bool CanUseResetToken() {
			var s = UnityEngine.PlayerPrefs.GetString(RESETTOKEN_KEY);
			if (string.IsNullOrEmpty(s))										return false;
			var t = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResetToken>(s);
			if (t.expireDate <= System.DateTime.Now)							return false;
			return true;
		}
		public static string GetResetToken() {
			if (!CanUseResetToken())											return string.Empty;
			var s = UnityEngine.PlayerPrefs.GetString(RESETTOKEN_KEY);
			var t = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResetToken>(s);
			return t.token;
		}

		public static void ClearResetToken() {
            UnityEngine.PlayerPrefs.DeleteKey(RESETTOKEN_KEY);
			// Save writes the deletion to disk at once instead of waiting for the application to
			// exit.
			UnityEngine.PlayerPrefs.Save ();
		}
	}

	public class InheritCodeService {
		// インターネットの接続エラー
		private const string INTERNET_ERROR_KEY = "The Internet connection appears to be offline.";

		public System.Collections.IEnumerator RequestCreateWithPassword(string password, System.Action<Sollevik.InheritCode> callbackSuccess) {
			bool request = true;
            Sollevik.IInheritCodeService service = Sollevik.Service.GetService<Sollevik.IInheritCodeService>();
            service.CreateWithPassword(password, 
				(Sollevik.InheritCode inheritCode)=>{
					request = false;
					// Logs the issued code as a transfer_code::issue action before handing it to
					// callbackSuccess.
					BattleServer.Shared.Util.ActLog.AddEvent(
						"transfer_code::issue",
						new System.Collections.Generic.Dictionary<string, string>() {
							{"transfer_code", inheritCode.Code}
						}
					);
					callbackSuccess(inheritCode);
				},
				(Sollevik.Error error)=>{
					// 失敗した時の処理
					request = false;

					var error_message = error.Message;
					// Messages that contain the host-lookup exception text are mapped to the
					// offline key; all other messages pass on unchanged.
					if(error_message.IndexOf("UnknownHostException exception:") >= 0) {
						error_message = INTERNET_ERROR_KEY;
					}

					// The chosen message is looked up through Localization.Get before the dialog
					// shows it.
					App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(Localization.Get(error_message), "ok") );
				}
			);

			while (request) {
				yield return 0;
			}
		}
	}

	public class TermService
{
    /// <summary>
    /// Mirrors model.App from the last successful status or agree call; on an error it keeps its
    /// previous value.
    /// </summary>
    public bool agree;
    public System.Collections.IEnumerator RequestStatus()
    {
        bool request = true;
        Sollevik.ITermsService service = Sollevik.Service.GetService<Sollevik.ITermsService>();
        service.GetStatus(
            (Sollevik.Terms model)=>
            {
                request = false;
                this.agree = model.App;
                BattleServer.Shared.UnityWrap.DebugWrap.SaveLog("<color=green>[Success]</color>" + model.App);
            },
            (Sollevik.Error error)=>
            {
                request = false;
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("<color=red>[Error]</color>" + error.Message);
            }
        );
        while (request)
        {
            yield return 0;
        }
    }
    public System.Collections.IEnumerator RequestAgree()
    {
        bool request = true;
        Sollevik.ITermsService service = Sollevik.Service.GetService<Sollevik.ITermsService>();
        // Same flow as RequestStatus, but it submits agreement; agree takes what the server
        // returns rather than being set to true.
        service.Agree (
            (Sollevik.Terms model)=>
            {
                request = false;
                this.agree = model.App;
                BattleServer.Shared.UnityWrap.DebugWrap.SaveLog("<color=green>[Success]</color>" + model.App);
            },
            (Sollevik.Error error)=>
            {
                request = false;
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("<color=red>[Error]</color>" + error.Message);
            }
        );
        while (request)
        {
            yield return 0;
        }
    }
}
}
