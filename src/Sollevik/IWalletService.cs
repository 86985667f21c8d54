/*
 * Wallet operations: read the balance, deposit an item, and withdraw an amount tied to a product
 * and order.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface IWalletService{
		void Balance(Action<Balance> onSuccess,Action<Error> onError);
		void Deposit(string itemId,Action<CurrencyInfo> onSuccess,Action<Error> onError);
		void Withdraw(int amount,string productName,string orderId,Action<CurrencyInfo> onSuccess,Action<Error> onError);
	}
}
