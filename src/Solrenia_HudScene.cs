/*
 * Opens and closes the in-game HUD by driving its ScenePackage from events on the shared event
 * manager. The handler is subscribed in Start and unsubscribed in OnDestroy, and each step runs
 * only if a ScenePackageManager instance exists.
 */
using UnityEngine;

public class Solrenia_HudScene : MonoBehaviour
{
    public ScenePackage m_scenePackage = null;

    private void Awake()
    {
    }

    private void Start()
    {
        if(ScenePackageManager.Instance != null)
        {
            ScenePackageManager.Instance.m_eventManager.Subscribe(eventHandler);
        }

        // Falls back to a ScenePackage on this same object when none was assigned in the
        // inspector.
        if(!m_scenePackage)
        {
            m_scenePackage = this.gameObject.GetComponent<ScenePackage>();
        }
    }

    private void OnDestroy()
    {
        if(ScenePackageManager.Instance != null)
        {
            // Removes the handler that Start added, so the manager stops calling into this
            // destroyed object.
            ScenePackageManager.Instance.m_eventManager.Unsubscribe(eventHandler);
        }
    }

    public void eventHandler(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        // Events other than the two HUD events are ignored.
        switch(eventArgs.Event)
        {
            case EventManager.EventType.OpenIngameHUD:
                {
                    m_scenePackage.TransitionIn();
                    break;
                }
            case EventManager.EventType.CloseIngameHUD:
                {
                    m_scenePackage.TransitionOut();
                    break;
                }
        }
    }
}
