using UnityEngine;
using System;

public class PlayerOverrideIdle : StateMachineBehaviour {

    public DanceScript.DanceType m_danceType;


    /// <summary>
    /// This method will be called first.
    /// </summary>
    /// <param name="animator">The animator to update.</param>
    /// <param name="stateInfo">Info on the state the system is in.</param>
    /// <param name="layerIndex">Index of the layer the state is, 0 is base.</param>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // The hash is recomputed on each entry and is the same every time.
        int turnOnArmCorrective = Animator.StringToHash("TurnOnArmCorrective"); 

        // Only Jive turns the arm corrective on; every other type turns it off, so entry always
        // overwrites the previous value.
        switch (m_danceType) {
            case DanceScript.DanceType.Jive:
                animator.SetBool(turnOnArmCorrective, true);
                break;
            default:
                animator.SetBool(turnOnArmCorrective, false);
                break;
        }
    }
}
