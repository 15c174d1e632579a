/*
 * Builds a prefilled support email from the player's profile and device details, then hands a
 * mailto link to the platform's mail handler through Application.OpenURL.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ContactUs : MonoBehaviour
{
    private string emailAddress =  "support@studio.example";

    public void SendEmail() 
    {
        // Subject and body are escaped separately, so their spaces, newlines and ampersands cannot
        // break the query string.
        var subject = MyEscapeURL(PlayerProfile.Instance.PlayerName + " Support");
        var body = MyEscapeURL("\n\n\n\nPlease do not erase the details below or the support team will be unable to assist you" +
                                "\nUserID: " + PlayerProfile.Instance.Profile + 
                                "\nName: " + PlayerProfile.Instance.PlayerName +
                                "\nData: " + PlayerProfile.Instance.AnalyticsInfo.totalGoldBought + "/" + PlayerProfile.Instance.Fans + 
                                "\nVersion: " + Application.version + 
                                "\nDevice: " + SystemInfo.deviceModel + 
                                "\nOS: " + SystemInfo.operatingSystem +
                                "\nSKU: EVMERA");
        Application.OpenURL("mailto:"+emailAddress+"?subject="+subject+"&body="+body);
    }

    /// <summary>
    /// EscapeURL encodes spaces as '+', which mailto readers keep literally. A real '+' is already
    /// %2B, so only spaces change: "A B+C" becomes "A%20B%2BC".
    /// </summary>
    private string MyEscapeURL (string url)
    {
        return WWW.EscapeURL(url).Replace("+","%20");
    }
}
