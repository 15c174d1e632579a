/*
 * Gives UI events one place to reach the static ShopScreenManager, passing this object's scene
 * name when opening a window.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShopAccessor : MonoBehaviour
{
    public void OfferClicked(bool offerClicked)
    {
        // Unlike the other methods, this goes through the ShopScreenManager instance.
        ShopScreenManager.Instance.OpenShopViaBanner(offerClicked);
    }

    public void OpenShopWindow(bool withCurrencyPanel)
    {
        ShopScreenManager.ShowShop(gameObject.scene.name);
    }

    public void ShopWindowClosed()
    {
        ShopScreenManager.ShopClosed();
    }

    public void CloseShopWindow()
    {
        // This guard shouldn't technically be here, but it's the only way
        // to stop cross-scene calls
        if (ShopScreenManager.IsShopActive())
        {
            ShopScreenManager.HideShop();
        }
    }

    public void OpenBundleWindow()
    {
        bool ShowBundle = ShopScreenManager.ShowBundle(gameObject.scene.name);
        
        // HideTopBar is raised only when ShopScreenManager reports the bundle was shown, so the
        // top bar stays if nothing opened; OpenOfferWindow follows the same rule.
        if (ShowBundle)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
        }
    }

    public void OpenOfferWindow()
    {
        bool ShowOffer = ShopScreenManager.ShowOffer(gameObject.scene.name);

        if (ShowOffer)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
        }
    }
}
