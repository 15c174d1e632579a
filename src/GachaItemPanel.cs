/*
 * Fills one reward slot with an icon and a label for a gacha prize. Start caches the female and
 * male customisation data sets from the global singleton. SetupReward then picks a branch by item
 * type and, for accessories, by the id's prefix. It looks the id up in the female set first and
 * the male set second, to get a thumbnail path and a localised category title. A thumbnail is
 * loaded as a TextureAsset, which RenderThumbnail polls from both SetupReward and Update until it
 * is done; the texture then becomes the image sprite. SetupReward relies on Start having run so
 * the cached data references are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaItemPanel : MonoBehaviour
{
	public Image m_itemImage = null;
	public Text m_itemName = null;

	/// <summary>
	/// Sprite shown for currency rewards, in place of a loaded thumbnail.
	/// </summary>
	public Sprite m_diamondsImage = null;

    /// <summary>
    /// Female data is cached for every category, but male data only for hair, makeup and head, the
    /// categories that have a male fallback lookup below.
    /// </summary>
    CharacterCustomisationLink m_femaleCharacterData = null;
    ShoesDataInterface m_shoesData = null;
    HairDataInterface m_hairData = null;
    MakeupDataInterface m_makeupData = null;
    AmuletDataInterface m_amuletData = null;
    AccessoryDataInterface m_accessoryData = null;
    HeadDataInterface m_headData = null;

    CharacterCustomisationLink m_maleCharacterData = null;
    HairDataInterface m_hairDataMale = null;
    MakeupDataInterface m_makeupDataMale = null;
    HeadDataInterface m_headDataMale = null;

    /// <summary>
    /// Pending thumbnail load; replaced by each SetupReward call that finds a thumbnail path.
    /// </summary>
    TextureAsset m_pngAsset = null;
    /// <summary>
    /// Starts true so the polling in Update does nothing until a thumbnail is requested; it is set
    /// false when a load starts and back to true once the sprite is applied.
    /// </summary>
    bool m_thumbnailLoaded = true;

    void Start()
    {
        m_femaleCharacterData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        m_shoesData = m_femaleCharacterData.Data.m_shoes;
        m_hairData = m_femaleCharacterData.Data.m_hair;
        m_makeupData = m_femaleCharacterData.Data.m_makeup;
        m_amuletData = m_femaleCharacterData.Data.m_amulets;
        m_accessoryData = m_femaleCharacterData.Data.m_accessories;
        m_headData = m_femaleCharacterData.Data.m_head;

        m_maleCharacterData = CharacterCustomisationGlobal.Instance.MaleCharacterCustomisation;
        m_hairDataMale = m_maleCharacterData.Data.m_hair;
        m_makeupDataMale = m_maleCharacterData.Data.m_makeup;
        m_headDataMale = m_maleCharacterData.Data.m_head;
    }

    /// <summary>
    /// amount is only used by the currency branch, where it becomes the label text.
    /// </summary>
    public void SetupReward(ItemType type, string item, int amount = 1)
    {
        if(type == ItemType.Currency)
        {
            m_itemImage.sprite = m_diamondsImage;
            m_itemName.text = amount.ToString();
        }
        else if(type == ItemType.Accessory)
        {
            // The label falls back to the raw item id when no prefix below matches, and thumbnail
            // stays empty so no image is loaded.
            string name = item;
            string thumbnail = string.Empty;

            // Prefixes are tested in order and only the first match is used.
            if (item.StartsWith("SHOES"))
            {
                ShoesRecipe shoeItem;
                m_shoesData.TryGetShoe(item, out shoeItem);
                thumbnail = shoeItem.m_thumbnail;
                name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_SHOES>");
            }
            else if (item.StartsWith("HAIR"))
            {
                // Checked inside the HAIR branch because any "HAIRCLR" id also starts with "HAIR";
                // testing it first keeps colours from being looked up as styles.
                if (item.StartsWith("HAIRCLR"))
                {
                    HairColorRecipe hairColourItem;
                    // Female data is tried first; the male lookup runs only when the female one
                    // reports no match.
                    if (m_hairData.TryGetHairColour(item, out hairColourItem))
                    {
                        thumbnail = hairColourItem.m_thumbnail;
                    }
                    else
                    {
                        m_hairDataMale.TryGetHairColour(item, out hairColourItem);
                        thumbnail = hairColourItem.m_thumbnail;

                    }
                    name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_HAIR_COLOUR>");
                }
                else
                {
                    HairRecipe hairItem;
                    if (m_hairData.TryGetHair(item, out hairItem))
                    {
                        thumbnail = hairItem.m_thumbnail;
                    }
                    else
                    {
                        m_hairDataMale.TryGetHair(item, out hairItem);
                        thumbnail = hairItem.m_thumbnail;
                    }

                    name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_HAIR_STYLE>");
                }
            }
            else if (item.StartsWith("MAKEUP"))
            {
                MakeupRecipe makeupItem;
                if (m_makeupData.TryGetItem(item, out makeupItem))
                {
                    thumbnail = makeupItem.m_thumbnail;
                }
                else
                {
                    // Third attempt: the male set is queried again with an id built by replacing
                    // everything up to the first "P" with "HEAD". Since the id starts with
                    // "MAKEUP", that first P is at index 5, so "MAKEUP_X" becomes "HEAD_X".
                    if (!m_makeupDataMale.TryGetItem(item, out makeupItem))
                    {
                        string makeup1Id = string.Concat("HEAD", item.Substring(item.IndexOf("P") + 1));
                        m_makeupDataMale.TryGetItem(makeup1Id, out makeupItem);
                    }
                 
                    thumbnail = makeupItem.m_thumbnail;
                }

                name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_MAKEUP>");
            }
            else if (item.StartsWith("AMULET"))
            {
                AccessoryRecipe amuletItem;
                m_amuletData.TryGetAmulet(item, out amuletItem);
                thumbnail = amuletItem.m_thumbnail;
                name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_NECKLACE>");
            }
            else if (item.StartsWith("ACCESSORY"))
            {
                AccessoryRecipe accessItem;
                m_accessoryData.TryGetAccessory(item, out accessItem);
                thumbnail = accessItem.m_thumbnail;

                // LeftEar maps to the earring title, and any placement other than Head or LeftEar
                // gets the bracelet title.
                if (accessItem.m_placement == AccessoryPlacement.Head)
                {
                    name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_HAIR_ACCESSORY>");
                }
                else if (accessItem.m_placement == AccessoryPlacement.LeftEar)
                {
                    name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_EARING>");
                }
                else
                {
                    name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_BRACELET>");
                }
            }
            else if (item.StartsWith("EYE"))
            {
                EyeColorRecipe eyeItem;
                if (m_headData.TryGetEyeColor(item, out eyeItem))
                {
                    thumbnail = eyeItem.m_thumbnail;
                }
                else
                {
                    m_headDataMale.TryGetEyeColor(item, out eyeItem);
                    thumbnail = eyeItem.m_thumbnail;
                }

                name = DynamicLocalize.Translate("<POPUP_PURCHASE_TITLE_EYE_COLOUR>");
            }

            // Only a non-empty path starts a load; otherwise the previous sprite stays in place.
            if (!string.IsNullOrEmpty(thumbnail))
            {
                m_thumbnailLoaded = false;
                m_pngAsset = new TextureAsset(thumbnail);
                // Called at once so an asset that is already done is shown this frame; otherwise
                // Update keeps polling.
                RenderThumbnail();
            }

			// name is passed through Translate again here; it already holds a translated title
			// when a prefix matched, or the raw item id otherwise.
			m_itemName.text = DynamicLocalize.Translate(name);
        }
        else if(type == ItemType.ProDancer)
        {
            // The dancer id is the item string without its first ten characters, so item must be
            // at least ten characters long.
            ProDancers.ProDancer proDancer = ProDancers.Instance.GetProDancer(item.Substring(10));

            if (!string.IsNullOrEmpty(proDancer.m_thumbnail))
            {
                m_thumbnailLoaded = false;
                m_pngAsset = new TextureAsset(proDancer.m_thumbnail);
                RenderThumbnail();
            }

            m_itemName.text = DynamicLocalize.Translate(proDancer.m_name);
        }
        else
        {
            // Any other item type leaves the image and label as they were.
            Debug.LogError("UNKNOWN ITEMTYPE IN GACHA REWARD");
        }
    }

    void Update()
    {
        RenderThumbnail();
    }

    void RenderThumbnail()
    {
        // Does nothing while no load is pending or the asset has not finished; the flag stays
        // false, so a later call retries.
        if (!m_thumbnailLoaded && m_pngAsset != null && m_pngAsset.IsDone())
        {
            Texture png = null;
            png = m_pngAsset.GetAsset();

            // If the finished asset yields no texture, the flag stays false and every Update
            // checks again.
            if (png != null)
            {
                // The sprite covers the whole texture, treated as a Texture2D, with its pivot at
                // the centre.
                m_itemImage.sprite = Sprite.Create(
                    png as Texture2D,
                    new Rect(0, 0, png.width, png.height),
                    new Vector2(0.5f, 0.5f));

                m_thumbnailLoaded = true;
            }
        }
    }
}
