/*
 * Fetches each agreement document, use policy, trade law, privacy policy or currency, with success
 * and error callbacks.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface IAgreementService{
		void GetUsePolicy(Action<Agreement> onSuccess,Action<Error> onError);
		void GetTradeLaw(Action<Agreement> onSuccess,Action<Error> onError);
		void GetPrivacyPolicy(Action<Agreement> onSuccess,Action<Error> onError);
		void GetCurrency(Action<Agreement> onSuccess,Action<Error> onError);
	}
}
