using UnityEngine;

[System.Serializable]
public class CustomDataBase : Orderable
{
    public bool m_locked;
    public bool m_removesItems;
    public int m_cameraIndex;
    public SKUMode m_sku;
    public string m_name;
    public bool m_practiceOnly;
    [AssetString(typeof(Texture))]
    public string m_thumbnail;
    // For AB gacha lottery system
    // Lower number means better odds
    public int m_gachaAvailableVersion = -1;

    //For outfit grading
    public ItemRarity m_rarity;
    public DanceScript.DanceType m_dance;

    //The Gerard Outfit sale
    public int m_hardCurrencyCost;

    //Outfit Timelimit and Versioning. These variables are only considered when the outfit is being bought (changing the outfit won't be considered (SEE GACHA BUY OUTFIT))
    public int m_minVersion;
    public int m_maxVersion;
    public int m_availableFromTimestamp;
    public int m_availableToTimestamp;
    public bool m_localTimeGacha;

    public string m_outfitTags;
    public int m_hardCurrencyConversionValue;

    public string m_outfitFilter;
}
