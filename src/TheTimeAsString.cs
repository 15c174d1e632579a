/*
 * Shows GameManager's current time, in local time, on this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TheTimeAsString : MonoBehaviour
{
    private       string m_theTimeString;
    public        Text   m_theTime;

    void Update()
    {
        // "H:mm" gives a 24-hour clock without a leading zero, e.g. "9:05" or "21:05".
        var timeString = GameManager.GetCurrentTime().ToLocalTime().ToString("H:mm");
        GetComponent<Text>().text = timeString;
    }
}
