using System;
using FullInspector.Internal;
using UnityEngine;

namespace FullInspector.Generated {
    /// <summary>
    /// Generated class for UnityEngine.Events.UnityEvent`2[System.String,System.Text.StringBuilder]
    /// </summary>
    [Serializable]
    public class Generated_UnityEngine_Events_UnityEvent_string_System_Text_StringBuilder__NoGenerics : global::UnityEngine.Events.UnityEvent<System.String,System.Text.StringBuilder> {
    }

    
    /// <summary>
    /// MonoBehaviour storage for UnityEngine.Events.UnityEvent`2[System.String,System.Text.StringBuilder]
    /// </summary>
    [AddComponentMenu("")]
    public class Generated_UnityEngine_Events_UnityEvent_string_System_Text_StringBuilder__MonoBehaviourStorage
        : fiPropertyDrawerMonoBehaviorContainer<Generated_UnityEngine_Events_UnityEvent_string_System_Text_StringBuilder__NoGenerics> {
    }
}
