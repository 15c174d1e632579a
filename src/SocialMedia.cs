using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UI.Sources;
using Zenject;

/// <summary>
/// Chooses a localised message template for a game event, avoiding texts used among the most recent
/// messages, and posts it as a private message from a random sender. Values for tags in the
/// template are read from m_tags and stored with the message, so the text can be rebuilt later. The
/// I2* methods supply tag values from the string properties, falling back to the passed variable
/// text. The static counters updated on send are read by the notification toggler and cleared by
/// SocialMediaUI.
/// </summary>
public class SocialMedia : FullInspector.BaseBehavior
{
    [Serializable]
    public class User
    {
        [SerializeField] public string m_name;
        [SerializeField] public string m_tag;
        [SerializeField] public Sprite m_avatar;
        [SerializeField] public bool m_verified;
    }

    /// <summary>
    /// One template: the event it applies to, the users that may send it, and the localisation
    /// string used as message contents.
    /// </summary>
    [Serializable]
    public class UserMessage
    {
        [SerializeField] public MessageType m_type;
        [SerializeField] public List<UserId> m_byUser;
        [SerializeField] public string m_locString;
    }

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

    /// <summary>
    /// Names are sent as the message user id via ToString, and SocialMediaUI parses them back
    /// case-insensitively, so renaming a member breaks stored messages.
    /// </summary>
    public enum UserId
    {
        Gerard,
        Glitterscoop,
        Fan1,
        Fan2,
        Fan3,
        Fan4,
        Fan5,
        Fan6
    }

    /// <summary>
    /// Set to true in Start and never cleared in the code here.
    /// </summary>
    private static bool ms_socialMediaReady;

    [Inject]
    private GalvodorApiMessenger m_galvodorApiMessenger;
    [Inject]
    private PlayerProfile m_playerProfile;

    [SerializeField]
    private I2Tags m_tags;

    /// <summary>
    /// Static so UI components can read them without a reference. OnMessageSent increments them,
    /// and SocialMediaUI.MarkAllMessagesAsRead resets them.
    /// </summary>
    public static bool HasNewMessages { get; set; }
    public static int NewMessagesCount { get; set; }

    public static bool SocialMediaReady
    {
        get { return ms_socialMediaReady; }
    }

    [FullInspector.InspectorDatabaseEditor]
    [SerializeField]
    List<UserMessage> m_messsages;

    /// <summary>
    /// Size of the window of most recent messages whose contents are compared against candidates.
    /// With 1, only the latest message is checked; with 0, nothing is excluded.
    /// </summary>
    [Range(0, 100)]
    [SerializeField]
    private int m_skipLastMessageCount = 1;

    /// <summary>
    /// Values the game sets before generating a message; the I2 callbacks below substitute them
    /// into tags.
    /// </summary>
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
    /// Always appends the player's name and ignores the variable.
    /// </summary>
    public void I2UserName(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(m_playerProfile.PlayerName);
    }

    /// <summary>
    /// An empty or null DressName leaves the variable text in place instead of a blank.
    /// </summary>
    public void I2DressName(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(string.IsNullOrEmpty(DressName) ? variable : DressName);
    }

    public void I2FirstPlace(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(string.IsNullOrEmpty(FirstPlace) ? variable : FirstPlace);
    }

    public void I2RivalName(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(string.IsNullOrEmpty(RivalName) ? variable : RivalName);
    }

    public void I2DanceStepLevelUp(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(string.IsNullOrEmpty(DanceStepLevelUp) ? variable : DanceStepLevelUp);
    }

    public void I2ListRank(string variable, System.Text.StringBuilder builder)
    {
        builder.Append(string.IsNullOrEmpty(ListRank) ? variable : ListRank);
    }

    /// <summary>
    /// Subscribes before calling CallSyncedIfReady, so a sync notification raised by that call can
    /// reach OnMessagesSynced.
    /// </summary>
    private void OnEnable()
    {
        m_galvodorApiMessenger.OnMessagesSynced += OnMessagesSynced;
        m_galvodorApiMessenger.CallSyncedIfReady();
    }

    private void OnDisable()
    {
        m_galvodorApiMessenger.OnMessagesSynced -= OnMessagesSynced;
    }

    protected override void Awake()
    {
    }

    void Start()
    {
        ms_socialMediaReady = true;
    }

    #region generateMessages
    // Generate the text to be put in the message
    public GalvodorApiMessenger.Message GeneratePrivateMessage2(MessageType type)
    {
        // No message is generated until the player has a name, since templates may substitute it.
        if (string.IsNullOrEmpty(m_playerProfile.PlayerName))
        {
            return null;
        }
        if (m_messsages == null)
        {
            return null;
        }

        List<UserMessage> availableUserMessages = new List<UserMessage>();
        List<UserMessage> valid_messages = new List<UserMessage>();
        if (m_messsages != null)
        {
            foreach (UserMessage m in m_messsages)
            {
                if (m == null)
                {
                    continue;
                }
                if (m.m_type == type)
                {
                    valid_messages.Add(m);
                }
            }
        }
        // Example: with 10 messages and m_skipLastMessageCount 1, topToCheck is 9, so only index 9
        // is compared. If the skip count exceeds the message count, Max clamps the start to 0 and
        // every message is checked.
        int noofMessages = m_galvodorApiMessenger.AllMessages.Count;
        int topToCheck = Mathf.Max((noofMessages - m_skipLastMessageCount), 0);
        bool found = false;
        foreach (UserMessage vm in valid_messages)
        {
            // A candidate is available only if its loc string matches none of the checked
            // messages' contents.
            found = false;
            for (int index = topToCheck; index < noofMessages; ++index)
            {
                if (m_galvodorApiMessenger.AllMessages[index].contents == vm.m_locString)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                availableUserMessages.Add(vm);
            }
        }

        // If every candidate was used recently, all candidates become eligible again, so a
        // matching template always yields a message.
        if (availableUserMessages.Count == 0)
        {
            availableUserMessages = valid_messages;
        }

        if (availableUserMessages.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Count-1 can be chosen.
            UserMessage um = availableUserMessages[UnityEngine.Random.Range(0, availableUserMessages.Count)];
            if (um.m_byUser.Count <= 0)
            {
                return null;
            }

            // Substitute for message tags
            DynamicLocalize.m_nullTagsUseGlobal = false;
            // Global tag lookup is turned off only around this Translate call and then set back to
            // true.
            string fixedText = DynamicLocalize.Translate(I2Tags.ReplaceSpecialCharacters(um.m_locString));
            DynamicLocalize.m_nullTagsUseGlobal = true;
            // Each tag left in the translated text has its name in group 1. Its current value from
            // m_tags is stored so the server keeps the value used at send time.
            MatchCollection matches = I2Tags.GetMatches(fixedText);

            List<GalvodorApiMessenger.Message.LocTagValues> locTags = new List<GalvodorApiMessenger.Message.LocTagValues>();
            if (matches.Count > 0)
            {
                //This message is dynamic!  Need to add the variable->value so it can be stored in the server.
                for (int tagIndex = 0; tagIndex < matches.Count; ++tagIndex)
                {
                    string currTag = matches[tagIndex].Groups[1].Value;
                    locTags.Add(new GalvodorApiMessenger.Message.LocTagValues(currTag, m_tags.GetVariable(currTag)));
                }
            }

            // One of the template's allowed senders is picked at random; its name is used for both
            // of the first two constructor arguments.
            UserId id = um.m_byUser[UnityEngine.Random.Range(0, um.m_byUser.Count)];
            string userAsString = id.ToString();
            // The untranslated loc string is sent as contents; SocialMediaUI translates it on
            // display using the stored tag values.
            return new GalvodorApiMessenger.Message(userAsString, userAsString, um.m_locString, locTags);
        }

        return null;
    }

    /// <summary>
    /// Does nothing when generation returns null. Otherwise posts the message as Private, with
    /// OnMessageSent as the completion callback.
    /// </summary>
    public void GeneratePrivateMessage(MessageType type)
    {
        GalvodorApiMessenger.Message api_message = GeneratePrivateMessage2(type);
        if (api_message == null)
        {
            return;
        }

        m_galvodorApiMessenger.AddMessageBegin(api_message, (GalvodorApiMessenger.MessengerType.Private), OnMessageSent);
    }

    /// <summary>
    /// Each sent message adds one to the unread count and raises the flag read by
    /// NewMessageNotificationToggler.
    /// </summary>
    public void OnMessageSent(GalvodorApiMessenger.Message apiMessage)
    {
        NewMessagesCount++;
        HasNewMessages = true;
    }

    public void OnMessagesSynced()
    {
    }
    #endregion

    //EXTRAS

    public void GenerateTestMessage()
    {
    }
}
