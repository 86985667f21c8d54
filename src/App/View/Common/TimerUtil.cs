/*
 * Formats durations in seconds as localized two-unit countdown strings, and formats the time since
 * a DateTime as a capped minute count.
 */
using System;
using BattleServer.Shared.Util;
using UnityEngine;
using App.View.Common.Bind;
namespace App.View.Common
{
	using BattleServer.Shared.UnityWrap;
	
	public class TimerUtil {
		public static String RestTime( long t ) 
		{
		    // Both values are computed up front for the later branches; the seconds are dropped
		    // once t reaches an hour.
		    long hour = ((t/(3600)) % 24);
		    long minute = (t / 60) % 60;
		    
		    //　本日始まった
		    if ( t <=0 ) 
		    {
				// Zero and negative durations both print as 00 minutes 00 seconds.
				return "00" + Localization.Get ("minute") + "00" + Localization.Get ("second");
		    }
		    
		    //　1時間以内の場合はｍｍ分ｓｓ秒表記
		    if ( t < 3600 ) 
		    {
				long second = t % 60;
		        return string.Format("{0:D2}" + Localization.Get ("minute") + "{1:D2}" + Localization.Get ("second"), minute, second);
		    }
		    
		    //　1日以内の場合はｈｈ時間ｍｍ分表記
		    if ( t < 86400) 
		    {
		        // For example, t = 3725 gives hour 1 and minute 2, which prints as "01" hour "02"
		        // minute.
		        return string.Format("{0:D2}" + Localization.Get ("hour") + "{1:D2}" + Localization.Get ("minute"), hour, minute);
		    }
		    
		    //　1日以上経過
		    long day = t / 86400;
		    // For example, t = 90000 gives day 1 and hour (90000/3600) % 24 = 1, which prints as
		    // "01" day "01" hour.
		    return string.Format("{0:D2}" + Localization.Get ("day") + "{1:D2}" + Localization.Get ("hour"), day, hour);
		}
		
		public static string TimePassedInMinutes(DateTime date)
		{
			DateTime now = DateTime.Now;
			
			TimeSpan span = now.Subtract(date);
			// Convert.ToInt32 rounds the minutes to the nearest whole number, and the result is
			// clamped between 0 and 10.
			var minutes = MathUtil.Clamp(System.Convert.ToInt32(span.TotalMinutes),0,10);
			return ">"+minutes+Localization.Get("MinutesBefore");
			
		}
	}
} // namespace App.View.Common.
