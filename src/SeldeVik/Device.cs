using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// Facts about the device the SDK runs on, as sent to the server with events and sign-in.
	/// </summary>
	public static class Device
	{
		public static string getDeviceId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// The local time zone: "offset" is its current distance from UTC in seconds (3600 for
		/// UTC+1), "name" its id and "dst" whether daylight saving time is in force.
		/// </summary>
		public static Dictionary<string, object> getTzDict()
		{
			TimeZoneInfo tz = TimeZoneInfo.Local;
			DateTime now = DateTime.Now;
			return new Dictionary<string, object> {
				{"offset", (int) tz.GetUtcOffset(now).TotalSeconds},
				{"name", tz.Id},
				{"dst", tz.IsDaylightSavingTime(now)}
			};
		}

		public static Dictionary<string, object> getDeviceInfo()
		{
			return new Dictionary<string, object> {
				{"deviceId", getDeviceId()},
				{"deviceType", SystemInfo.deviceType.ToString()},
				{"deviceName", SystemInfo.deviceName},
				{"deviceOs", SystemInfo.operatingSystem},
				{"platform", Application.platform.ToString()},
				{"appVersion", Application.version},
				{"sdkVersion", BratazoVersion.version},
				{"language", BratazoNative.getPreferredLanguage()}
			};
		}
	}
}
