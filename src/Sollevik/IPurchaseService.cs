/*
 * Purchase contract: product lists, optionally filtered by PurchaseTypes, purchase creation by
 * product id, and resuming pending purchases with a completion callback plus per-item success and
 * error callbacks keyed by a string.
 */
using System;
using UnityEngine;

namespace Sollevik{
	/// <summary>
	/// All is -1, apart from the positive Normal and Direct values.
	/// </summary>
	public enum PurchaseTypes{
		All = -1,
		Normal = 1,
		Direct = 2,
	}

	public interface IPurchaseService{
		bool AutoResume{get;set;}

		void GetProductList(Action<ModelList<Product>> onSuccess,Action<Error> onError);
		void GetProductList(PurchaseTypes types,Action<ModelList<Product>> onSuccess,Action<Error> onError);
		void GetAllProductList(Action<ModelList<Product>> onSuccess,Action<Error> onError);
		void GetAllProductList(PurchaseTypes types,Action<ModelList<Product>> onSuccess,Action<Error> onError);

		void Create(string productId,Action<CurrencyInfo> onSuccess,Action<Error> onError);

		void ResumePendingList();
		void ResumePendingList(Action onComplete,Action<string,CurrencyInfo> onResumeSuccess,Action<string,Error> onResumeError);
	}
}
