/*
 * A hidden container component that stores a StarPointTargets value for property drawers.
 */
using FullInspector.Internal;
using UnityEngine;

namespace FullInspector.Generated {
    [AddComponentMenu("")]
    public class Generated_StarPointTargets_MonoBehaviourStorage
        : fiPropertyDrawerMonoBehaviorContainer<StarPointTargets> {
    }
}
