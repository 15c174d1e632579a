/*
 * Each time the object is enabled, builds one row per reward of the active dilemma's result. It
 * clones a hidden template row and fills the clone's text and icon, and destroys those rows again
 * when the object is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class DilemmaResultMultiPopulator : MonoBehaviour 
{
	public GameObject m_referenceObject;

	/// <summary>
	/// Clones owned by this component; Depopulate destroys them and forgets them.
	/// </summary>
	private List<GameObject> m_createdObjects = new List<GameObject>();
	
	private void Start()
	{
		//turn off the base object
		m_referenceObject.SetActive(false);
	}
	
	// Use this for initialization
	private void OnEnable() 
	{
        DilemmaInstance dilemma = DilemmaManager.Instance.ActiveDilemma;

        Populate(dilemma);
	}
	
	private void OnDisable()
	{
		Depopulate();
	}

    private void Populate(DilemmaInstance dilemma)
	{
        //setup the results 
        Dilemma.Choice.Result result = dilemma.GetResult();
        if (result == null)
        {
            return; // the dilemma result returns a null, not sure why.
        }

        // Clears rows left from an earlier fill so the rewards are not listed twice.
        if (m_createdObjects.Count > 0)
        {
            Depopulate();
        }

		//spawn the text
		for (int rewardIndex = 0, numRewards = result.m_rewards.Count; rewardIndex < numRewards; rewardIndex++)
		{
			GameObject spawnObject = Instantiate(m_referenceObject) as GameObject;
			m_createdObjects.Add(spawnObject);
			spawnObject.SetActive(true);
			
            spawnObject.GetComponent<DilemmaResultStringPopulator>().Populate(dilemma, result.m_rewards[rewardIndex]);
            spawnObject.GetComponent<DilemmaResultImagePopulator>().Populate(dilemma, result.m_rewards[rewardIndex]);
			
			// Parenting under the template's parent with worldPositionStays false makes each clone
			// a sibling laid out like the template.
			spawnObject.transform.SetParent(m_referenceObject.transform.parent, false);
		}
	}

	private void Depopulate()
	{
		for (int i = 0; i < m_createdObjects.Count; i++)
		{
			Destroy(m_createdObjects[i]);
		}
		
		m_createdObjects.Clear();
	}
}
