using UnityEngine;

public class AnimationSpeedTest : MonoBehaviour {

	public Animator m_femaleAnimator;
	
	// Update is called once per frame
	void Update () {
		// Logs AnimationSpeed every frame. The controller must define that parameter.
		Debug.Log(m_femaleAnimator.GetFloat("AnimationSpeed"));
	}
}
