/*
 * Fills a shop card for a conversion bundle: item 1's quantity becomes the diamond text, and item
 * 0's id selects a female customisation recipe whose thumbnail is loaded as a TextureAsset. The
 * lookup waits for OnEnable through m_needsRecipeData. Update shows the image once the load is
 * done, and OnDisable drops an unfinished load so the next enable starts it again.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopConversionProductAdapter : ShopProductAdapter
{
    ShopManager.IapProduct m_product;

    bool m_needsRecipeData = false;

    TextureAsset m_pngAsset;

    [SerializeField]
    RawImage m_accessoryThumbnailImage;

    [SerializeField]
    Text m_diamondAmountText;

    public override void SetupDefault()
    {
        base.SetupDefault();
    }

    public override void SetupFromProduct(ShopManager.IapProduct product, UnityEngine.Purchasing.Product storeProduct)
    {
        m_product = product;

        // The lookup runs only from OnEnable, so a card that is already active gets its thumbnail
        // after its next enable.
        m_needsRecipeData = true;

        base.SetupFromProduct(product, storeProduct);

        // The image stays hidden until Update applies a loaded texture.
        m_accessoryThumbnailImage.enabled = false;

        m_diamondAmountText.text = product.items[1].quantity.ToString();
    }

    void OnEnable()
    {
        if(m_needsRecipeData)
        {
            GetRecipeData();
        }
    }

    void GetRecipeData()
    {
        CharacterCustomisationLink content = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        
        var data = content != null ? content.Data : null;
        // Returning here leaves m_needsRecipeData set, so the lookup is retried on the next
        // enable.
        if (data == null)
        {
            return;
        }

        ShoesDataOp shoes = data.m_shoes;
        HairDataOp hair = data.m_hair;
        MakeupDataOp makeup = data.m_makeup;
        AmuletDataOp amulets = data.m_amulets;
        AccessoryDataOp accessories = data.m_accessories;

        var product = m_product;
        // The prefix of item 0's id picks the recipe table; an id matching no prefix, or a failed
        // lookup, leaves thumbnailPath empty.
        string id = product.items[0].type;
        string thumbnailPath = string.Empty;

        if (id.StartsWith("SHOES"))
        {
            ShoesRecipe recipeShoes;
            shoes.TryGetShoe(id, out recipeShoes);
            thumbnailPath = recipeShoes != null ? recipeShoes.m_thumbnail : string.Empty;
        }
        else if (id.StartsWith("HAIRCLR"))
        {
            HairColorRecipe recipeHairColor;
            hair.TryGetHairColour(id, out recipeHairColor);
            thumbnailPath = recipeHairColor != null ? recipeHairColor.m_thumbnail : string.Empty;
        }
        else if (id.StartsWith("HAIR"))
        {
            HairRecipe recipeHair;
            hair.TryGetHair(id, out recipeHair);
            thumbnailPath = recipeHair != null ? recipeHair.m_thumbnail : string.Empty;
        }
        else if (id.StartsWith("MAKEUP"))
        {
            MakeupRecipe recipeMakeup;
            makeup.TryGetItem(id, out recipeMakeup);
            thumbnailPath = recipeMakeup != null ? recipeMakeup.m_thumbnail : string.Empty;
        }
        else if (id.StartsWith("AMULET"))
        {
            AccessoryRecipe recipeAmulet;
            amulets.TryGetAmulet(id, out recipeAmulet);
            thumbnailPath = recipeAmulet != null ? recipeAmulet.m_thumbnail : string.Empty;
        }
        else if (id.StartsWith("ACCESSORY"))
        {
            AccessoryRecipe recipeAccessory;
            accessories.TryGetAccessory(id, out recipeAccessory);
            thumbnailPath = recipeAccessory != null ? recipeAccessory.m_thumbnail : string.Empty;
        }

        m_pngAsset = new TextureAsset(thumbnailPath);

        m_accessoryThumbnailImage.enabled = false;

        m_needsRecipeData = false;
    }

    void Update()
    {
        // Runs every frame while the asset is held, reassigning the texture once the load is done.
        if(m_pngAsset != null && m_pngAsset.IsDone() == true)
        {
            m_accessoryThumbnailImage.texture = m_pngAsset.GetAsset();
            m_accessoryThumbnailImage.enabled = true;
        }
    }

    void OnDisable()
    {
        // Dropping the pending asset stops Update applying it; the next enable fetches it again.
        m_needsRecipeData |= m_pngAsset != null;
        m_pngAsset = null;
    }
}
