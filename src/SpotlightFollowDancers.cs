/*
 * Each frame turns this object to face the midpoint between the two dancer objects. Both
 * references are read without null checks.
 */
using UnityEngine;

public class SpotlightFollowDancers : MonoBehaviour {

	private Vector3 m_target;
	private Vector3 m_malePosition;
    private Vector3 m_femalePosition;
    
    public GameObject m_maleDancerPosition;
    public GameObject m_femaleDancerPosition;
    
	// Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_malePosition = m_maleDancerPosition.transform.position;
        m_femalePosition = m_femaleDancerPosition.transform.position;
        
        // Midpoint example: dancers at (0,0,0) and (2,0,4) give a target of (1,0,2).
        m_target = (m_malePosition + m_femalePosition)/2;
        transform.LookAt(m_target);

	}
}
