using UnityEngine;

/// <summary>
/// Marks a prop as belonging to one season. The manager reads this value.
/// </summary>
public class NPCSeasonalContentTag : MonoBehaviour {

    // set at design time in the editor for each prefab, this enum value corresponds to a threshold during which the seasonal content is available in the game.
    public NPCSeasonalContentManager.SeasonalContent m_seasonalContent;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
