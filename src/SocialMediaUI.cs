using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zenject;

/// <summary>
/// Opens and closes the message panel in response to the ToggleGlitter event. On opening, a
/// coroutine builds one row per message, newest first and two per frame. Once each row's text has
/// been laid out, its height is copied into its LayoutElement. Each row's text is translated using
/// the tag values stored with the message, then icon tags are resolved through I2SubstituteIcon.
/// Closing destroys the rows; MarkAllMessagesAsRead clears the new-message markers and the shared
/// counters.
/// </summary>
public class SocialMediaUI : FullInspector.BaseBehavior
{
    [Serializable]
    public class User
    {
        [SerializeField] public string m_name;
        [SerializeField] public string m_tag;
        [SerializeField] public Sprite m_avatar;
        [SerializeField] public bool m_verified;
    }

    [Inject]
    private GalvodorApiMessenger m_galvodorApiMessenger;
    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private AnalyticsHelper m_analyticsHelper;

    /// <summary>
    /// Lookup from sender id to display data; BuildUIMessage produces no rows while it or its
    /// m_users is null.
    /// </summary>
    public SocialUsers m_socialUsers;

    [SerializeField]
    GameObject m_socialMediaPanel;
    [SerializeField]
    GameObject m_messagesRoot;
    [SerializeField]
    GameObject m_messagePrefab;
    [SerializeField]
    [Range(0, 100)] int m_skipLastMessageCount = 1;
    /// <summary>
    /// Shared tag store overwritten with each message's stored values before that message is
    /// translated, so the values from the previous row can remain for tags the next row lacks.
    /// </summary>
    [SerializeField]
    private I2Tags m_dynamicTags;
    [SerializeField]
    private I2Tags m_iconTags;
    [SerializeField]
    private IconsForText m_iconServer;
    UnityEngine.UI.ScrollRect m_scrollRect;
    /// <summary>
    /// Adapters of the rows currently built; cleared together with the rows and used to hide their
    /// new-message icons.
    /// </summary>
    List<MessageUIAdapter> m_uiMessages = new List<MessageUIAdapter>();

    public enum MessageType
    {
        Wardrobe_EquippedNewDress,
        Wardrobe_EquippedNewAccessory,
        Leaderboard_PlayerMovesUp,
        Leaderboard_PlayerMovesDown,
        Leaderboard_PlayerMovesFirstPlace,
        Step_LevelUp,
        Step_LearnedNewStep,
        Dance_LearnedNewDance,
        Fame_NewMilestone,
        Fame_ChangedList
    }

    [Serializable]
    public class UserMessage
    {
        [SerializeField] public MessageType m_type;
        [SerializeField] public List<SocialMedia.UserId> m_byUser;
        [SerializeField] public string m_locString;
    }

    [HideInInspector]
    public string DressName { get; set; }
    [HideInInspector]
    public string FirstPlace { get; set; }
    [HideInInspector]
    public string RivalName { get; set; }
    [HideInInspector]
    public string DanceStepLevelUp { get; set; }
    [HideInInspector]
    public string ListRank { get; set; }

    /// <summary>
    /// Icon-tag callback that forwards to the text component BuildUIMessage marked as currently
    /// populating; it does nothing if none is set.
    /// </summary>
    public void I2SubstituteIcon(string variable, System.Text.StringBuilder builder)
    {
        if (UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText != null)
        {
            UI.Sources.TextWithIcon messageTextComponent = UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText as UI.Sources.TextWithIcon;
            if (messageTextComponent != null)
            {
                messageTextComponent.I2Image(variable, builder);
            }
        }
    }

    protected override void Awake()
    {
        // The subscription lives as long as this object; OnDestroy removes it, and skips that when
        // the GameManager instance is already gone.
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
    }

    void OnDestroy()
    {
        if (BRIBERO.Singleton<GameManager>.Instance != null)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
    }

    void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        if (eventArgs.Event == EventManager.EventType.ToggleGlitter)
        {
            ToggleSocialMediaPanel();
        }
    }

    /// <summary>
    /// Stops any running build and removes the old rows before starting again from the newest
    /// message.
    /// </summary>
    void BuildUIMessages()
    {
        DestroyAllMessages();
        StartCoroutine(BuildUICoroutine(0));
    }

    IEnumerator BuildUICoroutine(int startIndex)
    {
        // Index 0 is the newest message, because AllMessages is read from the end. The first
        // NewMessagesCount indices are marked new; for example, with 5 messages and a count of 2,
        // the last two entries of AllMessages show the new icon.
        int newMessages = SocialMedia.NewMessagesCount;
        int noofMessages = m_galvodorApiMessenger.AllMessages.Count;
        int initialisedUpTo = 0;
        int perFrame = 2;
        int perFrameCounter = 0;
        for (int index = startIndex; index < noofMessages; index++)
        {
            bool isNewMessage = index < newMessages;
            BuildUIMessage(m_galvodorApiMessenger.AllMessages[noofMessages - 1 - index], isNewMessage);
            // After every two rows the coroutine yields a frame, spreading instantiation across
            // frames.
            perFrameCounter++;
            if (perFrameCounter >= perFrame)
            {
                yield return null;
                perFrameCounter = 0;
            }

            // Row heights are fixed in batches: once every row from initialisedUpTo onward has
            // laid-out text, those rows are sized and the start moves to the current child count.
            if (ReadyToInitialiseScrolly(initialisedUpTo))
            {
                initialisedUpTo = InitialiseScrolly(initialisedUpTo);
            }
        }
        // After the last row, waits frame by frame until layout has given heights to the rest. The
        // loop ends only when that happens or when DestroyAllMessages stops coroutines.
        bool ready = false;
        while (!ready)
        {
            yield return null;
            ready = ReadyToInitialiseScrolly(initialisedUpTo);
            if (ready)
            {
                initialisedUpTo = InitialiseScrolly(initialisedUpTo);
            }
        }

    }

    /// <summary>
    /// A row counts as ready once its text rect has a non-zero height. An empty range returns true.
    /// </summary>
    bool ReadyToInitialiseScrolly(int alreadyDoneTo)
    {
        int childcountin = m_messagesRoot.transform.childCount;
        for (int childIndex = alreadyDoneTo; childIndex < childcountin; ++childIndex)
        {
            GameObject currMeta = m_messagesRoot.transform.GetChild(childIndex).gameObject;
            MessageUIAdapter mAdapter = currMeta.GetComponent<MessageUIAdapter>();
            LayoutElement metaLayoutElement = currMeta.GetComponent<LayoutElement>();
            GameObject messageTextObj = mAdapter.m_contents.gameObject;
            RectTransform textTransform = messageTextObj.GetComponent<RectTransform>();
            float curHeight = textTransform.rect.height;
            if (curHeight == 0.0f)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies each row panel's laid-out height into its LayoutElement as both preferred and minimum
    /// height. It returns the child count so the next call starts after these rows.
    /// </summary>
    int InitialiseScrolly(int alreadyDoneTo)
    {
        int childcountin = m_messagesRoot.transform.childCount;
        for (int childIndex = alreadyDoneTo; childIndex < childcountin; ++childIndex)
        {
            GameObject currMeta = m_messagesRoot.transform.GetChild(childIndex).gameObject;
            MessageUIAdapter mAdapter = currMeta.GetComponent<MessageUIAdapter>();
            LayoutElement metaLayoutElement = currMeta.GetComponent<LayoutElement>();
            GameObject messageTextObj = mAdapter.m_panel.gameObject;
            RectTransform textTransform = messageTextObj.GetComponent<RectTransform>();
            metaLayoutElement.preferredHeight = textTransform.rect.height;
            metaLayoutElement.minHeight = metaLayoutElement.preferredHeight;
        }
        return childcountin;
    }

    /// <summary>
    /// Builds one row for a stored message. The user id is parsed case-insensitively into
    /// SocialMedia.UserId; Enum.Parse throws ArgumentException for a name that is not a member. The
    /// sender is then found by a linear scan of m_socialUsers.m_users.
    /// </summary>
    void BuildUIMessage(GalvodorApiMessenger.Message apiMessage, bool isNew)
    {
        if ((m_socialUsers == null))
        {
            Debug.LogError("SOCIAL MEDIA: NULL SOCIALUSERS");
        }
        else if (m_socialUsers.m_users == null)
        {
            Debug.LogError("SOCIAL MEDIA: NULL SOCIALUSERS USERS");
        }
        if (m_socialUsers == null || m_socialUsers.m_users == null)
        {
            return;
        }

        User user = null;
        SocialGlitterUser gUser = null;

        {
            SocialMedia.UserId uid = (SocialMedia.UserId)Enum.Parse(typeof(SocialMedia.UserId), apiMessage.userId, true);
            if (m_socialUsers != null)
            {
                foreach (KeyValuePair<SocialMedia.UserId, SocialGlitterUser> kvp in m_socialUsers.m_users)
                {
                    if (kvp.Key == uid)
                    {
                        gUser = kvp.Value;
                        break;
                    }
                }
            }
        }

        // A sender missing from m_users produces no row, so the child count can be lower than the
        // number of messages.
        if (user != null || gUser != null)
        {
            GameObject NewUIMessage = Instantiate(this.m_messagePrefab);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            NewUIMessage.transform.SetParent(this.m_messagesRoot.transform, false);
            NewUIMessage.transform.SetAsLastSibling();
            MessageUIAdapter mAdapter = NewUIMessage.GetComponent<MessageUIAdapter>();
            mAdapter.m_contents.m_iconsForText = m_iconServer;

            if (user != null)
            {
                mAdapter.m_avatar.overrideSprite = user.m_avatar;
                mAdapter.m_username.text = user.m_name;
                mAdapter.m_tag.text = user.m_tag;
                mAdapter.m_verifiedUserObj.SetActive(user.m_verified);
            }
            else
            {
                mAdapter.m_avatar.overrideSprite = gUser.m_avatar;
                mAdapter.m_username.text = gUser.m_name;
                mAdapter.m_tag.text = gUser.m_tag;
                mAdapter.m_verifiedUserObj.SetActive(gUser.m_verified);

            }
            mAdapter.m_newMessageIconObj.SetActive(isNew);

            // The values stored with the message when it was generated are written back into the
            // shared tag store before translation.
            List<GalvodorApiMessenger.Message.LocTagValues> locTags = apiMessage.locTagValues;
            if (locTags != null && locTags.Count > 0)
            {
                foreach (GalvodorApiMessenger.Message.LocTagValues pair in locTags)
                {
                    m_dynamicTags.SetVariable(pair.tag, pair.value, false);
                }
            }
            // Replace the player name
            m_dynamicTags.SetVariable("PLAYERNAME", m_playerProfile.PlayerName, false);

            string fixedText = DynamicLocalize.Translate(apiMessage.contents, m_dynamicTags);
            // Marks this row's text component before resolving icon tags, so I2SubstituteIcon
            // writes its images into this row. If the result is empty, the raw contents are shown.
            UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText = mAdapter.m_contents;
            fixedText = DynamicLocalize.ReplaceVariables(fixedText, m_iconTags);
            mAdapter.m_contents.text = string.IsNullOrEmpty(fixedText) ? apiMessage.contents : fixedText;

            // The timestamp is shifted by the server time offset in seconds, cast to uint, then
            // converted to local time. Messages from the current year show time and day, and older
            // ones show day, month and year.
            System.DateTime utcTime = BRIBERO.Utilities.UnixTimeStampToDateTime(apiMessage.timestamp + (uint)GalvodorApiGeneral.GetServerTimeOffsetSec());
            var dtDateTime = utcTime.ToLocalTime();
            string dateFormat = "HH:mm, dd MMM";
            if (System.DateTime.Now.Year > dtDateTime.Year)
            {
                dateFormat = "dd MMM yyyy";
            }
            mAdapter.m_date.text = dtDateTime.ToString(dateFormat, CultureInfo.CurrentCulture);

            m_uiMessages.Add(mAdapter);
        }
    }
    #region Interactions
    /// <summary>
    /// When open: raises ShowTopBar, destroys the rows and hides the panel. When closed: starts
    /// building rows, raises HideTopBar, shows the panel and sends "enterGlitter" with the screen
    /// and click location recorded by SocialMediaToggler plus the FTUE state.
    /// </summary>
    public void ToggleSocialMediaPanel()
    {
        if (m_socialMediaPanel.activeSelf)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowTopBar);
            DestroyAllMessages();
            m_socialMediaPanel.SetActive(false);
        }
        else
        {
            BuildUIMessages();
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
            m_socialMediaPanel.SetActive(true);
            var eventProperties = new Dictionary<string, object>
            {
                { "current_screen", SocialMediaToggler.FromWhere},
                { "click_location", SocialMediaToggler.ClickLocation},
	            { "ftue_name", FtueStoreState.Instance.getSuperState()},
	            { "ftue_inProgress", FtueStoreState.IsInFTUE()}
            };
            AnalyticsManager.Instance.SendAnalytics("enterGlitter", eventProperties);
        }
    }
    #endregion

    /// <summary>
    /// Coroutines are stopped first so a build in progress cannot add rows after the children are
    /// destroyed.
    /// </summary>
    public void DestroyAllMessages()
    {
        StopAllCoroutines();
        if (m_messagesRoot.transform.childCount > 0)
        {
            BRIBERO.Utilities.DestroyChildren(m_messagesRoot.transform);
        }
        m_uiMessages.Clear();
    }

    /// <summary>
    /// Uses activeInHierarchy, so it reports false when a parent is inactive, while
    /// ToggleSocialMediaPanel checks only activeSelf.
    /// </summary>
    public bool IsPanelActive()
    {
        return m_socialMediaPanel.activeInHierarchy;
    }

    /// <summary>
    /// Hides every built row's new-message icon and resets the shared counters, which also hides
    /// the notification object. It then sends "exitGlitter" with no properties.
    /// </summary>
    public void MarkAllMessagesAsRead()
    {
        foreach (MessageUIAdapter mAdapter in m_uiMessages)
        {
            mAdapter.m_newMessageIconObj.SetActive(false);
        }
        SocialMedia.NewMessagesCount = 0;
        SocialMedia.HasNewMessages = false;
        var eventProperties = new Dictionary<string, object>();
        AnalyticsManager.Instance.SendAnalytics("exitGlitter", eventProperties);
    }

}
