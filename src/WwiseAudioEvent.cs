/*
 * Gives scenes simple calls into the sound engine. It posts events, sets the GameState, WeekState
 * and PitchedSound values, and plays non-repeating music through the scene's
 * RepetitivePreventScript. Events post on DefaultSoundObject, the main camera object, except the
 * weekend crowd, which plays on the stage door passed in.
 */
using UnityEngine;
using BRIBERO;

public class WwiseAudioEvent : MonoBehaviour
{
    public RepetitivePreventScript m_SoundManager = null;
	public static GameObject DefaultSoundObject { get { return CameraCompositor.Instance.MainCameraGameObject; } }

    public void OnSceneTransitionIn()
    {
        m_SoundManager = GameObject.FindObjectOfType<RepetitivePreventScript>();
    }

    public void PlayMusic(string audioEvent)
    {
        // Found here when OnSceneTransitionIn has not run.
        if (m_SoundManager == null)
        {
            m_SoundManager = GameObject.FindObjectOfType<RepetitivePreventScript>();
        }
        string musicEvent = m_SoundManager.GetNotRepeatMusic(audioEvent, false);
		AkSoundEngine.PostEvent(musicEvent, DefaultSoundObject);
		m_SoundManager.AddPlayedTrack(musicEvent);
    }

	public void Play(string audioEvent)
	{
		AkSoundEngine.PostEvent(audioEvent, DefaultSoundObject);
	}

    public void PlayWithCallback(string audioEvent)
    {
    } 

    public void GameState(string audioState)
    {
        AkSoundEngine.SetState("GameState", audioState);
    }

	public void PlayWeekendCrowd(GameObject stageDoor)
	{
		uint weekendState;

		AkSoundEngine.GetState("WeekState", out weekendState);

		// The engine reports the state as a numeric ID, so it is compared with the ID hashed from
		// Weekend, the name WeekState sets.
		if(weekendState == AUDIOSTATE_WEEKEND)
		{
			AkSoundEngine.PostEvent("Weekend_Ambience", stageDoor);
		}
		else
		{
			AkSoundEngine.PostEvent("Stop_Weekend_Ambience", stageDoor);
		}
	}

	public void WeekState()
	{
		// Local days 5 and 6 of the round select Weekend; every other day selects Week.
		if (Singleton<GameManager>.Instance.GetLocalDayOfRound() == 5 || Singleton<GameManager>.Instance.GetLocalDayOfRound() == 6)
		{
			AkSoundEngine.SetState("WeekState", "Weekend");
		}
		else
		{
			AkSoundEngine.SetState("WeekState", "Week");
			}
		}
    
    public void PitchedSoundSwitch(string pitchSound)
    {
		AkSoundEngine.SetSwitch("PitchedSound", pitchSound, DefaultSoundObject);
	}

	public static uint AUDIOSTATE_WEEKEND = AkUtilities.ShortIDGenerator.Compute("Weekend");
}
