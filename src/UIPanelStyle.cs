/*
 * Empty component: Start and Update have no bodies.
 */
using UnityEngine;

public class UIPanelStyle : MonoBehaviour {
	
	void Start () 
	{
	}

	void Update () {
	}
}
