// Stand-in for the Wwise audio engine: AkSoundEngine, AKRESULT, AkCallbackType.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_PartialSuccess = 3,
    AK_NotCompatible = 4,
    AK_IDNotFound = 15,
    AK_InvalidParameter = 31,
}

/// <summary>Callback flags for PostEvent; bits may be OR-ed.</summary>
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_Marker = 0x0004,
    AK_Duration = 0x0008,
    AK_MusicPlayStarted = 0x0080,
    AK_MusicSyncBeat = 0x0100,
    AK_MusicSyncBar = 0x0200,
    AK_MusicSyncEntry = 0x0400,
    AK_MusicSyncExit = 0x0800,
    AK_MusicSyncGrid = 0x1000,
    AK_MusicSyncUserCue = 0x2000,
    AK_MusicSyncPoint = 0x4000,
    AK_MusicSyncAll = 0x7F00,
}

/// <summary>
/// Plays no sound. Accepts every call and logs the events posted and states set; posted events, states,
/// switches (per game object) and RTPC values are
/// kept and readable; PostEvent returns a new playing id (0 for an empty name, as a failed post).
/// Every posted event ends at once: its AK_Duration (0 ms) and AK_EndOfEvent callbacks, when
/// asked for, are delivered by AkCallbackManager.PostCallbacks(), as are the music sync callbacks
/// (entry, beat, bar, exit) of a music event that asks for them, over its one segment.
/// </summary>
public static class AkSoundEngine
{
    static readonly Dictionary<string, string> s_states = new Dictionary<string, string>();
    static readonly Dictionary<string, string> s_switches = new Dictionary<string, string>();
    static readonly Dictionary<string, float> s_rtpcs = new Dictionary<string, float>();
    static readonly HashSet<uint> s_packages = new HashSet<uint>();
    static uint s_lastPlayingId;
    static uint s_lastPackageId;

    public static bool IsSuspended { get; private set; }
    public static string LastEvent { get; private set; }
    /// <summary>Every event name posted, in order (nothing plays).</summary>
    public static readonly List<string> PostedEvents = new List<string>();

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        return PostEvent(in_pszEventName, in_gameObjectID, 0, null, null);
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags,
        AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return 0;
        uint playingId = ++s_lastPlayingId;
        LastEvent = in_pszEventName;
        PostedEvents.Add(in_pszEventName);
        Debug.Log("Wwise event posted: " + in_pszEventName);
        if (in_pfnCallback != null)
            AkCallbackManager.Queue(in_pszEventName, AkUtilities.ShortIDGenerator.Compute(in_pszEventName), playingId,
                in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
        return playingId;
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        s_states[in_pszStateGroup.ToLowerInvariant()] = in_pszState;
        Debug.Log("Wwise state set: " + in_pszStateGroup + " " + in_pszState);
        return AKRESULT.AK_Success;
    }

    /// <summary>The id of the group's current state (0 when none was set).</summary>
    public static AKRESULT GetState(string in_pstrStateGroupName, out uint out_rState)
    {
        string state;
        out_rState = s_states.TryGetValue(in_pstrStateGroupName.ToLowerInvariant(), out state)
            ? AkUtilities.ShortIDGenerator.Compute(state) : 0;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        s_switches[SwitchKey(in_pszSwitchGroup, in_gameObjectID)] = in_pszSwitchState;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT GetSwitch(string in_pstrSwitchGroupName, GameObject in_gameObjectID, out uint out_rSwitchState)
    {
        string value;
        out_rSwitchState = s_switches.TryGetValue(SwitchKey(in_pstrSwitchGroupName, in_gameObjectID), out value)
            ? AkUtilities.ShortIDGenerator.Compute(value) : 0;
        return AKRESULT.AK_Success;
    }

    static string SwitchKey(string group, GameObject go)
    {
        return group.ToLowerInvariant() + "|" + (ReferenceEquals(go, null) ? 0 : go.GetInstanceID());
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    {
        s_rtpcs[in_pszRtpcName.ToLowerInvariant()] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT GetRTPCValue(string in_pszRtpcName, out float out_rValue)
    {
        return s_rtpcs.TryGetValue(in_pszRtpcName.ToLowerInvariant(), out out_rValue) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT Suspend()
    {
        IsSuspended = true;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT WakeupFromSuspend()
    {
        IsSuspended = false;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT RenderAudio()
    {
        return AKRESULT.AK_Success;
    }

    public static AKRESULT LoadFilePackage(string in_pszFilePackageName, out uint out_uPackageID, int in_memPoolID)
    {
        out_uPackageID = 0;
        if (string.IsNullOrEmpty(in_pszFilePackageName)) return AKRESULT.AK_InvalidParameter;
        out_uPackageID = ++s_lastPackageId;
        s_packages.Add(out_uPackageID);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadFilePackage(uint in_uPackageID)
    {
        return s_packages.Remove(in_uPackageID) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }
}
