/*
 * Holds back one chosen game event until a list of preloaded scenes is ready. The event manager
 * diverts that event here, and DemandScenes asks the scene package manager for each scene. Once
 * all are loaded, at once or through the completion callback, the configured UnityEvents run. The
 * held event is then raised again past all intercepts. A load that has to wait is framed by
 * optional start and end UnityEvents and by the standard PreloadDemandStart/End events.
 */
using FullInspector;
using UnityEngine;

public class DemandPreloadedScenes : BaseBehavior 
{
    [SerializeField]
    string m_gameEventToIntercept ;

    [SerializeField]
    UnityEngine.Events.UnityEvent m_loadedEvents;

    [SerializeField]
    string[] m_requiredScenes;

    [SerializeField]
    UnityEngine.Events.UnityEvent m_loadStartEvents;

    [SerializeField]
    UnityEngine.Events.UnityEvent m_loadEndEvents;

    [SerializeField]
    bool m_raiseStandardLoadingEvents = true;

    EventManager.EventType m_eventType;
    bool m_interceptedEvent;
    MonoBehaviour m_eventSource;
    bool m_loading;

    void Start()
    {
        if(!string.IsNullOrEmpty(m_gameEventToIntercept))
        {
            // Parsing is case-insensitive and throws if the text names no event type.
            m_eventType = EventManager.ParseEventType(m_gameEventToIntercept);

            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.SetIntercept(m_eventType, this);
        }
    }

    void OnDestroy()
    {
        if(m_loading)
        {
            if(BRIBERO.Singleton<ScenePackageManager>.Instance != null)
            {
                BRIBERO.Singleton<ScenePackageManager>.Instance.OnPreloadDemandedComplete -= ScenesLoaded;
            }
        }
    }

    void GalvodorEventIntercept(MonoBehaviour eventSource)
    {
        // A second interception while one is still pending is dropped, not queued.
        if(m_interceptedEvent)
        {
            return;
        }

        m_eventSource = eventSource;
        m_interceptedEvent = true;
        DemandScenes();
    }

    public void DemandScenes()
    {
        bool allAlreadyLoaded = true;

        for (int i=0; i<m_requiredScenes.Length; ++i)
        {
            if (BRIBERO.Singleton<ScenePackageManager>.Instance.CanBeDemanded (m_requiredScenes[i])) 
            {
                bool loaded = BRIBERO.Singleton<ScenePackageManager>.Instance.DemandPreloadedScene (m_requiredScenes[i]);

                // Because &= evaluates its right side each time, every demandable scene is
                // demanded even after one returns false. Scenes that cannot be demanded count as
                // loaded, so an empty list completes immediately.
                allAlreadyLoaded &= loaded;
            }
        }

        if(allAlreadyLoaded)
        {
            AllLoaded();
        }
        else
        {
            if(m_loadStartEvents != null)
            {
                m_loadStartEvents.Invoke();
            }

            if(m_raiseStandardLoadingEvents)
            {
                BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent ( this, EventManager.EventType.PreloadDemandStart);
            }

            BRIBERO.Singleton<ScenePackageManager>.Instance.OnPreloadDemandedComplete += ScenesLoaded;
            // This flag lets OnDestroy remove the handler if the object is destroyed before the
            // callback arrives.
            m_loading = true;
        }
    }

    void ScenesLoaded()
    {
        if(m_loadEndEvents != null)
        {
            m_loadEndEvents.Invoke();
        }

        if(m_raiseStandardLoadingEvents)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent (this, EventManager.EventType.PreloadDemandEnd);
        }

        m_loading = false;
        BRIBERO.Singleton<ScenePackageManager>.Instance.OnPreloadDemandedComplete -= ScenesLoaded;

        AllLoaded();
    }

    void AllLoaded()
    {
        if(m_loadedEvents != null)
        {
            m_loadedEvents.Invoke();
        }

        if(m_interceptedEvent)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEventNoIntercepts(m_eventSource, m_eventType);
            m_interceptedEvent = false;
            m_eventSource = null;
        }
    }
}
