/*
 * Snaps a Light to m_lightOn on each music bar callback and then fades it toward m_lightOff over
 * m_fadeTime. The callback only sets a flag; Update applies the colour and restarts the timer on
 * the next frame.
 */
using UnityEngine;

public class SpotlightBeatMatcher : MonoBehaviour
{

	bool m_setColourToWhite = false;

	public Color m_lightOn;
	public Color m_lightOff;
	public float m_fadeTime;

	float m_timer = 0.0f;

	void OnEnable()
	{
		//send us callbacks!
		BRIBERO.Sound.MusicCallbackListener.OnMusicSyncBar += SyncBeatCallback;
	}

	void OnDisable()
	{
		BRIBERO.Sound.MusicCallbackListener.OnMusicSyncBar -= SyncBeatCallback;
	}

	void SyncBeatCallback(object cookie, object callbackInfo)
	{
		m_setColourToWhite = true;
	}

	void Update()
	{
		if (m_setColourToWhite)
		{
			GetComponent<Light>().color = m_lightOn;
			m_setColourToWhite = false;
			m_timer = 0.0f;
		}
		else
		{
			// Color.Lerp clamps t, so after m_fadeTime the light stays at m_lightOff until the
			// next bar.
			float t = m_timer / m_fadeTime;
			GetComponent<Light>().color = Color.Lerp(m_lightOn, m_lightOff, t);

			m_timer += Time.deltaTime;
		}
	}

}
