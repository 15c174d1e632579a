using UnityEngine;
using System;

/// <summary>
/// Sets InIdle on entering the state this behaviour is attached to; nothing here clears it.
/// </summary>
public class DanceEnterIdle : StateMachineBehaviour {

    /// <summary>
    /// The hash is computed once per instance.
    /// </summary>
    private int m_inIdleHash = Animator.StringToHash("InIdle");

    /// <summary>
    /// This method will be called first.
    /// </summary>
    /// <param name="animator">The animator to update.</param>
    /// <param name="stateInfo">Info on the state the system is in.</param>
    /// <param name="layerIndex">Index of the layer the state is, 0 is base.</param>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.SetBool(m_inIdleHash, true);
    }
}
