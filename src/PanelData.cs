using UnityEngine;

/// <summary>
/// Inspector-side settings for a panel opened from a popup; subclasses only exist so each purchase
/// case can be found by component type.
/// </summary>
public class PanelData : MonoBehaviour
{
    public GameObject m_panelObject;        // The panel we open from the main popup window
    public string m_localiseId;             // Which id should we use to fetch the text from the localise file
    public bool m_disableScreenOverlay;     // Opening some panels we want to disable the screen overlay, for example bundle window so the user doesn't get confused
}
