/*
 * Gives UI actions a way to start PlayerProfile's energy and dance-move coroutines, with success
 * and failure callbacks from PurchaseCallbacks. Every method retries the scene search when no
 * profile is cached, since Start's lookup may have found none. If the search still fails, the
 * method does nothing.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

public class FindPlayerProfile : MonoBehaviour
{
    private PlayerProfile m_PlayerProfile;

    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

    // Use this for initialization
    void Start()
    {
        m_PlayerProfile = FindObjectOfType<PlayerProfile>();
    }

    public void AddEnergy(float addedEnergy)
    {
        if (m_PlayerProfile == null)
        {
            m_PlayerProfile = FindObjectOfType<PlayerProfile>();
        }
        if (m_PlayerProfile != null)
        {
          // The coroutine runs on this component, so deactivating this object stops it.
          StartCoroutine(m_PlayerProfile.AddEnergy(addedEnergy, PurchaseCallbacks.AddEnergyPurchase.OnSuccess, PurchaseCallbacks.AddEnergyPurchase.OnFailure));
          
        }
    }

    public void BuyNormalEnergy()
    {
        if (m_PlayerProfile == null)
        {
            m_PlayerProfile = FindObjectOfType<PlayerProfile>();
        }
        if (m_PlayerProfile != null)
        {
            // Buys a full bar, because the amount passed is the profile's EnergyMax.
            StartCoroutine(m_PlayerProfile.PurchaseEnergy(m_PlayerProfile.EnergyMax(),PurchaseCallbacks.NormalEnergyPurchase.OnSuccess,PurchaseCallbacks.NormalEnergyPurchase.OnFailure));
        }
    }

    public void BuyExtraDanceMoves()
    {
        if (m_PlayerProfile == null)
        {

            m_PlayerProfile = FindObjectOfType<PlayerProfile>();
        }
        if (m_PlayerProfile != null)
        {
            
              StartCoroutine(m_PlayerProfile.PurchaseExtraDanceMoves(PurchaseCallbacks.DanceMovePurchase.OnSuccess, PurchaseCallbacks.DanceMovePurchase.OnFailure));
        }
    }

    public void ResetEnergyToFull()
    {
        if (m_PlayerProfile == null)
        {
            m_PlayerProfile = FindObjectOfType<PlayerProfile>();
        }
        if (m_PlayerProfile != null)
        {
            // Adds EnergyMax and passes null for both callbacks.
            StartCoroutine(m_PlayerProfile.AddEnergy(m_PlayerProfile.EnergyMax(), null, null));
        }
    }
}
