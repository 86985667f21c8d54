/*
 * Schedules local notifications with an int tag, and cancels them by that tag.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Sollevik{
	public interface IPushService{
		void ScheduleLocalNotification(string message="",int interval=0,string sound=null,int tag=0);
		void CancelLocalNotification(int tag);
	}
}
