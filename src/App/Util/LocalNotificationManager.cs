using UnityEngine;
using System.Collections.Generic;

namespace App.Util
{
	/// <summary>
	/// The notifications the app leaves with the device to show while it is closed, one per type.
	/// </summary>
	public class LocalNotificationManager : SySingleton<LocalNotificationManager>
	{
		public enum Type
		{
			APRecovery,
		}

		private readonly HashSet<Type> scheduled = new HashSet<Type>();

		/// <summary>
		/// Withdraws the notification of this type, if one is waiting.
		/// </summary>
		public void ClearLocalNotification(Type type)
		{
			scheduled.Remove(type);
		}
	}
}
