/*
 * Writes one piece of text about a gacha, chosen by m_textType, into the Text on the same object
 * once at Start. The gacha data come from the injected API's server info for m_gachaType. If the
 * server info or the gacha entry is missing, the text is left untouched. The count-based texts
 * store the count in an I2 global variable and then translate a localisation key, and a count of
 * zero blanks the text. The helpers either count prizes made wholly of one item type or count
 * entries of a type whose chance is exactly 1.0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Zenject;
using Object = UnityEngine.Object;

public class GachaCostTextPopulator : MonoBehaviour
{
    /// <summary>
    /// Selects what SetupText shows; each value has its own case there.
    /// </summary>
    public enum TextType
    {
        Cost,
        TotalDressCount,
        BestContentSummary,
        RareDressCount,
        LegendaryDressCount,
        TotalAccessoryCount,
        AccessoryCount
    }

    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;

    [SerializeField]
    GachaType m_gachaType;

    [SerializeField]
    TextType m_textType;

    /// <summary>
    /// Text on the same GameObject, cached in Awake.
    /// </summary>
    Text m_text;



    void Awake()
    {
        m_text = GetComponent<Text>();
    }

    void Start()
    {
        SetupText();
    }

    void SetupText()
    {
        // Falls back to fetching the Text if it has not been cached yet.
        if (null == m_text)
        {
            m_text = GetComponent<Text>();
        }

        GalvodorApiGeneral.GachaData gachaInfo = null;
        // If ServerInfo is null, gachaInfo stays null and no case runs, so the text keeps its
        // previous content.
        if (null != m_galvodorApiGeneral.ServerInfo)
        {
            gachaInfo = m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(m_gachaType);
        }

        if (null != gachaInfo)
        {
            switch (m_textType)
            {
                case TextType.Cost:
                    {
                        m_text.text = gachaInfo.cost.ToString();
                        break;
                    }
                case TextType.TotalDressCount:
                    {
                        int dressCount = TotalDressCount(gachaInfo);

                        if (0 == dressCount)
                        {
                            m_text.text = string.Empty;
                            break;
                        }

                        // The global variable is set before Translate so that the translated
                        // string can pick up the count.
                        I2Tags.SetGlobalVariable("GACHA_TOTAL_DRESS_COUNT", dressCount.ToString(), false);
                        m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_1_A");
                        break;
                    }
                case TextType.TotalAccessoryCount:
                    {
                        int accessoryCount = TotalAccessoryCount(gachaInfo);

                        if (0 == accessoryCount)
                        {
                            m_text.text = string.Empty;
                            break;
                        }

                        I2Tags.SetGlobalVariable("GACHA_TOTAL_ACCESSORY_COUNT", accessoryCount.ToString(), false);
                        m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_4_A");
                        break;
                    }
                // Shows only one line, chosen by priority: accessories first, then legendary
                // dresses, then rare dresses, all counting only entries with chance 1.0. For
                // example, 0 accessories, 2 legendary and 5 rare gives the legendary text with
                // count 2.
                case TextType.BestContentSummary:
                    {
                        int accessoryCount = AccessoryCount(gachaInfo);
                        int rareDressCount = DressCount(gachaInfo, ItemRarity.Rare);
                        int legendaryDressCount = DressCount(gachaInfo, ItemRarity.Legendary);

                        if (0 < accessoryCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_ACCESSORY_COUNT", accessoryCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_4_B");
                        }

                        else if (0 < legendaryDressCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_LEGENDARY_DRESS_COUNT", legendaryDressCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_3_B");
                        }

                        else if (0 < rareDressCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_RARE_DRESS_COUNT", rareDressCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_2_B");
                        }

                        else
                        {
                            m_text.text = string.Empty;
                        }
                        break;
                    }
                case TextType.RareDressCount:
                    {
                        int rareDressCount = DressCount(gachaInfo, ItemRarity.Rare);

                        if (0 < rareDressCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_RARE_DRESS_COUNT", rareDressCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_2_B");
                        }

                        else
                        {
                            m_text.text = string.Empty;
                        }

                        break;
                    }
                case TextType.LegendaryDressCount:
                    {
                        int legendaryDressCount = DressCount(gachaInfo, ItemRarity.Legendary);

                        if (0 < legendaryDressCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_LEGENDARY_DRESS_COUNT", legendaryDressCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_3_B");
                        }

                        else
                        {
                            m_text.text = string.Empty;
                        }

                        break;
                    }
                case TextType.AccessoryCount:
                    {
                        int accessoryCount = AccessoryCount(gachaInfo);

                        if (0 < accessoryCount)
                        {
                            I2Tags.SetGlobalVariable("GACHA_ACCESSORY_COUNT", accessoryCount.ToString(), false);
                            m_text.text = DynamicLocalize.Translate("GACHA_DESCRIPTION_4_B");
                        }

                        else
                        {
                            m_text.text = string.Empty;
                        }
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Counts prizes whose entries are all clothing. A prize with no entries counts too, because
    /// allClothing starts true. For example, prizes [clothing, clothing], [clothing, accessory] and
    /// [] give 2.
    /// </summary>
    int TotalDressCount(GalvodorApiGeneral.GachaData gachaInfo)
    {
        int count = 0;
        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            bool allClothing = true; 
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if (ItemType.Clothing != entry.type)
                {
                    allClothing = false; 
                    break;
                }
            }

            if (allClothing)
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts individual clothing entries of the given rarity whose chance equals exactly 1.0.
    /// Entries are counted across all prizes, so a prize holding two such entries adds 2.
    /// </summary>
    int DressCount(GalvodorApiGeneral.GachaData gachaInfo, ItemRarity rarity)
    {
        int count = 0;

        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if (ItemType.Clothing == entry.type
                    && 1.0f == entry.chance &&
                    rarity == entry.rarityAsEnum)
                {
                    count += 1;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts prizes whose entries are all accessories; as with dresses, an empty prize also
    /// counts.
    /// </summary>
    int TotalAccessoryCount(GalvodorApiGeneral.GachaData gachaInfo)
    {
        int count = 0;
        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            bool allAccessories = true; 
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if (ItemType.Accessory != entry.type)
                {
                    allAccessories = false; 
                    break;
                }
            }

            if (allAccessories)
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts accessory entries with a chance of exactly 1.0 across all prizes, one per entry.
    /// </summary>
    int AccessoryCount(GalvodorApiGeneral.GachaData gachaInfo)
    {
        int count = 0;

        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if ( (ItemType.Accessory == entry.type) &&
                    (1.0f == entry.chance) )
                {
                    count += 1;
                }
            }
        }
        return count;
    }


}
