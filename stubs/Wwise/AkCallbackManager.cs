// Stand-in for the Wwise audio engine: AkCallbackManager and its callback infos.
using System.Collections.Generic;
using UnityEngine;

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public class AkEventCallbackInfo
    {
        public object pCookie;
        public GameObject gameObject;
        public uint playingID;
        public uint eventID;
    }

    public class AkDurationCallbackInfo : AkEventCallbackInfo
    {
        public float fDuration;
        public float fEstimatedDuration;
        public uint audioNodeID;
    }

    public class AkMusicSyncCallbackInfo : AkEventCallbackInfo
    {
        public AkCallbackType musicSyncType;
        public float fBeatDuration;
        public float fBarDuration;
        public float fGridDuration;
        public float fGridOffset;
    }

    struct Pending
    {
        public AkCallbackType Type;
        public AkEventCallbackInfo Info;
        public EventCallback Callback;
    }

    static readonly List<Pending> s_pending = new List<Pending>();

    internal static void Queue(uint eventId, uint playingId, GameObject go, uint flags, EventCallback callback, object cookie)
    {
        if ((flags & (uint)AkCallbackType.AK_Duration) != 0)
            Add(AkCallbackType.AK_Duration, new AkDurationCallbackInfo(), eventId, playingId, go, callback, cookie);
        if ((flags & (uint)AkCallbackType.AK_EndOfEvent) != 0)
            Add(AkCallbackType.AK_EndOfEvent, new AkEventCallbackInfo(), eventId, playingId, go, callback, cookie);
    }

    static void Add(AkCallbackType type, AkEventCallbackInfo info, uint eventId, uint playingId, GameObject go, EventCallback callback, object cookie)
    {
        info.pCookie = cookie;
        info.gameObject = go;
        info.playingID = playingId;
        info.eventID = eventId;
        s_pending.Add(new Pending { Type = type, Info = info, Callback = callback });
    }

    /// <summary>Delivers the callbacks queued since the last call, in order; returns how many.</summary>
    public static int PostCallbacks()
    {
        Pending[] due = s_pending.ToArray();
        s_pending.Clear();
        foreach (Pending p in due)
            p.Callback(p.Info.pCookie, p.Type, p.Info);
        return due.Length;
    }
}
