/*
 * Fires the inspector-assigned m_eventUpdata listeners once on every frame from Update.
 */
using UnityEngine;
using UnityEngine.Events;

public class FtueCameraBugFix:MonoBehaviour{

	public UnityEvent m_eventUpdata;


	void Start () {
	}

	void Update () {
		m_eventUpdata.Invoke ();
	}
}
