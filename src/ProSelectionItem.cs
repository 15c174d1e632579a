/*
 * Public holder for an upgrade button and its cost text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProSelectionItem : MonoBehaviour
{
    // Swap dancer components
    public Button m_upgradeButton;
    public Text m_upgradeCost;
}
