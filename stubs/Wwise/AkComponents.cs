// Stand-in for the Wwise audio engine: the components AkUnityEventHandler and AkInitializer.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of components that act on triggers: HandleEvent runs on Awake, Start or OnDestroy when
/// triggerList holds that trigger's id; other ids run when Trigger(id, gameObject) is called.
/// </summary>
public abstract class AkUnityEventHandler : MonoBehaviour
{
    public const int AWAKE_TRIGGER_ID = 1151176110;
    public const int START_TRIGGER_ID = 1281810935;
    public const int DESTROY_TRIGGER_ID = -358577003;

    public delegate void TriggerDelegate(GameObject in_gameObject);

    public List<int> triggerList = new List<int>() { START_TRIGGER_ID };
    public bool useOtherObject = false;

    readonly Dictionary<int, TriggerDelegate> m_triggers = new Dictionary<int, TriggerDelegate>();

    public abstract void HandleEvent(GameObject in_gameObject);

    protected virtual void Awake()
    {
        RegisterTriggers(triggerList, HandleEvent);
        if (triggerList.Contains(AWAKE_TRIGGER_ID)) HandleEvent(null);
    }

    protected virtual void Start()
    {
        if (triggerList.Contains(START_TRIGGER_ID)) HandleEvent(null);
    }

    protected virtual void OnDestroy()
    {
        UnregisterTriggers(triggerList, HandleEvent);
        if (triggerList.Contains(DESTROY_TRIGGER_ID)) HandleEvent(null);
    }

    protected void RegisterTriggers(List<int> in_triggerList, TriggerDelegate in_delegate)
    {
        foreach (int id in in_triggerList)
        {
            TriggerDelegate d;
            m_triggers.TryGetValue(id, out d);
            m_triggers[id] = d + in_delegate;
        }
    }

    protected void UnregisterTriggers(List<int> in_triggerList, TriggerDelegate in_delegate)
    {
        foreach (int id in in_triggerList)
        {
            TriggerDelegate d;
            if (m_triggers.TryGetValue(id, out d)) m_triggers[id] = d - in_delegate;
        }
    }

    public void Trigger(int in_triggerId, GameObject in_gameObject)
    {
        TriggerDelegate d;
        if (m_triggers.TryGetValue(in_triggerId, out d) && d != null) d(in_gameObject);
    }
}

/// <summary>The sound engine's scene component: delivers queued callbacks every frame.</summary>
public class AkInitializer : MonoBehaviour
{
    void LateUpdate()
    {
        AkCallbackManager.PostCallbacks();
    }

    /// <summary>Where installed sound packages live: "Audio" under the persistent data path.</summary>
    public static string GetInstallAudioPathAndroid()
    {
        return Path.Combine(Application.persistentDataPath, "Audio");
    }
}
