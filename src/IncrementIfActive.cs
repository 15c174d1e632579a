/*
 * Advances the FTUE scene's sub-state or super-state only while this object is active in the
 * hierarchy. It then deactivates the object, so a repeat call does nothing.
 */
using UnityEngine;

public class IncrementIfActive : MonoBehaviour
{
	[SerializeField]
	private GameObject m_FTUESceneManager;
	
	public void IncreaseSubstateIfActive ()
	{
		if(gameObject.activeInHierarchy)
		{
			m_FTUESceneManager.GetComponent<FtueScene>().TriggerIncrementSubState();
			gameObject.SetActive(false);
		}
	}

	public void IncreaseSuperstateIfActive ()
	{
		if(gameObject.activeInHierarchy)
		{
			m_FTUESceneManager.GetComponent<FtueScene>().IncrementSuperState();
			gameObject.SetActive(false);
		}
	}
}
