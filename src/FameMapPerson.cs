/*
 * A map marker that exposes its info popup and colours its border by podium position.
 */
using UnityEngine;

public class FameMapPerson : MonoBehaviour
{
    [SerializeField]
    private FameMapPersonInfo m_infoDisplay;

    public UnityEngine.UI.Image m_border;

    public Color32 m_gold;
    public Color32 m_silver;
    public Color32 m_bronze;

    public FameMapPersonInfo InfoDisplay
    {
        get
        {
            return m_infoDisplay;
        }
    }

    /// <summary>
    /// Positions 1, 2 and 3 use the gold, silver and bronze colours set in the Inspector; every
    /// other value, including 0 or negatives, gives black.
    /// </summary>
    public void SetBorderColour(int position)
    {
        if (position == 1)
        {
            m_border.color = m_gold;
        }
        else if (position == 2)
        {
            m_border.color = m_silver;
        }
        else if (position == 3)
        {
            m_border.color = m_bronze;
        }
        else
        {
            m_border.color = Color.black;
        }
    }
}
