using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;
using Zenject;



/// <summary>
/// Runs the photo event: loads parameters, scores the outfit, spawns tappable emojis over several
/// rounds, then counts up the results and computes the fan reward.
/// </summary>
public class MidWeekScreenScript : BaseBehavior
{
    #region Injections
    [Inject]
    private PlayerInventory m_playerInventory;

    [Inject]
    private PlayerProfile m_playerProfile;

    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
    #endregion Injections

    #region Scene References

    /// <summary>
    /// The object that triggers the creation of the emojis and their motion
    /// </summary>
    public GameObject m_EmojiButton;

    /// <summary>
    /// The 2D game object which defines the rectangle containing the emoji spawn area
    /// </summary>
    public GameObject m_spawnArea;

    /// <summary>
    /// The animator controller for the male/female couple
    /// </summary>
    public GameObject m_couple;

    public GameObject m_backgroundMesh;

    private CharacterCustomisationLink m_customisationData;
    public Text m_debugDessScore;

    #endregion Scene References

    #region Asset References

     /// <summary>
    /// The sprites used to represent each of the Emoji types available to the game
    /// </summary>
    [SerializeField]
    Sprite[] m_emojiSprites;

    [SerializeField]
    UnityEngine.Events.UnityEvent m_photoActions;
    #endregion Asset References

    #region JSON parameter fields

    #region Table Fields
    /// <summary>
    /// One chance table. Tables are walked in array order and the last one whose m_minScore is at
    /// or below the dress score is used, so they must be sorted by ascending m_minScore.
    /// </summary>
    [Serializable]
    public class DressScoreEmojiChances
    {
        public string m_category;
        public int m_minScore;
        /// <summary>
        /// Indexed by emoji type, in the same order as m_emojiSprites. The values should sum to 1;
        /// if they sum to less, a high roll picks no type, no sprite is set and nothing is counted
        /// in m_emojiOccurences.
        /// </summary>
        public float[] m_emojiChance;
    }
    #endregion Table Fields

    #region Param Fields
    /// <summary>
    /// Filled from the parameters JSON. The JSON is only applied when it carries success set to
    /// true.
    /// </summary>
    [Serializable]
    public class MidWeekParameters
    {
        [HideInInspector]
        public bool success = false;

        public string backgroundImage = String.Empty;
        public int numberOfRounds = 4;
        public int numberOfEmojisPerRound = 8;
        public float minEmojiLiftime = 2.5f;
        public float maxEmojiLiftime = 3.0f;
        public float minTimeBetweenSpawn = 0.5f;
        public float maxTimeBetweenSpawn = 0.8f;
        public float secondsToReduceLifetimeEachRound = 0.4f;
        public float overlapFactor = 0.8f;

        public int commonAppropriate = 16;
        public int commonInappropriate = 2;
        public int rareAppropriate = 20;
        public int rareInappropriate = 6;
        public int legendaryAppropriate = 24;
        public int legendaryInappropriate = 12;

        public int appropriateShoes = 10;
        public int purchasedMakeup = 8;
        public int purchasedHairdo = 8;
        public int purchasedAmulet = 4;
        public int purchasedAccessory = 4;
       
        /// <summary>
        /// One score per emoji type, in sprite order. The results screen and analytics index it up
        /// to m_emojiSprites.Length and up to index 3, so it needs at least that many entries.
        /// </summary>
        public float[] emojiScoreByType;
        /// <summary>
        /// Indexed by the player's rank index. A rank beyond the end of this array falls back to a
        /// multiplier of 1000.
        /// </summary>
        public int[] rankMultiplier;
    };
    #endregion Param Fields
    #endregion JSON parameter fields

    #region Exposed Fields

    /// <summary>
    /// How many flashes occur during each round
    /// </summary>
    [SerializeField]
    int m_flashesPerRounds = 3;

    /// <summary>
    /// All the parameters about how these screen objects should be shown in this round
    /// The MidWeekScheduleManager may override these values based on configured webpage options.
    /// </summary>
    [SerializeField]
    MidWeekParameters m_customParams;

    /// <summary>
    /// All the settings about the probability that an emoji of any given type will be spawned.
    /// The chances map to the order of emoji sprites, resulting in an odds-on chance to the player.
    /// </summary>
    [SerializeField]
    DressScoreEmojiChances[] m_emojiDressScoreChances;


    /// <summary>
    /// The results panel which contains information about the scoring after the expected interaction time has elapsed
    /// </summary>
    [SerializeField]
    GameObject m_resultsPanel;

    /// <summary>
    /// The prefab used to represent the results of each emoji type
    /// </summary>
    [SerializeField]
    GameObject m_resultsEmoji;

    /// <summary>
    /// The prefab used to show the total score for the round
    /// </summary>
    [SerializeField]
    GameObject m_TotalScore;
    /// <summary>
    /// The prefab used to show multiplier effect from the rank
    /// </summary>
    [SerializeField]
    GameObject m_Rank;
    /// <summary>
    /// The prefab used to show the final net score as the integer fan reward
    /// </summary>
    [SerializeField]
    GameObject m_Fans;

    // these fields control the rate at which the counters count up after the round ends:
    [SerializeField]
    float m_ResultTimingInitialWait = 1.0f;
    [SerializeField]
    float m_ResultTimingScoreIncrement = 0.1f;
    [SerializeField]
    float m_ResultTimingEmojiLine = 0.5f;
    [SerializeField]
    float m_ResultTimingTotal = 0.8f;
    [SerializeField]
    float m_ResultTimingRank = 0.8f;
    [SerializeField]
    float m_ResultTimingFans = 0.8f;

    #endregion Exposed Fields

    #region State

    /// <summary>
    /// Separators used to split tag and filter strings.
    /// </summary>
    char[] m_delimiterChars = { ' ', ',', '\t' };
    private bool m_parametersLoaded = false;
    private bool m_loadingFinished = false;

    /// <summary>
    /// All the currently active/alive emoji game objects that can be tapped by the player
    /// </summary>
    List<GameObject> m_screenEmojis;

    /// <summary>
    /// The index of the m_emojiDressChanceTable which serves as the chance table that will be used during this event
    /// </summary>
    int m_iDressScoreIndex = 0;

    /// <summary>
    /// The number of times each emoji type has been added to come up with a number for the results screen
    /// </summary>
    int[] m_emojiOccurences;

    /// <summary>
    /// The number of times each emoji type has been clicked on to come up with a number for the results screen
    /// </summary>
    int[] m_registeredEmojiClicks;

    /// <summary>
    /// The outfit requirement of the current event, compared against the dress tags
    /// </summary>
    string m_requiredColour;

    /// <summary>
    /// The rarity of the player's dress at the end of the event
    /// </summary>
    ItemRarity m_dressRarity;

    string m_earringId = "NONE";
    string m_braceletId = "NONE";
    string m_hairpieceId = "NONE";

    /// <summary>
    /// Set by ResultSequence and paid out by AwardFans, so AwardFans pays zero if it runs before
    /// the results have been computed.
    /// </summary>
    long m_fansToReward = 0;
    #endregion State

    /// <summary>
    /// Copy one MidWeek parameter set's values to another parameter set
    /// </summary>
    public MidWeekParameters CopyMidWeekParams(MidWeekParameters dest, MidWeekParameters source)
    {
        dest.backgroundImage            = source.backgroundImage;
        dest.numberOfRounds             = source.numberOfRounds;
        dest.numberOfEmojisPerRound     = source.numberOfEmojisPerRound;
        dest.minEmojiLiftime            = source.minEmojiLiftime;
        dest.maxEmojiLiftime            = source.maxEmojiLiftime;
        dest.minTimeBetweenSpawn        = source.minTimeBetweenSpawn;
        dest.maxTimeBetweenSpawn        = source.maxTimeBetweenSpawn;
        dest.secondsToReduceLifetimeEachRound = source.secondsToReduceLifetimeEachRound;
        dest.overlapFactor              = source.overlapFactor;
        dest.commonAppropriate          = source.commonAppropriate;
        dest.commonInappropriate        = source.commonInappropriate;
        dest.rareAppropriate            = source.rareAppropriate;
        dest.rareInappropriate          = source.rareInappropriate;
        dest.legendaryAppropriate       = source.legendaryAppropriate;
        dest.legendaryInappropriate     = source.legendaryInappropriate;
        dest.appropriateShoes           = source.appropriateShoes;
        dest.purchasedMakeup            = source.purchasedMakeup;       
        dest.purchasedHairdo            = source.purchasedHairdo;
        dest.purchasedAmulet            = source.purchasedAmulet;
        dest.purchasedAccessory         = source.purchasedAccessory;

        // The arrays are copied only when the source has entries, so an empty or missing array in
        // the source keeps the existing values instead of clearing them.
        int iChancesCount = 0;
        if (!Helpers.IsNullOrEmpty(source.emojiScoreByType) )
        {
            iChancesCount = source.emojiScoreByType.Length;
        }
        if (iChancesCount > 0)
        {
            dest.emojiScoreByType = new float[iChancesCount];
            for (int i = 0; i < iChancesCount; ++i)
            {
                dest.emojiScoreByType[i] = source.emojiScoreByType[i];
            }
        }
        int iRankBonusCount = 0;
        if (!Helpers.IsNullOrEmpty(source.rankMultiplier))
        {
            iRankBonusCount = source.rankMultiplier.Length;
        }
        if (iRankBonusCount > 0)
        {
            dest.rankMultiplier = new int[iRankBonusCount];
            for (int i = 0; i < iRankBonusCount; ++i)
            {
                dest.rankMultiplier[i] = source.rankMultiplier[i];
            }
        }
        return dest;
    }


    #region MONOBEHAVIOR_METHODS

    IEnumerator LoadParameters()
    {
        yield return StartCoroutine(FetchParameters(MidWeekScheduleManager.Instance.GetParametersSource()));

        // The emoji counters are always allocated. When loading fails, the background image is
        // never loaded.
        m_emojiOccurences = new int[m_emojiSprites.Length];
        m_registeredEmojiClicks = new int[m_emojiSprites.Length];
        m_loadingFinished = true;
        if(m_parametersLoaded == true)
        {
            // The per-table sums are computed but never used afterwards.
            int iEmojiTypes = m_emojiSprites.Length;
            // sum up the configured probabilities of each chance table
            foreach(DressScoreEmojiChances chances in m_emojiDressScoreChances)
            {
                float fTotalProb = 0.0f;
                foreach(float prob in chances.m_emojiChance)
                {
                    float emojiProb = (float)prob;
                    fTotalProb += emojiProb;
                }
            }
            m_emojiOccurences = new int[iEmojiTypes];
            m_registeredEmojiClicks = new int[iEmojiTypes];
            
            yield return StartCoroutine(LoadWebImage());
        }

    }

    IEnumerator FetchParameters(string source)
    {
        string paramatersJSON = null;
        MidWeekParameters blob = new MidWeekParameters();
        bool success = false;
        yield return null;

        // file paths on streaming assets cannot be accessed directly using the .net APIs, this must be loaded using the unity way
        if (!String.IsNullOrEmpty(source))
        {
            WWW www = new WWW(source);
            yield return www;

            paramatersJSON = www.text;
        }

        // A reply that starts with '<' is treated as an HTML or error page and not as JSON, so the
        // cached copy saved from the last good download is used instead.
        if (!String.IsNullOrEmpty(paramatersJSON) && paramatersJSON[0] != '<')
        {
            blob = JsonUtility.FromJson<MidWeekParameters>(paramatersJSON);
            MidWeekScheduleManager.Save("MidWeekParameters.json", paramatersJSON);
        }
        else
        {
            paramatersJSON = MidWeekScheduleManager.Load("MidWeekParameters.json");
            blob = JsonUtility.FromJson<MidWeekParameters>(paramatersJSON);
        }
        if(blob != null && blob.success == true)
        {
            m_customParams = CopyMidWeekParams(m_customParams, blob);
            m_parametersLoaded = true;
        }

        // This runs even when loading fails; the score is then built from the inspector defaults
        // in m_customParams.
        m_dressScore = getDressScore();
        m_debugDessScore.text = "Dress Score: " + m_dressScore.ToString();

        // Steps past every table whose minimum has been reached, then moves back one. Example:
        // with minimums 0, 20 and 40 and a score of 25, the loop stops at 2 and the index becomes
        // 1. A score below the first minimum gives -1.
        while(m_iDressScoreIndex < m_emojiDressScoreChances.Length && m_dressScore >= m_emojiDressScoreChances[m_iDressScoreIndex].m_minScore)
        {
            m_iDressScoreIndex += 1;
        }
        m_iDressScoreIndex -= 1;
    }

    IEnumerator LoadWebImage()
    {
        WWW www= new WWW(m_customParams.backgroundImage);
        yield return www;
        m_backgroundMesh.GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", www.texture);
    }


    // Use this for initialization: each time the game is shown it starts afresh, as a newly loaded level.
    // The main thing that happens here is that we set up the bounding rectangle of the play screen and
    // then fill that with the necessary number of buttons which are the actual interaction buttons.
    void OnEnable()
    {
        // The result lines and the chance index of an earlier game go.
        foreach (Transform line in m_resultsEmoji.transform.parent)
        {
            if (line.gameObject != m_resultsEmoji && line.name == m_resultsEmoji.name + "(Clone)")
            {
                Destroy(line.gameObject);
            }
        }
        m_iDressScoreIndex = 0;
        m_loadingFinished = false;

        // This coroutine and AddEmojisToScreen below both start in the same frame. Spawning waits
        // 3 seconds first and then until loading finishes, because it uses the counts, the
        // counters and the chance index that loading sets.
        StartCoroutine(LoadParameters());

        // hiding the spawn area game object for it's actual rendered context so we don't see the visible spawn location even in test contexts
        m_spawnArea.GetComponent<Image>().enabled = false;

        m_spawnArea.SetActive(true);

        // everything besides the Play Area and SpawnArea and NOT visible at the start
        m_EmojiButton.SetActive(false);
        m_resultsPanel.SetActive(false);
        m_resultsEmoji.SetActive(false);
        m_TotalScore.SetActive(false);
        m_Rank.SetActive(false);
        m_Fans.SetActive(false);

        m_screenEmojis = new List<GameObject>();

        // This has to be read before the parameters coroutine scores the dress, because
        // getDressScore compares the outfit tags against it.
        m_requiredColour = MidWeekScheduleManager.Instance.GetCurrentEventRequirment();

        // temporarily setting this in the level scene for QA convenience:
        MidWeekScheduleManager.Instance.TriggerNewMidweekEvent();
        // starting the coroutine which adds the emojis to the playspace
        StartCoroutine( AddEmojisToScreen(m_customParams.numberOfRounds, m_customParams.numberOfEmojisPerRound) );
    }

    // Update is called once per frame
    void Update()
    {
        // check if any of the currently visible screen emojis are actually hidden and need to be removed from the pool.
        foreach (var emoji in m_screenEmojis.ToList())
        {
            // This reads a lifetime that something outside this class counts down. At zero or
            // below, the emoji is removed from the list and fades out.
            if (emoji.GetComponent<EmojiObject>().m_lifetime <= 0)
            {
                KillEmoji(emoji);
            }
        }
    }

    #endregion MONOBEHAVIOR_METHODS

    #region EVENT_COROUTINES
    /// <summary>
    /// coroutine which adds a specified number of emoji buttons to the screen
    /// </summary>
    /// <param name="numToAdd"></param>
    /// <returns></returns>
    IEnumerator AddEmojisToScreen(int numOfRounds, int numToAdd)
    {
        // give the player a few seconds to see the initial instructions before we present
        // them with their first emoji
        yield return new WaitForSeconds(3.0f);

        // spawning needs the loaded counts, counters and chance index
        while (!m_loadingFinished)
        {
            yield return null;
        }
        numOfRounds = m_customParams.numberOfRounds;
        numToAdd = m_customParams.numberOfEmojisPerRound;

        // add one batch of emojis for each round and them invoke the count up
        for (int iRounds = 0; iRounds < numOfRounds; ++iRounds)
        {
            // trigger the next camera position on the couple
            m_couple.GetComponent<CoupleAnimScript>().TriggerNextPose();

            yield return new WaitForSeconds(2f);

            // triggers the flashes of the camera which enhance the player's score for fancy dressed characters
            for (int iflash = 0; iflash < m_flashesPerRounds; ++iflash)
            {
                // sounds of the camera flashes
                m_photoActions.Invoke();
                // The random gap spreads out the flash invokes.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.25f));
            }

            int iEmojisAdded = 0;
            // repeat until we've added the specified number of emojis
            while (iEmojisAdded < numToAdd)
            {
                Rect spawnRect = m_spawnArea.GetComponent<RectTransform>().rect;

                bool bOverlaps = false;

                int iSpawnTries = 0;

                Vector3 newPos;
                do
                {
                    // compute a spawning position:
                    bOverlaps = false;
                    // The position is taken from the spawn area rect's own coordinates and later
                    // applied as a local position under the emoji button's parent. Both objects
                    // need to share the same space.
                    newPos = new Vector3(UnityEngine.Random.Range(spawnRect.xMin, spawnRect.xMax), UnityEngine.Random.Range(spawnRect.yMin, spawnRect.yMax), 0);

                    //check if it is overlapping with any of the previously existing Emojis
                    foreach (GameObject emoji in m_screenEmojis)
                    {
                        Vector3 emojiPos = emoji.GetComponent<RectTransform>().localPosition;
                        float emojiWidth = emoji.GetComponent<RectTransform>().rect.width * m_customParams.overlapFactor;
                        float emojiHeight = emoji.GetComponent<RectTransform>().rect.height * m_customParams.overlapFactor;

                        // Axis-aligned box test that uses the existing emoji's size scaled by
                        // overlapFactor. An overlapFactor below 1 lets emojis overlap partly.
                        if (newPos.x < emojiPos.x + emojiWidth && newPos.x + emojiWidth > emojiPos.x &&
                          newPos.y < emojiPos.y + emojiHeight && newPos.y + emojiHeight > emojiPos.y)
                        {
                            bOverlaps = true;
                        }
                    }
                    iSpawnTries += 1;

                    if (iSpawnTries > 1)
                    {
                        Debug.Log("respawn count: " + iSpawnTries);
                    }

                    // Spawn Area is too Small, so lets wait till some Emoji is removed and then try to spawn
                    if (iSpawnTries > 10)
                    {
                        Debug.Log("Too many spawn re-tries due to overlap, Spawn area might be too Small wait some time and retry!");
                        yield return new WaitForSeconds(m_customParams.minTimeBetweenSpawn);
                        iSpawnTries = 0;
                    }
                }
                while (bOverlaps);

                // If you reach here, this means that no conflict in positions, so let's spawn
                GameObject newEmoji = Instantiate(m_EmojiButton, newPos, Quaternion.identity);
                EmojiObject emojiScript = newEmoji.GetComponent<EmojiObject>();

                // Cumulative roll over the chance table that matches the dress score.
                float fRandom = UnityEngine.Random.Range(0, 1f);
                float fProbabiltyAccumulator = 0.0f;
                int iEmojiTypeIndex = 0;
                //do a probability based roll to determine the emoji type (and corresponding sprite) to be rendered in this emoji
                foreach (float prob in m_emojiDressScoreChances[m_iDressScoreIndex].m_emojiChance)
                {
                    float emojiProb = (float)prob;
                    fProbabiltyAccumulator += emojiProb;
                    if (fRandom <= fProbabiltyAccumulator)
                    {
                        emojiScript.m_EmojiIndex = iEmojiTypeIndex;
                        emojiScript.m_EmojiIcon.GetComponent<Image>().sprite = m_emojiSprites[iEmojiTypeIndex];
                        m_emojiOccurences[iEmojiTypeIndex]++;
                        break;
                    }
                    iEmojiTypeIndex++;
                }
                newEmoji.transform.SetParent(m_EmojiButton.transform.parent, false);
                
                // Each round shortens the lifetime. Example: a lifetime of 2.5 to 3.0 with a 0.4
                // reduction gives 1.3 to 1.8 seconds in round 3. Enough rounds can push it to zero
                // or below, and Update then removes the emoji on the next frame.
                emojiScript.m_lifetime = UnityEngine.Random.Range(m_customParams.minEmojiLiftime, m_customParams.maxEmojiLiftime) - m_customParams.secondsToReduceLifetimeEachRound * iRounds;

                // make the game object visible within the play area
                newEmoji.SetActive(true);

                // assign to the spawning accoutrements
                m_screenEmojis.Add(newEmoji);

                // increment the loop variable
                yield return new WaitForSeconds(UnityEngine.Random.Range(m_customParams.minTimeBetweenSpawn, m_customParams.maxTimeBetweenSpawn));
                iEmojisAdded += 1;
            } 
            // Waits long enough for the last emoji of the round to expire before the next pose.
            yield return new WaitForSeconds(m_customParams.maxEmojiLiftime);
        }

          // after all the flashes and emoji effects are done, show the results

        StartCoroutine(ResultSequence());
    }
    #endregion EVENT_COROUTINES

    #region STATE_MANAGEMENT_HELPER_CODE

    /// <summary>
    /// This function runs a sequence which uses to a yielded delay to stagger the UI elements conveying the round's result
    /// </summary>
    IEnumerator ResultSequence()
    {
        m_resultsPanel.SetActive(true);
        yield return new WaitForSeconds(m_ResultTimingInitialWait);

        // iterate across the scored emojis and sum to total
        float fTotalScore = 0;
        for (int i = 0; i < m_emojiSprites.Length; ++i)
        {
            float fEmojisScore = m_registeredEmojiClicks[i] * m_customParams.emojiScoreByType[i];
            fTotalScore += fEmojisScore;
        }

        int rankIndex = FansManager.Instance.GetCurrentRank().m_index;
        // Default used when the rank has no entry in the table.
        int rankMultiplier = 1000;
        if(rankIndex < m_customParams.rankMultiplier.Length)
        {
            rankMultiplier = m_customParams.rankMultiplier[rankIndex];
        }

        // The fractional part is dropped here. Example: a score of 12.5 times 1000 gives 12500
        // fans.
        m_fansToReward = (long)(fTotalScore * rankMultiplier);

        // iterate across the emojis which were added to the sreen to convey each one's score
        for (int iEmojiType = 0; iEmojiType < m_emojiSprites.Length; ++iEmojiType)
        {

            // clone the results emoji line for this particular index within the emojis
            GameObject newEmoji = Instantiate(m_resultsEmoji);
            newEmoji.transform.SetParent(m_resultsEmoji.transform.parent, false);

            // reaassign relevant properties for the line:
            newEmoji.GetComponent<Image>().sprite = m_emojiSprites[iEmojiType];
            // Assumes the prefab has at least three Text children in the order count, per-item
            // score, line total.
            newEmoji.GetComponentsInChildren<Text>(true)[1].text = "x" + m_customParams.emojiScoreByType[iEmojiType].ToString();

            // now that it's ready, set it as active
            newEmoji.SetActive(true);


            // run a counter which counts from 0 to the number of times clicked:
            for (int iCounter = 0; iCounter <= m_registeredEmojiClicks[iEmojiType]; ++iCounter)
            {

                yield return new WaitForSeconds(m_ResultTimingScoreIncrement);

                newEmoji.GetComponentsInChildren<Text>()[0].text = iCounter.ToString();
                newEmoji.GetComponentsInChildren<Text>()[2].text = (m_customParams.emojiScoreByType[iEmojiType] * iCounter).ToString();
            }

            yield return new WaitForSeconds(m_ResultTimingEmojiLine);
        }

        yield return new WaitForSeconds(m_ResultTimingTotal);
        // assign to the total score line and count up.
        m_TotalScore.GetComponentsInChildren<Text>(true)[1].text = (fTotalScore).ToString();
        m_TotalScore.SetActive(true);

        yield return new WaitForSeconds(m_ResultTimingRank);
        m_Rank.GetComponentInChildren<Text>(true).text = "x " + rankMultiplier.ToString();
        m_Rank.SetActive(true);

        yield return new WaitForSeconds(m_ResultTimingFans);
        // compute and count up fan award using source multiplier and multiply relevant to total net score
        m_Fans.GetComponentInChildren<Text>(true).text = (fTotalScore * rankMultiplier).ToString();
        m_Fans.SetActive(true);

		// send analytics
		Dictionary<string, object> analyticsEvent = new Dictionary<string, object>
			 {
				{"midweek_score", fTotalScore},
                {"midweek_fans_awarded", m_fansToReward},
                {"midweek_hidden_score", m_dressScore},
                {"midweek_one_obj", m_registeredEmojiClicks[0]},
                {"midweek_two_obj", m_registeredEmojiClicks[1]},
                {"midweek_three_obj", m_registeredEmojiClicks[2]},
                {"midweek_four_obj", m_registeredEmojiClicks[3]},
                {"midweek_one_score", m_registeredEmojiClicks[0]*m_customParams.emojiScoreByType[0]},
                {"midweek_two_score", m_registeredEmojiClicks[1]*m_customParams.emojiScoreByType[1]},
                {"midweek_three_score", m_registeredEmojiClicks[2]*m_customParams.emojiScoreByType[2]},
                {"midweek_four_score", m_registeredEmojiClicks[3]*m_customParams.emojiScoreByType[3]},
                {"midweek_loc", MidWeekScheduleManager.Instance.GetCurrentEventLocation()},
                {"dress_id", m_playerProfile.FemaleCharacter.clothingId},
                {"dress_rarity", m_dressRarity},
                {"item1_id", m_playerProfile.FemaleCharacter.shoesId},
                {"item3_id", m_playerProfile.FemaleCharacter.makeupId},
                {"item4_id", m_playerProfile.FemaleCharacter.hairId},
                {"item5_id", m_earringId},
                {"item6_id", m_playerProfile.FemaleCharacter.amuletId},
                {"item7_id", m_braceletId},
                {"item8_id", m_hairpieceId}
         };
        AnalyticsManager.Instance.SendAnalytics("finishMidWeekEvent", analyticsEvent);
    }

    /// <summary>
    /// Effectively destroys an emoji game object by spawning the kill trigger on the animator
    /// </summary>
    /// <param name="emoji"></param>
    public void KillEmoji(GameObject emoji)
    {
        Animator fadeAnimator = emoji.GetComponent<Animator>();
        if(fadeAnimator)
        {
            // The "timeout" trigger plays the fade. The 0.25 second destroy delay must cover that
            // animation.
            fadeAnimator.SetTrigger("timeout");
        }

        // remove it from the list
        m_screenEmojis.Remove(emoji);

        // start the destruction coroutine:
        Destroy(emoji, 0.25f);
    }

    /// <summary>
    /// Same as KillEmoji, but it uses the "kill" animation with a longer 0.4 second delay.
    /// </summary>
    public void KillEmojiTapped(GameObject emoji)
    {
        Animator fadeAnimator = emoji.GetComponent<Animator>();
        if (fadeAnimator)
        {
            fadeAnimator.SetTrigger("kill");
        }

        // remove it from the list
        m_screenEmojis.Remove(emoji);

        // start the destruction coroutine:
        Destroy(emoji, 0.4f);
    }

    /// <summary>
    /// Out-of-range indices are ignored. Called with the tapped emoji's type index.
    /// </summary>
    public void RegisterEmojiClick(int index)
    {
        // guard against invalid indices:
        if (index < 0 || index >= m_registeredEmojiClicks.Length)
        {
            return;
        }

        // register the entry:
        m_registeredEmojiClicks[index]++;
    }

    public void AwardFans()
    {
        m_galvodorApiLeaderboards.AddFansBegin(m_fansToReward, "MidWeekEvent", false);
    }



    [SerializeField]
    private int m_dressScore = 0;



    // get dress score: 
    //1.Common rarity appropriate dress = 16
    //2.Common rarity inappropriate dress = 2
    //3.Rare rarity appropriate dress = 20
    //4.Rare rarity inappropriate dress = 6
    //5.Legendary rarity appropriate dress = 24
    //6.Legendary rarity inappropriate dress = 12
    //7.Appropriate matching Shoes = 10
    //8.Purchased Makeup = 8
    //9.Purchased Hairdo = 8
    //10.Purchased amulet = 4
    //11.Purchased accesory = 4
    private int getDressScore()
    {
        // Resets the score, so calling this twice does not add the points twice. The accessory ids
        // are only overwritten, not reset, so values from an earlier call can remain.
        m_dressScore = 0;

        // get customisation data
        m_customisationData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;

        // get outfit data
        ClothingRecipe recipe;
        // The return value of TryGetItem is ignored. If the lookup fails, the recipe fields that
        // follow may not be filled.
        m_customisationData.Data.m_clothes.TryGetItem(m_playerProfile.FemaleCharacter.clothingId, out recipe);

        // Compares each individual outfit tag with the requirement, and ignores case.
        bool clothingAppropriate = !string.IsNullOrEmpty(recipe.m_outfitTags) && recipe.m_outfitTags.ToLower().Split(m_delimiterChars).Contains(m_requiredColour.ToLower());

        // record rarity of player's item for analytics
        m_dressRarity = recipe.m_rarity;

        // get score by weighting up
        switch (m_dressRarity)
        {
            // common	   16    2
            case ItemRarity.Common:
                m_dressScore += clothingAppropriate ? m_customParams.commonAppropriate : m_customParams.commonInappropriate;
                break;
            // special     20    6
            case ItemRarity.Rare:
                m_dressScore += clothingAppropriate ? m_customParams.rareAppropriate : m_customParams.rareInappropriate;
                break;
            // legendary   24    12
            case ItemRarity.Legendary:
                m_dressScore += clothingAppropriate ? m_customParams.legendaryAppropriate : m_customParams.legendaryInappropriate;
                break;
        }

        // get shoe data
        ShoesRecipe shoeRecipe;
        m_customisationData.Data.m_shoes.TryGetShoe(m_playerProfile.FemaleCharacter.shoesId, out shoeRecipe);

        // get shoes score
        string[] clothingTags = !string.IsNullOrEmpty(recipe.m_outfitTags) ? recipe.m_outfitTags.Split(m_delimiterChars) : null;
        string clothingFilter = recipe.m_outfitFilter;

        // buy any shoes
        if (IsSuitable(clothingTags, clothingFilter, CharacterCustomisation.Part.Shoes, m_playerProfile.FemaleCharacter.shoesId, shoeRecipe))
        {
            m_dressScore += m_customParams.appropriateShoes;
        }

        // buy hair
        HairRecipe hairRecipe;
        m_customisationData.Data.m_hair.TryGetHair(m_playerProfile.FemaleCharacter.hairId, out hairRecipe);
        // An item counts as purchased only when it has a hard currency cost.
        if (hairRecipe.m_hardCurrencyCost > 0)
        {
            m_dressScore += m_customParams.purchasedHairdo;
        }

        // buy makeup
        MakeupRecipe makeupRecipe;
        m_customisationData.Data.m_makeup.TryGetItem(m_playerProfile.FemaleCharacter.makeupId, out makeupRecipe);
        if (makeupRecipe.m_hardCurrencyCost > 0)
        {
            m_dressScore += m_customParams.purchasedMakeup;
        }

        foreach (string accessory in m_playerProfile.FemaleCharacter.accessoryIds)
        {
            AccessoryRecipe accessoryRecipe;
            m_customisationData.Data.m_accessories.TryGetAccessory(accessory, out accessoryRecipe);
            // Every paid accessory scores, but only the head, left ear and right wrist placements
            // are recorded for analytics. A later accessory in the same slot replaces the earlier
            // one.
            if (accessoryRecipe.m_hardCurrencyCost > 0)
            {
                m_dressScore += m_customParams.purchasedAccessory;
                switch (accessoryRecipe.m_placement)
                {
                    case AccessoryPlacement.Head:
                        m_hairpieceId = accessory;
                        break;
                    case AccessoryPlacement.LeftEar:
                        m_earringId = accessory;
                        break;
                    case AccessoryPlacement.RightWrist:
                        m_braceletId = accessory;
                        break;
                }
            }
        }

        // buy amulet
        AccessoryRecipe amuletRecipe;
        m_customisationData.Data.m_amulets.TryGetAmulet(m_playerProfile.FemaleCharacter.amuletId, out amuletRecipe);
        if (amuletRecipe.m_hardCurrencyCost > 0)
        {
            m_dressScore += m_customParams.purchasedAmulet;
        }

        return m_dressScore;
    }

    /// <summary>
    /// Filter grammar: '*' matches anything, '+tag' requires the tag, '-tag' rejects the item when
    /// the tag is present, and a bare tag matches when any one of the bare tags is present. A
    /// required tag alone, without '*' or a bare match, still returns false.
    /// </summary>
    private bool TestAgainstFilter(string[] tags, string filter)
    {
        string[] filters = !string.IsNullOrEmpty(filter) ? filter.Split(m_delimiterChars, StringSplitOptions.RemoveEmptyEntries) : null;

        // No tags never match.
        if (tags == null)
        {
            return false;
        }

        bool match = false;
        // This needs a non-empty filter, because filters is null when the filter is empty.
        for (int i = 0; i < filters.Length; ++i)
        {
            switch (filters[i][0])
            {
                case '*':
                    match = true;
                    continue;
                case '+':
                    // Needs to have the specified element.
                    if (filters == null)
                    {
                        return false;
                    }
                    string requiredTag = filters[i].Substring(1);
                    int iAndIndex = System.Array.IndexOf(tags, requiredTag);
                    if (iAndIndex == -1) { return false; }
                    continue;
                case '-':
                    // Don't match if it contains the specified element.
                    if (filters == null)
                    {
                        continue;
                    }
                    string excludedTag = filters[i].Substring(1);
                    int iNotIndex = System.Array.IndexOf(tags, excludedTag);
                    if (iNotIndex != -1) { return false; }
                    continue;
                default:
                    //If clothing have no tags, they're always accepted.
                    if (filters == null)
                    {
                        continue;
                    }

                    // Default/Or case, test if it contains this tag or not
                    int iIndex = System.Array.IndexOf(tags, filters[i]);
                    if (iIndex != -1) { match = true; }
                    break;// char switch
            }
        }

        return match;
    }

    /// <summary> IsSuitable
    /// Checks whether a given character customization item is suitable for
    /// selection given the clothing tags, filter and whether it is available
    /// for the player.
    /// </summary>
    /// <param name="clothingTags">Clothing tags to compare against (if any).</param>
    /// <param name="clothingFilter">Clothing tags to compare against (if any).</param>
    /// <param name="part">The relevant body part of the item.</param>
    /// <param name="accessoryID">The ID of the item.</param>
    /// <param name="accessoryRecipe">The item recipe to check against.</param>
    /// <returns></returns>
    private bool IsSuitable(string[] clothingTags, string clothingFilter, CharacterCustomisation.Part part, string accessoryID, CustomDataBase accessoryRecipe )
    {
        // Check for player availability
        bool available = WardrobeItemAvailablity.ShowableToPlayer(accessoryID, part, accessoryRecipe, false, m_playerProfile, m_playerInventory);
        // Items the player cannot see never score.
        if ( !available)
        {
            return false;
        }

        // Prepare the right filter for these task.
        bool useFilterField = !string.IsNullOrEmpty(accessoryRecipe.m_outfitFilter);
        // The item's filter is used when it has one, and otherwise its tags are used.
        string aFilter = useFilterField ? accessoryRecipe.m_outfitFilter : accessoryRecipe.m_outfitTags;
        if (!string.IsNullOrEmpty(aFilter))
        {
            // If selected item matches current clothing
            if (TestAgainstFilter(clothingTags, aFilter))
            {
                string[] accessoryTags = (useFilterField && !string.IsNullOrEmpty(accessoryRecipe.m_outfitTags)) ? accessoryRecipe.m_outfitTags.Split(m_delimiterChars) : null;

                // And current clothing match the item.
                if (string.IsNullOrEmpty(clothingFilter) || !useFilterField || TestAgainstFilter(accessoryTags, clothingFilter))
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion STATE_MANAGEMENT_HELPER_CODE
}
