/*
 * Lets UI start a purchase restore through ShopManager and turns the static restore callback into
 * the success or failure UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class RestorePurchases : MonoBehaviour {

    [SerializeField]
    private UnityEvent m_onSuccess;
    [SerializeField]
    private UnityEvent m_onFail;

    void Start()
    {
        ShopManager.OnRestorePurchasesCallback += OnPurchasesRestored;
    }

    private void OnDestroy()
    {
        // The event is static, so without this removal it keeps holding this object after
        // destruction.
        ShopManager.OnRestorePurchasesCallback -= OnPurchasesRestored;
    }

    public void BeginRestorePurchases()
    {
        ShopManager.GetInstance().RestorePurchases();
    }

    void OnPurchasesRestored(bool success)
    {
        if(success)
        {
            if (m_onSuccess != null)
                m_onSuccess.Invoke();
        }
        else
        {
            if (m_onFail != null)
                m_onFail.Invoke();
        }
    }
}
