using UnityEngine;
using System.Collections.Generic;
using BRIBERO;
using Zenject;

// Analytics for bake escape popup and button
public class BakeEscapeAnalytics : MonoBehaviour
{
	[Inject] private AnalyticsHelper m_analyticsHelper;

	// Click the bake escape button
	public void ClickButton()
	{
		// Sent with no extra fields; m_analyticsHelper is not used here.
		var analyticsValues = new Dictionary<string, object>();
		AnalyticsManager.Instance.SendAnalytics("clickedBakeEscapeButton", analyticsValues);
	}

	// Click the external link in the bake escape button
	public void ClickExternal()
	{
	}
}
