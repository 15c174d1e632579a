using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple trigger to be owned by an animation that will callback to a listener.
/// </summary>
public class AnimationTrigger : MonoBehaviour
{
    [SerializeField]
    private List<AnimationTriggerReference> m_Triggers;

    public void TriggerAnimationEvent(string name)
    {
        // Only the first entry with a matching name runs; later entries with the same name are
        // skipped.
        foreach(AnimationTriggerReference r in m_Triggers)
        {
            if(r != null && r.Name == name && r.Event != null)
            {
                r.Event.Invoke();
                break;
            }
        }
    }
    [System.Serializable]
    public class AnimationTriggerReference
    {
        public string Name;
        public UnityEvent Event;
    }
}
