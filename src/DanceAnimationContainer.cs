/*
 * On Start, finds the scene's DanceControl and swaps the controllers of its male and female
 * animators for this object's. If the female animator already had a controller, each layer's
 * current state and normalised time carry over to the new controller; otherwise the controllers
 * are only assigned and BeginDanceAnimation is called.
 */
using UnityEngine;

public class DanceAnimationContainer : MonoBehaviour {

	public Animator m_maleAnimator;
	public Animator m_femaleAnimator;

	void Start(){
		DanceControl danceControl = GameObject.FindObjectOfType<DanceControl> ();
		if (danceControl != null) {

            // The female animator alone decides the mode for both animators.
            bool overrideState = danceControl.m_femaleAnim.runtimeAnimatorController == null;
            bool overrideAnimState = !overrideState;

			Replace(danceControl.m_femaleAnim, m_femaleAnimator, overrideAnimState);
			Replace(danceControl.m_maleAnim, m_maleAnimator, overrideAnimState);

			if (overrideState) {
				danceControl.BeginDanceAnimation ();
			}
		}
	}

	void Replace(Animator inScene, Animator replacement, bool CopyAnimState){
		if (CopyAnimState) {
			//get current state info
			AnimatorStateInfo[] stateInfo = new AnimatorStateInfo[inScene.layerCount];
			for (int i = 0; i < inScene.layerCount; i++) {
				stateInfo [i] = inScene.GetCurrentAnimatorStateInfo (i);
			}

			//apply new controller
			inScene.runtimeAnimatorController = null;
			inScene.runtimeAnimatorController = replacement.runtimeAnimatorController;
			//update to get valid state info
			inScene.Update (0.0f); 

			//apply old state
			for (int i = 0; i < inScene.layerCount; i++) {
				// Play re-enters each saved state by hash at its normalised time; the Update after
				// it applies the change now rather than next frame.
				inScene.Play (stateInfo [i].fullPathHash, i, stateInfo [i].normalizedTime);
			}
			inScene.Update (0.0f);
		} else {
			inScene.runtimeAnimatorController = replacement.runtimeAnimatorController;
		}
	}
}
