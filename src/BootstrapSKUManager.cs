/*
 * Sets region-specific objects at start. UK and India objects are hidden, global objects are
 * shown, and USA objects are shown only when the system language is English. Null arrays and null
 * entries are skipped, except that the USA array itself has no null check.
 */
using FullInspector;
using UnityEngine;

public class BootstrapSKUManager : BaseBehavior {
    
    [SerializeField] public GameObject[] m_IndiaContent;
    [SerializeField] public GameObject[] m_USAContent;
    [SerializeField] public GameObject[] m_UKContent;
    [SerializeField] public GameObject[] m_GlobalContent;

	private void Start()
	{
        //hide UK contents
        if(m_UKContent !=  null)
        {
            // Hiding runs before showing, so an object listed both here and in the global or USA
            // array ends up with that later array's setting.
            foreach(GameObject go in m_UKContent)
            {
                if(go !=null)
                {
                    go.SetActive(false);
                }
            }
        }


        //hide India contents
        if(m_IndiaContent != null)
        {
            foreach (GameObject go in m_IndiaContent)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }

        //show global contents
        if(m_GlobalContent != null)
        {
            foreach(GameObject go in m_GlobalContent)
            {
                if(go !=null)
                {
                    go.SetActive(true);
                }
            }
        }

        //SHOW USA contents
        if ( Application.systemLanguage == SystemLanguage.English)
        {
            // The choice depends on the device language alone, so any device set to English shows
            // these objects, whatever its region.
            foreach (GameObject go in m_USAContent)
            {
                if (go != null)
                {
                    go.SetActive(true);
                }
            }
        }
        else
        {
            foreach (GameObject go in m_USAContent)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }        
    }
}
