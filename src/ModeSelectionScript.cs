/*
 * Each public method stores its mode on the shared GameManager singleton, then calls
 * ResetFlowAndScore, with the mode always set before the reset.
 */
using UnityEngine;
public class ModeSelectionScript : MonoBehaviour
{

    public void SelectModeA()
    {
        GameManager.Instance.SelectedGameMode = GameManager.GameMode.A;
        GameManager.Instance.ResetFlowAndScore();

    }

    public void SelectModeB()
    {
        GameManager.Instance.SelectedGameMode = GameManager.GameMode.B;
        GameManager.Instance.ResetFlowAndScore();
    }

}
