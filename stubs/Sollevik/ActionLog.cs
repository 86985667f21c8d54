// Stand-in for the platform SDK's parts of the action log (namespace Sollevik.Services): the timer
// that sends the log, and the identity token that the log's cloud account needs. There is no identity
// provider on this machine, so no token is had and the log keeps nothing. The sender is in
// Sollevik.Services, the token service in Sollevik, where their callers look.
using System;
using UnityEngine;

namespace Sollevik.Services
{
	public class ActionLogSender : MonoBehaviour
	{
		/// <summary>Seconds between two sends.</summary>
		const float Interval = 10f;

		public bool Enable;
		public Action ScheduledTimer;
		float next;

		void Update()
		{
			if (!Enable || ScheduledTimer == null || Time.realtimeSinceStartup < next) return;
			next = Time.realtimeSinceStartup + Interval;
			ScheduledTimer();
		}
	}

}

namespace Sollevik
{
	public class IdentityToken
	{
		public string Token;
	}

	public class IdentityTokenService
	{
		public IdentityToken Token { get; private set; }

		public void refresh()
		{
			Token = null;
		}

		public void init(Action onSuccess, Action<Error> onFailure)
		{
			onFailure(new Error(503, "No identity provider on this machine."));
		}
	}
}
