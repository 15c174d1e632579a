/*
 * Shows or hides an advert option by firing one of two UnityEvents. The option is shown only when
 * the global advert manager reports adGamePlacement ready and no single ad has been recorded as
 * watched.
 */
using UnityEngine;
using UnityEngine.Events;

public class AdvertRenderer : MonoBehaviour
{
    public UnityEvent RemoveAdvertOption;
    public UnityEvent ShowAdvertOption;

    private bool m_singleAdWatched = false;

    private void Start()
    {
        // The result is discarded; the call is made for its side effect of asking the provider to
        // load when it is not ready. There is no null check on Instance here.
        AdvertManager<GalvodorAdvertManagerContext>.Instance.IsReady(adGamePlacement.ToString());
    }

    public bool CheckIsReady()
    {
        return AdvertManager<GalvodorAdvertManagerContext>.Instance != null && AdvertManager<GalvodorAdvertManagerContext>.Instance.IsReady(adGamePlacement.ToString());
    }

    /// <summary>
    /// Should be called everytime this GameObject is enabled.
    /// Checks whether an advert should display and calls the corresponding method on meeting the condition.
    /// </summary>
    public void CheckRenderer()
    {
        bool isAdvertReady = CheckIsReady();

        if (!isAdvertReady || m_singleAdWatched)
        {
            RemoveAdvertOption.Invoke();
        }
        else
        {
            ShowAdvertOption.Invoke();
        }
    }

    /// <summary>
    /// Once this is set, CheckRenderer removes the option for the rest of this component's life.
    /// </summary>
    public void WatchedSingleAd()
    {
        m_singleAdWatched = true;
    }

    /// <summary>
    /// Hides the given button only while the core loop is FullDanceShow; other loop types leave it
    /// as it is.
    /// </summary>
    public void DisableInLiveShow(GameObject button)
    {
        if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            button.SetActive(false);
        }
    }

    public GalvodorAdvertManagerPlacement adGamePlacement;
}
