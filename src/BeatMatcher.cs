/*
 * Subscribes the beat handler to the static music-beat event only while enabled, so the event
 * keeps no stale reference.
 */
using UnityEngine;
using BRIBERO.Sound;

public class BeatMatcher : MonoBehaviour
{
	
	void OnEnable ()
	{
		MusicCallbackListener.OnMusicSyncBeat += this.SyncBeatCallback;
	}
	
	void OnDisable ()
	{
		MusicCallbackListener.OnMusicSyncBeat -= this.SyncBeatCallback;
	}

	void SyncBeatCallback(object cookie, object callbackInfo)
	{
	}
}
