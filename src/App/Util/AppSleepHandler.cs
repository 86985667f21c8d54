/*
 * Routes pause changes to OnSleep or OnAwake; pausing records the local time in pausedTs, and both
 * transitions are logged.
 */
using UnityEngine;
using System;
using Sy;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	public class AppSleepHandler : SySingleton<AppSleepHandler>
	{
		protected DateTime pausedTs = new DateTime();

		public void OnApplicationPause(bool isPause)
		{
			if(isPause)		OnSleep();
			else 			OnAwake();
		}
		
		protected void OnSleep()
		{
			pausedTs = DateTime.Now;
            DebugWrap.Log("Sleep");
		}
		
		protected void OnAwake()
		{
            DebugWrap.Log("Awake");
		}
	}
}
