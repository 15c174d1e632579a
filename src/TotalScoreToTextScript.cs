/*
 * Shows the player's fan count in this object's Text on Awake unless disabled, using FormatFans to
 * shorten large values.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class TotalScoreToTextScript : MonoBehaviour
{
    [Inject]
    private PlayerProfile m_playerProfile;

    [SerializeField]
    private bool m_usePlayerScoreOnAwake = true;

    void Awake()
    {
        if (m_usePlayerScoreOnAwake)
        {
            long fans = m_playerProfile.Fans;
            GetComponent<Text>().text = "" + FormatFans(fans);
        }
    }

    /// <summary>
    /// Below 100,000 the full number is shown; below a million it is truncated to thousands, so
    /// 999,999 gives "999k". Each comma in the custom format divides by 1,000, so 1,234,567 gives
    /// "1.23m" and 2,500,000,000 gives "2.50b".
    /// </summary>
    static public string FormatFans(long fans)
    {
        if(fans < 100000)
        {
            return fans.ToString();
        }
        if(fans < 1000000)
        {
            long roundedFans = fans / 1000;
            return string.Format("{0}k", roundedFans);
        }
        if(fans < 1000000000)
        {
            return string.Format("{0:#,,.00}m", fans);
        }
        return string.Format("{0:#,,,.00}b", fans);
    }
}
