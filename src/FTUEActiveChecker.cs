/*
 * Turns on a target object depending on whether a checker object is active in the hierarchy, one
 * method for each case; neither method ever disables the target.
 */
using UnityEngine;

public class FTUEActiveChecker : MonoBehaviour {

    [SerializeField] private GameObject m_checkerObject = null;
    [SerializeField] private GameObject m_objectToEnable = null;

    public void EnableIfNotFTUE()
    {
        if (m_checkerObject.gameObject.activeInHierarchy == false)
        {
            m_objectToEnable.SetActive(true);
        }
    }

    public void EnableIfFTUE()
    {
        if (m_checkerObject.gameObject.activeInHierarchy == true)
        {
            m_objectToEnable.SetActive(true);
        }
    }

}
