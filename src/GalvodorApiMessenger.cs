/*
 * Keeps the player's messages in memory, per MessengerType and merged into AllMessages, and keeps
 * them in step with the server. AddMessageBegin runs AddMessage as a coroutine that posts through
 * a BatchPost. SyncMessages downloads each type's list from its setup's endpoint using the
 * injected adapter and profile. Both hold m_syncBlock for their whole exchange, so an add and a
 * sync never interleave. Both release it before CallSyncedIfReady, which raises OnMessagesSynced
 * only while the block is free.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class GalvodorApiMessenger : MonoBehaviour
{
    [Inject]
    private GalvodorApiAdapter m_galvodorApiAdapter = null;

    [Inject]
    private PlayerProfile m_playerProfile = null;

    public event Action OnMessagesSynced;

    /// <summary>
    /// AddMessage appends to this list in place, but SyncMessages swaps in a new list, so a
    /// reference taken before a sync no longer sees later changes.
    /// </summary>
    public List<GalvodorApiMessenger.Message> AllMessages { get; private set; }

    public bool Busy
    {
        get
        {
            return this.m_syncBlock.Locked();
        }
    }

    /// <summary>
    /// Raises OnMessagesSynced for the messages held, unless a post is still in flight (its end
    /// raises it then).
    /// </summary>
    public void CallSyncedIfReady()
    {
        if (!Busy && OnMessagesSynced != null)
        {
            OnMessagesSynced();
        }
    }

    private void Awake()
    {
        // Each Awake overwrites the static, so with several instances Instance points at the last
        // one to wake.
        GalvodorApiMessenger.s_instance = this;
        this.AllMessages = new List<GalvodorApiMessenger.Message>();
    }

    public static GalvodorApiMessenger Instance
    {
        get
        {
            return GalvodorApiMessenger.s_instance;
        }
    }

    /// <summary>
    /// Posts the message in a batch; once the server has it, it joins the type's messages and
    /// AllMessages (the oldest going past m_maxMessages), onSuccess gets it and
    /// OnMessagesSynced is raised.
    /// </summary>
    public void AddMessageBegin(GalvodorApiMessenger.Message message, GalvodorApiMessenger.MessengerType type, Action<GalvodorApiMessenger.Message> onSuccess, Action onFailure = null)
    {
        StartCoroutine(AddMessage(message, type, onSuccess, onFailure));
    }

    private System.Collections.IEnumerator AddMessage(GalvodorApiMessenger.Message message, GalvodorApiMessenger.MessengerType type, Action<GalvodorApiMessenger.Message> onSuccess, Action onFailure)
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        // Waits until no other add or sync holds the block, which keeps the post and the list
        // updates below together.
        yield return locker.Lock(this.m_syncBlock, "AddMessage");

        bool sent = false;
        BatchPost batch = new BatchPost();
        // sent becomes true only through the success callback; onFailure goes straight to the
        // batch, so a failed post never touches the lists.
        yield return batch.AddPrivateMessage(message, delegate (GalvodorApiMessenger.Message m) { sent = true; }, onFailure);
        yield return batch.Apply();

        if (sent)
        {
            // The stored timestamp comes from the local clock in Unix seconds, not from the
            // server.
            message.timestamp = (uint)BRIBERO.Utilities.GetUnixTimestampNow();
            this.m_messengerSetups[type].Messages.Add(message);
            this.AllMessages.Add(message);
            // Trims from the front, where the oldest entries sit: with m_maxMessages at 200 and
            // 200 held, adding one gives 201, and one pass removes AllMessages[0] from both lists
            // by reference, leaving 200.
            while (this.AllMessages.Count > this.m_maxMessages)
            {
                this.m_messengerSetups[type].Messages.Remove(this.AllMessages[0]);
                this.AllMessages.RemoveAt(0);
            }
        }
        // Unlocking before the callbacks matters: CallSyncedIfReady checks Busy, so calling it
        // while still locked would skip OnMessagesSynced.
        locker.Unlock();

        if (sent)
        {
            if (onSuccess != null)
            {
                onSuccess(message);
            }
            CallSyncedIfReady();
        }
    }

    /// <summary>
    /// Reads each type's messages back from the server (its setup's endpoint), replacing those
    /// held; AllMessages holds them all, oldest first. OnMessagesSynced is raised.
    /// </summary>
    public System.Collections.IEnumerator SyncMessages()
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(this.m_syncBlock, "SyncMessages");

        List<GalvodorApiMessenger.Message> all = new List<GalvodorApiMessenger.Message>();
        foreach (MessengerSetup setup in this.m_messengerSetups.Values)
        {
            // For the Private setup this requests /profiles/<Profile>/messages/private, with the
            // profile's id and secret handed to the adapter.
            GalvodorApiOperation op = m_galvodorApiAdapter.Download("/profiles/" + m_playerProfile.Profile + "/messages/" + setup.Endpoint, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
            yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(op));
            MessengerResponse response = op.DeserializeResponse<MessengerResponse>();
            // On a null or unsuccessful response the type keeps its previous list, which still
            // goes into the merged result.
            if (response != null && response.success)
            {
                setup.Messages = response.messages;
            }
            all.AddRange(setup.Messages);
        }
        // Orders oldest first; List.Sort is not stable, so messages with equal timestamps can come
        // out in any order.
        all.Sort((a, b) => a.timestamp.CompareTo(b.timestamp));
        this.AllMessages = all;
        locker.Unlock();

        CallSyncedIfReady();
    }

    [Serializable]
    public class MessengerResponse
    {
        public bool success;

        public List<GalvodorApiMessenger.Message> messages = new List<GalvodorApiMessenger.Message>();
    }

    [Serializable]
    public class AddMessageResponse
    {
        public bool success;

        public uint timestamp;
    }

    [Serializable]
    public class Message
    {
        public Message()
        {
        }

        public Message(string i_userId, string i_userName, string i_contents, List<GalvodorApiMessenger.Message.LocTagValues> i_locTagValues)
        {
            this.userId = i_userId;
            this.userName = i_userName;
            this.contents = i_contents;
            this.locTagValues = i_locTagValues;
        }

        public string userId;

        public string userName;

        public string contents;

        public List<GalvodorApiMessenger.Message.LocTagValues> locTagValues;

        public uint timestamp;

        [Serializable]
        public class LocTagValues
        {
            public LocTagValues()
            {
            }

            public LocTagValues(string i_tag, string i_value)
            {
                this.tag = i_tag;
                this.value = i_value;
            }

            public string tag;

            public string value;
        }
    }

    public enum MessengerType
    {
        Private
    }

    private class MessengerSetup
    {
        public MessengerSetup(string endpoint)
        {
            this.Endpoint = endpoint;
            this.Messages = new List<GalvodorApiMessenger.Message>();
        }

        public List<GalvodorApiMessenger.Message> Messages { get; set; }

        public string Endpoint { get; private set; }
    }

    /// <summary>
    /// AddMessage indexes this by type, so a MessengerType without an entry here throws
    /// KeyNotFoundException; the endpoint is the last URL segment that SyncMessages requests.
    /// </summary>
    private Dictionary<GalvodorApiMessenger.MessengerType, GalvodorApiMessenger.MessengerSetup> m_messengerSetups = new Dictionary<GalvodorApiMessenger.MessengerType, GalvodorApiMessenger.MessengerSetup>
    {
        {
            GalvodorApiMessenger.MessengerType.Private,
            new GalvodorApiMessenger.MessengerSetup("private")
        }
    };

    private SyncBlock m_syncBlock = new SyncBlock();

    /// <summary>
    /// Public so Unity serializes it per instance; only AddMessage enforces it, and a sync keeps
    /// whatever the server returns.
    /// </summary>
    public int m_maxMessages = 200;

    private bool dirty;

    private static GalvodorApiMessenger s_instance;
}
