/*
 * Base shop tile that shows a product's quantity and its localized store price, with two optional
 * offer layouts: an extra free amount or a discount. The offer setup methods redirect
 * m_productText and m_priceText to the offer's labels and keep the originals in the Old fields;
 * SetupDefault points them back. SetupFromProduct writes into whichever labels are current, so
 * calling an offer setup first decides where the numbers appear.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Text;

public class ShopProductAdapter : MonoBehaviour
{
    public Image m_productImage;
    public Text m_productText;
    /// <summary>
    /// Original label, saved on the first redirect and never overwritten by later ones, so the
    /// layout can be restored.
    /// </summary>
    public Text m_productTextOld;
    public Button m_productButton;
    public Text m_priceText;
    public Text m_priceTextOld;
    /// <summary>
    /// Quantity including the extra-free percentage, rounded up to a multiple of 5.
    /// </summary>
    public int m_productQuantity;
    public string m_productId;


    [System.Serializable]
    public class OfferDiscount
    {
        public GameObject m_offer;
        public GameObject m_oldSticker;
        public Text m_amountOld;
        public Text m_amountNew;
        public int m_discount;
    }

    [System.Serializable]
    public class OfferExtraFree
    {
        public GameObject m_offer;
        public GameObject m_oldBanner;
        public Text m_amountOld;
        public Text m_amountNew;
        public int m_extra;
    }

    public OfferDiscount m_offerDiscount;
    public OfferExtraFree m_offerExtraFree;

    public void SetupOfferExtraFree(int extra)
    {
        if (m_offerDiscount != null)
        {
            if (m_offerDiscount.m_offer != null)
            {
                m_offerDiscount.m_offer.SetActive(false);
            }
        }
       
        // Extra-free mode keeps the normal price label and restores it if a discount had
        // redirected it.
        if(m_priceTextOld != null)
        {
            m_priceText = m_priceTextOld;
        }
        m_priceText.gameObject.SetActive(true);
        m_offerExtraFree.m_offer.SetActive(true);
        m_offerExtraFree.m_oldBanner.SetActive(false);
        if (m_productTextOld == null)
        {
            m_productTextOld = m_productText;
        }
        // The quantity will now be written into the offer's old-amount label.
        m_productText = m_offerExtraFree.m_amountOld;
        m_offerExtraFree.m_extra = extra;

        if (m_offerDiscount != null && m_offerDiscount.m_oldSticker != null)
        {
            m_offerDiscount.m_oldSticker.SetActive(false);
        }
    }

    public void SetupOfferDiscount(int discount)
    {
        if (m_offerExtraFree != null)
        {
            if (m_offerExtraFree.m_offer != null)
            {
                m_offerExtraFree.m_offer.SetActive(false);
            }
            if (m_offerExtraFree.m_oldBanner != null)
            { 
                m_offerExtraFree.m_oldBanner.SetActive(true);
            }
        }
        if (m_productTextOld != null)
        {
            m_productText = m_productTextOld;
        }
       
        m_offerDiscount.m_offer.SetActive(true);
        // The normal price label is hidden, and the discount's new-amount label takes over as
        // m_priceText.
        m_priceText.gameObject.SetActive(false);

        if(m_priceTextOld == null)
        {
            m_priceTextOld = m_priceText;
        }

        m_priceText = m_offerDiscount.m_amountNew;
        m_priceText.gameObject.SetActive(true);
        m_offerDiscount.m_discount = discount;

        if (m_offerDiscount.m_oldSticker != null)
        {
            m_offerDiscount.m_oldSticker.SetActive(false);
        }
    }

    /// <summary>
    /// Hides both offer layouts, shows the old banner and sticker, and restores the original
    /// labels.
    /// </summary>
    public virtual void SetupDefault()
    {
        if (m_offerExtraFree != null)
        {
            if (m_offerExtraFree.m_offer != null)
                m_offerExtraFree.m_offer.SetActive(false);
        }
        if(m_offerDiscount != null)
        {
            if (m_offerDiscount.m_offer != null)
                m_offerDiscount.m_offer.SetActive(false);
        }
        if (m_offerExtraFree != null)
        {
            if (m_offerExtraFree.m_oldBanner != null)
                m_offerExtraFree.m_oldBanner.SetActive(true);
        }
        if (m_priceTextOld != null)
        {
            m_priceText = m_priceTextOld;
        }

        if(m_productTextOld != null)
        {
            m_productText = m_productTextOld;
        }

        if(m_priceText != null)
            m_priceText.gameObject.SetActive(true);

        if(m_offerDiscount.m_oldSticker != null)
        {
            m_offerDiscount.m_oldSticker.SetActive(true);
        }
    }

    public virtual void SetupFromProduct(ShopManager.IapProduct product, Product storeProduct)
    {
        int productQuantity = product.items[0].quantity;
        // Example: a quantity of 120 with offerExtraFree 10 gives 120 * 110 / 100 = 132, then 132
        // / 5 = 26.4, rounded up to 27, times 5 = 135. The label below still shows the base 120.
        m_productQuantity = Mathf.CeilToInt(productQuantity * (product.offerExtraFree + 100f) / 100f / 5f) * 5;

        if (m_productText != null)
            m_productText.text = productQuantity.ToString();
        if (m_priceText != null)
            m_priceText.text = storeProduct.metadata.localizedPriceString;
        m_productId = product.id;
    }

    /// <summary>
    /// Localization callbacks that insert the extra amount or the discount stored by the offer
    /// setup calls.
    /// </summary>
    public void I2TranslateExtra(string variable, StringBuilder builder)
    {
        builder.Append(m_offerExtraFree.m_extra);
    }

    public void I2TranslateDiscount(string variable, StringBuilder builder)
    {
        builder.Append(m_offerDiscount.m_discount);
    }
}
