/*
 * Sells VIP status: the first purchase is a free trial and later ones cost the server's VIPCost,
 * paid through the purchase panels. A paid purchase posts the price to the profile's
 * purchaseGeneral endpoint and, once the profile updates, UpdateKV writes the new purchase count
 * and expiry, sends an analytic and, through SuccessActions, closes the panel and refreshes the
 * VIP bar. m_inProgress stays set from TriggerPurchaseVIP until success, failure or cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BRIBERO;
using Zenject;

public class VIPInfo : MonoBehaviour
{
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;
	[Inject]
	private GalvodorApiAdapter m_galvodorApiAdapter;
	[Inject]
	private PlayerProfile m_playerProfile;
	
	[SerializeField]
	private Text m_costText;
	[SerializeField]
	private Button m_backButton;
	[SerializeField]
	private VIPBar m_vipBar;

	[SerializeField]
	private GameObject m_panelDataObject;

	private bool 	   m_inProgress;
	
	/// <summary>
	/// Durations are in seconds: 259200 is three days for the trial and 604800 seven days for a
	/// paid purchase.
	/// </summary>
	[SerializeField]
	private int m_VIPTrialDuration = 259200;
	[SerializeField]
	private int m_VIPDuration 	   = 604800;

	private PanelDataBuyConfirmationAccess m_buyConfirmation  = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

	private void OnEnable()
	{
		SetCostText();
	}

	private void SetCostText()
	{
		int cost = GetPurchasePrice();
		if(cost > 0)
		{
			m_costText.text = cost.ToString();
		}
		else
		{
			m_costText.text = DynamicLocalize.Translate("GACHA_FREE");
		}
	}

	private int GetPurchasePrice()
	{
		// Free (0) while VIPPurchased is below 1, so the trial costs nothing.
		return m_playerProfile.KV.VIPPurchased >= 1 ? m_galvodorApiGeneral.ServerInfo.VIPCost : 0;
	}

	public void TriggerPurchaseVIP()
	{
		// Blocks re-entry until a success, a failure or the panel's cancel clears the flag.
		if(m_inProgress)
			return;
		m_inProgress = true;
		int price = GetPurchasePrice();
		if(price > 0)
		{
			m_buyConfirmation .SetFromObjectContainingPanelData(m_panelDataObject);
			m_notEnoughCurrency.SetFromObjectContainingPanelData(m_panelDataObject);
			m_purchaseFailed.SetFromObjectContainingPanelData(m_panelDataObject);
			PurchasePanelsHelper helper = PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, price, false, false, true, MakePurchase, "VIP");
			if(helper != null)
				helper.SetPanelCancelledCallback(() => m_inProgress = false);
		}
		else
		{
			// The free trial skips the panels and server purchase and goes straight to writing the
			// key values.
			UpdateKV();
		}
	}

	public bool MakePurchase()
	{
		bool successful = false;
		StartCoroutine(PurchaseVIP(
		() => {
			UpdateKV();
			successful = true;
		},
		() => {
			m_inProgress = false;
		}
		));
		return successful;
	}
	
	private IEnumerator PurchaseVIP(Action onSuccess, Action onFailure)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null)
			{
				onFailure();
			}
			yield break;
		}
		// The price alone is sent as the request body.
		var convertedPurchaseData = GetPurchasePrice().ToString();
		var operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + m_playerProfile.Profile + "/purchaseGeneral", convertedPurchaseData, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		var response = operation.DeserializeResponse<PlayerProfile.ProfileBlob>();
		// Success depends on whether the returned blob updates the profile.
		if (m_playerProfile.UpdateProfile(response))
		{
			if (onSuccess != null)
			{
				onSuccess();
			}
		}
		else
		{
			if (onFailure != null)
			{
				onFailure();
			}
		}
	}

	private void SuccessActions()
	{
		m_backButton.onClick.Invoke();
		m_vipBar.SetupBar();
		GachaManager.Instance.UpdateAvailable();
		m_inProgress = false;
	}

	private void UpdateKV()
	{
		// Chosen from the count before this purchase: the first purchase gets the trial length.
		// Bought at Unix time 1000000, a trial expires at 1259200.
		int duration = m_playerProfile.KV.VIPPurchased >= 1 ? m_VIPDuration : m_VIPTrialDuration;
		int expiryTime = GameManager.GetCurrentTime().GetUnixTimestamp() + duration;
		int purchaseCount = m_playerProfile.KV.VIPPurchased;
		purchaseCount++;
		// Sent before the KV write, so GetPurchasePrice in the analytic still uses the old count
		// and reports the price actually charged.
		SendVIPAnalytic(purchaseCount, duration);
		var trlKVDelta = new Dictionary<string, object> {
            { "VIPPurchased", purchaseCount },
            { "VIPExpiryTime", expiryTime }
        };

        Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(SuccessActions, null, trlKVDelta));
	}

	public void I2Duration(string variable, StringBuilder builder)
	{
		// Converts seconds to days: 604800 / 86400 appends "7", the trial appends "3".
		float _duration = m_playerProfile.KV.VIPPurchased >= 1 ? m_VIPDuration : m_VIPTrialDuration;
		_duration /= 86400f;
		builder.Append(_duration.ToString());
	}

	private void SendVIPAnalytic(int purchaseCount, int duration)
	{
		Dictionary<string, object> analyticsData = new Dictionary<string, object>
		{
			{ "count", purchaseCount },
			{ "duration", duration },
			{ "gems_out", GetPurchasePrice() },
			{ "gem_balance", m_playerProfile.HardCurrency }
		};
		AnalyticsManager.Instance.SendAnalytics("vipPurchased", analyticsData);
	}
}
