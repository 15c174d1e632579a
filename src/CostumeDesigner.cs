/*
 * Shows or hides the costume designer object and this object's BoxCollider together, rechecking on
 * Start and whenever the application regains focus.
 */
using UnityEngine;

public class CostumeDesigner : MonoBehaviour
{
    public GameObject m_costumeDesigner;

    public bool m_recommendsPopup = false;

    public void UpdateCostumeDesignerVisibilty()
    {
        bool show = FtueStoreState.IsInFTUE();
        bool hasStockCostumesAvailable = show;

        // During FTUE, or while the popup flag is set, it is shown. Otherwise the manager's event
        // availability decides, and a missing manager hides it.
        if (MidWeekScheduleManager.Instance != null && !show && !m_recommendsPopup)
        {
            hasStockCostumesAvailable = MidWeekScheduleManager.Instance.IsEventCurrentlyAvailable();
        }
        else if (m_recommendsPopup)
        {
            hasStockCostumesAvailable = true;
        }

        m_costumeDesigner.SetActive(hasStockCostumesAvailable);
        GetComponent<BoxCollider>().enabled = hasStockCostumesAvailable;
    }

    void Start()
    {
        UpdateCostumeDesignerVisibilty();
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            UpdateCostumeDesignerVisibilty();
        }
    }

    /// <summary>
    /// Only stores the flag; visibility follows at the next update call.
    /// </summary>
    public void SetPopupActive(bool active)
    {
        m_recommendsPopup = active;
    }
}
