/*
 * Raises static events when an animator enters or exits a state that carries this behaviour;
 * because the events are static, every subscriber hears every such state.
 */
using System;
using UnityEngine;

public class ShowAnimStateListener : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnShowStateStart != null)
        {
            OnShowStateStart();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnShowStateEnd != null)
        {
            OnShowStateEnd();
        }
    }

    public static event Action OnShowStateStart;

    public static event Action OnShowStateEnd;
}
