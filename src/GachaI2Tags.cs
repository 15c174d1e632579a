/*
 * Reports what the server's draw data offers for one configured draw type. At Start it shows or
 * hides two groups of objects depending on whether any prize holds a guaranteed rare or legendary
 * dress. Three public methods append the prize count or a guaranteed-dress count to a
 * StringBuilder. Every lookup re-reads the injected server info, and missing server info or draw
 * data gives counts of zero.
 */
using UnityEngine;
using System.Text;
using Zenject;

public class GachaI2Tags : MonoBehaviour
{

    [Inject] private GalvodorApiGeneral m_galvodorApiGeneral;

    public GachaType m_gachaType;
    public GameObject[] m_enableIfGuaranteedRares;
    public GameObject[] m_enableIfGuaranteedLegendaries;

    void Start()
    {
        EnableDisplays();
    }

    /// <summary>
    /// Called only from Start, so the objects reflect the data present at that moment; with no
    /// data, every listed object is hidden.
    /// </summary>
    void EnableDisplays()
    {
        GalvodorApiGeneral.GachaData gachaInfo = m_galvodorApiGeneral.ServerInfo == null ? null : m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(m_gachaType);

        if (m_enableIfGuaranteedRares != null)
        {
            int rareCount = DressCount(gachaInfo, ItemRarity.Rare);

            foreach (GameObject go in m_enableIfGuaranteedRares)
            {
                if (go != null)
                {
                    go.SetActive(rareCount != 0);
                }
            }
        }

        if (m_enableIfGuaranteedLegendaries != null)
        {
            int legendaryCount = DressCount(gachaInfo, ItemRarity.Legendary);

            foreach (GameObject go in m_enableIfGuaranteedLegendaries)
            {
                if (go != null)
                {
                    go.SetActive(legendaryCount != 0);
                }
            }
        }
    }

    /// <summary>
    /// The variable argument is not read; each of these methods appends its count as text.
    /// </summary>
    public void I2PrizeCount(string variable, StringBuilder builder)
    {
        GalvodorApiGeneral.GachaData gachaInfo = m_galvodorApiGeneral.ServerInfo == null ? null : m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(m_gachaType);
        string prizeCount = TotalPrizeCount(gachaInfo).ToString();
        builder.Append(prizeCount);
    }

    public void I2LegendaryDressCount(string variable, StringBuilder builder)
    {
        GalvodorApiGeneral.GachaData gachaInfo = m_galvodorApiGeneral.ServerInfo == null ? null : m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(m_gachaType);
        string dressCount = DressCount(gachaInfo, ItemRarity.Legendary).ToString();
        builder.Append(dressCount);
    }

    public void I2RareDressCount(string variable, StringBuilder builder)
    {
        GalvodorApiGeneral.GachaData gachaInfo = m_galvodorApiGeneral.ServerInfo == null ? null : m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(m_gachaType);
        string dressCount = DressCount(gachaInfo, ItemRarity.Rare).ToString();
        builder.Append(dressCount);
    }

    int TotalPrizeCount(GalvodorApiGeneral.GachaData gachaInfo)
    {
        if (gachaInfo == null)
        {
            return 0;
        }
        return gachaInfo.prizes.Count;
    }

    /// <summary>
    /// Counts prizes whose entries are all clothing; a prize with no entries also counts.
    /// </summary>
    int TotalDressCount(GalvodorApiGeneral.GachaData gachaInfo)
    {
        int dressCount = 0;

        if (gachaInfo == null)
        {
            return dressCount;
        }

        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            bool allDress = true;
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if (entry.type != ItemType.Clothing)
                {
                    allDress = false;
                    break;
                }
            }
            if (allDress)
            {
                dressCount++;
            }
        }
        return dressCount;

    }

    /// <summary>
    /// Counts entries, not prizes, that are clothing of the rarity with a chance of exactly 1. A
    /// prize with two such dresses adds 2, and one at 0.99 adds nothing.
    /// </summary>
    int DressCount(GalvodorApiGeneral.GachaData gachaInfo, ItemRarity rarity)
    {
        int dressCount = 0;

        if (gachaInfo == null)
        {
            return dressCount;
        }

        foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes)
        {
            foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries)
            {
                if (entry.type == ItemType.Clothing
                    && entry.chance == 1f
                    && entry.rarityAsEnum == rarity)
                {
                    dressCount++;
                }
            }
        }
        return dressCount;
    }

}
