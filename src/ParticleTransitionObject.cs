using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Represents a single particle visual, to be created at most once instance at a time
/// </summary>
[System.Serializable]
public class ParticleTransitionObject
{
    /// <summary>
    /// Visual of the effect
    /// </summary>
    public GameObject Effect;

    /// <summary>
    /// Time it should take for the object to travel the given path
    /// </summary>
    public float Duration;

    /// <summary>
    /// Path used
    /// </summary>
    public string PathKey;

    /// <summary>
    /// When the effect is spawner, will cause a generic animation trigger on the source
    /// </summary>
    public string SourceStartTrigger;

    /// <summary>
    /// The source will send one of these signals after a successfull particle that was spawned
    /// </summary>
    public string SourceEndTrigger;

    /// <summary>
    /// After the effect has been spawned and started its transition
    /// </summary>
    public UnityEvent StartEvent;

    /// <summary>
    /// When this effect has reached its destination
    /// </summary>
    public UnityEvent EndEvent;
}
