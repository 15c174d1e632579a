/*
 * Turns a serialized list of string key/value pairs into an analytics event. The event is sent at
 * once when the DeltaDNA instance exists, or else parked by event name.
 */
using System;
using System.Collections.Generic;
using DeltaDNA;
using BRIBERO;
using UnityEngine;

public class AnalyticsOnClick : MonoBehaviour {

	[Serializable]
	public struct AnalyticsData
	{
		public string keys;
		public string values;
	}

	public List<AnalyticsData> analyticsData;
	
	public void SendAnalytics(string eventName)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		for (int i = 0; i!=analyticsData.Count; i++)
		{
			// Dictionary.Add throws on a repeated key.
			parameters.Add(analyticsData[i].keys, analyticsData[i].values);
		}
		if(DDNA.Instance)
		{
			AnalyticsManager.Instance.SendAnalytics(eventName, parameters);
		}
		else
		{
			GlobalObjectLoader.m_pendingOm[eventName] = parameters;
		}
	}		
}
