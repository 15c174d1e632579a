using UnityEngine;


/// <summary>
/// Hides every tagged prop that does not belong to the active season. With None, all tagged props
/// are hidden.
/// </summary>
public class NPCSeasonalContentManager : MonoBehaviour {
    //default is none
    public enum SeasonalContent{
        None,
        Halloween,
        Christmas
    }

    // set at design time in the editor for each prefab, this enum value corresponds to a threshold during which the seasonal content is available in the game.
    public SeasonalContent m_currentSeasonalEvent;

    // Use this for initialization
    void Start () {
        // This only finds active objects. Tags on inactive objects are left unchanged.
        NPCSeasonalContentTag[] seasonalTags = FindObjectsOfType(typeof(NPCSeasonalContentTag)) as NPCSeasonalContentTag[];
        foreach(NPCSeasonalContentTag tag in seasonalTags)
        {
            switch(m_currentSeasonalEvent)
            {
                case SeasonalContent.None:
                tag.gameObject.SetActive(false);
                break;

                case SeasonalContent.Halloween:
                if(tag.m_seasonalContent != SeasonalContent.Halloween)
                {
                    tag.gameObject.SetActive(false);
                }
                break;

                case SeasonalContent.Christmas:
                if(tag.m_seasonalContent != SeasonalContent.Christmas)
                {  
                    tag.gameObject.SetActive(false);
                }
                break;

                default:
                tag.gameObject.SetActive(false);
                break;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
