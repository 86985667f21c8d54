/*
 * Verifies age through verified, not-verified and error callbacks, or registers a birth month.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface IAgeVerificationService{
		void Verify(Action<AgeVerification> onVerified,Action onNotVerified,Action<Error> onError);
		void Register(string birthmonth,Action<AgeVerification> onSuccess,Action<Error> onError);
	}
}
