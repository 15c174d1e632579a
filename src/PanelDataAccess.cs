/*
 * Plain copy of a PanelData component's panel, localisation id and overlay flag; subclasses fill
 * it through Set, and ToString summarises it.
 */
using UnityEngine;

public class PanelDataAccess
{
    public GameObject m_panelObject;
    public string m_localiseId;
    public bool m_disableScreenOverlay;

    protected void Set(PanelData panelData)
    {
        m_panelObject = panelData == null ? null : panelData.m_panelObject;
        m_localiseId = panelData == null ? null : panelData.m_localiseId;
        // A null source clears all three fields, leaving the overlay flag false.
        m_disableScreenOverlay = panelData == null ? false : panelData.m_disableScreenOverlay;
    }

    public override string ToString()
    {
        return string.Format("panelObject='{0}', localiseId='{1}'", m_panelObject != null ? m_panelObject.name : "null", m_localiseId);
    }
}
