/*
 * Shows a pause menu when the game manager's event manager raises PauseGame, freezing the game by
 * saving Time.timeScale, setting it to 0 and posting a pause sound event. ClosePauseMenu restores
 * the saved scale, posts the unpause event, hides the menu and raises ResumeGame. OnDestroy
 * unsubscribes and, if the menu is still open, performs the same restoration.
 */
using UnityEngine;

public class PauseScript : MonoBehaviour {
    private float m_oldTimeScale;
	public bool m_paused;
	void Start () {
        // The menu stays hidden until a PauseGame event arrives.
        this.gameObject.SetActive(false);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
    }

    void OnDestroy() {
        if (BRIBERO.Singleton<GameManager>.Instance != null && BRIBERO.Singleton<GameManager>.Instance.m_eventManager != null) {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
        // Restores time if the menu is destroyed while open, so the game isn't left frozen at
        // scale 0.
        if (m_paused) {
            m_paused = false;
            Time.timeScale = m_oldTimeScale;
            AkSoundEngine.PostEvent("UnPause_Audio", WwiseAudioEvent.DefaultSoundObject);

            if (BRIBERO.Singleton<GameManager>.Instance != null && BRIBERO.Singleton<GameManager>.Instance.m_eventManager != null) {
                BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ResumeGame);
            }
        }
    }

    void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs) {
        EventManager.EventType l_type = eventArgs.Event;

        switch (l_type) {
            case EventManager.EventType.PauseGame:
                OpenPauseMenu();
                break;
        }
    }

    void OpenPauseMenu()
    {
        this.gameObject.SetActive(true);

        AkSoundEngine.PostEvent("Pause_Audio", WwiseAudioEvent.DefaultSoundObject);
        // Saved before zeroing so ClosePauseMenu and OnDestroy can restore it.
        m_oldTimeScale = Time.timeScale;
        Time.timeScale = 0;
        m_paused = true;
    }

    public void ClosePauseMenu()
    {
        m_paused = false;
        Time.timeScale = m_oldTimeScale;

        AkSoundEngine.PostEvent("UnPause_Audio", WwiseAudioEvent.DefaultSoundObject);
        this.gameObject.SetActive(false);

        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ResumeGame);
    }

}
