/*
 * Draws a vertical fame map in which each map section holds one rank, with reward steps placed
 * along each section's spline and a player marker positioned by fame. Awake builds the rank
 * markers, the player and the gem burst pool, then AddSubMarkers places the steps once the fame
 * rewards have loaded. Each time the map is enabled, it animates the player from the fame it last
 * showed (kept in PlayerPrefs as "FameMapFame") to the profile's current fans, opening reward
 * popups and gem bursts as steps and ranks are crossed. When disabled, it saves that target fame
 * and snaps every marker to it. It also logs in to Facebook, fetches friends' fan counts from the
 * game server, places friend markers and builds a leaderboard once every picture and score has
 * arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using BRIBERO;
using Zenject;
using FB = Facebook.Unity.FB;

public class FameMap : MonoBehaviour
{
    /// <summary>
    /// One entry of the social lookup. The request fills only provider and socialid, and the
    /// response's fans value is copied onto the matching friend by GetFriendsScore.
    /// </summary>
    [System.Serializable]
    public class NebulaSocialInfo
    {
        public string provider;
        public string socialid;
        public string profileid;
        public long fans;
    }

    /// <summary>
    /// Wraps the id list in an object because JsonUtility.ToJson serializes objects, not a bare
    /// list.
    /// </summary>
    [System.Serializable]
    public class NebulaSocialLookupRequest
    {
        public List<NebulaSocialInfo> ids = new List<NebulaSocialInfo>();
    }

    /// <summary>
    /// The response's ids are only read when success is true.
    /// </summary>
    [System.Serializable]
    public class NebulaSocialLookupResponse
    {
        public bool success;
        public List<NebulaSocialInfo> ids = new List<NebulaSocialInfo>();
    }

    /// <summary>
    /// Supplies the logo sprite dictionary, keyed by dance type, that GetDanceLogo reads.
    /// </summary>
    [SerializeField]
    DanceCardImages m_danceCardImages = null;
    /// <summary>
    /// Root of the reward popup. WaitForRewardPopupToClose polls whether it is active, so the
    /// marker animation stays paused until this object is hidden.
    /// </summary>
    public GameObject m_rewardRankUp;
    public GameObject m_rewardRankUpBG;
    public GameObject m_rewardEnergy;
    public GameObject m_rewardHardCurrency;
    public GameObject m_rewardDress;
    public GameObject m_rewardDance;
    public GameObject m_rewardRank;
    public Text m_rewardEnergyText;
    public Text m_rewardHardCurrencyText;
    public Text m_rewardDanceText;
    public Text m_rewardDressText;
    public Image m_rewardRankIcon;

    /// <summary>
    /// Set in Awake; OpenRewardPopup skips the dress bonus text when m_clothingRecipes is null.
    /// </summary>
    CharacterCustomisationLink  m_customisationData;
    ClothingDataInterface       m_clothingRecipes;

    public DressPopulatorSupport m_dressBonuses;

    [SerializeField]
    ThumbnailGenerator m_thumbnailGenerator = null;
    public GameObject m_referenceThumbnailItem;

    public Scrollbar m_scrollBar;
    public GameObject m_facebookButton;
    public GameObject m_facebookLeaderboard;
    public GameObject m_facebookLeaderboardContent;
    public GameObject m_facebookPermissionPopup;
    /// <summary>
    /// Lets OnEnable ask for the permission list once before it falls back to logging out; OnLogin
    /// sets it back to true.
    /// </summary>
    bool m_fbPermissionsFound = true;

    [Inject]
    PlayerProfile m_playerProfile = null;
    [Inject]
    FacebookManager m_facebookManager = null;
    [Inject]
    GameStateVariables m_gameStateVariables = null;
    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter = null;
    [Inject]
    AnalyticsHelper m_analyticsHelper = null;
    [Inject]
    PlayerInventory m_playerInventory = null;

    [SerializeField]
    FtueScene m_ftueScene = null;
    
    [SerializeField]
    FameMapPopup m_fameMapPopup = null;

    [SerializeField]
    private Animator m_popupAnimator = null;

    /// <summary>
    /// True while MovePlayerMarker runs. LateUpdate keeps the scrollbar on the player while this or
    /// m_snapToPlayer is set, and it clears m_snapToPlayer after one use.
    /// </summary>
    bool m_autoMoveMarker = false;
    bool m_snapToPlayer = false;
    ScrollRect m_scrollRect;
    FameMapPerson m_player;
    /// <summary>
    /// Counts arrived pictures: one for the player and one per friend. Update builds the
    /// leaderboard when it reaches friend count + 1 and sets it to -1 so the leaderboard is built
    /// only once.
    /// </summary>
    int m_friendsLoaded;
    /// <summary>
    /// Rank r uses m_mapSections[Count - 1 - r], so the last element is rank 0 and the first is the
    /// highest rank.
    /// </summary>
    public List<GameObject> m_mapSections = new List<GameObject>();
    /// <summary>
    /// Indexed by rank index. Step markers are added rank by rank from rank 0 upward, in the order
    /// FindFameRewards returns them, and MovePlayerMarker's index walk relies on this order
    /// matching rising fame.
    /// </summary>
    List<FameMapRank> m_rankMarkers = new List<FameMapRank>();
    List<FameMapStep> m_stepMarkers = new List<FameMapStep>();
    /// <summary>
    /// Gem total the currency display should show; OnEnable sets it below the real total by the
    /// gems still to be awarded, and PushHardCurrency raises it.
    /// </summary>
    int m_newTargetDisplayCurrency;
    /// <summary>
    /// Set false when a score lookup starts and true when GetFriendsScore finishes, whether or not
    /// the lookup succeeded.
    /// </summary>
    bool m_receivedScore;
    
    [SerializeField]
    float m_markerMoveSpeed = 150.0f;

    /// <summary>
    /// Content height used to turn a marker's local y into a scrollbar value; LateUpdate reads it
    /// again if it is still zero.
    /// </summary>
    float m_totalHeight;
    FansManager.Rank m_personRank;
    /// <summary>
    /// Fame the map currently shows, animated toward m_newPersonFame, which is the profile's fan
    /// count.
    /// </summary>
    long m_personFame;
    long m_newPersonFame;
    /// <summary>
    /// Index of the first step whose fame is above the shown fame, or the step count when every
    /// step is passed.
    /// </summary>
    int m_stepOfInterest;

    public FameMapRank m_rankPrefab;
    public FameMapStep m_stepPrefab;
    public FameMapPerson m_personPrefab;

    //The backgrounds for each rank
    public List<GameObject> m_rankBackgrounds = new List<GameObject>();
    /// <summary>
    /// Background that is currently faded in; Update swaps it when the scrolled-to rank changes.
    /// </summary>
    GameObject m_lastBackgroundShowing;
    public float m_backgroundFadeTime = 0.5f;

    public GemFlyerBurst m_gemBurst;
    public Camera m_particleCamera;
    /// <summary>
    /// Seconds left before the currency canvas close event is raised; -1 means no countdown is
    /// running.
    /// </summary>
    float m_shopGemsBarTimer = -1.0f;

    /// <summary>
    /// Pool of bursts reused in round-robin order, so a ninth burst reuses the first one.
    /// </summary>
    int m_noofBursts = 8;
    int m_currentBurst = 0;
    GemFlyerBurst[] m_gemFlyerBursts;

    public FansManager.Rank CurrentRank
    {
        get { return m_personRank; }
    }

    /// <summary>
    /// Static so other code can ask whether the map is open without holding a reference; toggled by
    /// OnEnable and OnDisable.
    /// </summary>
    static bool s_isActive = false;
    /// <summary>
    /// One-shot flag: OnEnable skips the opening animator trigger when it is set, then clears it.
    /// </summary>
    public static bool StartFullyOpen { get; set; }
    public static bool IsActive()
    {
        return s_isActive;
    }

    /// <summary>
    /// Progress through the current rank from 0 to 1: start 1000, 500 fans to next rank and fame
    /// 1250 give 250/500 = 0.5. A rank with zero fansTillNextRank gives infinity or NaN under
    /// double division, not an exception.
    /// </summary>
    public double CurrentRankFraction
    {
        get
        {
            long fromRankStart = m_personFame - m_personRank.m_startingFans;
            return (double)fromRankStart/(double)m_personRank.m_fansTillNextRank;
        }
    }

    //Used by the top buttons to give the fans for the sub-title
    public long GetDisplayFans()
    {
        return m_personFame;
    }

    /// <summary>
    /// Sets each rank and step marker's passed state straight from the shown fame. It passes true
    /// as the second argument, as every setup call does, while MovePlayerMarker passes false when
    /// it changes a state during the animation.
    /// </summary>
    public void ForceUpdateProgress()
    {
        int count = m_rankMarkers.Count;

        for (int i=0; i<count; ++i)
        {
            m_rankMarkers[i].SetBeenPassed(i <= m_personRank.m_index, true);
        }

        count = m_stepMarkers.Count;

        for(int i=0; i<count; ++i)
        {
            FameMapStep step = m_stepMarkers[i];
            // Rewards[0] exists because AddSubMarkers always adds at least one reward to each step
            // it creates.
            step.SetBeenPassed(step.Rewards[0].requiredFame <= m_personFame, true);
        }
    }

    public void PushHardCurrency(int reward)
    {
        // The override lets the currency display climb one reward at a time instead of jumping to
        // the profile total.
        m_newTargetDisplayCurrency += reward;
        m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_newTargetDisplayCurrency;
    }

    /// <summary>
    /// Places one step marker per distinct required fame between rank boundaries, after waiting for
    /// FansManager to have rewards (Awake may have started a sync). For each rank, rewards strictly
    /// between its start and the next rank's start are grouped by equal required fame. Each group
    /// is placed at its fame's fraction along the rank's spline. Afterwards it records the content
    /// height, asks LateUpdate to snap to the player, and positions the player.
    /// </summary>
    public IEnumerator AddSubMarkers()
    {
        do
        {
            yield return null;
        }
        while (FansManager.Instance.GetFameRewards().Count <= 0);

        List<RewardItem> fameRewards = new List<RewardItem>();

        int rankCount = m_mapSections.Count;
        for (int r=0; r<rankCount; ++r)
        {
            // Rank r lives in the section counted from the end of the list.
            int i = (rankCount-1) - r;
            
            SplinePath currentRankSpline = m_mapSections[i].GetComponentInChildren<SplinePath>();
            // Cleared before m_totalDistance and GetRoutePosition are read, as at every spline
            // lookup in this class.
            currentRankSpline.ClearCache();
            
            FansManager.Rank rank = FansManager.Instance.GetRankInfo(r);
            long nextRankFans = rank.m_startingFans + rank.m_fansTillNextRank;
                
            fameRewards.Clear();
            // The +1 and -1 leave out rewards exactly at a rank start, which Awake gives to the
            // rank markers instead.
            FansManager.Instance.FindFameRewards(rank.m_startingFans + 1, nextRankFans - 1, fameRewards);
            // No increment here: the inner loop advances j past each reward it adds to the step.
            for (int j=0; j<fameRewards.Count;)
            {
                FameMapStep step = GameObject.Instantiate(m_stepPrefab);
                step.transform.SetParent(this.gameObject.transform, false);


                long requiredFans = fameRewards[j].requiredFame;
                
                // Groups consecutive rewards with the same required fame into one step, so equal
                // fames must be adjacent in the list to share a step.
                while (j < fameRewards.Count && fameRewards[j].requiredFame == requiredFans)
                {
                    // Each dance move reward calls SetupLogo, so with several dance moves on one
                    // step the last one's logo is the one set last.
                    if (fameRewards[j].type == "DanceMove")
                    {
                        Sprite logoImage = GetDanceLogo(fameRewards[j].id);
                        step.SetupLogo(logoImage);
                    }
                    step.Rewards.Add(fameRewards[j++]);
                }

                // Example: rank start 1000, next rank 1500 and a reward at 1200 give 200/500 =
                // 0.4; on a spline 800 long the step sits 320 along it.
                float fractionOfRank = (float)(requiredFans - rank.m_startingFans) / (nextRankFans - rank.m_startingFans);
                float distanceToFraction = fractionOfRank * currentRankSpline.m_totalDistance;

                step.transform.position = currentRankSpline.GetRoutePosition(distanceToFraction);

                // Rewards already reached when the map opens start out marked as passed.
                step.SetBeenPassed(requiredFans <= m_personFame, true);

                step.SetPostionData(r);

                m_stepMarkers.Add(step);
            }
        }

        //Make sure the base content size is set
        m_totalHeight = m_scrollRect.content.sizeDelta.y;

        //Snap to the player to init the scroll rect position.
        m_snapToPlayer = true;

        // Moved to the end of its parent's children so the player draws above the steps just
        // created.
        m_player.transform.SetAsLastSibling();

        SetPlayerMarker();
    }

    /// <summary>
    /// Look up the sprite for a given move ID.
    /// </summary>
    /// <param name="moveId">Move ID as per move dictionary.</param>
    /// <returns>Dance sprite.</returns>
    private Sprite GetDanceLogo(string moveId)
    {
        // Unknown or null ids leave the type at Any, so the result is whatever sprite the
        // dictionary holds for Any, or null.
        DanceScript.DanceType danceType = DanceScript.DanceType.Any;

        if (moveId != null)
        {
            // Each listed move card id maps to one dance type; any other id falls to the default
            // and keeps Any.
            switch (moveId)
            {
            case "MOVECARDAT1":
                {
                    danceType = DanceScript.DanceType.ArgentineTango;
                    break;
                }
            case "MOVECARDJV1":
                {
                    danceType = DanceScript.DanceType.Jive;
                    break;
                }
            case "MOVECARDVW1":
                {
                    danceType = DanceScript.DanceType.Waltz;
                    break;
                }
            case "MOVECARDSL1":
                {
                    danceType = DanceScript.DanceType.Salsa;
                    break;
                }
            case "MOVECARDCH1":
                {
                    danceType = DanceScript.DanceType.Charleston;
                    break;
                }
            case "MOVECARDPD1":
                {
                    danceType = DanceScript.DanceType.PasoDoble;
                    break;
                }
            case "MOVECARDCC1":
                {
                    danceType = DanceScript.DanceType.ChaCha;
                    break;
                }
            case "MOVECARDRU1":
                {
                    danceType = DanceScript.DanceType.Rumba;
                    break;
                }
            default:
                {
                    break;
                }
            }

        }



        if (m_danceCardImages.m_logoImages.ContainsKey(danceType))
        {
            return m_danceCardImages.m_logoImages[danceType];
        }

        return null;
    }

    public void SaveTargetPositionsInPrefs()
    {
        // Stored as a string so the full long value survives, and read back with Convert.ToInt64
        // in Awake and OnEnable.
        PlayerPrefs.SetString("FameMapFame", m_newPersonFame.ToString());
    }

    /// <summary>
    /// Returns the index of the first rank marker above the scroll position. Markers sit at rising
    /// heights, as Awake places them. With scrollbar 0.5, height 4000 and markers at y 0, 1500 and
    /// 3000, the position is 2000 and the result is 2; it is 0 when no marker is higher.
    /// </summary>
    int getCurrentRankShowing()
    {
        float currentPos = m_scrollBar.value * m_totalHeight;

        for (int i = 0; i < m_rankMarkers.Count; i++)
        {
            if (m_rankMarkers[i].transform.localPosition.y > currentPos)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Builds the map: restores an earlier Facebook login, starts a reward sync if none are loaded,
    /// and restores the saved fame and its rank. It then creates one rank marker per section,
    /// creates the player, starts AddSubMarkers and fills the gem burst pool.
    /// </summary>
    private void Awake()
    {
        // "FBLoggedIn" is written by OnLogin, so a player who logged in before is logged in again
        // here.
        if (PlayerPrefs.GetInt("FBLoggedIn", 0) == 1)
        {
            LoginPressed();
        }
        
        // AddSubMarkers waits for this sync to fill the reward list.
        if(FansManager.Instance.GetFameRewards().Count <= 0)
        {
            StartCoroutine(FansManager.SyncFameRewards(m_galvodorApiAdapter, m_playerProfile));
        }
        m_scrollRect = gameObject.GetComponentInParent<ScrollRect>();

        // Convert.ToInt64 throws FormatException if the stored string is not a number.
        m_personFame = System.Convert.ToInt64(PlayerPrefs.GetString("FameMapFame", "0"));
        m_personRank = FansManager.Instance.GetRankForFans(m_personFame);
        m_newPersonFame = m_personFame;

        //Create the sections
        float totalSectionHeight = 0.0f;
        // k is the rank index and i the matching section index counted from the end. Each rank
        // marker sits at the summed height of the sections below it: with rank 0's section 1000
        // high, rank 0 is at y 0 and rank 1 at y 1000.
        for (int k=0, count = m_mapSections.Count; k<count; ++k)
        {
            FameMapRank rank = GameObject.Instantiate(m_rankPrefab);
			rank.PlayerProfile = m_playerProfile;
            rank.transform.SetParent(gameObject.transform, false);

            rank.transform.localPosition = new Vector3(0.0f, totalSectionHeight, m_mapSections[1].transform.localPosition.z);

            int i = count - 1 - k;

            float sectionHeight = m_mapSections[i].transform.GetComponent<RectTransform>().rect.height;
            totalSectionHeight += sectionHeight;

            rank.SetForRank(k);
            rank.SetBeenPassed(k<=m_personRank.m_index, true);

            FansManager.Rank rankInfo = FansManager.Instance.GetRankInfo(k);
            // Passing the rank start as both bounds collects only the rewards exactly at that
            // fame, which are the rank-up rewards.
            FansManager.Instance.FindFameRewards(rankInfo.m_startingFans, rankInfo.m_startingFans, rank.Rewards);

            rank.StepMarker = GameObject.Instantiate(m_stepPrefab);
            rank.StepMarker.transform.SetParent(rank.transform,false);
            rank.StepMarker.transform.localPosition = Vector3.zero;
            rank.StepMarker.SetAsRankStepMarker();
            // Assigns the same list object, so the step marker and the rank marker share one
            // reward list.
            rank.StepMarker.Rewards = rank.Rewards;

            m_rankMarkers.Add(rank);
        }

        //Create the player
        m_player = GameObject.Instantiate(m_personPrefab);
        m_player.InfoDisplay.PlayerProfile = m_playerProfile;
        m_player.transform.SetParent(gameObject.transform, false);
        // The player's parent is this object, so this moves the whole map to the end of its own
        // parent's children.
        m_player.transform.parent.SetAsLastSibling();

        m_customisationData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        m_clothingRecipes = m_customisationData.Data.m_clothes;

        // Runs after the rank markers exist because it positions steps on the same section
        // splines.
        StartCoroutine(AddSubMarkers());

        //Check if we are already logged in
        if (FB.IsLoggedIn)
        {
            OnLogin();
        }

        // Clones share the template's parent so each burst flies in the same space as the
        // template.
        m_gemFlyerBursts = new GemFlyerBurst[m_noofBursts];

        for (int i = 0; i < m_noofBursts; ++i)
        {
            m_gemFlyerBursts[i] = Instantiate(m_gemBurst, m_gemBurst.transform.parent);
        }
    }

    /// <summary>
    /// Places the player on its rank's spline at the shown fame's fraction of that rank, keeping
    /// the player's current z. The section index is clamped at 0, so a rank index beyond the last
    /// section uses the first section.
    /// </summary>
    public void SetPlayerMarker()
    {
        int mapSectionIndex = Mathf.Max(m_mapSections.Count - 1 - m_personRank.m_index, 0);
        GameObject mapSection = m_mapSections[mapSectionIndex];
        SplinePath currentRankSpline = mapSection.GetComponentInChildren<SplinePath>();
        currentRankSpline.ClearCache();
        float fractionOfRank = FansManager.Instance.GetFansFractionFor(m_personFame, m_personRank);


        float distanceToFraction = fractionOfRank * currentRankSpline.m_totalDistance;
        Vector3 newPos = currentRankSpline.GetRoutePosition(distanceToFraction);
        m_player.transform.position = new Vector3(newPos.x, newPos.y, m_player.transform.position.z);	
    }

    /// <summary>
    /// Animates the shown fame toward the target one frame at a time. Each frame it advances
    /// progress through the rank, clamps the fame, handles crossing a rank boundary, and marks
    /// steps passed or unpassed. It pauses at reward popups and spawns gems, then moves the marker.
    /// It is started by MoveAfterDelay and runs until both fames are equal.
    /// </summary>
    public IEnumerator MovePlayerMarker()
    {
        // Waits for AddSubMarkers to create steps; it keeps waiting for as long as the step list
        // stays empty.
        while (m_stepMarkers.Count <= 0)
        {
            yield return null;
        }

        int stepCount = m_stepMarkers.Count;
        // The loop below lowers this to the first step above the shown fame; otherwise it stays at
        // the step count, meaning every step is passed.
        m_stepOfInterest = stepCount;

        for (int i = 0; i < stepCount; ++i)
        {
            FameMapStep step = m_stepMarkers[i];

            if (step.Rewards[0].requiredFame > m_personFame)
            {
                m_stepOfInterest = i;
                break;
            }
        }

        FtueStoreState ftueStore = FtueStoreState.Instance;

        m_autoMoveMarker = true;
        m_player.InfoDisplay.gameObject.SetActive(true);

        bool startedBarFillSFX = false;
        // During the FTUE intro the fill sound is held back and started inside the loop once the
        // intro ends.
        if (ftueStore != null && ftueStore.getSuperState() != FtueStoreState.FTUEState.FameMapIntro)
        {
            AkSoundEngine.PostEvent("ui_ECL_barFill_start", WwiseAudioEvent.DefaultSoundObject);
            startedBarFillSFX = true;
        }
            
        int maxMapSectionIndex = m_mapSections.Count - 1;
        GameObject mapSection = m_mapSections[maxMapSectionIndex - m_personRank.m_index];
        double sectionProgress = CurrentRankFraction;
        // Equal fames give -1, but then the loop below never runs.
        int progressionDirection = (m_newPersonFame - m_personFame) <= 0 ? -1 : 1;
        // The neighbouring rank in the direction of travel, clamped to the valid section range.
        int targetRankIndex = Math.Max(Math.Min(m_personRank.m_index + progressionDirection, maxMapSectionIndex), 0);
        FansManager.Rank targetRank = FansManager.Instance.GetRankInfo(targetRankIndex);

        float speedScale = 0.0f;
        int lastRankId = -1;
        
        while(m_newPersonFame != m_personFame)
        {
            // Animation is paused for as long as the FTUE is in its map intro state.
            while(ftueStore != null && ftueStore.getSuperState() == FtueStoreState.FTUEState.FameMapIntro)
            {
                yield return null;
            }
            
            if (!startedBarFillSFX)
            {
                AkSoundEngine.PostEvent("ui_ECL_barFill_start", WwiseAudioEvent.DefaultSoundObject);
                startedBarFillSFX = true;
            }

            bool rankUpDown = false;

            // Speed is worked out again only when the rank changes, because each section's spline
            // has its own length.
            if (lastRankId != m_personRank.m_index)
            {
                SplinePath sp = mapSection.GetComponentInChildren<SplinePath>();
                if (sp.m_totalDistance > 0.0f)
                {
                    speedScale = m_markerMoveSpeed * (1.0f/sp.m_totalDistance);
                }
                else
                {
                    speedScale = 1.0f;
                }
                lastRankId = m_personRank.m_index;
            }

            // Example: speedScale 0.25 at 60 frames per second adds about 0.004 of the rank each
            // frame.
            sectionProgress += UnityEngine.Time.deltaTime * speedScale * progressionDirection;

            // Example: rank start 1000, 500 fans to next rank and progress 0.6 give 1300.
            long newFame = m_personRank.m_startingFans + (long)(m_personRank.m_fansTillNextRank * sectionProgress);

            if (progressionDirection > 0)
            {
                // Upward movement never overshoots the target fame.
                m_personFame = Math.Min(m_newPersonFame, newFame);
                // A rank-up happens only once fame reaches the start of the next rank, and never
                // at the last rank, where the target index equals the current index.
                rankUpDown = m_personRank.m_index != targetRank.m_index && targetRank.m_startingFans <= m_personFame;
                if (rankUpDown)
                {
                    //Go up rank
                    m_personRank = FansManager.Instance.GetRankForFans(m_personFame);
                    // Shows the rewards sitting exactly at the new rank's start, and the rank
                    // icon.
                    OpenRewardPopup(m_personRank.m_startingFans, m_personRank.m_startingFans, m_personRank.m_index);
                    m_rankMarkers[m_personRank.m_index].SetBeenPassed(true, false);

                    // Yielding the enumerator runs it as a nested coroutine, so movement resumes
                    // only after the popup is closed.
                    yield return WaitForRewardPopupToClose();

                    //If we have any gems have a celebration
                    int gemCount = ContainsGems(m_personRank.m_startingFans, m_personRank.m_startingFans);

                    if (gemCount > 0)
                    {
                        FameMapStep step = m_rankMarkers[m_personRank.m_index].StepMarker;
                        SpawnGems(step.transform.position, step);
                    }
                }
            }
            else if(progressionDirection < 0)
            {
                // Downward movement stops at the target fame and at one fan below the rank start:
                // with the rank starting at 1000, fame can drop to 999 in one frame, which
                // triggers the rank-down below.
                m_personFame = Math.Max(Math.Max(m_newPersonFame, newFame), m_personRank.m_startingFans - 1);
                // Downward crossings open no popup; the rank marker is only marked as not passed.
                rankUpDown = m_personRank.m_startingFans > m_personFame;
                
                if (rankUpDown)
                {
                    //Go down rank
                    m_rankMarkers[m_personRank.m_index].SetBeenPassed(false, false);
                    m_personRank = FansManager.Instance.GetRankForFans(m_personFame);
                }
            }

            int stepIndex = m_stepOfInterest;
            
            //Trigger the next step
            while (stepIndex >= 0 && stepIndex < m_stepMarkers.Count)
            {
                FameMapStep step = m_stepMarkers[stepIndex];
                bool passed = step.Rewards[0].requiredFame <= m_personFame;
                step.SetBeenPassed(passed, false);
                m_stepOfInterest = stepIndex;

                // Recheck if step is crossed after moving marker.

                if (passed && (progressionDirection > 0)
                    && (step.Rewards != null) && (step.Rewards.Count > 0))
                {
                    // Popups and gems only happen when a step is crossed going up.
                    string hardCurrencyTypeString = CurrencyType.HardCurrency.ToString();
                    bool openPopup = false;
                    bool newGems = false;

                    foreach (var reward in step.Rewards)
                    {
                        var itemType = Utilities.ParseEnum<ItemType>(reward.type);

                        switch (itemType)
                        {
                            case ItemType.DanceMove:
                            {
                                // The popup opens for a dance move only when the inventory
                                // quantity for that id is exactly 1.
                                int quantity = Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory,
                                    reward.id);
                                if (quantity == 1)
                                    openPopup = true;
                                break;
                            }
                            case ItemType.Clothing:
                            {
                                WardrobePurchases.HighlightItem(reward.id);
                                openPopup = true;
                                break;
                            }
                            case ItemType.Currency:
                            {
                                // Any hard currency reward on the step triggers the gem burst
                                // after the popup.
                                newGems |= reward.id == hardCurrencyTypeString;
                                break;
                            }
                        }
                    }

                    if (openPopup)
                    {
                        // Step popups pass -1 as the rank, so OpenRewardPopup hides the rank icon.
                        OpenRewardPopup(step.Rewards[0].requiredFame, step.Rewards[0].requiredFame, -1);

                        yield return WaitForRewardPopupToClose();
                    }

                    if (newGems)
                    {
                        SpawnGems(step.transform.position, step);
                    }
                }

                // Stops when the step's state goes against the direction: an unpassed step going
                // up, or a passed step going down.
                if (passed != progressionDirection > 0)
                {
                    break;
                }

                m_stepOfInterest += progressionDirection;
                stepIndex += progressionDirection;
            }

            // After a rank change the target rank, section and progress are worked out again from
            // the actual fame, so progress restarts inside the new rank.
            if(rankUpDown)
            {
                targetRankIndex = Math.Max(Math.Min(m_personRank.m_index + progressionDirection, maxMapSectionIndex), 0);
                targetRank = FansManager.Instance.GetRankInfo(targetRankIndex);
                mapSection = m_mapSections[maxMapSectionIndex - m_personRank.m_index];
                sectionProgress = CurrentRankFraction;
            }

            SetPlayerMarker();

            yield return null;
        }

        // Stops the fill sound once the target fame is reached.
        AkSoundEngine.PostEvent("ui_ECL_barFill_stop", WwiseAudioEvent.DefaultSoundObject);
        AkSoundEngine.PostEvent("ui_ECL_barFill_nd", WwiseAudioEvent.DefaultSoundObject);
        
        m_autoMoveMarker = false;
    }

    /// <summary>
    /// Takes the next burst from the pool and flies 10 gems from the step toward the gem bar icon,
    /// whose screen position is converted through the particle camera. It then opens the currency
    /// canvas, pushes the step's gem update after one second, and starts the four-second timer
    /// after which Update closes the canvas.
    /// </summary>
    void SpawnGems(Vector3 startPos, FameMapStep step)
    {
        GameObject gemsBarIcon = ShopScreenManager.Instance.GetGemsBarIcon();
        Vector3 endPos = m_particleCamera.ScreenToWorldPoint(gemsBarIcon.transform.position);
        GemFlyerBurst burst = m_gemFlyerBursts[m_currentBurst];
        m_currentBurst = (m_currentBurst + 1) % m_noofBursts;

        // Spawn gems between marker and output
        burst.Spawn(step.transform.position, endPos, 10);

        Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenSimpleCurrencyCanvas);
        // Run on another object's coroutine host, so the delayed update is not tied to this object
        // staying active.
        Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayGemUpdateCoroutine(step, 1.0f));
        m_shopGemsBarTimer = 4.0f;
    }

    IEnumerator DelayGemUpdateCoroutine(FameMapStep step, float time)
    {   
        yield return new WaitForSeconds(time);

        step.PushHardCurrencyUpdate();
    }

    /// <summary>
    /// Stops the fill sound, waits a frame for the popup to appear, then, if it is showing, waits
    /// until it closes. OpenRewardPopup leaves the popup hidden when there are no rewards, and then
    /// this returns after one frame. In the FTUE rank state it may advance the FTUE sub-state and
    /// waits until that state ends before restarting the sound and showing the info display.
    /// </summary>
    IEnumerator WaitForRewardPopupToClose()
    {
        AkSoundEngine.PostEvent("ui_ECL_barFill_stop", WwiseAudioEvent.DefaultSoundObject);
        AkSoundEngine.PostEvent("ui_ECL_barFill_nd", WwiseAudioEvent.DefaultSoundObject);

        yield return null;

        if(m_rewardRankUp.activeInHierarchy)
        {
            FtueStoreState ftueStore = FtueStoreState.Instance;

            while (m_rewardRankUp.activeInHierarchy)
            {
                yield return null;
            }

            if (ftueStore != null && ftueStore.getSuperState() == FtueStoreState.FTUEState.FameMapRankD)
            {
                // Advances only from sub-state 0 and only once the player has reached at least
                // rank index 1.
                if (m_ftueScene.currentSubState == 0 && m_personRank.m_index >= 1)
                {
                    m_ftueScene.IncrementSubState();
                    m_ftueScene.TriggerIncrementSubState();
                }

                do
                {
                    yield return null;
                }
                while (ftueStore.getSuperState() == FtueStoreState.FTUEState.FameMapRankD);
            }

            AkSoundEngine.PostEvent("ui_ECL_barFill_start", WwiseAudioEvent.DefaultSoundObject);
            m_player.InfoDisplay.gameObject.SetActive(true);
        }
        
    }

    /// <summary>
    /// Adds up the quantities of hard currency rewards whose fame lies within the given range; a
    /// return of 0 means no gem celebration.
    /// </summary>
    int ContainsGems(long minFans, long maxFans)
    {
        List<RewardItem> fameRewards = new List<RewardItem>();
        FansManager.Instance.FindFameRewards(minFans, maxFans, fameRewards);

        int gemCount = 0;

        for (int i=0, count=fameRewards.Count; i<count; ++i)
        {
            RewardItem item = fameRewards[i];
            ItemType type = Utilities.ParseEnum<ItemType>(item.type);
            
            if(type == ItemType.Currency)
            {
                CurrencyType hc = Utilities.ParseEnum<CurrencyType>(item.id);
                if(hc == CurrencyType.HardCurrency)
                {
                    gemCount += item.quantity;
                }
            }
        }

        return gemCount;
    }

    /// <summary>
    /// Shows the reward popup for every reward within the fame range, with the rank icon when rank
    /// is 0 or more. It returns with the popup untouched when there are no rewards. Otherwise every
    /// reward section is first hidden and then switched on per reward type. Several hard currency
    /// or energy rewards are summed into one "+N" label.
    /// </summary>
    void OpenRewardPopup(long minFans, long maxFans, int rank)
    {
        if (m_thumbnailGenerator != null)
        {
            // Pending thumbnail requests are stopped before the shared reference thumbnail may be
            // filled again below.
            m_thumbnailGenerator.AbortCurrentRequests();
        }

        List<RewardItem> fameRewards = new List<RewardItem>();
        FansManager.Instance.FindFameRewards(minFans, maxFans, fameRewards);

        if (fameRewards.Count <= 0)
        {
            return;
        }

        int energy = 0;
        int hardcurrency = 0;

        AkSoundEngine.PostEvent("ui_ECL_barFill_stop", WwiseAudioEvent.DefaultSoundObject);

        m_rewardRankUp.SetActive(true);
        m_rewardRankUpBG.SetActive(true);
        m_rewardRankUp.transform.SetAsLastSibling();

        m_rewardEnergy.SetActive(false);
        m_rewardHardCurrency.SetActive(false);
        m_rewardDress.SetActive(false);
        m_rewardDance.SetActive(false);
        m_rewardRank.SetActive(false);

        string danceMoveItemTypeString = ItemType.DanceMove.ToString();
        string clothingItemTypeString = ItemType.Clothing.ToString();
        string currencyItemTypeString = ItemType.Currency.ToString();
        string hardCurrencyTypeString = CurrencyType.HardCurrency.ToString();
        string energyCurrencyTypeString = CurrencyType.Energy.ToString();


        if (rank >= 0)
        {
            m_rewardRank.SetActive(true);
            Sprite image = FansManager.Instance.GetRankInfo(rank).m_sprite;
            m_rewardRankIcon.sprite = image; 
        }

        for (int i = 0, k = fameRewards.Count; i < k; ++i)
        {
            RewardItem itemInfo = fameRewards[i];

            if (itemInfo.type == danceMoveItemTypeString)
            {
                DanceScript.MoveType moveType;
                if (DanceScript.TryGetDanceMoveFromUniqueID(itemInfo.id, out moveType))
                {
                    int quantity = Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory, itemInfo.id);
                    // The dance section is shown only when the inventory quantity for that move is
                    // exactly 1.
                    if (quantity == 1)
                    {
                        DanceScript.DanceType danceType = DanceScript.DanceMoveToDanceType(moveType);

                        // Update name first.
                        if (m_rewardDanceText != null)
                        {
                            m_rewardDanceText.text = DanceScript.DanceToDanceName(danceType);
                        }

                        // Update the image.
                        DanceTypeImageDisplay danceTypeDisplay = m_rewardDance.GetComponent<DanceTypeImageDisplay>();
                        if (danceTypeDisplay != null)
                        {
                            danceTypeDisplay.Display(danceType);
                        }

                        // Finally, activate.
						m_rewardDance.SetActive(true);
					}
				}
            }
            else if (itemInfo.type == clothingItemTypeString)
            {
                m_rewardDress.SetActive(true);

                //Populate the bonus
                if(m_dressBonuses != null && m_clothingRecipes != null)
                {
                    CharacterData charData = new CharacterData();
                    ClothingRecipe recipe = null;
                    // A failed lookup leaves recipe null, and it is passed on that way.
                    m_clothingRecipes.TryGetItem(itemInfo.id, out recipe);
                    charData.clothingId = itemInfo.id;

                    m_dressBonuses.m_populator.PerformLocalization(charData, recipe, m_dressBonuses.m_labels, m_clothingRecipes);
                }

                //Pull the title from the string table
                StringToSprite text = m_rewardDress.GetComponent<StringToSprite>();
                if (text != null)
                {
                    text.SetSprite(itemInfo.id);
                }

                // All clothing rewards fill the same reference thumbnail, so with several in range
                // the last one fills it last.
                if (m_referenceThumbnailItem != null)
                {
                    ThumbnailItem thumbnailItem = m_referenceThumbnailItem.GetComponent<ThumbnailItem>();
                    thumbnailItem.SetThumbnailGenerator(m_thumbnailGenerator);
                    thumbnailItem.m_part = CharacterCustomisation.Part.Clothing;
                    thumbnailItem.m_itemId = itemInfo.id;
                    thumbnailItem.m_internalId = 0;
                    thumbnailItem.SetEquipped(false);
                    thumbnailItem.SetDelayThumbnail(false);

                    thumbnailItem.Populate(m_playerInventory);
                }
            }
            else if (itemInfo.type == currencyItemTypeString)
            {
                if (itemInfo.id == hardCurrencyTypeString)
                {
                    hardcurrency += itemInfo.quantity;
                    m_rewardHardCurrency.SetActive(true);
                    m_rewardHardCurrencyText.text = "+" + hardcurrency.ToString();
                }
                else if (itemInfo.id == energyCurrencyTypeString)
                {
                    energy += itemInfo.quantity;
                    m_rewardEnergy.SetActive(true);
                    m_rewardEnergyText.text = "+" + energy.ToString();
                }
            }
        }
    }

    public void LoginPressed()
    {
        // Without an active session this logs in first and calls OnLogin as the callback.
        if (!FB.IsLoggedIn)
        {
            m_facebookManager.Login(OnLogin);
        }
        else
        {
            OnLogin();
        }
    }

    public void LogoutPressed()
    {
        if (FB.IsLoggedIn)
        {
            m_facebookManager.Logout();
            // 4 is also the border value OnEnable sets on the player.
            m_player.SetBorderColour(4);
        }
    }

    /// <summary>
    /// Saves the login flag so Awake logs in again next time, swaps the login button for the
    /// leaderboard, and asks the Graph API for the friend list, handled by LoginGetFriends. It also
    /// refreshes permissions and starts linking the social account to the profile.
    /// </summary>
    public void OnLogin()
    {
        PlayerPrefs.SetInt("FBLoggedIn", 1);
        m_facebookButton.SetActive(false);
        m_facebookLeaderboard.SetActive(true);
        FB.API("/" + m_facebookManager.GetUserId() + "/friends", HttpMethod.GET, LoginGetFriends);

        StartCoroutine(m_facebookManager.GetCurrentPermissions());
        m_fbPermissionsFound = true;

        m_playerProfile.SocialLinkBegin(LinkType.Facebook);
    }

    /// <summary>
    /// Stores the friends, then works out the player's place as 1 plus the number of leading
    /// friends with more fans, stopping at the first who has no more. Friends with 900, 700 and 300
    /// fans and a player with 500 give 3; this relies on the list being sorted by fans, highest
    /// first. It then sends the login analytics and, on the first login, claims the reward.
    /// </summary>
    void LoginGetFriends(IGraphResult result)
    {
        m_facebookManager.GetFriends(result);

        int position = 1;

        for (int i = 0, count = m_facebookManager.fbFriends.Count; i < count; ++i)
        {
            FacebookManager.FacebookFriends friend = m_facebookManager.fbFriends[i];
            long fans = friend.m_fans;

            if (fans > m_playerProfile.Fans)
            {
                position++;
            }
            else
            {
                break;
            }
        }

        Dictionary<string,object> payload = new Dictionary<string, object>
        {
            {"fb_friends", m_facebookManager.fbFriends.Count},
            {"fb_position", position},
            {"ftue_super", FindObjectOfType<FtueStoreState>().getSuperState().ToString()},
            {"prev_logins", PlayerPrefs.GetInt("FacebookLoggedIn", 0)},
        };

        AnalyticsManager.Instance.SendAnalytics("facebookLogin", payload);

        if (PlayerPrefs.GetInt("FacebookLoggedIn", 0) == 0)
        {
            // The "FacebookLoggedIn" flag is only set in the claim callback, so the reward is
            // requested again on later logins until a claim calls back.
            m_playerProfile.ClaimReward("FirstFacebookLogin", true, () => { PlayerPrefs.SetInt("FacebookLoggedIn", 1); });
        }
    }

    /// <summary>
    /// Puts the player's Facebook picture on the player marker; this counts as one of the pictures
    /// Update waits for.
    /// </summary>
    public void OnProfilePicture(Texture2D profilePicture)
    {
        Sprite sprite = new Sprite();
        sprite = Sprite.Create(profilePicture, new Rect(0, 0, profilePicture.width, profilePicture.height), new Vector2(profilePicture.width >> 1, profilePicture.height >> 1));
        m_player.GetComponent<Image>().sprite = sprite;
        m_friendsLoaded++;
    }

    /// <summary>
    /// Called per friend with the friend's index: reuses the friend's existing marker or creates
    /// one, sets the picture, works out the friend's rank from their fans, and places the marker on
    /// that rank's spline at the friend's fraction of it. Each call adds one to the picture count
    /// Update checks.
    /// </summary>
    public void CreateFriends(Texture2D profilePicture, int count)
    {
        Sprite sprite = new Sprite();
        sprite = Sprite.Create(profilePicture, new Rect(0, 0, profilePicture.width, profilePicture.height), new Vector2(profilePicture.width>>1, profilePicture.height>>1));


        FameMapPerson friend;

        if (m_facebookManager.fbFriends[count].m_fameMapPerson == null)
        {
            friend = GameObject.Instantiate(m_personPrefab);
            m_facebookManager.fbFriends[count].m_fameMapPerson = friend.gameObject;
        }
        else
        {
            friend = m_facebookManager.fbFriends[count].m_fameMapPerson.GetComponent<FameMapPerson>();
        }


        friend.transform.SetParent(gameObject.transform);
        friend.GetComponent<Image>().sprite = sprite;
        // Position and scale are reset after reparenting, because SetParent here keeps world
        // transforms by default.
        friend.GetComponent<RectTransform>().localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        friend.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

        long fans = m_facebookManager.fbFriends[count].m_fans;
        int rank = FansManager.Instance.GetFriendRank(fans);
        m_facebookManager.fbFriends[count].m_rank = rank;

        friend.InfoDisplay.SetupFriend(m_facebookManager.fbFriends[count].m_name, m_facebookManager.fbFriends[count].m_fans, m_facebookManager.fbFriends[count].m_rank);

        float fractionOfRank = FansManager.Instance.GetFriendsFansFraction(fans, rank);
        friend.transform.position = SetFriendMarker(m_facebookManager.fbFriends[count].m_rank, fractionOfRank);

        m_friendsLoaded++;
    }

    /// <summary>
    /// Adds one leaderboard row per friend in list order and puts the player's row before the first
    /// friend with fewer fans. Friends with 900, 700 and 300 fans and a player with 500 give rows
    /// 1, 2, player 3, then 4. A friend with equal fans ranks above the player. If no friend has
    /// fewer fans, the player's row goes last.
    /// </summary>
    public void SetupLeaderboard()
    {
        bool added = false;
        int position = 1;
        long header = 0;

        if (m_facebookManager.fbFriends != null)
        {
            for (int i = 0; i < m_facebookManager.fbFriends.Count; ++i)
            {
                header = m_facebookManager.fbFriends[i].m_fans;

                if ((header < m_playerProfile.Fans) && !added)
                {
                    // After the player row is inserted, position becomes 2, so each later friend's
                    // place i + position is shifted down by one.
                    SetupPlayer(i + position);
                    added = true;
                    position++;
                }

                GameObject leaderboardContent = Instantiate(m_facebookLeaderboardContent);
                leaderboardContent.transform.SetParent(m_facebookLeaderboard.transform);
                RectTransform contentRT = leaderboardContent.GetComponent<RectTransform>();
                contentRT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                contentRT.localPosition = new Vector3(contentRT.localPosition.x, contentRT.localPosition.y, 0);

                FameMapLeaderboard leaderboard = leaderboardContent.GetComponent<FameMapLeaderboard>();
                leaderboard.SetFans(header);
                leaderboard.SetPosition(i + position);
                leaderboard.SetImage(m_facebookManager.fbFriends[i].m_fameMapPerson.GetComponent<Image>().sprite);
                leaderboard.SetCount(i);
                m_facebookManager.fbFriends[i].m_fameMapPerson.GetComponent<FameMapPerson>().SetBorderColour(i + position);
                m_facebookManager.fbFriends[i].m_facebookLeaderboardContent = leaderboardContent;
            }
        }
        if (!added)
        {
            if (m_facebookManager.fbFriends != null)
            {
                // Player goes below every friend: with three friends, position becomes 4.
                position += m_facebookManager.fbFriends.Count;
            }
            
            SetupPlayer(position);
            added = true;
        }
    }

    /// <summary>
    /// Adds the player's highlighted row at the given place and stores it on the Facebook manager.
    /// </summary>
    public void SetupPlayer(int position)
    {
        GameObject leaderboardContent = Instantiate(m_facebookLeaderboardContent);
        leaderboardContent.transform.SetParent(m_facebookLeaderboard.transform);
        RectTransform contentRT = leaderboardContent.GetComponent<RectTransform>();
        contentRT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        contentRT.localPosition = new Vector3(contentRT.localPosition.x, contentRT.localPosition.y, 0);

        leaderboardContent.GetComponent<Image>().color = new Color32(124, 255, 217, 255);

        FameMapLeaderboard leaderboard = leaderboardContent.GetComponent<FameMapLeaderboard>();
        leaderboard.SetFans(m_playerProfile.Fans);
        leaderboard.SetPosition(position);
        leaderboard.SetImage(m_player.GetComponent<Image>().sprite);
        // A count of -1 marks the player row; SnapToClicked treats a negative count as the player.
        leaderboard.SetCount(-1);
        m_player.SetBorderColour(position);
        m_facebookManager.m_playerFBLContent = leaderboardContent;
    }

    /// <summary>
    /// Returns a world point on the given rank's spline at the fraction of that rank, keeping the
    /// player's z so friends share the player's depth.
    /// </summary>
    public Vector3 SetFriendMarker(int rank, float fraction)
    {
        GameObject mapSection = m_mapSections[m_mapSections.Count - 1 - rank];
        SplinePath currentRankSpline = mapSection.GetComponentInChildren<SplinePath>();
        currentRankSpline.ClearCache();

        float distanceToFraction = fraction * currentRankSpline.m_totalDistance;
        Vector3 newPos = currentRankSpline.GetRoutePosition(distanceToFraction);
        return new Vector3(newPos.x, newPos.y, m_player.transform.position.z);
    }

    public void SetFacebookFans()
    {
        // ShowPermissionsPopup is passed as the callback for when publishing needs more
        // permissions.
        m_facebookManager.RequestPublish(m_playerProfile.Fans, ShowPermissionsPopup);
    }

    public void ShowPermissionsPopup()
    {
        m_facebookPermissionPopup.transform.parent.gameObject.SetActive(true);
        m_facebookPermissionPopup.SetActive(true);
    }

    /// <summary>
    /// Called by name through Invoke from OnEnable, giving a one-second pause before the animation
    /// starts.
    /// </summary>
    void MoveAfterDelay()
    {
        StartCoroutine(MovePlayerMarker());
    }

    /// <summary>
    /// Adds up the quantities of rewards with fame above the shown fame up to the target whose id
    /// is the hard currency name; the reward type is not checked. Going from 1000 to 1600 fame with
    /// 5 gems at 1200 and 10 at 1500 gives 15.
    /// </summary>
    int GetPendingHardCurrency()
    {
        int count = 0;
        string hc;
        CurrencyType hc1 = CurrencyType.HardCurrency;
        hc = hc1.ToString();
        List<RewardItem> fameRewards = new List<RewardItem>();
        FansManager.Instance.FindFameRewards(m_personFame + 1, m_newPersonFame, fameRewards);

        for (int i = 0, k = fameRewards.Count; i < k; ++i)
        {
            if (fameRewards[i].id == hc)
            {
                count += fameRewards[i].quantity;
            }
        }
        return count;
    }


    /// <summary>
    /// Prepares each opening of the map. It restores the fame last shown (0 during the FTUE, except
    /// its live show outro, so the whole climb animates), plays the open animation unless
    /// StartFullyOpen is set, and positions the player. It schedules the move toward the profile's
    /// fans, holds back the gems still to be awarded from the currency display, and shows the
    /// rank's background. It then refreshes the Facebook state.
    /// </summary>
    private void OnEnable()
    {
        s_isActive = true;

        if (!FtueStoreState.IsInFTUE() || FtueStoreState.GetSuperState() == FtueStoreState.FTUEState.LiveShowOutro)
        {
            m_personFame = System.Convert.ToInt64(PlayerPrefs.GetString("FameMapFame", "0"));
        }
        else
        {
            m_personFame = 0;
        }

        if(StartFullyOpen)
        {
            StartFullyOpen = false;
        }
        else
        {
            m_popupAnimator.SetTrigger("FameMapOn");
            // Updating by zero time applies the trigger at once, so the first frame already shows
            // the opening pose.
            m_popupAnimator.Update(0.0f);
        }

        m_personRank = FansManager.Instance.GetRankForFans(m_personFame);

        m_snapToPlayer = true;

        m_newPersonFame = m_playerProfile.Fans;

        // m_player is created in Awake, so this is only null if Awake hasn't run.
        if (m_player != null)
        {
            SetPlayerMarker();

            if (m_newPersonFame != m_personFame)
            {
                Invoke("MoveAfterDelay", 1.0f);
            }
            else
            {
                m_autoMoveMarker = false;
            }

            m_player.InfoDisplay.gameObject.SetActive(true);

            if (m_fameMapPopup != null)
            {
                FansManager.Rank targetRank = FansManager.Instance.GetRankForFans(m_newPersonFame);
                m_fameMapPopup.SetFans(m_playerProfile.Fans);
                m_fameMapPopup.SetRank(targetRank.m_index);
            }
        }

        // Example: 100 gems held and 15 pending means the display starts at 85 and rises as each
        // step's gems arrive.
        m_newTargetDisplayCurrency = m_playerProfile.HardCurrency - GetPendingHardCurrency();

        if (m_gameStateVariables != null)
        {
            m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_newTargetDisplayCurrency;
            m_gameStateVariables.m_newFans = false;
        }

        m_player.SetBorderColour(4);

        if (m_lastBackgroundShowing != null)
        {
            // The old background is hidden at once rather than faded.
            m_lastBackgroundShowing.GetComponent<Image>().CrossFadeAlpha(0.0f, 0.0f, false);
        }

        m_lastBackgroundShowing = m_rankBackgrounds[m_personRank.m_index];
        m_lastBackgroundShowing.SetActive(true);
        m_lastBackgroundShowing.GetComponent<Image>().CrossFadeAlpha(1.0f, 0.0f, false);

        if (FB.IsLoggedIn)
        {
            // With friend access the friend list is fetched again, which also clears the old
            // friend markers. Without it, the first attempt with no permission list fetches the
            // permissions, and a later one logs out and shows the login button again.
            if(m_facebookManager.CheckForPermission("user_friends"))
            {
                m_fbPermissionsFound = true;
                m_facebookButton.SetActive(false);
                m_facebookLeaderboard.SetActive(true);
                m_facebookManager.DestroyFriends();
                FB.API("/" + m_facebookManager.GetUserId() + "/friends", HttpMethod.GET, m_facebookManager.GetFriends);
            }
            else 
            {
                if (m_facebookManager.m_permissions == null && m_fbPermissionsFound)
                {
                    StartCoroutine(m_facebookManager.GetCurrentPermissions());
                    m_fbPermissionsFound = false;
                }
                else
                {
                    m_facebookManager.Logout();
                    m_facebookButton.SetActive(true);
                    m_facebookLeaderboard.SetActive(false);   
                }
            }
        }
        else
        {
            m_facebookButton.SetActive(true);
            m_facebookLeaderboard.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the currency canvas if its timer is still running, saves the target fame, and clears
    /// the reward display values. It then jumps the shown fame to the target so the next opening
    /// starts from there, redraws the markers and hides all backgrounds.
    /// </summary>
    private void OnDisable()
    {
        if (m_shopGemsBarTimer > 0)
        {
            m_shopGemsBarTimer = -1.0f;
            GameEventRaiser eventRaiser = GetComponent<GameEventRaiser>();
            if (eventRaiser)
            {
                eventRaiser.RaiseEvent("CloseSimpleCurrencyCanvas");
            }
        }

        SaveTargetPositionsInPrefs();

        if (m_gameStateVariables != null)
        {
            m_gameStateVariables.m_newReward = false;
            m_gameStateVariables.m_energyIncreaseBy = 0;
            m_gameStateVariables.m_hardCurrencyIncreaseBy = 0;
            m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
        }

        // Skips any unfinished animation, so closing mid-climb does not replay it next time.
        m_personFame = m_newPersonFame;

        m_personRank = FansManager.Instance.GetRankForFans(m_personFame);
        ForceUpdateProgress();

        for (int i = 0; i < m_rankBackgrounds.Count; ++i)
        {
            m_rankBackgrounds[i].SetActive(false);
        }

        s_isActive = false;
    }

    /// <summary>
    /// Each frame this counts down the currency canvas timer and starts loading friend pictures and
    /// scores for a new friend list. It builds the leaderboard once everything has arrived, and
    /// cross-fades the background to the rank being scrolled past.
    /// </summary>
    void Update()
    {
        //Gem fly to counter timer
        if (m_shopGemsBarTimer > 0)
        {
            m_shopGemsBarTimer -= BRIBERO.Singleton<BRIBERO.Time>.Instance.DeltaTime;
            if (m_shopGemsBarTimer <= 0)
            {
                m_shopGemsBarTimer = -1.0f;
                GameEventRaiser eventRaiser = GetComponent<GameEventRaiser>();
                if (eventRaiser)
                {
                    eventRaiser.RaiseEvent("CloseSimpleCurrencyCanvas");
                }
            }
        }

        if (m_facebookManager.fbFriends != null)
        {
            // Runs once per friend list, because the manager's flag is set right after the
            // requests go out.
            if (!m_facebookManager.m_friendsLoaded)
            {
                m_friendsLoaded = 0;
                m_facebookManager.GetProfilePicture(OnProfilePicture);

                List<string> friendIds = new List<string>();

                for (int i = 0; i < m_facebookManager.fbFriends.Count; ++i)
                {
                    m_facebookManager.GetFriendPicture(CreateFriends, i);
                    friendIds.Add(m_facebookManager.fbFriends[i].m_id);
                }

                m_facebookManager.m_friendsLoaded = true;

                //Start the lookup for the friend scores.
                m_receivedScore = false;
                StartCoroutine(GetFriendsScore(friendIds));
            }

            // The + 1 is the player's own picture, which arrives through OnProfilePicture.
            if (m_friendsLoaded == m_facebookManager.fbFriends.Count + 1 && m_receivedScore)
            {
                m_player.transform.SetAsLastSibling();
                SetupLeaderboard();
                m_friendsLoaded = -1;
            }
        }

        // The returned index also picks the background, so the background list must have one entry
        // per rank marker.
        int position = getCurrentRankShowing();
        if (m_lastBackgroundShowing != null)
        {
            if (m_lastBackgroundShowing != m_rankBackgrounds[position])
            {
                m_lastBackgroundShowing.GetComponent<Image>().CrossFadeAlpha(0.0f, m_backgroundFadeTime, false);
                m_lastBackgroundShowing = m_rankBackgrounds[position];
                m_lastBackgroundShowing.SetActive(true);
                // The new background is set to transparent first so it fades in from zero while
                // the old one fades out.
                m_lastBackgroundShowing.GetComponent<Image>().CrossFadeAlpha(0.0f, 0.0f, false);
                m_lastBackgroundShowing.GetComponent<Image>().CrossFadeAlpha(1.0f, m_backgroundFadeTime, false);
            }
        }
        else
        {
            m_lastBackgroundShowing = m_rankBackgrounds[position];
            m_lastBackgroundShowing.SetActive(true);
        }
    }

    /// <summary>
    /// Runs after Update so the scrollbar follows the player's position for this frame. Example:
    /// player y 1200 in content 4800 high gives a scrollbar value of 0.25.
    /// </summary>
    void LateUpdate()
    {
        if(m_autoMoveMarker || m_snapToPlayer)
        {
            if (m_totalHeight == 0)
            {
                m_totalHeight = m_scrollRect.content.sizeDelta.y;
            }

            float playerFameY = m_player.transform.localPosition.y / m_totalHeight;
            m_scrollBar.value = playerFameY;
            m_snapToPlayer = false;
        }
    }

    /// <summary>
    /// Scrolls to the clicked friend's marker, or to the player when the count is negative, 100
    /// units below the marker's y. It then invokes that marker's button click.
    /// </summary>
    public void SnapToClicked(int count)
    {
        float value = 0.0f;

        if(count >= 0 && count <= m_facebookManager.fbFriends.Count)
        {
            Vector3 position = m_facebookManager.fbFriends[count].m_fameMapPerson.transform.localPosition;
            value = (position.y - 100) / m_totalHeight;

            m_facebookManager.fbFriends[count].m_fameMapPerson.GetComponent<Button>().onClick.Invoke();
        }
        else
        {
            value = ((m_player.transform.localPosition.y - 100) / m_totalHeight);
            m_player.GetComponent<Button>().onClick.Invoke();
        }

        m_scrollBar.value = value;
    }

    /// <summary>
    /// Posts every friend's Facebook id to the lookup endpoint, waits for the operation, and copies
    /// each returned fan count onto the friend with the same id. It then sorts friends by fans,
    /// highest first, the order LoginGetFriends and SetupLeaderboard rely on. m_receivedScore is
    /// set at the end even when the lookup fails, so the leaderboard is still built.
    /// </summary>
    IEnumerator GetFriendsScore(List<string> friendIds)
    {
        NebulaSocialLookupRequest request = new NebulaSocialLookupRequest();
        foreach (string id in friendIds)
        {
            request.ids.Add(new NebulaSocialInfo
                            {
                                provider = "facebook",
                                socialid = id
                            });
        }

        GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/external/lookup", JsonUtility.ToJson(request),
                                                                        m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);

        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        NebulaSocialLookupResponse resp = operation.DeserializeResponse<NebulaSocialLookupResponse>();

        // On failure the friends keep their earlier fan counts and their current order.
        if (resp != null && resp.success == true)
        {
            foreach (NebulaSocialInfo info in resp.ids)
            {
                //Find the friend with the matching id
                for (int i = 0; i < m_facebookManager.fbFriends.Count; ++i)
                {
                    if (m_facebookManager.fbFriends[i].m_id == info.socialid)
                    {
                        Debug.Log("score: " + m_facebookManager.fbFriends[i].m_name + "  " + info.fans);
                        m_facebookManager.fbFriends[i].m_fans = info.fans;
                        break;
                    }
                }
            }

            m_facebookManager.fbFriends.Sort(delegate (FacebookManager.FacebookFriends x, FacebookManager.FacebookFriends y)
            {
                return y.m_fans.CompareTo(x.m_fans);
            });
        }

        m_receivedScore = true;
    }
}
