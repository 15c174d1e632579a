/*
 * Drives the UI for buying an extra dance move with hard currency. The price is picked from server
 * info by the purchase count stored on the player profile. On enable the price is shown in a text
 * field, and checkCurrency fires the enough or not-enough event. ConfirmPurchase hands the price
 * and the panel data to PurchasePanelsHelper, passing MakePurchase as the purchase action. Results
 * arrive later through the callbacks registered in Awake, and cancelling any helper panel ends in
 * the m_purchasePanelCancelled event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;

/// <summary>
/// Prefab assumptions:
/// - When instantiated and inactive, everything has sensible contents, like a full energy bar.
/// - You can set the parent of instances of this to stretch out to cover the whole screen. If you do this
/// then also use a GraphicRaycaster and RectTransform, not a BoxCollider on the button.
/// </summary>
public class BuyDanceMoveRenderer : MonoBehaviour
{
    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;

    [Inject]
    PlayerProfile    m_playerProfile;

    public Text ExtraDanceMoveCost;
    public UnityEvent m_noEnoughCurrency;
    public UnityEvent m_EnoughCurrency;
    public UnityEvent m_makePurchase;
    public UnityEvent m_purchaseSucceeded;
    public UnityEvent m_purchasePanelCancelled;


    private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

    private void Awake()
    {
        // The same two methods are passed to Remove in OnDestroy, so the registration lasts
        // exactly as long as this object.
        PurchaseCallbacks.DanceMovePurchase.Add(PurchaseSucceededCallback, PurchaseFailedCallback);
        // Resets the counter every time this component wakes, so GetPurchasePrice starts from the
        // first price tier.
        m_playerProfile.PurchaseCount = 0;
    }

    private void OnDestroy()
    {
        PurchaseCallbacks.DanceMovePurchase.Remove(PurchaseSucceededCallback, PurchaseFailedCallback);
    }

    private void OnEnable()
    {
        // The cost label is optional; when present it is refreshed on every enable so it shows the
        // current tier.
        if ( ExtraDanceMoveCost != null )
        {
            ExtraDanceMoveCost.text = GetPurchasePrice().ToString();
        }
    }

    public void checkCurrency() 
	{
		// Strictly less than: a balance equal to the price counts as enough, e.g. 50 currency
		// against a price of 50 invokes m_EnoughCurrency.
		if(m_playerProfile.HardCurrency < GetPurchasePrice())
		{
			m_noEnoughCurrency.Invoke();
		}
		else
		{
			m_EnoughCurrency.Invoke();
		}
	}

	/// <summary>
	/// Maps the purchase count to one of four server costs: 0 gives cost1, 1 gives cost2, 2 gives
	/// cost3, and any other count, such as 3, 7 or a negative value, gives cost4.
	/// </summary>
	private int GetPurchasePrice()
    {
        if (m_playerProfile.PurchaseCount == 0) 
		{
			return m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost1;
        }
		else if (m_playerProfile.PurchaseCount == 1) 
		{
			return m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost2;
		}
		else if (m_playerProfile.PurchaseCount == 2) 
		{
			return m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost3;
		}
		else
		{
			return m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost4;
		}
    }

	/// <summary>
	/// Pops up a confirmation panel if required and calls this.Purchase if not
	/// </summary>
	public void ConfirmPurchase(GameObject panelDataObject)
	{
		// Each access object reads its own panel data out of the same passed object.
		PanelDataBuyConfirmationAccess buyConfirmAccess = new PanelDataBuyConfirmationAccess();
		buyConfirmAccess.SetFromObjectContainingPanelData(panelDataObject);

		PanelDataNotEnoughCurrencyAccess notEnoughCurrencyAccess = new PanelDataNotEnoughCurrencyAccess();
		notEnoughCurrencyAccess.SetFromObjectContainingPanelData(panelDataObject);

		// Stored in a field rather than a local because PurchaseFailedCallback builds its error
		// panel from it after this method has returned.
		m_purchaseFailed.SetFromObjectContainingPanelData(panelDataObject);

		int purchasePrice = GetPurchasePrice();

        bool hideDim = false;
        bool hideItems = false;
        bool hideParticles = true;
        
		var script = PurchasePanelsHelper.Purchase(
			buyConfirmAccess,
			notEnoughCurrencyAccess, 
			purchasePrice,
            hideDim,
            hideItems,
            hideParticles,
			MakePurchase,
            "buy dance moves"
			);

		// The helper may return null; a cancel handler is attached only when a panel script comes
		// back.
		if ( script != null )
		{
			script.SetPanelCancelledCallback(PanelCancelled);
		}
	}

	/// <summary>
	/// Re-checks the balance at purchase time, so a balance that dropped after ConfirmPurchase
	/// returns false and m_makePurchase is not invoked.
	/// </summary>
	private bool MakePurchase()
	{
		int purchasePrice = GetPurchasePrice();
		if ( m_playerProfile.HardCurrency < purchasePrice )
        {
			Debug.LogFormat(
				"[buymoves]: not enough currency (cost={0}, hard currency={1}",
				GetPurchasePrice(),
				m_playerProfile.HardCurrency
			);
            return false;
        }

        if ( m_makePurchase != null )
        {
            m_makePurchase.Invoke();
        }
        return true;
    }


    /// <summary>
    /// Called when a purchase failed. Pops up an error panel, if possible
    /// </summary>
    private void PurchaseFailedCallback()
	{
		int purchasePrice = GetPurchasePrice();
		// Prices the error panel at the current tier.
		PurchasePanelsHelper script = PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed, purchasePrice);
 
		if ( script != null )
		{
			script.SetPanelCancelledCallback(PanelCancelled);
		}
        else
        {
            // With no error panel shown, listeners still hear that the purchase flow ended.
            PanelCancelled();
        }
    }

    private void PanelCancelled()
    {
        if ( m_purchasePanelCancelled != null )
        {
            m_purchasePanelCancelled.Invoke();
        }
    }
	
	private void PurchaseSucceededCallback()
	{
        if ( m_purchaseSucceeded != null )
        {
            m_purchaseSucceeded.Invoke();
        }
    }
}
