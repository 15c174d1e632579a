/*
 * Binds a string key to a ParticleTransitionObject so GetFirstOrDefault can find it by key suffix,
 * with an empty key serving as fallback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ParticleTransitionObjectRecord : IKeyValuePair<ParticleTransitionObject>
{
    public string Key;
    public ParticleTransitionObject TransitionObject;

    public string GetKey()
    {
        return Key;
    }

    public ParticleTransitionObject GetValue()
    {
        return TransitionObject;
    }

}
