/*
 * Chooses which live show buttons and messages to show each frame, and runs the paid live show
 * purchase. EnableObjects picks one of four states: a free show on a full dance show day, a free
 * show available on another day, pay-or-wait when another free show could start before the
 * leaderboard ends, and pay only. Paying opens a confirmation through the purchase panels helper,
 * which calls MakePurchase. The profile's purchase coroutine then either marks the show as paid
 * and fires events, or opens a failure panel. While a sub panel is open, this panel is hidden and
 * the overlay shown; their earlier states are restored when the sub panel is cancelled or the shop
 * opens.
 */
using System;
using UnityEngine;
using UI.Sources;
using Object = UnityEngine.Object;
using Zenject;

public class LiveShowConversationScript : MonoBehaviour
{
    [SerializeField]
    private GameObject      m_okFreeButton;

    [SerializeField]
    private GameObject      m_okPaidButton;

    [SerializeField]
    private GameObject      m_payOrWaitObject;
    [SerializeField]
    private GameObject      m_payCantWaitObject;

    [SerializeField]
    private EventsCollection m_paidValidEvents = null;

    [SerializeField]
    private GameObject      m_panel;
    [SerializeField]
    private GameObject      m_overlay;

    /// <summary>
    /// Active states saved when a sub panel opens, so that PanelClosed can restore them.
    /// </summary>
    private bool            m_panelActive = false;
    private bool            m_overlayActive = false;

	[Inject]
	private PlayerProfile m_playerProfile = null;
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral = null;
	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard = null;

	/// <summary>
	/// Set while the purchase coroutine runs. ConfirmPurchase ignores calls until one of the
	/// callbacks clears it, so a repeated tap cannot start a second purchase.
	/// </summary>
	private bool			m_purchasePending = false;

	private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

    void OnEnable()
    {
        EnableObjects();
        // Each enable starts out unpaid; only the purchase success callback sets the flag.
        GameManager.Instance.LiveShowIsPaid = false;
    }

    void Update()
    {
        // Re-evaluated every frame, so the buttons switch as soon as availability or the timer
        // changes.
        EnableObjects();
    }

    void EnableObjects()
    {
        // The first two branches show the same objects and differ only in which condition grants
        // the free show.
        if( LiveShowAvailable() )
        {
            m_payOrWaitObject.SetActive( false );
            if( m_payCantWaitObject != null )
            {
                m_payCantWaitObject.SetActive( false );
            }
            m_okFreeButton.SetActive( true );
            m_okPaidButton.SetActive( false );
        }
        else if ( TimedFreeLiveShowAvailable() )
        {
            m_payOrWaitObject.SetActive( false );
            if( m_payCantWaitObject != null )
            {
                m_payCantWaitObject.SetActive( false );
            }
            m_okFreeButton.SetActive( true );
            m_okPaidButton.SetActive( false );
        }
        else if( WaitFreeLiveShowPossible() )
        {
            m_payOrWaitObject.SetActive( true );
            if( m_payCantWaitObject != null )
            {
                m_payCantWaitObject.SetActive( false );
            }
            m_okFreeButton.SetActive( false );
            m_okPaidButton.SetActive( true );
        }
        else
        {
            m_payOrWaitObject.SetActive( false );
            if( m_payCantWaitObject != null )
            {
                m_payCantWaitObject.SetActive( true );
            }
            m_okFreeButton.SetActive( false );
            m_okPaidButton.SetActive( true );
        }
    }

    private bool TimedFreeLiveShowAvailable()
    {
        return m_playerProfile.ShowAvailable;
    }

    private bool WaitFreeLiveShowPossible()
    {
        // The leaderboard's live show timer is used when set. A missing leaderboard or a timer of
        // 0 falls back to the general server timer.
        int showIntervalSeconds = m_galvodorApiLeaderboard.LeaderboardInfo == null || m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.timer == 0
            ? m_galvodorApiGeneral.ServerInfo.showTimer
            : m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.timer;

        // Example: a last show at 1000 with a 3600-second interval and a leaderboard end at 5000
        // gives 4600 < 5000, so waiting is possible. With the end at 4000, it is not, and only
        // paying is offered.
        return m_playerProfile.LastShowTime + showIntervalSeconds < BRIBERO.Utilities.ToUnixTimestamp( m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal() );
    }

    private bool LiveShowAvailable()
    {
        // Outside a full dance show day this returns false even when a show is available;
        // TimedFreeLiveShowAvailable then covers that case.
        if( GameManager.Instance.DayType != GameManager.CoreLoopTypeEnum.FullDanceShow )
        {
            return false;
        }

        return m_playerProfile.ShowAvailable;
    }

    private int CostOfFullDance()
    {
        // Uses the same fallback as the timer: a missing leaderboard or a cost of 0 means the
        // general server cost is used.
        return m_galvodorApiLeaderboard.LeaderboardInfo == null || m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.cost == 0
            ? m_galvodorApiGeneral.ServerInfo.showCost
            : m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.cost;
    }

    public void SetCoreLoopFullDanceFinal()
    {
        GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
    }

	public void AttemptPaidFullDance()
	{
		ConfirmPurchase( null );
	}

	public void ConfirmPurchase( GameObject panelDataObject )
	{
		if ( m_purchasePending )
		{
			return;
		}

		// All three accessors are set before Purchase or PurchaseFailed opens a panel from them.
		m_buyConfirmation.SetFromObjectContainingPanelData( panelDataObject );
		m_notEnoughCurrency.SetFromObjectContainingPanelData( panelDataObject );
		m_purchaseFailed.SetFromObjectContainingPanelData( panelDataObject );

		int cost = CostOfFullDance();
		bool includeMultiplyX = false;
		bool weCanHaveZero = false;
		bool showShopIfCantAfford = true;
		// The helper is given MakePurchase as the purchase action, and it is told to show the shop
		// if the player cannot afford the cost.
		PurchasePanelsHelper panelsHelper = PurchasePanelsHelper.Purchase( m_buyConfirmation, m_notEnoughCurrency, cost, includeMultiplyX, weCanHaveZero, showShopIfCantAfford, MakePurchase, "live show" );
		PanelOpened( panelsHelper );
	}

	private bool MakePurchase()
	{
		bool successful = false;

		m_purchasePending = true;
		// The first callback handles success and the second failure; both clear the pending flag.
		StartCoroutine( m_playerProfile.PurchaseShow( () =>
		{
			GameManager.Instance.LiveShowIsPaid = true;
			m_paidValidEvents.TriggerEventsCollection();
			m_purchasePending = false;
			successful = true;
		}, () =>
		{
			PanelClosed();
			m_purchasePending = false;

			int cost = CostOfFullDance();
			PurchasePanelsHelper panelsHelper = PurchasePanelsHelper.PurchaseFailed( m_purchaseFailed, cost );
			PanelOpened( panelsHelper );
		} ) );

		return successful;
	}

	public void I2LiveShowCost( string variable, System.Text.StringBuilder builder )
	{
		// The cash icon is added only when the text being populated is a TextWithIcon; the cost is
		// appended either way, for example " 50".
		TextWithIcon twi = UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText as UI.Sources.TextWithIcon;
		if ( twi != null )
		{
			twi.I2Image( "CASH IMAGE", builder );
		}

		int cost = CostOfFullDance();
		builder.Append( " " + cost.ToString() );
	}

	private void PanelOpened( PurchasePanelsHelper script )
	{
		// Nothing is hidden when the helper is null or its sub panel is hidden, so nothing needs
		// restoring later.
		if ( script != null && !script.IsSubPanelHidden() )
		{
			// turn off self
			m_panelActive = SetActiveHelper( m_panel, false );
			m_overlayActive = SetActiveHelper( m_overlay, true );

			// hook into a callback for when sub panel is gone
			script.SetPanelCancelledCallback( PanelClosed );
			script.SetShopOpenedCallback( ShopOpened );
		}
	}

	private void ShopOpened( bool byPlayer )
	{
		PanelClosed();
	}

	private void PanelClosed()
	{
		SetActiveHelper( m_panel, m_panelActive );
		SetActiveHelper( m_overlay, m_overlayActive );
	}

	private static bool SetActiveHelper( GameObject o, bool active )
	{
		if ( o == null )
		{
			return false;
		}

		// Returns the previous active state in the hierarchy, which the caller stores for
		// restoring; a null object reports false.
		bool oldActive = o.activeInHierarchy;
		o.SetActive( active );
		return oldActive;
	}
}
