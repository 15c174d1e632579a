/*
 * Hooks the dance costume buttons so a click records on the GameManager singleton that the player
 * made a costume decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CostumeForDance : MonoBehaviour
{
    public List<Button> m_buttons;

    void Start()
    {
        // Only the first min(buttons, costumes) buttons get a listener. For example, 4 buttons and
        // 3 costumes leave the fourth inert.
        int numOfCostumes = Math.Min(m_buttons.Count, BRIBERO.Singleton<GameManager>.Instance.m_costumesToChooseFrom.Length);
        for (int costumeIndex = 0; costumeIndex < numOfCostumes; ++costumeIndex)
        {
            m_buttons[costumeIndex].onClick.AddListener(() => CostumeSelected(costumeIndex));
        }
    }

    void CostumeSelected(int costumeIndex)
    {
        BRIBERO.Singleton<GameManager>.Instance.PlayerDecisionCostumesMade = true;
    }
}
