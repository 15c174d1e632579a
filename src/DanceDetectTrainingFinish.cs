using UnityEngine;

/// <summary>
/// This script is used to detect if we are at the end of the animation.
/// It sets the "TrainingFinish" to true when we are.
/// </summary>
public class DanceDetectTrainingFinish : StateMachineBehaviour {
		/// <summary>
		/// The training finish hash.
		/// </summary>
		private int m_trainingFinish = Animator.StringToHash("TrainingFinish");

		/// <summary>
		/// On the update, we need to set the training finish bool to true if we
		/// are at the end of the animation.
		/// </summary>
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // normalizedTime counts loops in its whole part, so on a looping state this stays true
        // after the first pass; the bool is only ever set here.
        if (stateInfo.normalizedTime > 0.99f) {
            animator.SetBool(m_trainingFinish, true);
        }
    }
}
