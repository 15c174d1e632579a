/*
 * Each frame maps the rotating root's local Y angle, in degrees from 0 to 360, through the curve
 * and writes the result to the animator's LookAt float.
 */
using UnityEngine;

public class WardrobeAnimCharacterLookAt : MonoBehaviour {

    public Animator m_anim;
    public Transform m_rotatingCharacterRoot;
    public AnimationCurve m_lookAtValueCurve;

    public float m_yRot;
    public float m_blendVal;

    public int m_lookAtFloat = Animator.StringToHash("LookAt");

	void Update () {
        m_yRot = m_rotatingCharacterRoot.localEulerAngles.y;
        m_blendVal = m_lookAtValueCurve.Evaluate(m_yRot);
        m_anim.SetFloat(m_lookAtFloat, m_blendVal);
	}
}
