using System;
using UnityEngine;

public class DanceStartFiller : StateMachineBehaviour {
    private int m_fillerAnimTriggered = Animator.StringToHash("FillerAnimTriggered");

    /// <summary>
    /// This method will be called first.
    /// </summary>
    /// <param name="animator">The animator to update.</param>
    /// <param name="stateInfo">Info on the state the system is in.</param>
    /// <param name="layerIndex">Index of the layer the state is, 0 is base.</param>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Marks that the filler state was entered; the bool stays true until something resets it.
        animator.SetBool(m_fillerAnimTriggered, true);
    }
}
