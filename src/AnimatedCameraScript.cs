/*
 * Keeps this camera on an attached joint each LateUpdate, but holds it still on frames where the
 * joint jumps, treating that as a cut.
 */
using UnityEngine;

public class AnimatedCameraScript : MonoBehaviour {
	
	Vector3 m_prevPos;
	Quaternion m_prevOri;	
	
	public bool m_holdingCam;
	public float m_holdingCamTimer;
	
	public float m_cutDistanceThreshold;
	public Transform m_attachJoint;
	public float m_camTravel;
	public float m_maxCamTravel;
	public float m_cutHoldDuration;	
	
	// Use this for initialization
	void Start () {
	
	}
	
	
	void Update () {
	
	}
	
	void LateUpdate(){
		
		// This is a squared distance, so the threshold is squared too: 4 cuts on moves of 2 units
		// or more.
		m_camTravel = (m_prevPos - m_attachJoint.position).sqrMagnitude;
		
		if(m_camTravel < m_cutDistanceThreshold){
			transform.position = m_attachJoint.position;
			transform.rotation = m_attachJoint.rotation;			
		}
		
		m_prevPos = m_attachJoint.position;		
	}
}
