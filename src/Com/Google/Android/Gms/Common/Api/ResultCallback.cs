/*
 * Callback that receives a finished result of a type implementing Result.
 */
using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api{
	public interface ResultCallback<R> where R:Result {
		void onResult(R result);
	}
}
