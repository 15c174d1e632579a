/*
 * Checks the inventory against configured reward thresholds. For each reward that is reached but
 * not recorded as notified, it triggers a dance offer and the reward's acquire action. Notified
 * identifiers are stored in the profile as one comma-separated string, which is copied into a list
 * and a local string on each check; new identifiers are appended to that copy and the whole string
 * is written back through a coroutine. The check runs when the game manager reports that the gacha
 * bag closed. While the profile flag CharlestonNotificationUpgradeHandled is false, dances whose
 * first move card is already owned are first marked as notified and the flag is stored as true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FullInspector;
using Zenject;
using BRIBERO;

public class InventoryRewards : BaseBehavior
{
	[Inject]
	private PlayerProfile m_playerProfile = null;
	[Inject]
	private PlayerInventory m_playerInventory = null;

    [System.Serializable]
    public class InventoryReward
    {
        public string m_identifier;
        public string m_inventoryItem;
        /// <summary>
        /// Optional extra action, invoked when the reward threshold is met and the reward is not
        /// yet notified.
        /// </summary>
        public UnityEvent m_actionOnAcquiring = null;
        /// <summary>
        /// Minimum quantity of m_inventoryItem the player must hold to qualify.
        /// </summary>
        public int m_count = 1;
    }

    [SerializeField]
    private InventoryReward[] m_rewards = null;

    private string m_notificationsString = string.Empty;
    private List<string> m_notifications = new List<string>();

    private void Start()
    {
        GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
    }

    private void OnDestroy()
    {
        if (GameManager.Instance != null && GameManager.Instance.m_eventManager != null)
        {
            GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
    }

    public void CheckForNewItems()
    {
        m_notificationsString = m_playerProfile.KV.InvRewardNotifications;
        // Splitting an empty string gives a list with one empty entry, which matches no configured
        // identifier.
        m_notifications = new List<string>(m_notificationsString.Split(','));

        if (!m_playerProfile.KV.CharlestonNotificationUpgradeHandled)
        {
            SkipAlreadyPassedItems();
        }

        for (int i = 0; i < m_rewards.Length; i++)
        {
            InventoryReward reward = m_rewards[i];
            bool notified = m_notifications.Contains(reward.m_identifier);
            int inventoryCount = m_playerInventory.GetQuantityOf(reward.m_inventoryItem);
                        
            // This loop does not record the reward as notified; until PlayerNotified is called for
            // the identifier, each later check triggers the offer again.
            if (inventoryCount >= reward.m_count && !notified)
            {
                OfferTriggerManager.Instance.TriggerDanceOffer(reward.m_identifier);

                if (reward.m_actionOnAcquiring != null)
                {
                    reward.m_actionOnAcquiring.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// If Event Source is Gachabag, check to see if you gained any new items
    /// </summary>
    /// <param name="eventSource"></param>
    /// <param name="eventArgs"></param>
    private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        var type = eventArgs.Event;
        
        switch (type)
        {
            case EventManager.EventType.CloseGachaBag:
                CheckForNewItems();
                break;
        }
    }

    private void OnSceneTransitionIn()
    {
        // The check is skipped while the FTUE state is active.
        if (!FtueStoreState.IsInFTUE())
        {
            CheckForNewItems();
        }
    }

    private void SkipAlreadyPassedItems()
    {
        if( m_playerInventory.HasAnyOf("MOVECARDJV1") )
        {
            AddIdentifierToLocalCopy("Jive");
        }

        if( m_playerInventory.HasAnyOf("MOVECARDSL1") )
        {
            AddIdentifierToLocalCopy("Salsa");
        }

        if( m_playerInventory.HasAnyOf("MOVECARDAT1") )
        {
            AddIdentifierToLocalCopy("Tango");
        }

        if( m_playerInventory.HasAnyOf("MOVECARDVW1") )
        {
            AddIdentifierToLocalCopy("VWaltz");
        }

        if( m_playerInventory.HasAnyOf("MOVECARDCH1") )
        {
            AddIdentifierToLocalCopy("Charleston");
        }

        // Writes both the extended notification string and the handled flag, so this pass runs
        // only while the stored flag is false.
        UpdateKVWithSkipped( true );
    }

    public void PlayerNotified(string identifier)
    {
        AddIdentifierToLocalCopy(identifier);
        // The whole local string is written, replacing the stored value.
        UpdateKV();
    }

    private void AddIdentifierToLocalCopy( string identifier )
    {
        // Adding an identifier that is already present changes nothing.
        if (m_notifications.Contains( identifier ) )
        {
            return;
        }

        m_notifications.Add(identifier);
        // Example: an empty string plus "Jive" gives "Jive", and then adding "Salsa" gives
        // "Jive,Salsa".
        if ( string.IsNullOrEmpty ( m_notificationsString ) )
        {
            m_notificationsString = identifier;
        }
        else
        {
            m_notificationsString += "," + identifier;
        }
    }

    private void UpdateKV()
    {
        var data = new Dictionary<string, object>()
        {
            {"InvRewardNotifications", m_notificationsString }
        };
        Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, data));
    }

    private void UpdateKVWithSkipped( bool skipped )
    {
        var data = new Dictionary<string, object>()
        {
            {"InvRewardNotifications", m_notificationsString },
            {"CharlestonNotificationUpgradeHandled", skipped }
        };
        Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, data));
    }

    public void UnlockedDance(string danceType)
    {
        // Stores 0 under "Unlocked" followed by the dance name, for example "UnlockedTango".
        PlayerPrefs.SetInt("Unlocked" + danceType, 0);
    }

    public void ForceCharlestonTraining()
    {
        m_playerProfile.AddNewDanceExternally( m_playerInventory, DanceScript.DanceType.Charleston );
    }
}
