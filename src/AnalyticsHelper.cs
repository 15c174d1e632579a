using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;
using Zenject;
using Nebula;

public class AnalyticsHelper
{
#region class variables
	[Inject] private PlayerProfile			m_playerProfile;
	[Inject] private Match3Objectives		m_match3Objectives;
	[Inject] private PlayerInventory		m_playerInventory;
	[Inject] private NebulaFactory			m_nebulaFactory;

	//hashed for better performance
	private static int m_SS = DisplayHashCode("ss");
	private static int m_SE = DisplayHashCode("se");
	private static int m_SX = DisplayHashCode("sx");
	private static int m_DI = DisplayHashCode("di");
	private static int m_DO = DisplayHashCode("do");
	private static int m_DX = DisplayHashCode("dx");
	private static int m_DU = DisplayHashCode("du");
	private static int m_TS = DisplayHashCode("ts");
	private static int m_TE = DisplayHashCode("te");
	private static int m_FU = DisplayHashCode("fu");
	private static int m_FB = DisplayHashCode("fb");
	private static int m_FX = DisplayHashCode("fx");
	private static int m_GG = DisplayHashCode("gg");
	private static int m_GE = DisplayHashCode("ge");
	private static int m_IR = DisplayHashCode("ir");
	private static int m_IX = DisplayHashCode("ix");
	private static int m_AR = DisplayHashCode("ar");
	private static int m_AX = DisplayHashCode("ax");
	private static int m_OR = DisplayHashCode("or");
	private static int m_OX = DisplayHashCode("ox");
	private static int m_CI = DisplayHashCode("ci");
	private static int m_CO = DisplayHashCode("co");
	private static int m_PI = DisplayHashCode("pi");
	private static int m_PM = DisplayHashCode("pm");

	public float m_StartTimeSession = 0f;
	public int m_lastEventTime = 0;

	//for internal access and can be changed at run-time
	private Dictionary<string, object> m_elementData = new Dictionary<string, object>();
#endregion

	private static int DisplayHashCode(string Operand)
	{
		return Operand.GetHashCode();
	}

#region Internal Element Data
	public void SetElementData(string key, object value)
	{
		m_elementData[key] = value;
	}
	
	public void AppendElementData(Dictionary<string, object> inElementData, string[] elementKeys)
	{
		foreach (string key in elementKeys)
		{
			object value;
			if (m_elementData.TryGetValue(key, out value))
			{
				inElementData[key] = value;
			}
		}
	}
	
	public object GetElementData(string key)
	{
		object value;
		if (m_elementData.TryGetValue(key, out value))
		{
			return value;
		}
		return "?";
	}
	
	public object GetElementData(string key, object failValue)
	{
		object value;
		if (m_elementData.TryGetValue(key, out value))
		{
			return value;
		}
		return failValue;
	}
#endregion

	public void SendEvent(Dictionary<string, object> analyticsEvent)
	{
		/**
		 * Collect additional analytic data
		 */
		AddMeasures(analyticsEvent);

		/**
		 * Log!
		 */             
        string json = string.Format("<color=cyan>Analytics Event</color> " + "Analytics Event" + "{0}", EventToString(analyticsEvent));
#if UNITY_EDITOR || INTERNAL
		Debug.Log(json);
#endif
		m_nebulaFactory.SendEvent(analyticsEvent);
	}
	
	private void AddMeasures(Dictionary<string, object> analyticsEvent)
	{
		string profile = "?";
		object profileID;
		if ( analyticsEvent.TryGetValue("t", out profileID) ) 
		{
			profile = profileID.ToString();
		}

		string pay = "and"; // "ios" for iOS

		string regime = "gd"; // gd or dc

		//epoch
		analyticsEvent["d"] = (int)((DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds));
		analyticsEvent["c"] = GetElementData("Install Time");

		bool vxxxIsArray = false;
		if (!string.IsNullOrEmpty(GameManager.Instance.Version))
		{
			object[] arrayResult = BootstrapScript.ConvertToThreeArray(GameManager.Instance.Version);
			if (arrayResult.Length > 0)
			{
				analyticsEvent["v"] = arrayResult;
				vxxxIsArray = true;
			}
		}
		if (!vxxxIsArray)
		{
			analyticsEvent["v"] = "unk";
		}

		//BundleVersionMajor.BundleVersionMinor.BundleVersionRevision
		//Single line for all platform
		//v suffers this as well

		analyticsEvent["p"] = pay;
		analyticsEvent["x"] = regime;

		//event_serial_number
		analyticsEvent["e"] = ++BootstrapScript.m_eventCountInSession;
		//time_at_last_session_end
		analyticsEvent["l"] = m_playerProfile.AnalyticsInfo.sessionEndTime;

		//os family
		analyticsEvent["b"] = "--";

		//country
		analyticsEvent["k"] = "US";

		int profileHash = DisplayHashCode(profile);

		if (profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX)
		{
			analyticsEvent["d_cty"] = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_PM)
		{
			analyticsEvent["d_lng"] = Application.systemLanguage.ToString();
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			//device_os_version
			analyticsEvent["d_osv"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["d_typ"] = SystemInfo.deviceModel;
		}

		if (profileHash == m_SE)
		{
			analyticsEvent["d_spc"] = SystemInfo.deviceModel;
		}

		if (profileHash == m_SS || profileHash == m_SE)
		{
			analyticsEvent["d_aud"] = SystemInfo.deviceModel;
		}

		if (profileHash == m_SE || profileHash == m_GE || profileHash == m_AR || profileHash == m_AX)
		{
			analyticsEvent["s_ava"] = "--";
		}

		if (profileHash == m_SE || profileHash == m_FX || profileHash == m_GE || profileHash == m_AR || profileHash == m_AX)
		{
			analyticsEvent["s_cpu"] = "--";
		}

		if (profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_AR || profileHash == m_AX)
		{
			analyticsEvent["s_frt"] = FramePerSecond.m_TempResult;
		}

		if (profileHash == m_SE || profileHash == m_GE || profileHash == m_AR || profileHash == m_AX)
		{
			analyticsEvent["s_ram"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE)
		{
			analyticsEvent["s_bty"] = "--";
		}

		if (profileHash == m_SE || profileHash == m_FU)
		{
			analyticsEvent["s_ftr"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX)
		{
			switch(Application.internetReachability)
			{
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					analyticsEvent["s_int"] ="Cellular Data";
					break;
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					analyticsEvent["s_int"] ="Wifi";
					break;
				default:
					analyticsEvent["s_int"] ="not connection";
					break;
			}
		}

		if (profileHash == m_SE || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["s_len"] = (int)DateTime.UtcNow.Subtract(BootstrapScript.SessionStartTime).TotalSeconds;
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GG)
		{
			int sessionStartedTime = (int)((DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds));
			int timeSinceLastSessionInSeconds = sessionStartedTime - m_playerProfile.AnalyticsInfo.sessionEndTime;
			analyticsEvent["s_lst"] = timeSinceLastSessionInSeconds;
		}

		if (profileHash == m_SS || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX)
		{
			analyticsEvent["s_tdy"] = m_playerProfile.AnalyticsInfo.sessionTodayCount - 1;
		}

		if (profileHash == m_SE || profileHash == m_GE)
		{
			analyticsEvent["s_kya"] = "--";
		}

		if (profileHash == m_SE || profileHash == m_FU || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["s_cmp"] = "--";
		}

		if (profileHash == m_SS)
		{
			analyticsEvent["s_sfx"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["g_sup"] = "--";
		}

		if (profileHash == m_SE || profileHash == m_AR || profileHash == m_AX)
		{
			analyticsEvent["g_avt"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX)
		{
			analyticsEvent["g_cdy"] = m_playerProfile.AnalyticsInfo.consecutiveDatePlayed - 1;
		}

		if (profileHash == m_SS || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["g_oad"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_FU || profileHash == m_FB || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			if(m_playerProfile.AnalyticsInfo.UserType == 1)
			{
				int currentTime = DateTime.UtcNow.GetUnixTimestamp();

				int diffTime = currentTime - m_playerProfile.AnalyticsInfo.setUserTypeToRTime;
				float days = (float)diffTime/86400;
				float daysSinceInstall = (float)System.Math.Ceiling(days);
				
				analyticsEvent["g_rdy"] = (int)daysSinceInstall;
			}
			else
			{
				analyticsEvent["g_rdy"] = -1;
			}
			analyticsEvent["g_rdy"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_FU || profileHash == m_FB || profileHash == m_PM)
		{
			analyticsEvent["g_lng"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			if(m_playerProfile.AnalyticsInfo.UserType == 1)
			{
				analyticsEvent["g_snr"] = m_playerProfile.AnalyticsInfo.sessionCountSinceReturn;
			}
			else
			{
				analyticsEvent["g_snr"] = -1;
			}
		}

		if (profileHash == m_SS || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["g_sns"] = m_playerProfile.AnalyticsInfo.sessionCount - 1;
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["g_spd"] = m_playerProfile.AnalyticsInfo.APIsPurchasedCount;
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["g_tim"] = Math.Round(m_playerProfile.AnalyticsInfo.totalPlayedTime + DateTime.UtcNow.Subtract(BootstrapScript.SessionStartTime).TotalSeconds);
		}

		if (profileHash == m_SE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["g_xct"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_FU || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["u_atr"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_IR || profileHash == m_IX || profileHash == m_OR || profileHash == m_OX)
		{
			analyticsEvent["u_cny"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			if(m_playerProfile != null && m_playerProfile.segmentsLocal != null && m_playerProfile.segmentsLocal.country != null)
			{
				analyticsEvent["u_cty"] = m_playerProfile.segmentsLocal.country;
			}
			else
			{
				analyticsEvent["u_cty"] = "XX";
			}
		}

		if (profileHash == m_SS || profileHash == m_SX || profileHash == m_TS || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX)
		{
			analyticsEvent["u_tzn"] = GalvodorTime.GetUTCOffsetSeconds();
		}

		if (profileHash == m_SS || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_GG || profileHash == m_GE || profileHash == m_PM)
		{
			//token & token_type
			analyticsEvent["u_ntf"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_SX || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["u_ltv"] = m_playerProfile.AnalyticsInfo.liftTimeSpendInDollor;
		}

		if (profileHash == m_SS || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_PM)
		{
			analyticsEvent["u_plt"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			TextAsset storeVersioAsset = Resources.Load("StoreVersion") as TextAsset;
			if(storeVersioAsset != null && storeVersioAsset.text != string.Empty)
			{
				analyticsEvent["u_ivr"] = BootstrapScript.ConvertToThreeArray(storeVersioAsset.text);
			}
			else if(string.IsNullOrEmpty(GameManager.Instance.Version))
			{
				analyticsEvent["u_ivr"] = "unk";
			}
			else
			{
				analyticsEvent["u_ivr"] = BootstrapScript.ConvertToThreeArray(GameManager.Instance.Version);
			}
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_SX || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			int secondSicneInstall = (int)((DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds));
			int diffTimeInstall = secondSicneInstall - (int)GetElementData("Install Time", secondSicneInstall);
			
			int sessionStartTime = (int)((DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds));
			int timeSinceLastSessionInSeconds2 = sessionStartTime - m_playerProfile.AnalyticsInfo.sessionEndTime;
			
			int returnSessionSinceInMinute = sessionStartTime - m_playerProfile.AnalyticsInfo.setUserTypeToRTime;
			if(diffTimeInstall < 604800)
			{
				m_playerProfile.AnalyticsInfo.UserType = (int)AnalyticsUserType.New;
			}
			else if(timeSinceLastSessionInSeconds2 > 604800 || returnSessionSinceInMinute < 604800)
			{
				if(m_playerProfile.AnalyticsInfo.UserType != (int)AnalyticsUserType.Returning)
				{
					m_playerProfile.AnalyticsInfo.setUserTypeToRTime = (int)((DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds));
				}
				m_playerProfile.AnalyticsInfo.UserType = (int)AnalyticsUserType.Returning;
			}
			else
			{
				m_playerProfile.AnalyticsInfo.UserType = (int)AnalyticsUserType.Existing;
			}

			analyticsEvent["r"] = m_playerProfile.AnalyticsInfo.setUserTypeToRTime;
			
			if(m_playerProfile.AnalyticsInfo.UserType == (int)AnalyticsUserType.New)
			{
				analyticsEvent["u_typ"] = "n";
			}
			else if(m_playerProfile.AnalyticsInfo.UserType == (int)AnalyticsUserType.Returning)
			{
				analyticsEvent["u_typ"] = "r";
			}
			else if(m_playerProfile.AnalyticsInfo.UserType == (int)AnalyticsUserType.Existing)
			{
				analyticsEvent["u_typ"] = "x";
			}
		}

		if (profileHash == m_TS || profileHash == m_TE || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["e_int"] = "--";
		}

		if (profileHash == m_TS || profileHash == m_TE || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["e_cnt"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PM)
		{
			int currentGems = m_playerProfile.HardCurrency;
			int goldSpendAmount = m_playerProfile.AnalyticsInfo.totalGoldSpend;
			int goldSpendXPAmount = 0;
			int goldSpendPREAmount = 0;
			int goldBoughtAmount = m_playerProfile.AnalyticsInfo.totalGoldBought;

			analyticsEvent["cur_dol"] = new object[]{currentGems, goldSpendAmount, goldSpendXPAmount, goldSpendPREAmount, goldBoughtAmount};
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_FU || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["col_drs"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_FU || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["col_stp"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			long totalLifetimeFans = m_playerProfile.Fans;

			//make sure to set the totalFanThisWeek = 0 before getting the new number
			if((m_playerProfile.AnalyticsInfo.sessionEndTime - BootstrapScript.m_lastMondayTimeSecond) < 0)
			{
				m_playerProfile.AnalyticsInfo.totalFanThisWeek = 0;
			}

			//total gained this week
			int totalFanThisWeek = m_playerProfile.AnalyticsInfo.totalFanThisWeek;
			//gained from dress rehearsals
			int totalFanFromDress = m_playerProfile.AnalyticsInfo.totalFanFromDressRehearsals;
			//also gained from live shows
			int totalFanFromLive = m_playerProfile.AnalyticsInfo.totalFanFromLiveShow;
			//also gained from dilemma resolutions
			int totalFanFromDilemmas = m_playerProfile.AnalyticsInfo.totalFanFromDilemmas;
			//pocket purchases and gacha
			long totalFanFromOther = m_playerProfile.Fans - totalFanThisWeek - totalFanFromDress - totalFanFromLive - totalFanFromDilemmas;
			
			analyticsEvent["prg_fns"] = new object[]{totalLifetimeFans, totalFanThisWeek, totalFanFromDress, totalFanFromLive, totalFanFromDilemmas, totalFanFromOther};
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["prg_lin"] = string.Empty;
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["prg_lvl"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_SE || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["prg_gem"] = "--";
		}

		if (profileHash == m_SS || profileHash == m_DI || profileHash == m_DO || profileHash == m_DX || profileHash == m_DU || profileHash == m_TS || profileHash == m_TE || profileHash == m_FU || profileHash == m_FB || profileHash == m_FX || profileHash == m_GG || profileHash == m_GE || profileHash == m_IR || profileHash == m_IX || profileHash == m_AR || profileHash == m_AX || profileHash == m_OR || profileHash == m_OX || profileHash == m_CI || profileHash == m_CO || profileHash == m_PI || profileHash == m_PM)
		{
			analyticsEvent["--_pid"] = m_playerProfile.Profile;
			analyticsEvent["--_duid"] = SystemInfo.deviceUniqueIdentifier;
		}
	}
#region *** Hierarchy Composition Functions ***
	public object[] UserHierarchy()
	{
		return new object[]{
			"usr",      // user
			"user"      // WARNING: Prireria Metrics requirement
		};
	}

	public object[] GeneralAttritionHierarchy()
	{
		return new object[]{
			"att",      // attrition
			"attn"      // WARNING: Prireria Metrics requirement
		};
	}

	public object[] CompletionCriteriaHierarchy()
	{
		// send as one event per Remaining Energy, Number of Unopened Free Gacha and Unplayed Live Show
		return new object[]{
			"cpc",                              // completion criteria
			"Remaining Energy",
			"Number of Unopened Free Gacha",
			"Unplayed Live Show"
		};
	}

	public object[] PlayerHierarchy()
	{
		// GAMEPLAY - UNSPECIFIED
		return new object[]{
			"ply",                  // player
			"plyr",
			GetElementData("Character Data") // specifies gender
		};
	}

    public object[] GachaHierarchy(string gachaType)
    {
        return new object[]{
			"con",  // Context
			"gcha", // Gacha
			gachaType
		};
    }
	
    public object[] DanceStepHierarchy(string stepID, int currentCount)
    {
        return new object[]{
			"itm",
			"step", // Dance Step
			stepID,
			"Common",
			currentCount,
			"Current Cap"
		};
    }

    public object[] DressHierarchy(string dressID, int currentCount, string rarity)
    {
        return new object[]{
			"itm",
			"drss", // Dress
			"dance",
			dressID,
			rarity,
			currentCount
		};
    }

	public object[] YouHierarchy()
	{
		// GAMEPLAY - DRESSING ROOM
		return new object[]{
			"itm",  // item
			"you",
			"Gender",
			"Name"
		};
	}

	public object[] DressFamilyHierarchy()
	{
		// GAMEPLAY - DRESSING ROOM
		return new object[]{
			"col",  // collection
			"drfm",
			"Dance",
			"Number of Dresses in Collection"
		};
	}

	public object[] DressCollectionHierarchy()
	{
		// GAMEPLAY - DRESSING ROOM
		return new object[]{
			"col",  // collection
			"drcl",
			"Dance",
			"Current Number of Unique Dresses"
		};
	}
	
    public object[] GachaStartHierarchy()
    {
        return new object[]{
			"con", // Context
			"fgha" // Free Gacha
		};
    }
	
    public object[] AccessoryPurchasedHierarchy(string accID)
    {
        return new object[]{
			"itm",
			"acce", // Accessory
			accID
		};
    }

	public object[] ExtraMovesHierarchy()
	{
		return new object[]{
			"con",      // context
			"xtra",     // extra
			5           // Maximum extra moves
		};
	}
	
	public object[] BasicTrainingHierarchy()
	{
		if (m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) && 
		    m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] != null)
		{
			return new object[]{ "mgm", "bsic", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()};
		}
		else
		{
			return new object[]{ "mgm", "bsic", "UnknownDance"};
		}
	}
	
	public object[] DressRehearsalHierarchy()
	{
		if (m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) && 
		    m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] != null)
		{
			return new object[]{ "mgm", "rhsl", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()};
		}
		else
		{
			return new object[]{ "mgm", "rhsl", "UnknownDance"};
		}
	}
	
	public object[] LiveShowHierarchy()
	{
		if (m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) && 
		    m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] != null)
		{
			return new object[]{ "mgm", "live", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()};
		}
		else
		{
			return new object[]{ "mgm", "live", "UnknownDance"};
		}
	}

	public object[] DilemmaHierarchy(string dilemmaID)
	{
		return new object[]{
			"mgm",                          // minigame
			"dlma",
			"Dilemma Type",
			dilemmaID
		};
	}

	public object[] NamingHierarchy(string name)
	{
		return new object[]{
			"act",                          // action
			"name",
			name
		};
	}
	
	public object[] ChangingHierarchy()
	{
		return new object[]{
			"act",
			"chng",
			"Type of Change"
		};
	}
	
	public object[] LiveShowDilemmaHierarchy(float confidence)
	{
		return new object[]{
			"seq",                          // sequence
			"ldil",
			confidence
		};
	}

	public object[] BasicTrainingCompleteHierarchy(int maxMoves, int movesRemaining, int finalScore)
	{
		Match3Objectives.ObjectiveList objective = m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) ? 
			m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] : null;

		int[] tilesCollected = new int[5];
		if (objective != null)
		{
			for (int tileTypesFound = 0; tileTypesFound < 5; tileTypesFound++)
			{
				for (int i = 0; i < objective.m_tileObjectives.Count; i++)
				{
					Match3Objectives.TileObjective tileObject = objective.m_tileObjectives[i];
					if ((int) tileObject.m_objectiveType == tileTypesFound && tileObject.m_active )
					{
						tilesCollected[tileTypesFound] = tileObject.m_count;
					}
				}
			}
		}
		string danceType = (objective == null) ? "UnknownDance" : objective.m_danceType.ToString();
		
		return new object[]{
			"seq", 													// sequence
			"bsce",													// Training: Event: race_complete
			danceType,					    // Dance type			// dance_type
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[0], //removed										// num_tap_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[1],	// Icing					// num_swipe_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[2],	// Cookie					// num_combo_matches
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[3],	// Caramel					// num_wact_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[4],	// Sprinkle					// num_bake
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[0],			// Removed at end game		// extra_tap
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[1],			// Icing					// extra_swipe
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[2],			// Cookies					// extra_combo
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[3],			// Caramel					// extra_wact
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[4],			// Sprinkle					// extra_bake
			tilesCollected[0],				//removed										// icons_tap
			tilesCollected[1],				// Icing					// icons_swipe
			tilesCollected[2],				// Cookies					// icons_combo
			tilesCollected[3],				// Caramel					// icons_wact
			tilesCollected[4],				// Sprinkle					// icons_bake
			maxMoves,											// max_moves
			movesRemaining,										// moves_remaining
			finalScore,											// Total points including bonus time points		// final_score
			GameManager.Instance.m_coreLoopScoreData.m_scoreBeforeBonusTime,	// score_precash				// score_before_live_show
			"Attempts"
		};
	}

	public object[] DressRehearsalCompleteHierarchy(int maxMoves, int movesRemaining, int finalScore)
	{
		Match3Objectives.ObjectiveList objective = m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) ? 
			m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] : null;
		
		int[] tilesCollected = new int[5];
		int num_objectives = 0;
		if (objective != null)
		{
			for (int tileTypesFound = 0; tileTypesFound < 5; tileTypesFound++)
			{
				for (int i = 0; i < objective.m_tileObjectives.Count; i++)
				{
					Match3Objectives.TileObjective tileObject = objective.m_tileObjectives[i];
					if ((int) tileObject.m_objectiveType == tileTypesFound && tileObject.m_active  )
					{
						tilesCollected[tileTypesFound] = tileObject.m_count;
						num_objectives++;
					}
				}
			}
		}
		
		int score_precash = GameManager.Instance.m_coreLoopScoreData.m_scoreBeforeBonusTime;
		string danceType = (objective == null) ? "UnknownDance" : objective.m_danceType.ToString();
		
		return new object[]{
			"seq", 													// sequence
			"drse",													// Training: Event: race_complete
			danceType,					    // Dance type			// dance_type
			num_objectives,											// num_objectives
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[0],//removed										// num_tap_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[1],	// Icing					// num_swipe_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[2],	// Cookie					// num_combo_matches
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[3],	// Caramel					// num_wact_matched
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[4],	// Sprinkle					// num_bake
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[0],			// Removed at end game		// extra_tap
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[1],			// Icing					// extra_swipe
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[2],			// Cookies					// extra_combo
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[3],			// Caramel					// extra_wact
			GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[4],			// Sprinkle					// extra_bake
			tilesCollected[0],				//removed										// icons_tap
			tilesCollected[1],				// Icing					// icons_swipe
			tilesCollected[2],				// Cookies					// icons_combo
			tilesCollected[3],				// Caramel					// icons_wact
			tilesCollected[4],				// Sprinkle					// icons_bake
			maxMoves,											// max_moves
			movesRemaining,										// moves_remaining
			finalScore,											// Total points including bonus time points		// final_score
			score_precash,										// score_before_live_show
			"Attempts"
		};
	}
	
	public object[] LiveShowCompleteHierarchy(int totalScoreAfterShow)
	{

		if (m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) && 
		    m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] != null)
		{
			return new object[]{
				"seq",
				"lvee",
				m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString(),  // dance_type
				0, // num_objectives
				"Score Before Live Show", // score_before_live_show
				totalScoreAfterShow
			};
		}
		else
		{
			return new object[]{
				"seq",
				"lvee",
				"UnknownDance",
				0,
				"Score Before Live Show",
				totalScoreAfterShow
			};
		}

	}

	public object[] RewardFlowHierarchy()
	{
		// GAMEPLAY - REWARD FLOW
		return new object[]{
			"seq",                  // sequence
			"rewd",
			"ID of Reward 1",
			"ID of Reward 2",
			"ID of Reward 3",
			"ID of Reward 4",
			"ID of Reward 5",
			"ID of Reward 6",
			"ID of Reward 7"
		};
	}

	public object[] WardrobeExitHierarchy(CharacterData newClothes)
	{
		// GAMEPLAY - DRESSING ROOM

		return new object[]{
			"seq",                  // sequence
			"wrdb",
			newClothes.ToAnalyticsValue()     // what the player is wearing
		};
	}

	public object[] GlitterHierarchy()
	{
		// GAMEPLAY - CORE LOOP
		return new object[]{
			"mgm",                  // Main Game
			"glit",
			"Location"
		};
	}

	public object[] BakeEscapeClickHierarchy()
	{
		return new object[]{
			"act",                  // Action
			"bak1",                 // Bake Escape Clicked
		};
	}

	public object[] BakeEscapeConfirmHierarchy()
	{
		return new object[]{
			"act",                  // Action
			"bak2",                 // Bake Escape Confirmed
		};
	}

	public object[] CostumeSelectHierarchy(string mostRecentID, string optimalID)
	{
		// FTUE - COSTUME SELECT
		return new object[]{
			"mgm",                  // Main Game
			"cost",
			mostRecentID, // most recently worn
			optimalID     // most optimal suggested
		};
	}

	public string[] TrainingObjectives()
	{
		return new string[]{
			"bsic_dance",
			m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()
		};
	}

	public string StarMoves(int starNum)
	{
		string stepList = string.Empty;
		if (starNum >= m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives.Count)
		{
			return "0";
		}
		for (int i = 0; i < m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives[starNum].m_steps.Count; i++)
		{
			if (i != 0)
			{
				stepList += ", ";
			}
			stepList += (int) m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives[starNum].m_steps[i].m_moveType;
		}

		return stepList;
	}
	
	public int StepsPerformedByPlayer(int moveNum)
	{
		return GameManager.Instance.m_coreLoopScoreData.m_stepObjectivesCompletedByPlayer[moveNum];
	}

	public int StepsPerformedByEndGame(int moveNum)
	{
		return GameManager.Instance.m_coreLoopScoreData.m_stepObjectivesCompleted[moveNum] - 
			GameManager.Instance.m_coreLoopScoreData.m_stepObjectivesCompletedByPlayer[moveNum];
	}
	
	public bool StarAwarded(int starIndex)
	{
		CoreLoopScoreData scoreData = GameManager.Instance.m_coreLoopScoreData;

		if(scoreData.m_starsAwarded == null)
			return false;

		if(starIndex >= scoreData.m_starsAwarded.Length)
			return false;

		return scoreData.m_starsAwarded[starIndex];
	}
	
	public int MovesUnlocked()
	{
		int retVal = 0;

		DanceScript.DanceType dance = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;

		List<DanceScript.MoveType> basicMoves = DanceScript.GetMovesPoolForDance(dance);
		foreach (DanceScript.MoveType move in basicMoves)
		{
			string moveID = DanceScript.GenerateUniqueID(move);
			bool has = m_playerInventory.HasAnyOf(moveID);
			if (has)
			{
				retVal++;
			}
		}

		return retVal;
	}

	//index, 0=removed, 1=icing, 2=cookie, 3=caramel, 4=sprinkles
	public int TilesCollectedByPlayer(int moveIndex)
	{
		return GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[moveIndex];
	}

	//index, 0=removed, 1=icing, 2=cookie, 3=caramel, 4=sprinkles
	public int TilesCollectedByEndGame(int moveIndex)
	{
		return GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColourBonusTime[moveIndex];
	}
	
    public object[] LeaderboardButtonHierarchy()
    {
        return new object[]{
			"act",  // Action
			"lead"  // Leaderboard Opened
		};
    }
	
    public object[] FansHierarchy()
    {
        return new object[]{
			"pgr",  // Progression
			"fans",
			FansManager.Instance.GetCurrentRank().m_index + 1,
			FansManager.Instance.GetCurrentRank().m_fansTillNextRank,
			"Weekly Count"
		};
    }
	
    public object[] EnergyHierarchy()
    {
        return new object[]{
			"nrg",  // Energy
			"nrgy", // Energy
			GetElementData("Current Energy"),
			GetElementData("Max Energy")
		};
    }
	
    public object[] DancingDollarsHierarchy()
    {
        return new object[]{
			"hrd",  // Hard Currency
			"bcks", // Bucks
			GetElementData("Current Currency")
		};
    }
	
    public object[] StarsHierarchy()
    {
        return new object[]{
			"sft",  // Soft Currency
			"strs", // Stars
			GetElementData("Current Stars"),
			GameManager.Instance.CoreLoopStarsRequiredForRehearsal
		};
    }
	
    public object[] WeeklyLineupResultsHierarchy()
    {
        return new object[]{
			"prg",  // Progression
			"line" // Lineup
		};
    }
	
    public object[] DressCardsHierarchy()
    {
        return new object[]{
			"sft",  // Soft Currency
			"drcd", // Dress Cards
			"Current Count",
			"Current Cap"
		};
    }
	
    public object[] DanceCardsHierarchy()
    {
        return new object[]{
			"sft",  // Soft Currency
			"dacd", // Dance Cards
			"Current Count",
			"Current Cap"
		};
    }
	
    public object[] FansLevelHierarchy()
    {
        return new object[]{
			"lvl",  // Level
			"fanl", // Fans Level
			FansManager.Instance.GetCurrentRank().m_index + 1
		};
    }
	
    public object[] DanceStepLevelHierarchy()
    {
        return new object[]{
			"lvl",  // Level
			"stlv", // Step Level
			"Dance Step ID",
			"New Level"
		};
    }
	
    public object[] DressLevelHierarchy()
    {
        return new object[]{
			"lvl",  // Level
			"drlv", // Dress Level
			"Dress ID",
			"New Level"
		};
    }
	
    public object[] FTUEHierarchy(string ftueState, int ftueSubState)
    {
        return new object[]{
			"ftu",  // FTUE
			"ftue", // FTUE
			ftueState,
			ftueSubState.ToString()
		};
    }

	public object[] FTUEHierarchyExtended(string ftueState, int ftueSubState, string name)
	{
		return new object[]{
			"ftu",  // FTUE
			"ftu2", // FTUE
			ftueState,
			ftueSubState.ToString(),
			name
		};
	}	

	public object[] TimeSinceLastEvent()
	{
		if(m_lastEventTime == 0)
		{
			DateTime curentTime = GameManager.GetCurrentTime();
			m_lastEventTime = curentTime.GetUnixTimestamp();

			return new object[]{
				"First event"
			};
		}

		DateTime curTime = GameManager.GetCurrentTime();
		int currentEventTime = curTime.GetUnixTimestamp();
		
		int timeSinceLastEvent = currentEventTime - m_lastEventTime;
		
		m_lastEventTime = currentEventTime;

		return new object[]{
			timeSinceLastEvent.ToString()
		};
	}	

    public object[] AdProviderHierarchy(string provider)
    {
        return new object[]{
			"adp", // Ad Provider
			"advt", // Advert
			provider // Unity, Tapjoy, Chartboost, Applovin
		};
	}

    public object[] AdPlacementHierarchy(string reward, string location)
    {
        return new object[]{
			"adv",  // Ad
			"vide", // Video
			reward,
			location //MainMenu, Wardrobe, Results
		};
    }

	public object[] HardCurrencyPackHierarchy(string iapID)
	{
		return new object[]{
			"iap",  // In App Purchase
			"con", // Context
			"bcks", // Bucks
			iapID
		};
	}

	public object[] AppointmentHierarchy()
	{
		return new object[]{
			"apt",
			"Appointment Type" ,
			"Appointment ID",

		};
	}
	
	public object[] CallbackNotificationHierarchy()
	{
		return new object[]{
			"cbk",
			"Callback Type",
			"Notification ID"
		};
	}
	
	public object[] ReminderNotificationHierarchy()
	{
		return new object[]{
			"rem",
			"Reminder ID",
			"Reminder ID"
		};
	}
	
#endregion
	private string EventToString(object obj) 
	{
		if (obj == null)
		{
			return "?";
		}
		else if (obj is IDictionary<string, object>)
		{
			StringBuilder sb = new StringBuilder();
			foreach (var pair in (IDictionary<string, object>) obj)
			{
				sb.Append("\n");
				sb.Append("  ").AppendFormat("{0} = {1}", pair.Key, EventToString(pair.Value));
			}
			return sb.ToString();
		}
		else if (obj is object[])
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;
			sb.Append("[");
			foreach (var o in (object[]) obj)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(", ");
				}
				sb.Append(EventToString(o));
			}
			sb.Append("]");
			return sb.ToString();
		}
		else
		{
			return obj.ToString();
		}
	}
}
