/*
 * Represents a loaded scene to ScenePackageManager. It registers itself on Start, carries a
 * Priority that other code can set, and unloads its scene once that priority is NotRequired and no
 * transition-out is in progress. TransitionIn and TransitionOut activate or wind down the scene,
 * notify its hierarchy through broadcast messages and the game event manager, and run inspector
 * events. The m_transitioningOut flag links TransitionOut, TransitionOutComplete and UpdateAlways,
 * so a scene is not unloaded in the middle of a transition.
 */
using FullInspector;
using SeldeVik;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using BRIBERO;

[ExecuteInEditMode]
public class ScenePackage : BaseBehavior
{
    [Serializable]
    public class FtueStatePriority
    {
        public FtueStoreState.FTUEState m_state;
        public FtueStoreState.FTUEState m_endState;
        public PriorityType m_priority = PriorityType.NotSet;
    }

    public enum PriorityType
    {
        NotRequired,
        PendingDiscard,
        NotYetRegistered,
        Preload,
        RequiredByCurrent,
        Current,
        Permanent,
        PreloadPermanent,
        PreloadDemanded,
        PreloadPermanentDemanded,
        NotSet
    }

    [Serializable]
    public class CacheScene
    {
        public string m_identifier;
        public PriorityType m_priority;
        public FtueStatePriority[] m_ftueStatePriorities;
        public bool m_neededInTraining;
        public bool m_neededInRehearsal;
        public bool m_neededInLiveShow;
        public PriorityType m_ftuePriority = PriorityType.NotSet;
    }

    public PriorityType Priority { get; set; }

    [SerializeField]
    private bool m_transitionOutTakesTime;

    public bool m_transitionInOnBeat;

    public bool m_transitionOutOnBeat;

    [SerializeField]
    private EnableScene m_enableScene;

    [SerializeField]
    public CacheScene[] m_cacheScenes;

    [SerializeField]
    public GameObject[] m_objectsToDestroyIfNotCurrentScene;

    [SerializeField]
    private UnityEvent m_transitionInEvent;

    [SerializeField]
    private UnityEvent m_transitionOutEvent;

    public bool m_startDisabled;

    private bool m_transitioningOut;

    public bool m_hideSceneWhenStreaming = true;

    public bool ShuttingDown { get; set; }

    private void Awake()
    {
        // Set here so the priority reads NotYetRegistered from the first frame, before
        // RegisterWithManager runs in Start.
        Priority = PriorityType.NotYetRegistered;
    }

    private void Start()
    {
        RegisterWithManager();
        if (m_objectsToDestroyIfNotCurrentScene != null)
        {
            for (int i = 0; i < m_objectsToDestroyIfNotCurrentScene.Length; i++)
            {
                // Every listed object is destroyed on Start, with no check of which scene is
                // current.
                UnityEngine.Object.Destroy(m_objectsToDestroyIfNotCurrentScene[i]);
            }
        }
        // Unity's bool conversion is false for a missing or destroyed EnableScene.
        if ((bool)m_enableScene)
        {
            m_enableScene.EnableScenes();
        }
    }

    public void UpdateAlways()
    {
        // Skipped while m_transitioningOut is set, so a scene that is still transitioning out is
        // not unloaded.
        if (PriorityType.NotRequired == Priority && !m_transitioningOut)
        {
            UnRegisterFromManager();
        }
    }

    public void TransitionIn()
    {
        BratazoHelper.TransitionIn(base.gameObject.name);
        CameraCompositor.Instance.RescaleResolution();
        base.gameObject.SetActive(true);
        // FindObjectsOfType searches all loaded scenes, and each capture coroutine runs on this
        // package.
        SingleFrameReflection[] array = UnityEngine.Object.FindObjectsOfType<SingleFrameReflection>();
        for (int i = 0; i < array.Length; i++)
        {
            StartCoroutine(array[i].CaptureFrame());
        }
        base.gameObject.BroadcastMessage("OnSceneTransitionIn", SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.SceneTransitionIn);
        // Clearing the flag here lets a later TransitionOut run its events again after a
        // transition-out that never completed.
        m_transitioningOut = false;
        if (m_transitionInEvent != null)
        {
            m_transitionInEvent.Invoke();
        }
        AssignLightmap component = base.gameObject.GetComponent<AssignLightmap>();
        if (component != null)
        {
            component.AssignLightmaps();
        }
    }

    public void TransitionOut()
    {
        BratazoHelper.TransitionOut(base.gameObject.name);
        GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.SceneTransitionOut);
        // The game event and the broadcast go out on every call; only the first call of a
        // transition-out passes the m_transitioningOut guard.
        base.gameObject.BroadcastMessage("OnSceneTransitionOut", SendMessageOptions.DontRequireReceiver);
        if (!m_transitioningOut)
        {
            m_transitioningOut = true;
            if (m_transitionOutEvent != null)
            {
                m_transitionOutEvent.Invoke();
            }
            // A scene already marked NotRequired with no timed transition-out completes and
            // unloads at once, and its lightmaps are not destroyed here.
            if (PriorityType.NotRequired == Priority && !m_transitionOutTakesTime)
            {
                TransitionOutComplete();
                return;
            }
            AssignLightmap component = base.gameObject.GetComponent<AssignLightmap>();
            if (component != null)
            {
                component.Destroy();
            }
        }
    }

    public void TransitionOutComplete()
    {
        BratazoHelper.TransitionOutComplete(base.gameObject.name);
        m_transitioningOut = false;
        // Clearing m_transitioningOut also lets UpdateAlways unload the scene if its priority
        // becomes NotRequired later.
        if (PriorityType.NotRequired == Priority)
        {
            UnRegisterFromManager();
        }
    }

    private void RegisterWithManager()
    {
        Singleton<ScenePackageManager>.Instance.RegisterScene(this);
    }

    private void UnRegisterFromManager()
    {
        ShuttingDown = true;
        if (Singleton<ScenePackageManager>.Instance != null)
        {
            Singleton<ScenePackageManager>.Instance.UnregisterScene(this);
        }
        // The scene unloaded is the one named after this GameObject, so the package's object must
        // carry its scene's name.
        SceneManager.UnloadScene(base.gameObject.name);
    }
}
