using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// Single use helper to keep track of the calls to gem float rain coming off of characters going to the gem bar
/// Ensures only one shot can be spawned, and freezes the current gem count.
/// </summary>
public class GemParticlesFlyerHelper : MonoBehaviour
{
    /// <summary>
    /// The player's profile, source of the current gem count
    /// </summary>
    [Inject]
    private PlayerProfile m_playerProfile;

    /// <summary>
    /// Shared state holding the currency display override
    /// </summary>
    [Inject]
    private GameStateVariables m_gameStateVariables;

    /// <summary>
    /// The visual represenation of the flying gems
    /// </summary>
    [SerializeField]
    private GameObject m_gem;

    /// <summary>
    /// The camera used to show off the flyers
    /// </summary>
    [SerializeField]
    private Camera m_gamParticleCamera;

    /// <summary>
    /// Manages the existing flyers
    /// </summary>
    [SerializeField]
    private GemFlyerBurst m_gemBurst;

    /// <summary>
    /// Currently is the gem currency animated and frozen
    /// </summary>
    private bool m_gemCurrecyIsFrozen;

    /// <summary>
    /// Freezes the current gem display
    /// </summary>
    public void FreezeGemCurrency()
    {
        m_gemCurrecyIsFrozen = true;
        // The display is pinned to the gem count at freeze time, so the bar does not jump before
        // the flyers arrive.
        m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency;
        m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = true;
    }

    /// <summary>
    /// Send out a burst of gems
    /// </summary>
    /// <param name="source">where should they spawn? most likely the position of a fan</param>
    public void SpawnGems(GameObject source)
    {
        AkSoundEngine.PostEvent("ui_ECL_collect_gem", m_gem.gameObject);
        AkSoundEngine.PostEvent("ui_ECL_fame_pipUp", m_gem.gameObject);

        // Repeated spawns while frozen keep the first pinned value and do not restart the freeze.
        if (!m_gemCurrecyIsFrozen)
        {
            FreezeGemCurrency();
        }

        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenSimpleCurrencyCanvas);
        // The release runs on the OffNodeCoroutine singleton rather than this component, so it
        // still finishes if this object is disabled.
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayGemUpdateCoroutine(1.5f));

        GameObject targetObject = ShopScreenManager.Instance.GetGemsBarIcon();

        Vector3 screenPos = targetObject.transform.position;
        // The gem bar icon's transform position is passed on as a screen position for the particle
        // camera.
        Vector3 worldPos = m_gamParticleCamera.ScreenToWorldPoint(screenPos);

        m_gemBurst.Spawn( source.transform.position, worldPos, 25);

    }

    /// <summary>
    /// Releases the frozen gem display after a delay and closes the currency canvas.
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    private IEnumerator DelayGemUpdateCoroutine(float time)
    {
        yield return new WaitForSeconds(time);

        // Setting -1 releases the pinned value after 1.5 s; the canvas closes and the freeze flags
        // clear 1.5 s after that.
        m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;

        yield return new WaitForSeconds(1.5f);

        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSimpleCurrencyCanvas);
        m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = false;
        m_gemCurrecyIsFrozen = false;
    }

    
}
