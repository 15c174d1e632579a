/*
 * Chooses between the mid-week intro popup and the cooldown popup from the cooldown left in
 * MidWeekScheduleManager, and sells a skip of that cooldown. ConfirmPurchase opens a confirmation
 * panel, hiding the cooldown popup until the panel is cancelled or a shop opens; MakePurchase, its
 * callback, buys a profile KV update and on success marks the dress-up event as paid and triggers
 * the paid events. The I2 methods supply localized text parameters, writing "[?]" when data is
 * missing.
 */
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using BRIBERO;
using Zenject;

public class MidWeekEventScript : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_IntroPopup;

	[SerializeField]
	private GameObject m_CoolDownPopup;

	[SerializeField]
	// Can supply a reference to event to trigger when randomly determining valid paid events
	private EventsCollection m_paidValidEvents;
	
	private GameObject m_panel;
	private GameObject m_overlay;

	[SerializeField]
	private GameObject m_purchasePanelsData;
	/// <summary>
	/// Active states recorded by PanelOpened and put back by PanelClosed.
	/// </summary>
	private bool m_panelActive;

	private bool m_overlayActive;

	[Inject]
	private PlayerProfile m_playerProfile;

	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

	/// <summary>
	/// Set while the PurchaseKV coroutine is in flight; ConfirmPurchase does nothing until either
	/// callback clears it.
	/// </summary>
	private bool m_purchasePending;
	private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

	// Use this for initialization
	void Start ()
	{
		// Unity calls OnEnable before Start, so on the first enable EnableObjects runs twice; the
		// second call comes after m_panel is set.
		m_panel = m_CoolDownPopup;
		EnableObjects();
	}

	void OnEnable()
	{
		EnableObjects();
		// The paid flag is reset on every enable and set again only by a successful purchase.
		Singleton<GameManager>.Instance.DressUpEventIsPaid = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(MidWeekScheduleManager.Instance == null)
		{
			return;
		}

		// Switches from cooldown to intro once the cooldown runs out; it never switches back,
		// because it only acts while the intro is inactive.
		if(!m_IntroPopup.activeInHierarchy && MidWeekScheduleManager.Instance.GetSecondsLeftOnCoolDown() <= 0)
		{
			m_IntroPopup.SetActive( true );
			m_CoolDownPopup.SetActive( false );
		}
	}

	/// <summary>
	/// With no schedule manager both popups are hidden; otherwise, for example, 30 seconds left
	/// shows the cooldown popup and 0 or less shows the intro.
	/// </summary>
	private void EnableObjects()
	{
		if( MidWeekScheduleManager.Instance == null )
		{
			m_IntroPopup.SetActive( false );
			m_CoolDownPopup.SetActive( false );
			return;
		}

		if(MidWeekScheduleManager.Instance.GetSecondsLeftOnCoolDown() > 0)
		{
			m_IntroPopup.SetActive( false );
			m_CoolDownPopup.SetActive( true );
		}
		else
		{
			m_IntroPopup.SetActive( true );
			m_CoolDownPopup.SetActive( false );
		}
	}

    public void ResetCoolDowntimer()
    {
        m_playerProfile.LastMidWeekEventTimeStamp = 0;
    }

	/// <summary>
	/// Refreshed before every purchase so the panels use the current contents of
	/// m_purchasePanelsData.
	/// </summary>
	private void SetPanelsData()
	{
		m_buyConfirmation.SetFromObjectContainingPanelData( m_purchasePanelsData );
		m_notEnoughCurrency.SetFromObjectContainingPanelData( m_purchasePanelsData );
		m_purchaseFailed.SetFromObjectContainingPanelData( m_purchasePanelsData );
	}

	private void PanelOpened( PurchasePanelsHelper script )
	{
		if( script != null )
		{
			// Panels are swapped and callbacks attached only when the purchase helper shows a
			// visible panel.
			if( !script.IsSubPanelHidden() )
			{
				// Record active state of panels that will be hidden
				m_panelActive = SetActiveHelper( m_panel, false );
				m_overlayActive = SetActiveHelper( m_overlay, true );

				// Add callbacks to the new panel
				script.SetPanelCancelledCallback( new PurchasePanelsHelper.PanelCancelledCallback( PanelClosed ) );
				script.SetShopOpenedCallback( new PurchasePanelsHelper.ShopOpenedCallback( ShopOpened ) );
			}
		}
	}

	/// <summary>
	/// Opening the shop is treated like cancelling: the hidden panels are restored whatever
	/// byPlayer says.
	/// </summary>
	private void ShopOpened( bool byPlayer )
	{
		PanelClosed();
	}

	private void PanelClosed()
	{
		// Restore the opened panels now panel that opened it has closed
		SetActiveHelper( m_panel, m_panelActive );
		SetActiveHelper( m_overlay, m_overlayActive );
	}

	private static bool SetActiveHelper( GameObject o, bool active )
	{
		// Record active state of a panel and set it to specified state
		if( o == null )
		{
			return false;
		}

		// activeInHierarchy is recorded, so an object that is active itself but sits under an
		// inactive parent is saved as false and later restored as inactive.
		bool prevState = o.activeInHierarchy;
		o.SetActive( active );
		return prevState;
	}

	public void ConfirmPurchase()
	{
		if(m_purchasePending)
		{
			return;
		}

		// Open a panel asking for confirmation of a purchase
		SetPanelsData();
		int price = MidWeekScheduleManager.Instance.GetCostToSkipWait();
		// These flags ask PurchasePanelsHelper for the buy panel with the skip cost, with billing
		// off.
		const bool billingEnabled = false;
		const bool forceCurrencyPurchasePanel = false;
		const bool forceBuyPanel = true;
		PurchasePanelsHelper script = PurchasePanelsHelper.Purchase( m_buyConfirmation, m_notEnoughCurrency, price, billingEnabled, forceCurrencyPurchasePanel, forceBuyPanel, MakePurchase, "mid week skip" );
		PanelOpened( script );
	}

	private bool MakePurchase()
	{
		// Callback used when confirming purchase
		bool successful = false;
		m_purchasePending = true;
		// Sent with the purchase: LastMidweekTimeStamp is written as 0 for the skip cost.
		Dictionary<string, object> kvs = new Dictionary<string, object>() { { "LastMidweekTimeStamp", 0 } };

		StartCoroutine( m_playerProfile.PurchaseKV( () => {

			Singleton<GameManager>.Instance.DressUpEventIsPaid = true;
			m_paidValidEvents.TriggerEventsCollection();

			m_purchasePending = false;
			successful = true;

		},
		
		() => {

			// Failed
			PanelClosed();
			// On failure the hidden panels come back and pending is cleared before the
			// failed-purchase panel opens, which goes through PanelOpened again.
			m_purchasePending = false;

			// Show a failed purchase panel
			int price = MidWeekScheduleManager.Instance.GetCostToSkipWait();
			PurchasePanelsHelper failedPanel = PurchasePanelsHelper.PurchaseFailed( m_purchaseFailed, price );
			PanelOpened( failedPanel );

		},
		
		MidWeekScheduleManager.Instance.GetCostToSkipWait(),
		kvs ) );

		return successful;
	}

	/// <summary>
	/// Each I2 method appends the translated value from MidWeekScheduleManager to builder, or "[?]"
	/// when the manager or the value is null; variable is not read.
	/// </summary>
	public void I2EventRequirement( string variable, System.Text.StringBuilder builder )
	{
		if( MidWeekScheduleManager.Instance == null)
		{
			builder.Append("[?]");
			return;
		}

		string result = MidWeekScheduleManager.Instance.GetCurrentEventRequirmentLoc();

		if( result == null )
		{
			builder.Append("[?]");
			return;
		}

		builder.Append( result.Translate() );
	}

	public void I2EventLocation( string variable, System.Text.StringBuilder builder )
	{
		if( MidWeekScheduleManager.Instance == null)
		{
			builder.Append("[?]");
			return;
		}

		string result = MidWeekScheduleManager.Instance.GetCurrentEventLocation();
		
		if( result == null )
		{
			builder.Append("[?]");
			return;
		}
		
		builder.Append( result.Translate() );
	}

	public void I2EventType( string variable, System.Text.StringBuilder builder )
	{
		if( MidWeekScheduleManager.Instance == null)
		{
			builder.Append("[?]");
			return;
		}

		string result = MidWeekScheduleManager.Instance.GetCurrentEventType();
		
		if( result == null )
		{
			builder.Append("[?]");
			return;
		}
		
		builder.Append( result.Translate() );
	}

	public void I2CostString( string variable, System.Text.StringBuilder builder )
	{
		if( MidWeekScheduleManager.Instance == null)
		{
			builder.Append("[?]");
			return;
		}
		
		// The cost is appended as a plain number with no translation.
		builder.Append( MidWeekScheduleManager.Instance.GetCostToSkipWait().ToString() );
	}
}
