/*
 * Outside the first-time flow, asks DeltaDNA for an engagement at a decision point chosen by
 * whether the player is returning to the red room. It shows the returned image message once the
 * loading canvas closes. Preferences keyed by the decision point track the advert version and how
 * often it was fetched.
 */
using DeltaDNA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;

public class RedRoomAdvert : MonoBehaviour 
{
	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

	// Use this for initialization
	void Start()
	{
		if (!FtueStoreState.IsInFTUE())
		{
			string decisionPoint;
			if (BRIBERO.Singleton<ScenePackageManager>.Instance.m_returningToRedRoom)
			{
				decisionPoint = "ReturnToRedRoom";
			}
			else
			{
				decisionPoint = "LoadRedRoom";
			}

			Engagement engagement = new Engagement(decisionPoint);

			// Asynchronous request, a response handler should be passed that consumes the resulting Engagement
			DDNA.Instance.RequestEngagement(engagement, (response) =>
			{
				// Create an image message
				ImageMessage imageMessage = ImageMessage.Create(response);
				if (imageMessage != null)
				{
					object versionObj = 0;
					if (imageMessage.Parameters.TryGetValue("versionNumber", out versionObj))
					{
						int versionNumber = Convert.ToInt32(versionObj);

						// Example: with stored version 2, receiving 3 stores 3 and zeroes the seen
						// count, so the advert can show again.
						if (versionNumber > PlayerPrefs.GetInt(decisionPoint + "AdvertVersion", 0))
						{
							PlayerPrefs.SetInt(decisionPoint + "AdvertVersion", versionNumber);
							PlayerPrefs.SetInt(decisionPoint + "AdvertSeenCount", 0);
						}

						object countObj = 0;
						if (imageMessage.Parameters.TryGetValue("count", out countObj))
						{
							int count = Convert.ToInt32(countObj);

							int advertSeenCount = PlayerPrefs.GetInt(decisionPoint + "AdvertSeenCount", 0);

							// With count 2, the advert is fetched while the seen count is 0, 1 or
							// 2, so up to three times per version.
							if (count >= advertSeenCount)
							{
								imageMessage.OnDidReceiveResources += () =>
								{
									StartCoroutine(WaitToShow(imageMessage));
								};
								imageMessage.FetchResources();
								// The seen count rises when the fetch starts, not when the image
								// is shown.
								PlayerPrefs.SetInt(decisionPoint + "AdvertSeenCount", advertSeenCount + 1);
							}
						}
					}

					imageMessage.OnAction += (obj) =>
					{
						Debug.Log("Image Message actioned by " + obj.ID + " with command " + obj.ActionValue);

						Dictionary<string, object> parameters = new Dictionary<string, object>()
						{
							{ "buttonID", obj.ID },
							{ "buttonValue", obj.ActionValue }
						};
						AnalyticsManager.Instance.SendAnalytics("imageMessageButtonClicked", parameters);
					};
				}
			},
				(exception) =>
				{
					Debug.Log("Engage reported an error: " + exception.Message);
				});
		}
	}

	IEnumerator WaitToShow(ImageMessage imageMessage)
	{
		// Waits frame by frame so the message does not appear over the loading screen.
		while (BRIBERO.Singleton<GameManager>.Instance.m_loadingScreenManager.IsLoadingCanvasActive())
		{
			yield return null;
		}
		imageMessage.Show();
	}
}
