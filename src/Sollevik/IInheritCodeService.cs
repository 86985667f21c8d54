/*
 * Creates an inherit code from a password, or sets a new password for an existing code.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public interface IInheritCodeService{
		void CreateWithPassword(string password,Action<InheritCode> onSuccess,Action<Error> onError);
		void UpdatePassword(string inhertCode,string password,Action<InheritCode> onSuccess,Action<Error> onError);
	}
}
