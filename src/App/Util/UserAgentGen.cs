/*
 * Builds the user-agent string that the web view sends, from device details that are read lazily
 * and cached in static fields. UserAgent joins DeviceVersion and DeviceModel. DeviceVersion is the
 * first capture of an Android pattern matched against Unity's operating-system string, and
 * DeviceModel comes from SyDevice. Each getter fills its field on first read and returns the
 * cached value after that.
 */
using System.Text.RegularExpressions;
using BattleServer.Shared.UnityWrap;
using Sy;
using UnityEngine;

namespace App.Util {
	public class UserAgentGen {
		static string DeviceOs_;
		static string DeviceVersion_;
		static string DeviceModel_;
		static string BasicDeviceModel_;
		static Match AndroidMatchResult_;

		static public string DeviceOs {
			get {
				if (DeviceOs_ == null) {
					DeviceOs_ = SyDevice.GetPlatform();
				}
				return DeviceOs_;
			}
		}

		static public string DeviceVersion {
			get {
				if (DeviceVersion_ == null) {
					if (AndroidMatchResult.Success) {
						DeviceVersion_ = AndroidMatchResult.Groups[1].Value;
					} else {
						// When the OS string does not match, the version is set to this literal
						// instead of staying null, so later reads do not try again.
						DeviceVersion_ = "..";
					}
				}
				return DeviceVersion_;
			}
		}

		static public string DeviceModel {
			get {
				if (DeviceModel_ == null) {
					DeviceModel_ = SyDevice.GetModelName();
				}
				return DeviceModel_;
			}
		}

		static public string BasicDeviceModel {
			get {
				if (BasicDeviceModel_ == null) {
					BasicDeviceModel_ = DeviceModel;
				}
				return BasicDeviceModel_;
			}
		}

		static private Match AndroidMatchResult {
			get {
				if (AndroidMatchResult_ == null) {
					// Group 1 captures the dotted version after "Android" or "Android OS". For
					// example, "Android OS 9 / API-28 (PKQ1/V10)" yields "9".
					AndroidMatchResult_ = Regex.Match(SystemInfo.operatingSystem, @"^Android(?: OS)? (\d+(?:.\d+)*) / API-(?:\d+) \((.*)/.*\)$");
				}
				// This check sits outside the null test, so the warning is logged on every read of
				// a non-matching result, not only the first.
				if (!AndroidMatchResult_.Success) {
					DebugWrap.LogWarning("It doesn't match to Android regex: " + SystemInfo.operatingSystem);
				}
				return AndroidMatchResult_;
			}
		}

		static private string userAgent_ = null;
		static public string UserAgent {
			get {
				if (userAgent_ != null) return userAgent_;
				var deviceInfo = "Android " + DeviceVersion + "; " + DeviceModel + "Build";
				userAgent_ = "12Odins/1.13.5 (" + deviceInfo + ")";
				return userAgent_;
			}
		}
	}
}
