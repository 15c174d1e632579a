using UnityEngine;

/// <summary>
/// Poses a limb each frame by aiming the middle joint at the target and snapping the end joint onto
/// it.
/// </summary>
public class AnimIkScript : MonoBehaviour {
	
	private Vector3 m_IkPosition;
	private Quaternion m_IkRotation;
	
	private Transform m_limbStart;
	private Transform m_limbMid;
	public Transform m_limbEnd;
	public Transform m_ikTarget;
	public Vector3 m_aimRotateOffset;
	
	// Use this for initialization
	void Start () {
		
		// helps find the limb
		m_limbMid = m_limbEnd.parent;
		m_limbStart = m_limbMid.parent;		
	}
	
	
	void Update () {
	
	}
	
	/// <summary>
	/// Runs in LateUpdate so this pose overrides what the Animator wrote this frame.
	/// </summary>
	void LateUpdate () {
		// look at Ik target
		// rotate to offset and IK target
		m_limbMid.LookAt(m_ikTarget, m_ikTarget.forward);
		// Rotate defaults to local space, so the offset is applied relative to the aimed joint.
		m_limbMid.Rotate(m_aimRotateOffset);
		
		// move the end limb
		m_limbEnd.position = m_ikTarget.position;
		m_limbEnd.rotation = m_ikTarget.rotation;	
		
	}
}
