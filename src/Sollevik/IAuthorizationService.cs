/*
 * Obtains a Session by device, by code and password, optionally exclusive, or by reset token; each
 * call reports success, cancellation or error through its own callback.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface IAuthorizationService{
		void AuthorizeWithDevice(string lang,Action<Session> onSuccess,Action onCancel,Action<Error> onError);
		void AuthorizeWithCode(string code,string password,string lang,Action<Session> onSuccess,Action onCancel,Action<Error> onError);
		void AuthorizeWithCode(string code,string password,bool isExclusive,string lang,Action<Session> onSuccess,Action onCancel,Action<Error> onError);
		void Reset(string resetToken,Action<Session> onSuccess,Action onCancel,Action<Error> onError);
	}
}
