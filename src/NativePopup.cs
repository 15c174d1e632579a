/*
 * Shows a localised dialog through a static Android Java method and turns the button pressed into
 * UnityEvents. OpenNativePopup translates the four texts, opens the dialog and starts a per-frame
 * poll of the Java result on a shared coroutine host. Once the poll sees a non-zero result it
 * calls OnNativePopupResult, which runs the matching actions and clears the static NativePopupOpen
 * flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



public class NativePopup : MonoBehaviour
{

    [SerializeField]
    private string m_title;
    [SerializeField]
    private string m_body;
    [SerializeField]
    private string m_button1Text;
    [SerializeField]
    private string m_button2Text;

    [SerializeField]
    private GameObject m_editorDialog;
    [SerializeField]
    private Text m_editorTitle;
    [SerializeField]
    private Text m_editorBody;
    [SerializeField]
    private Button m_editorButton1;
    [SerializeField]
    private Text m_editorButton1Text;
    [SerializeField]
    private Button m_editorButton2;
    [SerializeField]
    private Text m_editorButton2Text;

    [SerializeField]
    private UnityEvent m_button1Actions;
    [SerializeField]
    private UnityEvent m_button2Actions;

    [SerializeField]
    private I2Tags m_i2Tags;

    private bool m_editorConnected;

    private const string packageName = "com.valdaro.Custom";
    private const string className = "NativePopup";

    /// <summary>
    /// Static, so it is shared by all popups and reflects whichever was opened or answered last.
    /// </summary>
    public static bool NativePopupOpen {get;set;}

    // Start is called before the first frame update
    void Start()
    {
        if (m_editorDialog != null)
        {
            m_editorDialog.SetActive(false);
        }
    }

    public void OpenNativePopup()
    {
        string title = DynamicLocalize.Translate(m_title, m_i2Tags);
        string body = DynamicLocalize.Translate(m_body, m_i2Tags);
        string button1 = DynamicLocalize.Translate(m_button1Text, m_i2Tags);
        string button2 = DynamicLocalize.Translate(m_button2Text, m_i2Tags);

        // An empty translation becomes null, so the Java call gets null for that button instead of
        // an empty label.
        if (string.IsNullOrEmpty(button1))
        {
            button1 = null;
        }

        if (string.IsNullOrEmpty(button2))
        {
            button2 = null;
        }

        AndroidJavaObject currentActivity = BRIBERO.AssetBundles.Utility.GetAndroidCurrentActivity();

        // The order must match the Java method's parameters: activity, title, body, then the two
        // button labels.
        object[] parameters = new object[5]{
            currentActivity,
            title,
            body,
            button1,
            button2
        };

        BRIBERO.AssetBundles.Utility.CallAndroidStaticVoidFunction("com.valdaro.Custom", "NativePopup",
            "ShowDialogPopup", parameters);

        // The poll runs on the singleton host, so it keeps running while this object is disabled.
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(AndroidMonitorPopup());
        NativePopupOpen = true;
    }

    /// <summary>
    /// Only "1" and "2" run actions. Any other result runs nothing but still clears
    /// NativePopupOpen.
    /// </summary>
    public void OnNativePopupResult(string result)
    {
        // POSITIVE 1
        // NEGATIVE 2

        if (result == "1")
        {
            if (m_button1Actions != null)
            {
                m_button1Actions.Invoke();
            }
        }

        if (result == "2")
        {
            if (m_button2Actions != null)
            {
                m_button2Actions.Invoke();
            }
        }
        NativePopupOpen = false;
    }

    private IEnumerator AndroidMonitorPopup()
    {
        int result = 0;
        do
        {
            // A result of zero means no answer yet: each zero read waits one frame, and the first
            // non-zero value ends the loop.
            result = BRIBERO.AssetBundles.Utility.CallAndroidStaticCustomFunction<int>("NativePopup", "Result",
                 0);
            if (result == 0)
            {
                yield return null;
            }
        } while (result == 0);

        OnNativePopupResult(result.ToString());
    }
}
