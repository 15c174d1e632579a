/*
 * Submits a typed redemption code to the server and shows one of four result panels.
 * StartRedeemCode runs a coroutine that posts the code and waits for the operation. On success it
 * adds any rewards to the local inventory, replaces the profile when asked, and sends an analytics
 * event for every successful response.
 */
using DeltaDNA;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

public class RedeemCode : MonoBehaviour
{
	[Serializable]
	public class RedeemResponseBlob
	{
		public GalvodorApiGacha.GachaRewards rewards;
		public bool needsProfileUpdate;
		public PlayerProfile.ProfileInfo profile;
		public bool accepted;
		public bool success;
		public int reason = -1; // 2 = expired, 3 = already used
	}

	[Zenject.Inject]
	private GalvodorApiAdapter m_galvodorApiAdapter;

	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

	[Zenject.Inject]
	private PlayerInventory m_playerInventory;

	[UnityEngine.SerializeField]
	private Text m_code;

	[UnityEngine.SerializeField]
	private GameObject m_success;

	[UnityEngine.SerializeField]
	private GameObject m_invalid;

	[UnityEngine.SerializeField]
	private GameObject m_expired;

	[UnityEngine.SerializeField]
	private GameObject m_used;

	bool m_busy;

	string m_submittedCode;

	/// <summary>
	/// Hides all four panels so that only one result shows after a submission.
	/// </summary>
	public void DisableResponses()
	{
		m_success.SetActive(false);
		m_invalid.SetActive(false);
		m_expired.SetActive(false);
		m_used.SetActive(false);
	}
	
	public void StartRedeemCode()
	{
		StartCoroutine(RedeemCodeProcess());
	}

	IEnumerator RedeemCodeProcess()
	{
		// A code identical to the last submitted one is ignored, as is any tap while a request is
		// in flight. Retrying the same code after a failure therefore does nothing until the text
		// changes.
		if (!m_busy && m_submittedCode != m_code.text)
		{
			m_submittedCode = m_code.text;

			DisableResponses();

			if (string.IsNullOrEmpty(m_submittedCode) == false)
			{
				// Json.Serialize quotes and escapes the code so it forms a valid JSON string
				// value.
				string data = "{\"code\":" + Json.Serialize(m_submittedCode) + "}";

				m_busy = true;
				GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + m_playerProfile.Profile + "/redeem_code", data, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);

				yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

				m_busy = false;

				// A null or unsuccessful response shows the invalid panel and sends no analytics.
				RedeemResponseBlob response = operation.DeserializeResponse<RedeemResponseBlob>();
				if (response != null && response.success)
				{
					 if (response.accepted)
					{
						m_playerInventory.AddRewardsToLocalInventory(response.rewards);

						if (response.needsProfileUpdate)
						{
							PlayerProfile.ProfileBlob profileBlob = new PlayerProfile.ProfileBlob();
							profileBlob.success = true;
							profileBlob.profile = response.profile;
							
							m_playerProfile.UpdateProfile(profileBlob);
						}
						
						m_success.SetActive(true);
					}
					else
					{
						// Any rejection reason other than 2 or 3, including the default -1, shows
						// the invalid panel.
						if (response.reason == 2)
						{
							m_expired.SetActive(true);
						}
						else if (response.reason == 3)
						{
							m_used.SetActive(true);
						}
						else
						{
							m_invalid.SetActive(true);
						}
					}
					
					Dictionary<string, object> parameters = new Dictionary<string, object>()
					{
						{ "accepted", response.accepted },
						{ "code", m_submittedCode },
						{ "reason", response.reason }
					};
					AnalyticsManager.Instance.SendAnalytics("redeemCode", parameters);
				}
				else
				{
					m_invalid.SetActive(true);
				}


			}
			else
			{
				m_invalid.SetActive(true);
			}
		}
	}
}
