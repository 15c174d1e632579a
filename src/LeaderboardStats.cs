/*
 * Fills the stats panel for one leaderboard player. PopulateStats reads the chosen row from
 * LeaderboardCharacterManager and skips rows that look like placeholders. For the rest it starts
 * PlayerProfile.GetLeaderboardStats, passing Success and Fail as callbacks. Success writes trophy,
 * rank, fans, creation date, dances, favourite dress and shoes, session counts, best fans and the
 * developer flag into the LeaderboardStatsUI widgets. The helpers read the row from
 * m_leaderboardData and the detailed figures from m_leaderboardStats. m_activeCharacter is the
 * index they all share, and -1 means no player is chosen, which lets Success drop results that
 * arrive late.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;

public class LeaderboardStats : MonoBehaviour
{
    [Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
    [Inject] private GalvodorApiAdapter m_galvodorApiAdapter;
    [Inject] private PlayerProfile m_playerProfile;
    [SerializeField] private LeaderboardCharacterManager m_leaderboardCharacterManager;
    /// <summary>
    /// Index into m_leaderboardData.m_players for the row being shown. It is -1 after Start and
    /// OnDisable, and Success returns early while it is negative.
    /// </summary>
    public int m_activeCharacter;
    private GalvodorApiLeaderboard.LeaderboardData m_leaderboardData;
    /// <summary>
    /// Detailed per-player figures (creation time, favourite items, move cards, sessions, max fans,
    /// dev flag) that the Set helpers read. This class only reads it and never assigns it.
    /// </summary>
    public PlayerProfile.LeaderboardStatsInventory m_leaderboardStats;

    [SerializeField] private GameObject m_statsPanel;

    /// <summary>
    /// Groups the panel widgets so they can be assigned in the inspector as one block. Trophy,
    /// favourite dress and favourite shoes are hidden by toggling their parent object, so each of
    /// those should sit under its own container.
    /// </summary>
    [Serializable]
    public class LeaderboardStatsUI
    {
        public Image m_trophy;
        public Text m_trophyCount;
        public GameObject m_trophyCountRoot;
        public Image m_rank;
        public Text m_fans;
        public Text m_creationTime;
        public Image m_bestDance;
        public Image m_worstDance;
        public RawImage m_favouriteDress;
        public RawImage m_favouriteShoes;
        public Text m_numTraining;
        public Text m_numRehearsal;
        public Text m_highestScore;
        public GameObject m_developer;
    }

    [SerializeField] private LeaderboardStatsUI m_leaderboardStatsUI;

    /// <summary>
    /// One sprite per trophy level, where level N uses index N-1. Levels at or past the list's
    /// count reuse the last sprite and show the numeric count.
    /// </summary>
    [SerializeField] private List<Sprite> m_trophies;

    /// <summary>
    /// m_customisationData, m_clothingRecipes and m_shoes are reloaded from the female
    /// customisation data on each clothing or shoes lookup in GetItemTexture.
    /// </summary>
    private CharacterCustomisationLink m_customisationData;
    private ClothingDataInterface m_clothingRecipes;
    private ShoesDataInterface m_shoes;
    private AccessoryDataInterface m_accessories;
    private AmuletDataInterface m_amulets;
    private MakeupDataInterface m_makeup;
    private HairDataInterface m_hair;

    //==============================================================================
    // Private Static

    private static LeaderboardStats m_instance;
    /// <summary>
    /// Points at whichever instance ran Awake most recently. A later instance replaces it without
    /// any check.
    /// </summary>
    public static LeaderboardStats Instance
    {
        get { return m_instance; }
    }

    //==============================================================================
    // Unity Lifecycle

    void Awake()
    {
        m_instance = this;
    }

    public void Start()
    {
        // Starts with no selection so that Success ignores any callback until PopulateStats picks
        // a player.
        m_activeCharacter = -1;

        if (m_leaderboardCharacterManager == null)
        {
            // Falls back to a scene search when the inspector reference is left empty.
            m_leaderboardCharacterManager = FindObjectOfType<LeaderboardCharacterManager>();
        }
    }

    void OnDisable()
    {
        // Hides the panel and clears the selection. A stats request still running on
        // OffNodeCoroutine will then find -1 in Success and return.
        m_statsPanel.SetActive(false);
        m_activeCharacter = -1;
    }

    //==============================================================================
    // Setup Stats

    public void PopulateStats()
    {
        // Both values are fetched fresh on each call. m_activeCharacter is used as an index into
        // m_players with no bounds check, so it must be in range.
        m_leaderboardData = m_leaderboardCharacterManager.LeaderboardDataToUse();
        m_activeCharacter = m_leaderboardCharacterManager.GetCurrentCharacter();

        bool failure = false;
        // Rows whose id contains this marker string are never sent to the stats request.
        if(m_leaderboardData.m_players[m_activeCharacter].id.Contains("fakethingid"))
        {
            failure = true;
        }
        // A row with zero score and no clothing id on its character is also treated as having no
        // stats to fetch.
        if (m_leaderboardData.m_players[m_activeCharacter].score == 0 && string.IsNullOrEmpty(m_leaderboardData.m_players[m_activeCharacter].metadata.character.clothingId))
        {
            failure = true;
        }

        if (failure == false)
        {
            // Runs on OffNodeCoroutine's runner rather than on this component, so in Unity the
            // request keeps going if this object is disabled. That is why Success checks
            // m_activeCharacter.
            OffNodeCoroutine.Instance.StartCoroutine(m_playerProfile.GetLeaderboardStats(m_leaderboardData.m_players[m_activeCharacter].id, Success, Fail));
        }
        else
        {
            // Fail has an empty body, so a skipped row leaves the widgets showing whatever they
            // held before.
            Fail();
        }
    }

    //==============================================================================
    // Success / Fail

    private void Success()
    {
        // The selection is cleared when this object is disabled, so a late result is ignored.
        if (m_activeCharacter < 0)
        {
            return;
        }

        // Fans/Rank
        long score = (long)(m_leaderboardData.m_players[m_activeCharacter].score + m_leaderboardData.m_players[m_activeCharacter].metadata.initialFame);
        SetTrophy();
        SetRank(score);
        SetFans(score);
        SetCreationTime();
        SetDances();
        SetFavouriteDress();
        SetFavouriteShoes();
        SetSessions();
        SetMaxFansFrom();
        SetDev();
    }

    private void Fail()
    {
    }

    //==============================================================================
    // UI Helper Functions

    private void SetTrophy()
    {
        // Trophy level stored in the row's metadata, defaulting to 0 when the LEADERBOARD_TROPHY
        // entry is absent.
        int badgeLevel = m_leaderboardData.m_players[m_activeCharacter].metadata.GetMiscQuantity("LEADERBOARD_TROPHY", 0);

        // PlayerPosition is compared one-based against the zero-based row index. When the row is
        // the local player's own, the live badge level from LeaderboardsBadge replaces the stored
        // one.
        if (m_activeCharacter == m_leaderboardData.PlayerPosition - 1)
        {
            badgeLevel = LeaderboardsBadge.GetBadgeLevel();
        }

        // Level 0 hides the whole trophy container.
        if (badgeLevel == 0)
        {
            m_leaderboardStatsUI.m_trophy.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            m_leaderboardStatsUI.m_trophy.transform.parent.gameObject.SetActive(true);

            m_leaderboardStatsUI.m_trophyCount.text = badgeLevel.ToString();

            // With 3 sprites, level 5 shows sprite index 2 and the count text "5". Level 2 shows
            // sprite index 1 and hides the count.
            if (badgeLevel >= m_trophies.Count)
            {
                m_leaderboardStatsUI.m_trophy.sprite = m_trophies[m_trophies.Count - 1];
                m_leaderboardStatsUI.m_trophyCountRoot.SetActive(true);
            }
            else
            {
                m_leaderboardStatsUI.m_trophy.sprite = m_trophies[badgeLevel - 1];
                m_leaderboardStatsUI.m_trophyCountRoot.SetActive(false);
            }
        }
    }

    private void SetRank(long score)
    {
        FansManager.Rank rank = FansManager.Instance.GetRankForFans(score);
        // The rank is still computed when no rank image is assigned; only the sprite assignment is
        // skipped.
        if (m_leaderboardStatsUI.m_rank != null)
        {
            m_leaderboardStatsUI.m_rank.sprite = FansManager.Instance.GetRankInfo(rank.m_index).m_sprite;
        }
    }

    private void SetFans(long score)
    {
        m_leaderboardStatsUI.m_fans.text = FansManager.Instance.FormatFans(score);
    }

    private void SetCreationTime()
    {
        // creationTime is read as seconds since the Unix epoch in UTC. It is shown in the long
        // date format ("D") of the current culture.
        DateTime unixOrigin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        unixOrigin = unixOrigin.AddSeconds(m_leaderboardStats.creationTime);
        m_leaderboardStatsUI.m_creationTime.text = unixOrigin.ToString("D");
    }

    /// <summary>
    /// Returns the id with the highest use count among items whose id starts with the prefix, or an
    /// empty string when none match. Ties keep the earlier item, and items with zero uses are never
    /// picked. For example, with CLOTHES_A at 4, CLOTHES_B at 7 and SHOES_C at 9, the prefix
    /// "CLOTHES" gives CLOTHES_B.
    /// </summary>
    private string SetFavouriteItem(string item)
    {
        int maxValue = 0;
        string itemId = string.Empty;
        for(int i = 0; i < m_leaderboardStats.favouriteItems.Count; ++i)
        {
            if (m_leaderboardStats.favouriteItems[i].id.StartsWith(item) && 
                m_leaderboardStats.favouriteItems[i].uses > maxValue)
            {
                maxValue = m_leaderboardStats.favouriteItems[i].uses;
                itemId = m_leaderboardStats.favouriteItems[i].id;
            }
        }
        return itemId;
    }

    /// <summary>
    /// Looks up the item's recipe for the given part and returns null when the id isn't found.
    /// Otherwise it builds a TextureAsset from the recipe's thumbnail name. It returns a texture
    /// only if that asset already reports done at this moment; there is no waiting.
    /// </summary>
    private Texture GetItemTexture(string itemID, CharacterCustomisation.Part part)
    {
        CustomDataBase customItem = null;

        switch (part)
        {
            case CharacterCustomisation.Part.Clothing:
                ClothingRecipe clothingRecipe = null;
                // Clothing and shoes are always looked up in the female customisation data.
                m_customisationData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
                m_clothingRecipes = m_customisationData.Data.m_clothes;
                if (!m_clothingRecipes.TryGetItem(itemID, out clothingRecipe)) { return null; }
                customItem = clothingRecipe;
                break;
            case CharacterCustomisation.Part.Shoes:
                ShoesRecipe shoesRecipe = null;
                m_customisationData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
                m_shoes = m_customisationData.Data.m_shoes;
                if (!m_shoes.TryGetShoe(itemID, out shoesRecipe)) { return null; }
                customItem = shoesRecipe;
                break;
            case CharacterCustomisation.Part.Accessory:
                AccessoryRecipe accRecipe = null;
                if (!m_accessories.TryGetAccessory(itemID, out accRecipe)) { return null; }
                customItem = accRecipe;
                break;
            case CharacterCustomisation.Part.Amulet:
                AccessoryRecipe amuRecipe = null;
                if (!m_amulets.TryGetAmulet(itemID, out amuRecipe)) { return null; }
                customItem = amuRecipe;
                break;
            case CharacterCustomisation.Part.Makeup:
                MakeupRecipe makeRecipe = null;
                if (!m_makeup.TryGetItem(itemID, out makeRecipe)) { return null; }
                customItem = makeRecipe;
                break;
            case CharacterCustomisation.Part.Hair:
                HairRecipe hairRecipe = null;
                if (!m_hair.TryGetHair(itemID, out hairRecipe)) { return null; }
                customItem = hairRecipe;
                break;
        }

        TextureAsset texAsset = null;
        string mThumb = customItem.m_thumbnail;

        if (!string.IsNullOrEmpty(mThumb))
        {
            if (texAsset == null)
            {
                texAsset = new TextureAsset(mThumb);
            }
        }

        Texture thumb = null;
        // A thumbnail that is empty or not yet loaded gives null, and the callers then hide the
        // slot.
        if (texAsset != null && texAsset.IsDone())
        {
            thumb = texAsset.GetAsset();
        }

        return thumb;
    }

    private void SetFavouriteDress()
    {
        string favDress = SetFavouriteItem("CLOTHES");
        if (string.IsNullOrEmpty(favDress))
        {
            // Hidden when the player has no favourite item with this prefix.
            m_leaderboardStatsUI.m_favouriteDress.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            m_leaderboardStatsUI.m_favouriteDress.transform.parent.gameObject.SetActive(true);

            // get texture from itemID
            Texture thumb = GetItemTexture(favDress, CharacterCustomisation.Part.Clothing);

            if (thumb != null)
            {
                m_leaderboardStatsUI.m_favouriteDress.texture = thumb;
            }
            else
            {
                // Hidden as well when the favourite has no texture ready.
                m_leaderboardStatsUI.m_favouriteDress.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    private void SetFavouriteShoes()
    {
        string favShoes = SetFavouriteItem("SHOES");
        if (string.IsNullOrEmpty(favShoes))
        {
            m_leaderboardStatsUI.m_favouriteShoes.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            m_leaderboardStatsUI.m_favouriteShoes.transform.parent.gameObject.SetActive(true);

            // get texture from itemID
            Texture thumb = GetItemTexture(favShoes, CharacterCustomisation.Part.Shoes);

            if (thumb != null)
            {
                m_leaderboardStatsUI.m_favouriteShoes.texture = thumb;
            }
            else
            {
                m_leaderboardStatsUI.m_favouriteShoes.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    private void SetDances()
    {
        // Quickstep is the default for both best and worst when no dance gets a positive use
        // count.
        DanceScript.DanceType bestDance = DanceScript.DanceType.Quickstep;
        DanceScript.DanceType worstDance = DanceScript.DanceType.Quickstep;
        int bestDanceUse = 0;
        int worstDanceUse = 0;
        int currDance = 0;
        for(int i = 0; i < DanceScript.m_dancesForPublic.Length; ++i)
        {
            // A dance's use count is the sum of quantities over every move card whose id starts
            // with "MOVECARD" plus the dance's abbreviation.
            string danceId = "MOVECARD" + DanceScript.DanceToDanceNameAbbreviation(DanceScript.m_dancesForPublic[i]);
            // get dance use
            for (int lb = 0; lb < m_leaderboardStats.moveCards.Count; ++lb)
            {
                if(m_leaderboardStats.moveCards[lb].id.StartsWith(danceId))
                {
                    currDance += m_leaderboardStats.moveCards[lb].quantity;
                }
            }

            // Best needs a strictly higher count, so ties keep the earlier dance. Worst is only
            // checked when the dance is not the new best, and only positive counts qualify. For
            // example, counts 5, 2, 8 give best = third dance and worst = second. Counts 3, 0, 0
            // leave worst at the default.
            if (currDance > bestDanceUse)
            {
                bestDance = DanceScript.m_dancesForPublic[i];
                bestDanceUse = currDance;
            }
            else if (worstDanceUse == 0 || currDance < worstDanceUse)
            {
                if (currDance > 0)
                {
                    worstDance = DanceScript.m_dancesForPublic[i];
                    worstDanceUse = currDance;
                }
            }

            // Reset so the next dance's total starts from zero.
            currDance = 0;
        }

        Sprite bestSprite;
        // The sprite is looked up by the enum's name in the "DanceType" image group. When no image
        // is found, the previous sprite stays.
        if (ImageResources.Instance.TryGetImage("DanceType", bestDance.ToString(), out bestSprite))
        {
            m_leaderboardStatsUI.m_bestDance.sprite = bestSprite;
        }
        Sprite worstSprite;
        if (ImageResources.Instance.TryGetImage("DanceType", worstDance.ToString(), out worstSprite))
        {
            m_leaderboardStatsUI.m_worstDance.sprite = worstSprite;
        }
    }

    private void SetSessions()
    {
        m_leaderboardStatsUI.m_numTraining.text = m_leaderboardStats.sessions.training.ToString();
        m_leaderboardStatsUI.m_numRehearsal.text = m_leaderboardStats.sessions.rehearsal.ToString();
    }

    private void SetMaxFansFrom()
    {
        // Shows the larger of the rehearsal and show maxima. A tie shows the show value.
        if (m_leaderboardStats.maxFansFrom.rehearsal > m_leaderboardStats.maxFansFrom.show)
        {
            m_leaderboardStatsUI.m_highestScore.text = m_leaderboardStats.maxFansFrom.rehearsal.ToString();
        }
        else
        {
            m_leaderboardStatsUI.m_highestScore.text = m_leaderboardStats.maxFansFrom.show.ToString();
        }
    }

    private void SetDev()
    {
        m_leaderboardStatsUI.m_developer.SetActive(m_leaderboardStats.dev);
    }
}
