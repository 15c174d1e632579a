/*
 * Fills a shop tile for an outfit bundle. The product's first item is the clothing piece, and each
 * later item is an accessory shown in its own slot. SetupFromProduct stores the product, hides the
 * thumbnails and any slots past the accessory count, and flags recipe data as needed. OnEnable
 * then looks the items up in the female character customisation data, starts the texture loads and
 * picks the rarity frame. Update polls those loads each frame and shows each image once it is
 * done, while OnDisable drops the clothing texture and re-arms the lookup for the next enable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Text;

public class ShopOutfitProductAdapter : ShopProductAdapter
{
    [SerializeField] private RawImage m_clothingThumbnailImage;

    /// <summary>
    /// Accessory slots are filled in order from product item 1 onward; items past the array length
    /// get no slot.
    /// </summary>
    [SerializeField] private OutfitAccessory[] m_outfitAccessories;
    /// <summary>
    /// Count of product items after the clothing piece at index 0.
    /// </summary>
    private int m_noofAccessories;

    [SerializeField] private GameObject m_commonRoot;
    [SerializeField] private GameObject m_rareRoot;
    [SerializeField] private GameObject m_legendaryRoot;

    [SerializeField] private DynamicLocalize m_headerLocalize;

    private ShopManager.IapProduct m_product;

    /// <summary>
    /// Set by SetupFromProduct and cleared only after a successful recipe lookup, so a lookup that
    /// fails is tried again on the next enable.
    /// </summary>
    private bool m_needsRecipeData;

    private TextureAsset m_pngAsset;

    private DanceScript.DanceType m_danceType;

    [System.Serializable]
    private class OutfitAccessory
    {
        [HideInInspector]
        public TextureAsset m_pngAsset;
        public GameObject m_rootObject;
        public RawImage m_thumbnailImage;
    }

    public override void SetupDefault()
    {
        base.SetupDefault();

    }

    public override void SetupFromProduct(ShopManager.IapProduct product, Product storeProduct)
    {
        m_product = product;

        m_needsRecipeData = true;
        base.SetupFromProduct(product, storeProduct);

        // Example: a product with 4 items has 3 accessories, so slots 0 to 2 are shown and any
        // further slots are hidden.
        m_noofAccessories = product.items.Count - 1;

        // Hide images
        m_clothingThumbnailImage.enabled = false;
        for (int i = 0; i < m_outfitAccessories.Length; i++)
        {
            m_outfitAccessories[i].m_rootObject.SetActive(i < m_noofAccessories);
        }
    }

    private void OnEnable()
    {
        if (m_needsRecipeData)
        {
            GetRecipeData();
        }
    }

    private void GetRecipeData()
    {
        CharacterCustomisationLink characterCustomisationLink = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;

        CharacterCustomisationData characterCustomisationData = characterCustomisationLink != null ? characterCustomisationLink.Data : null;
        // Returns early with the flag still set; an unknown clothing id below does the same.
        if (characterCustomisationData == null)
        {
            return;
        }

        ClothingDataOp clothingData = characterCustomisationData.m_clothes;
        ShoesDataOp shoesData = characterCustomisationData.m_shoes;
        HairDataOp hairData = characterCustomisationData.m_hair;
        MakeupDataOp makeupData = characterCustomisationData.m_makeup;
        AmuletDataOp amuletData = characterCustomisationData.m_amulets;
        AccessoryDataOp accessoryData = characterCustomisationData.m_accessories;

        ShopManager.IapProduct product = m_product;

        string clothingInvId = product.items[0].type;

        ClothingRecipe clothingRecipe;
        if (!clothingData.TryGetItem(clothingInvId, out clothingRecipe))
        {
            return;
        }

        m_pngAsset = new TextureAsset(clothingRecipe.m_thumbnail);
        m_danceType = clothingRecipe.m_dance;

        // Accessory i is product item i + 1; the bounds check skips accessories that have no slot.
        for (int i = 0; i < m_noofAccessories; i++)
        {
            if (i < m_outfitAccessories.Length)
            {
                string invId = product.items[i + 1].type;
                string relativePath = string.Empty;

                // The id prefix picks which recipe table to search, and an id matching no prefix
                // leaves the path empty. HAIRCLR is tested before HAIR because any HAIRCLR id also
                // starts with HAIR.
                if (invId.StartsWith("SHOES"))
                {
                    ShoesRecipe shoesRecipe;
                    shoesData.TryGetShoe(invId, out shoesRecipe);
                    relativePath = shoesRecipe != null ? shoesRecipe.m_thumbnail : string.Empty;
                }
                else if (invId.StartsWith("HAIRCLR"))
                {
                    HairColorRecipe hairColorRecipe;
                    hairData.TryGetHairColour(invId, out hairColorRecipe);
                    relativePath = hairColorRecipe != null ? hairColorRecipe.m_thumbnail : string.Empty;
                }
                else if (invId.StartsWith("HAIR"))
                {
                    HairRecipe hairRecipe;
                    hairData.TryGetHair(invId, out hairRecipe);
                    relativePath = hairRecipe != null ? hairRecipe.m_thumbnail : string.Empty;
                }
                else if (invId.StartsWith("MAKEUP"))
                {
                    MakeupRecipe makeupRecipe;
                    makeupData.TryGetItem(invId, out makeupRecipe);
                    relativePath = makeupRecipe != null ? makeupRecipe.m_thumbnail : string.Empty;
                }
                else if (invId.StartsWith("AMULET"))
                {
                    AccessoryRecipe amuletRecipe;
                    amuletData.TryGetAmulet(invId, out amuletRecipe);
                    relativePath = amuletRecipe != null ? amuletRecipe.m_thumbnail : string.Empty;
                }
                else if (invId.StartsWith("ACCESSORY"))
                {
                    AccessoryRecipe accessoryRecipe;
                    accessoryData.TryGetAccessory(invId, out accessoryRecipe);
                    relativePath = accessoryRecipe != null ? accessoryRecipe.m_thumbnail : string.Empty;
                }

                // Each slot image stays hidden until Update sees its texture finish loading.
                m_outfitAccessories[i].m_pngAsset = new TextureAsset(relativePath);
                m_outfitAccessories[i].m_thumbnailImage.enabled = false;
            }
        }

        // Only the frame whose rarity matches the clothing recipe is shown.
        m_commonRoot.SetActive(clothingRecipe.m_rarity == ItemRarity.Common);
        m_rareRoot.SetActive(clothingRecipe.m_rarity == ItemRarity.Rare);
        m_legendaryRoot.SetActive(clothingRecipe.m_rarity == ItemRarity.Legendary);

        m_needsRecipeData = false;

        // Runs after m_danceType is set, so a header text that calls I2TranslateOutfitDance gets
        // this product's dance.
        m_headerLocalize.DoTranslation();
    }

    private void Update()
    {
        // Assigns the loaded texture every frame while the asset is held; the image was disabled
        // in SetupFromProduct, so nothing shows before loading ends.
        if (m_pngAsset != null && m_pngAsset.IsDone())
        {
            m_clothingThumbnailImage.texture = m_pngAsset.GetAsset();
            m_clothingThumbnailImage.enabled = true;
        }

        // Accessory assets are polled the same way, and slots with no asset yet are skipped.
        for (int i = 0; i < m_noofAccessories; i++)
        {
            if (i < m_outfitAccessories.Length && m_outfitAccessories[i].m_pngAsset != null && m_outfitAccessories[i].m_pngAsset.IsDone())
            {
                m_outfitAccessories[i].m_thumbnailImage.texture = m_outfitAccessories[i].m_pngAsset.GetAsset();
                m_outfitAccessories[i].m_thumbnailImage.enabled = true;
            }
        }
    }

    private void OnDisable()
    {
        // Dropping the asset stops Update from reapplying it; the next enable fetches it again.
        m_needsRecipeData |= m_pngAsset != null;
        m_pngAsset = null;
    }

    /// <summary>
    /// Localization callback that appends the display name of the clothing recipe's dance to the
    /// string being built.
    /// </summary>
    public void I2TranslateOutfitDance(string variable, StringBuilder builder)
    {
        builder.Append(DanceScript.DanceToDanceName(m_danceType));
    }
}
