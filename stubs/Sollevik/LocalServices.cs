// Stand-in for the platform SDK's services (namespace Sollevik.Local): the implementations of the
// service interfaces of src/Sollevik that the game fetches through Service.GetService<T>(). Sign-in,
// billing and age checks are services of this machine: the player's id, reset token, terms status
// and birth month are kept in the engine's PlayerPrefs; inherit codes are kept by the SDK's server
// (SdkConfig.Domain), so that another machine signs in by them; the store takes no payment.
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx;
using Sollevik.Util;
using UnityEngine;

namespace Sollevik.Local
{
	public class Platform : IPlatform
	{
		Session session;

		public Credential credential { get; set; }

		/// <summary>Nothing to set up on this machine.</summary>
		public void Init()
		{
		}

		public Session GetSession() { return session; }
		public void SetSession(Session session) { this.session = session; }
		public string GetGuid() { return session == null ? null : session.Guid; }
		public string GetStore() { return session == null ? null : session.Store; }
		public string GetCountry() { return session == null ? null : session.Country; }
		public string GetLanguage() { return "ja"; }
		public string GetAppVersion() { return Application.version; }

		/// <summary>Every permission is granted.</summary>
		public void hasPermission(Permission[] permission, Action<PermissionRequest[]> onResult)
		{
			onResult(permission.Select(p => new PermissionRequest { result = true }).ToArray());
		}

		public void requestPermission(Permission[] permissions, Action<PermissionRequest> onResult)
		{
			foreach (var p in permissions) onResult(new PermissionRequest { result = true });
		}
	}

	public class AuthorizationService : IAuthorizationService
	{
		const string IdKey = "Sollevik.PlayerId";
		const string ResetTokenKey = "Sollevik.ResetToken";
		const string OwnIdKey = "Sollevik.OwnPlayerId";

		/// <summary>Signs in as the player this machine signed in as last, or else as its own player.</summary>
		public void AuthorizeWithDevice(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			string id = PlayerPrefs.GetString(IdKey);
			Service.Object.StartCoroutine(Answer(() => onSuccess(SignIn(string.IsNullOrEmpty(id) ? OwnId() : id, false))));
		}

		/// <summary>The answer comes in a later frame, as the SDK's server call answers.</summary>
		static System.Collections.IEnumerator Answer(Action answer)
		{
			yield return null;
			answer();
		}

		/// <summary>This machine's own player, made on its first need.</summary>
		static string OwnId()
		{
			if (!PlayerPrefs.HasKey(OwnIdKey)) PlayerPrefs.SetString(OwnIdKey, NewId());
			return PlayerPrefs.GetString(OwnIdKey);
		}

		public void AuthorizeWithCode(string code, string password, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			AuthorizeWithCode(code, password, false, lang, onSuccess, onCancel, onError);
		}

		/// <summary>Signs in as the player whose inherit code and password these are, as the SDK's server knows them; this machine keeps that player.</summary>
		public void AuthorizeWithCode(string code, string password, bool isExclusive, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			InheritCodeService.Ask("/inheritcode/authorize", new Dictionary<string, string> { { "code", code }, { "password", password } },
				answer => onSuccess(SignIn((string)answer["player"], true)), onError);
		}

		/// <summary>With the reset token of the last transfer, signs in again as this machine's own player.</summary>
		public void Reset(string resetToken, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			if (string.IsNullOrEmpty(resetToken) || resetToken != PlayerPrefs.GetString(ResetTokenKey))
				onError(new Error(404, "The reset token is unknown."));
			else
				onSuccess(SignIn(OwnId(), false));
		}

		/// <summary>A reset token comes only with a sign-in that moved this machine to another player; it stays until the next one.</summary>
		static Session SignIn(string id, bool transfer)
		{
			var session = new Session {
				SessionId = id,
				Guid = id,
				ResetToken = transfer ? NewId() : null,
				Platform = "android",
				PhotonAppId = SdkConfig.Config.ApplicationId,
				AppId = SdkConfig.Config.ApplicationId,
				Country = "JP",
				Store = "GooglePlay",
			};
			PlayerPrefs.SetString(IdKey, id);
			if (transfer) PlayerPrefs.SetString(ResetTokenKey, session.ResetToken);
			PlayerPrefs.Save();
			Service.GetService<IPlatform>().SetSession(session);
			return session;
		}

		static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}
	}

	public class InheritCodeService : IInheritCodeService
	{
		public void CreateWithPassword(string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			UpdatePassword("", password, onSuccess, onError);
		}

		/// <summary>Sets the password of the signed-in player's code (a new code when none is given) on the SDK's server.</summary>
		public void UpdatePassword(string inhertCode, string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			string id = Service.GetService<IPlatform>().GetGuid();
			if (id == null)
				onError(new Error(401, "Not signed in."));
			else
				Ask("/inheritcode/create", new Dictionary<string, string> { { "code", inhertCode }, { "password", password }, { "player", id } },
					answer => onSuccess(new InheritCode { Code = (string)answer["code"] }), onError);
		}

		/// <summary>Asks the SDK's server; its refusal comes to onError with the refusal's message.</summary>
		internal static void Ask(string path, Dictionary<string, string> parameters, Action<Dictionary<string, object>> onAnswer, Action<Error> onError)
		{
			new HttpClient(HttpClient.HttpMethod.POST, path, parameters).Request(
				www =>
				{
					var answer = JsonReader.Deserialize<Dictionary<string, object>>(www.text);
					var error = answer.ContainsKey("error") ? (Dictionary<string, object>)answer["error"] : null;
					if (error != null) onError(new Error(404, (string)error["message"]));
					else onAnswer(answer);
				},
				www => onError(new Error(www)),
				() => onError(Error.Timeout));
		}
	}

	public class TermsService : ITermsService
	{
		const string Key = "Sollevik.TermsAgreed";

		public void GetStatus(Action<Terms> onSuccess, Action<Error> onError)
		{
			onSuccess(new Terms { App = PlayerPrefs.GetInt(Key) == 1 });
		}

		public void Agree(Action<Terms> onSuccess, Action<Error> onError)
		{
			Agree(true, true, true, true, onSuccess, onError);
		}

		/// <summary>The app's terms count as agreed when all four documents are.</summary>
		public void Agree(bool usepolicy, bool tradelaw, bool currency, bool privacypolicy, Action<Terms> onSuccess, Action<Error> onError)
		{
			bool app = usepolicy && tradelaw && currency && privacypolicy;
			PlayerPrefs.SetInt(Key, app ? 1 : 0);
			PlayerPrefs.Save();
			onSuccess(new Terms { App = app });
		}
	}

	public class AgeVerificationService : IAgeVerificationService
	{
		const string Key = "Sollevik.BirthMonth";

		/// <summary>Verified once a birth month is registered.</summary>
		public void Verify(Action<AgeVerification> onVerified, Action onNotVerified, Action<Error> onError)
		{
			if (PlayerPrefs.HasKey(Key))
				onVerified(new AgeVerification());
			else
				onNotVerified();
		}

		public void Register(string birthmonth, Action<AgeVerification> onSuccess, Action<Error> onError)
		{
			PlayerPrefs.SetString(Key, birthmonth);
			PlayerPrefs.Save();
			onSuccess(new AgeVerification());
		}
	}

	/// <summary>The store of this machine: it sells nothing and takes no payment.</summary>
	public class PurchaseService : IPurchaseService
	{
		public bool AutoResume { get; set; }

		public void GetProductList(Action<ModelList<Product>> onSuccess, Action<Error> onError) { GetAllProductList(PurchaseTypes.All, onSuccess, onError); }
		public void GetProductList(PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError) { GetAllProductList(types, onSuccess, onError); }
		public void GetAllProductList(Action<ModelList<Product>> onSuccess, Action<Error> onError) { GetAllProductList(PurchaseTypes.All, onSuccess, onError); }

		public void GetAllProductList(PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError)
		{
			onSuccess(new ModelList<Product> { List = new List<Product>() });
		}

		/// <summary>A purchase never completes: no payment is taken here.</summary>
		public void Create(string productId, Action<CurrencyInfo> onSuccess, Action<Error> onError)
		{
			onError(new Error(402, "The purchase was not completed: this store takes no payment."));
		}

		public void ResumePendingList()
		{
		}

		public void ResumePendingList(Action onComplete, Action<string, CurrencyInfo> onResumeSuccess, Action<string, Error> onResumeError)
		{
			onComplete();
		}
	}
}
