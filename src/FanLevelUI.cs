/*
 * On start, shows the summed fan level on two labels and passes the fan count derived from it to a
 * localization tag variable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FanLevelUI : MonoBehaviour
{
    [SerializeField]
    private Text m_fanLevelButtonText;
    [SerializeField]
    private Text m_fanLevelPopupText;
    [SerializeField]
    private I2Tags m_fansI2Tags;

    // Use this for initialization
    void Start()
    {
        int fanLevel = FanLevelManager.Instance.GetFanLevel();
        int fans = FanLevelManager.Instance.GetFansForFanLevel(fanLevel);

        m_fanLevelButtonText.text = fanLevel.ToString();
        m_fanLevelPopupText.text = fanLevel.ToString();

        m_fansI2Tags.SetVariable("FANS_AMOUNT", fans.ToString(), false);
    }
}
