/*
 * Fills a shop tile for a pro dancer product, where item 0 names the dancer and item 1 gives the
 * diamond amount. The dancer's thumbnail loads asynchronously, and Update shows it once the load
 * is done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopProProductAdapter : ShopProductAdapter
{
    [SerializeField] private RawImage m_proThumbnailImage;

    [SerializeField] private Text m_diamondAmountText;

    private TextureAsset m_pngAsset;

    public override void SetupDefault()
    {
        base.SetupDefault();

    }

    public override void SetupFromProduct(ShopManager.IapProduct product, Product storeProduct)
    {
        base.SetupFromProduct(product, storeProduct);

        string proInvId = product.items[0].type;

        var proDancer = ProDancers.Instance.GetProDancerByInventoryId(proInvId);

        // Overwrites the quantity that the base class just wrote with the dancer's name.
        m_productText.text = proDancer.m_name;

        // Hide thumbnail until it is loaded.
        m_proThumbnailImage.enabled = false;
        m_pngAsset = new TextureAsset(proDancer.m_thumbnail);

        m_diamondAmountText.text = product.items[1].quantity.ToString();
    }

    private void Update()
    {
        if (m_pngAsset != null && m_pngAsset.IsDone())
        {
            m_proThumbnailImage.texture = m_pngAsset.GetAsset();
            m_proThumbnailImage.enabled = true;
        }
    }

    private void OnDisable()
    {
        // After this, the thumbnail is only requested again by another SetupFromProduct call.
        m_pngAsset = null;
    }
}
