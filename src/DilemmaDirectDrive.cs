/*
 * Offers two calls that switch DilemmaManager's active dilemma to its stored core-loop or red-room
 * entry.
 */
using UnityEngine;

public class DilemmaDirectDrive : MonoBehaviour {

	public void SetActiveDilemmaToCoreLoop()
	{
		DilemmaManager.Instance.ActiveDilemma = DilemmaManager.Instance.m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop];
	}
	
	public void SetActiveDilemmaToRedRoom()
	{
		DilemmaManager.Instance.ActiveDilemma = DilemmaManager.Instance.m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC];
	}
}
