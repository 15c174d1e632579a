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

    // A music event asked for its sync callbacks: one segment at a plain tempo (120 bpm, 4/4, 32 bars),
    // timed by the engine's clock; a later music event on the same game object ends it.
    const float BeatDuration = 0.5f;
    const int BeatsPerBar = 4, SegmentBars = 32;

    class Music
    {
        public uint EventId, PlayingId, Flags;
        public string Name;
        public GameObject Go;
        public EventCallback Callback;
        public object Cookie;
        public float Start;
        public int Beats = -1;
    }

    static readonly List<Music> s_music = new List<Music>();

    internal static void Queue(string name, uint eventId, uint playingId, GameObject go, uint flags, EventCallback callback, object cookie)
    {
        if ((flags & (uint)AkCallbackType.AK_MusicSyncAll) != 0)
        {
            foreach (Music playing in s_music.FindAll(m => m.Go == go))
                Sync(playing, AkCallbackType.AK_MusicSyncExit);
            s_music.RemoveAll(m => m.Go == go);
            s_music.Add(new Music { Name = name, EventId = eventId, PlayingId = playingId, Flags = flags, Go = go, Callback = callback, Cookie = cookie, Start = Time.time });
        }
        // The duration info is queued with fDuration and fEstimatedDuration left at 0; Wwise fills
        // them with the sound's duration.
        if ((flags & (uint)AkCallbackType.AK_Duration) != 0)
            Add(AkCallbackType.AK_Duration, new AkDurationCallbackInfo(), eventId, playingId, go, callback, cookie);
        // End of event is queued right away and is delivered at the next PostCallbacks, whatever
        // the sound's length; Wwise sends it only when the event actually ends.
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

    static void Sync(Music music, AkCallbackType type)
    {
        if ((music.Flags & (uint)type) == 0) return;
        if (type == AkCallbackType.AK_MusicSyncEntry || type == AkCallbackType.AK_MusicSyncExit)
            Debug.Log("Wwise music sync: " + type + " " + music.Name);
        Add(type, new AkMusicSyncCallbackInfo { musicSyncType = type, fBeatDuration = BeatDuration, fBarDuration = BeatDuration * BeatsPerBar, fGridDuration = BeatDuration },
            music.EventId, music.PlayingId, music.Go, music.Callback, music.Cookie);
    }

    /// <summary>
    /// Delivers the callbacks queued since the last call, in order, after the music's due ones
    /// (entry, then each beat and bar reached, exit at the segment's end); returns how many.
    /// </summary>
    public static int PostCallbacks()
    {
        foreach (Music music in s_music.ToArray())
        {
            int beats = Mathf.Min((int)((Time.time - music.Start) / BeatDuration), SegmentBars * BeatsPerBar);
            if (music.Beats < 0)
                Sync(music, AkCallbackType.AK_MusicSyncEntry);
            for (int beat = music.Beats + 1; beat <= beats && beat < SegmentBars * BeatsPerBar; beat++)
            {
                Sync(music, AkCallbackType.AK_MusicSyncBeat);
                if (beat % BeatsPerBar == 0) Sync(music, AkCallbackType.AK_MusicSyncBar);
            }
            music.Beats = Mathf.Max(beats, 0);
            if (beats >= SegmentBars * BeatsPerBar)
            {
                Sync(music, AkCallbackType.AK_MusicSyncExit);
                s_music.Remove(music);
            }
        }
        Pending[] due = s_pending.ToArray();
        s_pending.Clear();
        foreach (Pending p in due)
            p.Callback(p.Info.pCookie, p.Type, p.Info);
        return due.Length;
    }
}
