/*
 * Gates startup on the privacy flow. GDPRBootTest reads the profile's deletion state and accepted
 * terms version, then either opens one of three native popups or runs the continue events. The
 * popups' buttons call back into the public methods here to accept the terms, cancel a pending
 * deletion, open a link or wipe local data. Continuing initialises the advert manager before
 * m_continueEvents is invoked.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class GDPRFlow : MonoBehaviour
{
    [SerializeField]
    private NativePopup m_acceptOrView;
    [SerializeField]
    private NativePopup m_cancelDeletion;
    [SerializeField]
    private NativePopup m_deletionDone;
    [SerializeField]
    private UnityEvent m_continueEvents;
    [SerializeField]
    private WipePlayerData m_wipePlayerData;
    [SerializeField]
    private bool m_suspendManagedScenes;



    [Inject]
    private PlayerProfile m_playerProfile;

    private int m_currentTOSVersion = 0;

    /// <summary>
    /// A deletion request takes priority: a player with any requested deletion never reaches the
    /// terms check here.
    /// </summary>
    public void GDPRBootTest()
    {
        if (HasAskedForDeletion())
        {
            if (DeletionHasHappened())
            {
                // Deletion has happened, this requires restart notice
                m_deletionDone.OpenNativePopup();
            }
            else
            {
                // Deletion has been requested, offer to cancel
                m_cancelDeletion.OpenNativePopup();
            }
        }
        else if (HasAgreedToTOS())
        {
            // Nothing to do, invoke kickoff
            GDPRInvokeContinueEvents();
        }
        else
        {
            // TOS / Must Block / Support data wipe
            m_acceptOrView.OpenNativePopup();
        }
    }

    /// <summary>
    /// Pending, InProgress and Complete count as requested; NotRequested and any undefined value do
    /// not.
    /// </summary>
    private bool HasAskedForDeletion()
    {
        switch (m_playerProfile.GDPRDeletionState)
        {
            case GDPRDeletionStateType.NotRequested:
                return false;
            case GDPRDeletionStateType.Pending:
            case GDPRDeletionStateType.InProgress:
            case GDPRDeletionStateType.Complete:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike HasAskedForDeletion, Pending counts as not yet happened. A pending request is
    /// therefore offered for cancellation, while InProgress already shows the restart notice.
    /// </summary>
    private bool DeletionHasHappened()
    {
        switch (m_playerProfile.GDPRDeletionState)
        {
            case GDPRDeletionStateType.NotRequested:
            case GDPRDeletionStateType.Pending:
                return false;
            case GDPRDeletionStateType.InProgress:
            case GDPRDeletionStateType.Complete:
                return true;
        }

        return false;
    }

    private bool HasAgreedToTOS()
    {
        int accepted = m_playerProfile.TOSAcceptedVersion;
        // Requires an exact match, so any other stored version, lower or higher, shows the terms
        // popup again.
        if (accepted == m_currentTOSVersion)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void GDPRInvokeContinueEvents()
    {
        AdvertManager<GalvodorAdvertManagerContext>.Instance.Initialise();
        if (m_continueEvents != null)
        {
            m_continueEvents.Invoke();
        }
    }

    /// <summary>
    /// With m_suspendManagedScenes set, the URL is handed to SuspendSceneScript instead of being
    /// opened directly.
    /// </summary>
    public void OpenUrl(string URL)
    {
        if (m_suspendManagedScenes)
        {
            SuspendSceneScript.Suspend(URL);
        }
        else
        {
            Application.OpenURL(URL);
        }
    }

    public void GDPRAcceptCurrentTOS()
    {
        // Only records the version; it does not invoke the continue events itself.
        m_playerProfile.TOSAcceptedVersion = m_currentTOSVersion;
    }

    public void GDPRCancelDeletion()
    {
        StartCoroutine(GDPRCancelCoroutine());
    }

    private IEnumerator GDPRCancelCoroutine()
    {
        yield return m_playerProfile.GDPRCancelDelete();
        // The status is fetched again after the cancel request, so the switch below acts on the
        // reloaded state rather than assuming the cancel succeeded.
        yield return m_playerProfile.GDPRGetDeleteStatus();


        switch (m_playerProfile.GDPRDeletionState)
        {
            case GDPRDeletionStateType.NotRequested:
                // We are free to continue
                GDPRInvokeContinueEvents();
                break;
            // Still Pending means the cancel did not take effect, so the cancel offer is shown
            // again.
            case GDPRDeletionStateType.Pending:
                m_cancelDeletion.OpenNativePopup();
                break;
            case GDPRDeletionStateType.InProgress:
            case GDPRDeletionStateType.Complete:
                m_deletionDone.OpenNativePopup();
                break;
        }
    }

    public void GDPRRestartApplication()
    {
        m_wipePlayerData.WipeAll();
    }

    public void I2GDPRDeletionDate(string variable, StringBuilder builder)
    {
        // The "R" format gives an RFC 1123 string with English day and month names whatever the
        // current culture. The variable argument is not read.
        DateTime deleteTime = m_playerProfile.GDPRDeletionTime;

        string formattedDate = deleteTime.ToString("R");
        builder.Append(formattedDate);
    }
}
