/*
 * Drives the UI for refilling energy with hard currency at a single server-supplied price. The
 * price is shown on enable and can be appended to a StringBuilder, and checkCurrency fires the
 * enough or not-enough event. ConfirmPurchase and the failure callback both hand control to
 * PurchasePanelsHelper. When the helper shows a panel, HideStuff hides the confirmation and energy
 * panels, shows the overlay and saves their earlier states. ShowPanel restores those states when
 * the helper panel is cancelled or the shop is opened. Purchase results arrive through the
 * callbacks registered in Start.
 */
using System.Text;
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
public class BuyEnergyRenderer : MonoBehaviour
{
    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;

    [Inject]
    PlayerProfile    m_playerProfile;

    public Text energyCost;                 
    public UnityEvent m_noEnoughCurrency;
    public UnityEvent m_EnoughCurrency;
    public UnityEvent m_makePurchase;
    public UnityEvent m_purchaseSucceeded;
    public GameObject m_confirmationPanel;
    public GameObject m_energyPanel;
    public GameObject m_overlay;

    private bool m_confirmationPanelActive;
    private bool m_energyPanelActive;
    private bool m_overlayActive;

    private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();
    
	void Start() 
	{
      // Registered in Start, so the handlers are hooked up only once the object has run its first
      // frame; OnDestroy removes the same pair.
      PurchaseCallbacks.NormalEnergyPurchase.Add(PurchaseSucceededCallback, PurchaseFailedCallback);
    }

    private void OnDestroy()
    {
        PurchaseCallbacks.NormalEnergyPurchase.Remove(PurchaseSucceededCallback, PurchaseFailedCallback);
    }

    private void OnEnable()
    {
        if ( energyCost != null )
        {
            energyCost.text = GetPurchasePrice().ToString();
        }
    }

    public void checkCurrency() 
    {
        // A balance equal to the price counts as enough.
        if(m_playerProfile.HardCurrency < GetPurchasePrice())
        {
            m_noEnoughCurrency.Invoke();
        }
        else
        {
            m_EnoughCurrency.Invoke();
        }
    }
    
	private int GetPurchasePrice()
    {
        // Unlike the dance move price, this does not depend on any purchase count.
        return m_galvodorApiGeneral.ServerInfo.energyData.refilEnergyCostHardCurrency;
    }

    /// <summary>
    /// The variable argument is ignored; the current price is appended to the caller's builder,
    /// e.g. a price of 12 appends "12".
    /// </summary>
    public void GetRefilEnergyCost(string variable, StringBuilder builder)
    {
        builder.Append(GetPurchasePrice().ToString());
    }

	/// <summary>
	/// Pops up a confirmation panel if required and calls this.Purchase if not
	/// </summary>
	public void ConfirmPurchase(GameObject panelDataObject)
	{
		PanelDataBuyConfirmationAccess buyConfirmAccess = new PanelDataBuyConfirmationAccess();
		buyConfirmAccess.SetFromObjectContainingPanelData(panelDataObject);

		PanelDataNotEnoughCurrencyAccess notEnoughCurrencyAccess = new PanelDataNotEnoughCurrencyAccess();
		notEnoughCurrencyAccess.SetFromObjectContainingPanelData(panelDataObject);

		// Kept in a field so PurchaseFailedCallback can later build its error panel from the same
		// panel data.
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
            "buy energy"
			);
		// Hides this renderer's own panels only if the helper actually opened one.
		HideStuff(script);
	}

    private bool MakePurchase()
    {
		int purchasePrice = GetPurchasePrice();
		// Checked again at purchase time; a short balance returns false and skips m_makePurchase.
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

    private void PurchaseSucceededCallback()
    {
        if ( m_purchaseSucceeded != null )
        {
            m_purchaseSucceeded.Invoke();
        }
    }

    
    private void PurchaseFailedCallback()
    {
		int purchasePrice = GetPurchasePrice();
		PurchasePanelsHelper script = PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed, purchasePrice);
        // The failure panel gets the same hide-and-restore handling as the confirmation panel.
        HideStuff(script);
    }

    private void HideStuff(PurchasePanelsHelper script)
    {
        // Nothing is hidden when the helper returned no panel or reports its sub-panel hidden, so
        // the caller's panels stay as they are.
        if (script != null && !script.IsSubPanelHidden())
        {
            // Each call saves the object's earlier activeInHierarchy before changing it, so
            // ShowPanel can restore exactly what was showing; a missing object records false.
            m_confirmationPanelActive = SetActiveHelper(m_confirmationPanel, false);
            m_energyPanelActive = SetActiveHelper(m_energyPanel, false);
            m_overlayActive = SetActiveHelper(m_overlay, true);

            // Cancelling and opening the shop both restore the saved panel states.
            script.SetPanelCancelledCallback(ShowPanel);
            script.SetShopOpenedCallback(ShopOpened);
        }
    }

    /// <summary>
    /// byPlayer is ignored; any shop opening restores the panels.
    /// </summary>
    private void ShopOpened(bool byPlayer)
    {
        ShowPanel();
    }

    private void ShowPanel()
    {
        SetActiveHelper(m_confirmationPanel, m_confirmationPanelActive);
        SetActiveHelper(m_energyPanel, m_energyPanelActive);
        SetActiveHelper(m_overlay, m_overlayActive);
    }

    /// <summary>
    /// Returns the state before the change, not the new one. Because activeInHierarchy also
    /// reflects parents, an object that is enabled under an inactive parent records false and is
    /// later restored as inactive.
    /// </summary>
    private static bool SetActiveHelper(GameObject o, bool active)
    {
        if ( o == null)
        {
            return false;
        }
        bool wasActive = o.activeInHierarchy;
        o.SetActive(active);

        return wasActive;
    }
}
