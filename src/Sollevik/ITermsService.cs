/*
 * Reads terms status and records agreement, either overall or with a flag per document.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface ITermsService{
		void GetStatus(Action<Terms> onSuccess,Action<Error> onError);
		void Agree(Action<Terms> onSuccess,Action<Error> onError);
		void Agree(bool usepolicy,bool tradelaw,bool currency,bool privacypolicy,Action<Terms> onSuccess,Action<Error> onError);
	}
}
