/*
 * Keeps the player's purchasable item prices and picks the wardrobe catalogue. Once the analytics
 * SDK has started and the network is reachable, Update starts Initialise a single time, and
 * regaining app focus starts it again. Initialise requests the WardrobeData engagement and passes
 * the returned source to PlayerProfile.SetCatalogue, or an empty string for default or no answer.
 * Separately, Sync downloads costs for the player's profile, retrying until it succeeds, and
 * UpdateItems rebuilds Items from them. Busy blocks a second Sync, and any new Initialise, while a
 * sync runs.
 */
using System.Collections;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using BRIBERO;

public class PurchasableItemData : MonoBehaviour
{
    /// <summary>
    /// Runtime copy of one downloaded item that keeps only its cost; the id exists only as the
    /// Items key.
    /// </summary>
    public class PurchasableItemInfo
    {
        public int hardCurrencyCost;
        public PurchasableItemInfo(PurchasableData item)
        {
            hardCurrencyCost = item.hardCurrencyCost;
        }
    }

    [System.Serializable]
    public class PurchasableData
    {
        public string id;
        public int hardCurrencyCost;

        public PurchasableData()
        {

        }

        public PurchasableData(string newId, int newHardCurrencyCost)
        {
            id = newId;
            hardCurrencyCost = newHardCurrencyCost;
        }
    };

    [System.Serializable]
    public class ItemBlob
    {
        public bool success;
        public List<PurchasableData> items = new List<PurchasableData>();
    };

    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;

    [Inject]
    PlayerProfile m_playerProfile;

    public Dictionary<string, PurchasableItemInfo> Items { get; private set; }
    public bool Busy { get; private set; }
    bool m_initialising;
    bool m_initialised;
    string m_catalogue;

    public void Awake()
    {
        Busy = false;
        Items = new Dictionary<string, PurchasableItemInfo>();
    }

    private void Update()
    {
        if (DeltaDNA.DDNA.Instance.HasStarted && !m_initialised && !m_initialising &&
            !Busy &&
            Application.internetReachability != NetworkReachability.NotReachable)
        {
            StartCoroutine(Initialise());
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (DeltaDNA.DDNA.Instance.HasStarted)
        {
            if (hasFocus && !m_initialising && !Busy &&
                Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(Initialise());
            }
        }
    }

    /// <summary>
    /// Only sends the request and ends; the callback sets the flags later. m_initialised is reset
    /// first, so a run started by regaining focus counts as pending until its reply arrives.
    /// </summary>
    IEnumerator Initialise()
    {
        m_initialising = true;
        m_initialised = false;

        DeltaDNA.Engagement e = new DeltaDNA.Engagement("WardrobeData");

        DeltaDNA.DDNA.Instance.RequestEngagement(e, response =>
        {
            string source = string.Empty;

            object parameters;

            if(response != null && response.TryGetValue("parameters", out parameters))
            {
                var parametersDict = parameters as Dictionary<string, object>;

                object nSource = 0;
                if(parametersDict.TryGetValue("source", out nSource))
                {
                    source = nSource.ToString();

                    if(source == "default")
                    {
                        source = string.Empty;
                    }
                }
            }

            // Runs whether or not the reply carried a source, so a missing reply still sets the
            // catalogue with an empty source.
            StartCoroutine(m_playerProfile.SetCatalogue(null, source));

            m_initialised = true;
            m_initialising = false;
        });
        yield break;
    }

    /// <summary>
    /// Does nothing if a sync is already running. Otherwise it downloads and parses in a loop,
    /// waiting one second between attempts, until UpdateItems accepts a response. The calling
    /// coroutine therefore does not finish before a success, and Busy stays true the whole time.
    /// </summary>
    public IEnumerator Sync()
    {
        if (!Busy)
        {
            Busy = true;
            bool success = false;

            do
            {
                GalvodorApiOperation operation = m_galvodorApiAdapter.Download("/purchasableitems/" + m_playerProfile.Profile + "/costs");
                yield return StartCoroutine(operation);

                success = UpdateItems(operation.DeserializeResponse<ItemBlob>());
                if (!success)
                {
                    yield return new WaitForSeconds(1.0f);
                }
            } while (!success);

            Busy = false;
        }
    }

    /// <summary>
    /// Accepts only a non-null blob with success set; a rejected blob leaves Items as it was and
    /// returns false, which makes Sync retry. On acceptance Items is rebuilt from scratch, and
    /// Dictionary.Add throws on a duplicate id, leaving Items partly filled.
    /// </summary>
    public bool UpdateItems(ItemBlob data)
    {
        if (data != null && data.success)
        {
            Items.Clear();
            foreach (PurchasableData item in data.items)
            {
                Items.Add(item.id, new PurchasableItemInfo(item));
            }

            return true;
        }

        return false;
    }
}
