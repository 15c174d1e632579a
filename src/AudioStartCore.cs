/*
 * Starts the music for the current core game loop through the sound engine. StartCoreMusic reads
 * the loop type from the GameManager and takes that loop's dance type from the injected
 * objectives. It looks the type up in the sound manager's Sunday list for a full dance show, or in
 * its match-3 list otherwise, then posts the chosen track with music-sync callbacks and records it
 * as played. Start must have found the sound manager before StartCoreMusic runs.
 */
using FullInspector;
using UnityEngine;
using BRIBERO;
using BRIBERO.Sound;
using Zenject;

public class AudioStartCore : BaseBehavior
{
    [Inject] private Match3Objectives m_match3Objectives;
	public RepetitivePreventScript m_SoundManager = null;
	
	[SerializeField] private GameObject m_crowdLeft = null;
	[SerializeField] private GameObject m_crowdRight = null;

	/// <summary>
	/// Track chosen for the show by StartCoreMusic and played by StartStudioShowMusic; null until
	/// one is chosen.
	/// </summary>
	public string SundayMusicTrack{get;set;}

	void Start ()
	{
		m_SoundManager = GameObject.FindObjectOfType<RepetitivePreventScript>();
	}

	void Update ()
	{
	}

	public void StartCoreMusic()
	{
		if(Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
		{
		
			// ShowState is set before the lookup, so it changes even when no list matches this
			// dance type.
			AkSoundEngine.SetState("ShowState", "Train");
			DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType].m_danceType;
		
			RepetitivePreventScript.TrackSKU[] match3Music;
			if(m_SoundManager.m_musicSundayList.TryGetValue(danceType,out match3Music))
			{
				SundayMusicTrack = TrackNameFromList(match3Music);
				AkSoundEngine.SetState("ShowState", "Train");
				AkSoundEngine.SetState("GameState","Train");
				AkSoundEngine.PostEvent("Sunday_start",WwiseAudioEvent.DefaultSoundObject);
				StartStudioShowMusic(WwiseAudioEvent.DefaultSoundObject);
			}
		
		}
		else
		{
			// Training loops get ShowState DressReh; any other non-show loop gets Train.
			if(Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
			{
				AkSoundEngine.SetState("ShowState", "DressReh");
			}
			else
			{
				AkSoundEngine.SetState("ShowState", "Train");
			}
			
			AkSoundEngine.SetState("GameState","Train");
		
			RepetitivePreventScript.TrackSKU[] match3Music;
			DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType].m_danceType;
		
			// When the dance type has no list, the states are set but no music is posted.
			if(m_SoundManager.m_musicMatch3List.TryGetValue(danceType, out match3Music))
			{
				StartTrackFromList(match3Music);
			}
		}
	}



	#region Music_Region

	public void StartStudioShow()
	{
		AkSoundEngine.PostEvent("Sunday_Replay",WwiseAudioEvent.DefaultSoundObject);
		AkSoundEngine.PostEvent("Sunday_crowd_L", m_crowdLeft);
		AkSoundEngine.PostEvent("Sunday_crowd_R", m_crowdRight);
		AkSoundEngine.SetState("ShowState", "FinalShow");
	}

	public void StartStudioShowMusic(GameObject crowdAudioObject)
	{
		string musicEvent = SundayMusicTrack;
		// Music-sync callbacks go to MusicCallbackListener.MusicCallback for the object passed in;
		// a null argument passes through as null.
		GameObject callbackHolder = ((crowdAudioObject != null) ? crowdAudioObject.gameObject : null);
		
		AkSoundEngine.PostEvent(musicEvent, callbackHolder, (uint)(AkCallbackType.AK_MusicSyncAll), MusicCallbackListener.MusicCallback, null);
		m_SoundManager.AddPlayedTrack(SundayMusicTrack);
	}

	private string StartTrackFromList(RepetitivePreventScript.TrackSKU[] match3Music)
	{
		string selectedTrack = TrackNameFromList(match3Music);
		string musicEvent = selectedTrack;
		// Non-show music plays on the main camera object, the same object DefaultSoundObject
		// returns.
		AkSoundEngine.PostEvent(musicEvent, CameraCompositor.Instance.MainCameraGameObject, (uint)(AkCallbackType.AK_MusicSyncAll), MusicCallbackListener.MusicCallback, null);
		
		m_SoundManager.AddPlayedTrack(selectedTrack);
		return selectedTrack;
	}


	public string TrackNameFromList(RepetitivePreventScript.TrackSKU[] match3Music)
	{
		int randomTrack = 0;
		
		// Random draws repeat until an entry whose SKU flags include US comes up; the loop ends
		// only then.
		do 
		{
			randomTrack = UnityEngine.Random.Range(0, match3Music.Length);
		} while ((match3Music[randomTrack].m_Sku & RepetitivePreventScript.MusicSKU.US) == 0);
		
		//get only non-repeat tracks here
		string music = match3Music[randomTrack].m_MusicName;
		// The drawn name goes through the sound manager, and whatever name it returns is what
		// callers play and record.
		string selectedTrack = m_SoundManager.GetNotRepeatMusic(music, true);		
		
		return selectedTrack;
	}

	#endregion
}
