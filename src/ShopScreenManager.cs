/*
 * Opens and closes the shop object through static calls on a single scene instance, and sends
 * analytics on entry and exit. The instance is set at Start or found on the first access to
 * Instance. The static methods read it directly, so they return false while it is unset. Opening
 * selects the gem, bundle or offer panel in ShopManager before activating the shop.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopScreenManager : MonoBehaviour
{
    [SerializeField] private GameObject m_shopObj;
    private static ShopScreenManager ms_instance;
    [SerializeField] private GameObject m_gemsBarIcon;
    /// <summary>
    /// Static, so the last value set by OpenShopViaBanner is reported by every later shop entry
    /// until it is set again.
    /// </summary>
    private static bool m_offerClicked = false;

    public GameObject GetGemsBarIcon()
    {
        return m_gemsBarIcon;
    }

    public static ShopScreenManager Instance
    {
        get
        {
            if (ms_instance == null)
            {
                ms_instance = FindObjectOfType<ShopScreenManager>();
            }
            return ms_instance;
        }
    }

    void Start()
    {
        if (ms_instance == null)
        {
            ms_instance = this;
        }
    }

    void OnDestroy()
    {
        // Clears the reference only if it belongs to this object and the GameManager singleton
        // exists.
        if (BRIBERO.Singleton<GameManager>.Instance != null && ms_instance == this)
        {
            ms_instance = null;
        }
    }

    public static void HideShop()
    {
        ms_instance.m_shopObj.SetActive(false);
        ShopClosed();
    }

    public static bool ShowShop(string fromWhere)
    {
        if (ms_instance == null)
            return false;

        if (ms_instance.m_shopObj == null)
            return false;

        // When the shop is already open, nothing is sent or changed, but true is still returned.
        if (!IsShopActive())
        {
            Dictionary<string, object> props = new Dictionary<string, object>()
            {
                {"current_screen", fromWhere},
                {"offer_clicked", m_offerClicked}
            };

            AnalyticsManager.Instance.SendAnalytics("enterShop", props);
            SeldeVik.BratazoHelper.ShopOpened(fromWhere);

            ShopManager.GetInstance().SetShopPanelType(ShopManager.ShopPanelType.GemShop);
            ms_instance.m_shopObj.SetActive(true);
        }

        return true;
    }

    public static void ShopClosed()
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        // Sent with an empty property set.
        AnalyticsManager.Instance.SendAnalytics("exitShop", props);
    }

    public static bool IsShopActive()
    {
        if (ms_instance == null)
            return false;

        if (ms_instance.m_shopObj == null)
            return false;

        return ms_instance.m_shopObj.activeSelf;
    }

    public void OpenShopViaBanner(bool offerClicked)
    {
        m_offerClicked = offerClicked;
    }

    // ------------------
    // BUNDLE

    public static bool ShowBundle(string fromWhere)
    {
        return ShowPanel(fromWhere, ShopManager.ShopPanelType.BundleShop);

    }

    public static bool ShowOffer(string fromWhere)
    {
        return ShowPanel(fromWhere, ShopManager.ShopPanelType.OfferShop);
    }

    private static bool ShowPanel(string fromWhere, ShopManager.ShopPanelType shopType)
    {
        if (ms_instance == null)
            return false;

        if (ms_instance.m_shopObj == null)
            return false;

        if (!IsShopActive())
        {
            // An invalid bundle keeps a closed shop closed and returns false; offer panels skip
            // this check.
            if (shopType == ShopManager.ShopPanelType.BundleShop && !ShopManager.GetInstance().CheckValidBundle())
            {
                return false;
            }

            // Bundle and offer panels both report through ShopManager's bundle analytics rather
            // than through enterShop.
            ShopManager.GetInstance().EnterBundleAnalytic(fromWhere, m_offerClicked);

            ShopManager.GetInstance().SetShopPanelType(shopType);
            ms_instance.m_shopObj.SetActive(true);
        }

        return true;
    }
}
