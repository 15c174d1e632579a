/*
 * Stores whether the microgame was won on the active dilemma.
 */
using UnityEngine;

public class MicrogameResult : MonoBehaviour 
{
	public void WonMicrogame(bool won)
	{
		DilemmaManager.Instance.ActiveDilemma.WonMicrogame = won;
	}
}
