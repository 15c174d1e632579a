/*
 * Shows an error canvas and blocks match-3 input when the injected API adapter raises its retry
 * event, and Retry sets the adapter's retry flag and turns input back on. The handler is attached
 * only while this component is enabled.
 */
using UnityEngine;
using Zenject;

public class InternetErrorPopupManager : MonoBehaviour
{
    [SerializeField]
    GameObject m_errorCanvas;

    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;

    void OnEnable ()
    {
        m_galvodorApiAdapter.OnNetworkOperationNeedsRetry += OnNetworkOperationNeedsRetry;
    }

    void OnDisable()
    {
        m_galvodorApiAdapter.OnNetworkOperationNeedsRetry -= OnNetworkOperationNeedsRetry;
    }

    public void Retry()
    {
        m_galvodorApiAdapter.RetryOperation = true;

        if (Match3Script.Instance != null)
        {
            Match3Script.Instance.EnableInput(true);
        }
    }

    void OnNetworkOperationNeedsRetry()
    {
        m_errorCanvas.SetActive(true);

        if (Match3Script.Instance != null)
        {
            Match3Script.Instance.EnableInput(false);
        }
    }
}
