/*
 * Bootstraps a scene. When the general API is not yet initialised, it runs the initialisation and
 * sync coroutines one after another, then injects dependencies into root and activates it. Each
 * yield return StartCoroutine waits for the step before it to finish, so later syncs see earlier
 * results. If the API is already initialised, root is left untouched.
 */
using SeldeVik;
using System.Collections;
using UnityEngine;
using Zenject;

public class AdvertTesting2 : MonoBehaviour
{
    public GameObject root;

    [Inject]
    private DiContainer m_diContainer;

    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

    [Inject]
    private PlayerProfile m_playerProfile;

    [Inject]
    private PlayerInventory m_playerInventory;

    [Inject]
    private PurchasableItemData m_purchasableItemData;
    
    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboards;

    [Inject]
    private GalvodorApiAdapter m_galvodorApiAdapter;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, which lets the waits below span frames.
    /// </summary>
    private IEnumerator Start()
	{
        if (!m_galvodorApiGeneral.Initialised)
        {
            BootstrapScript.SetVersionNumber();
            yield return StartCoroutine(m_galvodorApiGeneral.Initialise());
            yield return StartCoroutine(m_playerProfile.InitialiseProfile());
            yield return StartCoroutine(m_playerProfile.SetFilteringInfo());
            yield return StartCoroutine(m_playerProfile.Sync());
            yield return StartCoroutine(m_playerInventory.Sync());
            yield return StartCoroutine(m_purchasableItemData.Sync());
            yield return StartCoroutine(m_galvodorApiLeaderboards.SyncCurrentLeaderboard());

            yield return StartCoroutine(FansManager.SyncFameRewards(m_galvodorApiAdapter, m_playerProfile));

            // Make sure to build context after everything has been initialised
            m_diContainer.InjectGameObject(root, true, true);
            root.SetActive(true);
        }
	}
}
