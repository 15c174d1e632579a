using UnityEngine;
using UnityEngine.UI;

public class ForceDisable : MonoBehaviour
{
    [SerializeField]
    private GameObject m_disableObj;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Runs every frame, so the object is turned off again whenever anything turns it on.
        if(m_disableObj.activeInHierarchy)
        {
            m_disableObj.SetActive(false);
        }
	}
}
