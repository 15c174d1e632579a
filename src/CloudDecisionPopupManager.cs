/*
 * Shows a popup comparing local and cloud save details when the injected player profile asks for a
 * cloud decision. The public methods, which UI buttons can call, write the player's choice back to
 * the profile as one of four actions. The handler stays attached only while the component is
 * enabled.
 */
using Zenject;

public class CloudDecisionPopupManager : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_popup;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_localButtonText;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_cloudButtonText;

    [Inject]
    private PlayerProfile m_playerProfile = null;

    private void OnEnable()
    {
        m_playerProfile.OnCloudDecisionIsRequired += OnCloudDecisionIsRequired;
    }

    private void OnDisable()
    {
        m_playerProfile.OnCloudDecisionIsRequired -= OnCloudDecisionIsRequired;
    }

    private void OnCloudDecisionIsRequired(string localName, long localFans, int localHard, string cloudName, double cloudFans, int cloudHard)
    {
        if (m_popup != null)
        {
            m_localButtonText.text = localName + "\n <FANS IMAGE> " + localFans + " \n <COINSYMBOL> " + localHard;
            m_cloudButtonText.text = cloudName + "\n <FANS IMAGE> " + cloudFans + " \n <COINSYMBOL> " + cloudHard;
            m_popup.SetActive(true);
        }
        else
        {
            // With no popup to show, the choice is made at once as Cancel, so the profile still
            // receives a decision.
            Cancel();
        }
    }

    public void Cancel()
    {
        m_playerProfile.CloudDecision = CloudAction.Cancel;
    }

    public void ReplaceCloudSave()
    {
        m_playerProfile.CloudDecision = CloudAction.ReplaceCloudSave;
    }

    public void SwitchToCloudSave()
    {
        m_playerProfile.CloudDecision = CloudAction.SwitchToCloudSave;
    }

    public void MergeCloudSave()
    {
        m_playerProfile.CloudDecision = CloudAction.MergeCloudSave;
    }
}
