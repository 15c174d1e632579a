/*
 * Builds a row of 3D dancing couples, one for each leaderboard entry, with a camera that pans
 * between them by swipe or by button. OnEnable starts a coroutine that waits for the leaderboard
 * service, clones a template couple for each player, gives them shuffled idle poses, caches names,
 * places the camera and then dresses each couple, working outward from the active one. After
 * setup, m_activeIndex is the shared cursor: the Move methods change it and reset m_lerpTime,
 * Update eases the camera toward that couple, and the texts and danger-zone lights are refreshed
 * to match. The global result state chooses between live and final results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FullInspector;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;
using Zenject;

public class LeaderboardCharacterManager : BaseBehavior
{
    [SerializeField]
    GameObject m_singleCouple;
    /// <summary>
    /// Clones of the template couple in rank order; index 0 is first place, and rank i stands
    /// m_distanceBetweenCouples * i to the right of it.
    /// </summary>
    List<GameObject> m_leaderboardCharacters;

    [SerializeField]
    Camera m_camera;
    CharacterCustomisationLink m_femaleCharacterCustomisation;


    [SerializeField]
    RankToIconScript m_rankIcon;
    [SerializeField]
    GameObject[] m_competionObjects;
    
    [Serializable]
    class UITexts
    {    
        public Text m_position;
        public Text m_playerName;
        public Text m_playerScoreLabel;
        public Text m_playerScore;
    }

    [Serializable]
    class LeagueSpecificObjects
    {
        public string m_leagueName;
        public GameObject[] m_objects;
    }

    class PlayerInfo
    {
        public string name;
        public string partnerName;
    }


    [SerializeField]
    LeagueSpecificObjects[] m_leagueSpecificObjects;

    /// <summary>
    /// Zero-based rank of the local player's entry; keeps its previous value (0 at first) when no
    /// entry matches the profile.
    /// </summary>
    int thisPlayerIndex = 0;

    public GameObject m_prizePanel;

    [SerializeField]
    float m_distanceBetweenCouples = 1.0f;

    [SerializeField]
    float m_cameraDistance = 2.0f;

    [SerializeField]
    float m_cameraSpeed = 3.0f;

    /// <summary>
    /// Three slots that show the couples to the left of, at and to the right of the active one; see
    /// SetupTexts.
    /// </summary>
    [SerializeField]
    UITexts[] m_uiTexts = new UITexts[3];


    /// <summary>
    /// Cursor into m_leaderboardCharacters that the camera follows and the texts describe.
    /// </summary>
    int m_activeIndex = 0;
    /// <summary>
    /// Progress of the camera pan, from 0 to 1; every move resets it to 0.
    /// </summary>
    float m_lerpTime = 0.0f;

    /// <summary>
    /// SetupCharacters cycles danger-zone poses through m_redPoseCount - 1 values, so 4 gives 12,
    /// 13 and 14.
    /// </summary>
    int m_redPoseCount = 4;

    List<PlayerInfo> m_playerInfo;

    [Inject]
    GalvodorApiLeaderboard m_galvodorApiLeaderboards;

    [Inject]
    PlayerProfile m_playerProfile;
    int m_coupleCount;

    [SerializeField]
    DangerZoneLights m_leaderboardLights;

    [SerializeField]
    LeaderboardsBadgeController m_badgeController;

    void OnEnable()
    {
        var leagueConfigG = LeaderboardConfigToUse();
        var league = leagueConfigG.id;
        EnableLeagueSpecificObjects(league);

        // The flag stops a second setup coroutine from starting while one is pending; OnDisable
        // clears it so that each enable rebuilds the couples.
        if (!m_charactersSetup)
        {
            m_charactersSetup = true;
            StartCoroutine(SetupCharacters());
        }

        // m_activeIndex here still holds its value from before this enable (0 the first time),
        // since SetupCharacters assigns the new index later.
        if (InDangerZone(m_activeIndex))
        {
            m_leaderboardLights.DangerZoneLightsOn();
        }
        else
        {
            m_leaderboardLights.DangerZoneLightsOff();
        }

        ShowPrizesIfFirstShowing();
    }

    void OnDisable()
    {
        // Destroys every clone so that the next enable starts from an empty list; the template
        // itself stays in the scene.
        if (m_charactersSetup && m_leaderboardCharacters != null)
        {
            foreach (var character in m_leaderboardCharacters)
            {
                if(character != m_singleCouple && character != null)
                {
                    Destroy(character);
                }
            }

            m_leaderboardCharacters.Clear();
        }
        m_charactersSetup = false;
    }

    [SerializeField]
    UnityEngine.UI.Button m_prizesButton;

    [SerializeField]
    GameObject m_firstPlaceGlitter;
    void ShowPrizesIfFirstShowing()
    {
        // The && order matters: FirstShowingOfThisLeaderboard records the timestamp as a side
        // effect, so it runs, and marks the board as seen, only when the first two checks pass.
        // The prizes are then opened by invoking the button's click.
        if (!ShowingFinalShowResults() && !FtueStoreState.IsInFTUE() && FirstShowingOfThisLeaderboard() && m_prizesButton != null)
        {
            m_prizesButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle: each slot i swaps with a random slot in [i, Length), since
    /// Random.Range with ints excludes the maximum. The same array is returned, so the caller's
    /// reference is already shuffled.
    /// </summary>
    public int[] shuffleCharacterPoses(int[] animShuffleArray)
    {
        for (int i = 0; i < animShuffleArray.Length; i++)
        {
            //stores the value into a temporary holder
            int oldValue = animShuffleArray[i];

            //creates a random index in the range from "i" to "shuffledPoses.Length"
            int randomIndex = UnityEngine.Random.Range(i, animShuffleArray.Length);

            //sets the value at the randomIndex into the current index
            animShuffleArray[i] = animShuffleArray[randomIndex];

            //sets the old value into the old random index
            animShuffleArray[randomIndex] = oldValue;
        }
        return animShuffleArray;
    }

    public void SpinWinningCharacters()
    {
        m_leaderboardCharacters[0].GetComponent<IdleAnimRandomiser>().SetWinnerAnimSpin();
    }

    bool m_charactersSetup = false;
	IEnumerator SetupCharacters()
    {
        // Waits a frame at a time until the leaderboard service is no longer busy, so the data
        // read below is complete.
        while(m_galvodorApiLeaderboards.Busy)
        {
            yield return null;
        }

        if (ShowingFinalShowResults())
        {
            foreach (var obj in m_competionObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }


        var leaderboardData = LeaderboardDataToUse();

        // With no entries, setup stops before the list is built, so Update, which checks for a
        // null or empty list, does nothing.
        m_coupleCount = leaderboardData.m_players.Count;
        if( m_coupleCount == 0)
        {
            yield break;
        }

        m_playerInfo = new List<PlayerInfo>(m_coupleCount);

        m_leaderboardCharacters = new List<GameObject>(m_coupleCount);
        // The first clone keeps the template's position and becomes first place; the other couples
        // are cloned from it.
        GameObject singleCouple = Instantiate(m_singleCouple);
        Zenject.GlobalCompositionRoot.Instance.Container.InjectGameObject(singleCouple, true, true);

        singleCouple.transform.SetParent(m_singleCouple.transform.parent, true);
        
        m_leaderboardCharacters.Add(singleCouple);

        // Poses 1 to count, shuffled; slot 0 goes to first place and slot i goes to rank i when
        // that rank is outside the danger zone.
        int[] animShuffleArray = new int[m_coupleCount];
        for (int i = 0; i < animShuffleArray.Length; ++i)
        {
            animShuffleArray[i] = i + 1;
        }

        animShuffleArray = shuffleCharacterPoses(animShuffleArray);

        // count the danger zone
        int dangerSize = 0;
        // Treats the danger zone as running from the first danger index to the end: with 10
        // couples and rank 7 the first in danger, dangerSize is 3. Index 0 is skipped because
        // InDangerZone never flags it.
        for(int i = 1; i < m_coupleCount; ++i)
        {
            if (InDangerZone(i))
            {
                dangerSize = m_coupleCount - i;
                break;
            }
        }

        // create array with the number of positions used for dangerzone tiers
        int[] animRedShuffleArray = new int[dangerSize];
        for (int i = 0; i < animRedShuffleArray.Length; ++i)
        {
            // With m_redPoseCount 4 this cycles 12, 13, 14, so a size of 5 gives 12, 13, 14, 12,
            // 13 before shuffling.
            animRedShuffleArray[i] = i % (m_redPoseCount - 1) + 12; // add 12 as this in the first pos props other than the last 4 poses
        }

        // shuffle them in
        animRedShuffleArray = shuffleCharacterPoses(animRedShuffleArray);


        for (int i = 1; i < m_coupleCount; ++i)
        {
            GameObject newCouple = Instantiate(singleCouple);
            Zenject.GlobalCompositionRoot.Instance.Container.InjectGameObject(newCouple, true, true);
            singleCouple.transform.SetParent(m_singleCouple.transform.parent, false);
            
            m_leaderboardCharacters.Add(newCouple);

            newCouple.transform.parent = singleCouple.transform.parent;
            // Only x changes, so the couples stand in a row; with a distance of 1.0, rank 3 stands
            // 3 units to the right of first place.
            newCouple.transform.position = new Vector3(singleCouple.transform.position.x + m_distanceBetweenCouples * i, singleCouple.transform.position.y, singleCouple.transform.position.z);
               
            IdleAnimRandomiser randAnim = newCouple.GetComponent<IdleAnimRandomiser>();
            if (InDangerZone(i))
            {
                // The modulo maps danger ranks onto the red array: with 10 couples and dangerSize
                // 3, ranks 7, 8 and 9 read slots 1, 2 and 0.
                randAnim.SetAnim(animRedShuffleArray[i%animRedShuffleArray.Length]);
            }
            else
            {
                randAnim.SetAnim(animShuffleArray[i]);
            }
            
        }

        var origCoupleRandAnim = singleCouple.GetComponent<IdleAnimRandomiser>();
        origCoupleRandAnim.SetAnim(animShuffleArray[0]);

        // In final results, first place plays the winner start animation with glitter 1.75 units
        // above it; otherwise the glitter is hidden.
        if (ShowingFinalShowResults() && m_leaderboardCharacters[0] != null)
        {
            var firstPlaceRandAnim = m_leaderboardCharacters[0].GetComponent<IdleAnimRandomiser>();
            firstPlaceRandAnim.SetWinnerAnimStart();

            m_firstPlaceGlitter.SetActive(true);
            m_firstPlaceGlitter.transform.position = new Vector3(
                m_leaderboardCharacters[0].transform.position.x,
                m_leaderboardCharacters[0].transform.position.y + 1.75f,
                m_leaderboardCharacters[0].transform.position.z
                );
        }
        else
        {
            m_firstPlaceGlitter.SetActive(false);
        }

        int index = 0;
        bool playerSet = false;
        for(int i = 0; i < m_coupleCount; ++i)
        {
            GalvodorApiLeaderboard.LeaderboardPlayerData playerData = leaderboardData.m_players[i];

            PlayerInfo pi = new PlayerInfo();
            // Because of playerSet, only the first entry that matches the profile counts as the
            // local player; that entry takes its name and partner from the local profile instead
            // of the server metadata.
            if (!playerSet && playerData.id == m_playerProfile.Profile)
            {
                pi.name = m_playerProfile.PlayerName;
                pi.partnerName = m_playerProfile.PartnerProDancer.m_name;
                thisPlayerIndex = i;
                playerSet = true;
            }
            else
            {
                var nm = playerData.metadata.name;
                pi.name = playerData.metadata.name;
                pi.partnerName = ProDancers.Instance.GetProDancer(playerData.metadata.partnerID).m_name;
                ++index;
            }
            m_playerInfo.Add(pi);
        }

        // While the board is in progress, the view opens on the player; otherwise it opens on last
        // place.
        if (GalvodorApiLeaderboard.LeaderboardsResultState == LeaderboardsResultManager.LeaderboardDisplayState.InProgress)
        {
            m_activeIndex = thisPlayerIndex;
        }
        else // In the final show, start off on the last place couple; LeaderboardEndOfWeek pans to the 1st
        {
            m_activeIndex = m_coupleCount - 1;
        }

        // Places the camera on the player's couple, keeping its height and standing
        // m_cameraDistance back in z; this happens even when m_activeIndex is last place, and
        // Update then pans toward that couple.
        for (int i = 0; i < m_coupleCount; ++i)
        {
            var couple = m_leaderboardCharacters[i];

            if (i == thisPlayerIndex)
            {
                var pos = couple.transform.position;
                pos.Set(pos.x, m_camera.transform.position.y, pos.z - m_cameraDistance);
                m_camera.transform.position = pos;
            }
        }
        SetupTexts();

        // Customisations are applied after the texts, starting from the couple in view.
        LoadCharactersInProperOrder();
    }

    public GalvodorApiLeaderboard.LeaderboardData LeaderboardDataToUse()
    {
        // Final results prefer the stored results snapshot and fall back to the live board when
        // there is none.
        if (ShowingFinalShowResults())
        {
            if (m_galvodorApiLeaderboards.m_leaderboardResults != null)
            {
                return m_galvodorApiLeaderboards.m_leaderboardResults.leaderboardData;
            }
            else
            {
                return m_galvodorApiLeaderboards.Leaderboard;
            }
        }
        else
        {
            return m_galvodorApiLeaderboards.Leaderboard;
        }
    }

    public LeagueConfig LeaderboardConfigToUse()
    {
        return GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
    }


    bool ShowingFinalShowResults()
    {
        return GalvodorApiLeaderboard.LeaderboardsResultState == LeaderboardsResultManager.LeaderboardDisplayState.Completed;
    }
    bool FirstShowingOfThisLeaderboard()
    {        
        // Holds the end timestamp of the last board shown; -1 means nothing is stored, so the
        // first check ever returns true. A second call for the same board returns false, because
        // the match is written at once.
        string playerPreferences_ShownLeaderboards = "OldShownLeaderboard";
        var endTimeStamp = PlayerPrefs.GetInt(playerPreferences_ShownLeaderboards, -1);
        GalvodorApiLeaderboard.LeaderboardData leaderboardData = LeaderboardDataToUse();
        bool isFirstShowing = endTimeStamp != leaderboardData.m_endTimestamp;
        if ( isFirstShowing )
        {
            PlayerPrefs.SetInt(playerPreferences_ShownLeaderboards, leaderboardData.m_endTimestamp );
            PlayerPrefs.Save();
        }
        return isFirstShowing;
    }

    public void SetPlayerName(string playerName)
    {
        // Needs setup to have built m_playerInfo; moving to the player then redraws the name
        // through SetupTexts.
        m_playerInfo[thisPlayerIndex].name = playerName;
        MoveToPlayer();
    }

    public void playerIndexCallBack(string variable, StringBuilder builder)
    {
        // A stored "PLACE" string comes first; otherwise this appends the player's 1-based rank
        // with a localised suffix, so index 2 gives "3rd" in English.
        builder.Append(PlayerPrefs.GetString("PLACE", AddSuffix(thisPlayerIndex + 1)));
    }

    bool m_inputEnabled = true;
    public void SetInput(bool enabled)
    {
        m_inputEnabled = enabled;
    }

    void Update()
    {
       if(m_leaderboardCharacters != null && m_leaderboardCharacters.Count > 0)
       {
           // The lerp starts from the camera's current x each frame, so it eases in and lands
           // exactly once m_lerpTime reaches 1; at speed 3 that takes about a third of a second.
           m_lerpTime += m_cameraSpeed * Time.deltaTime;
           m_lerpTime = Mathf.Clamp(m_lerpTime, 0.0f, 1.0f);
           var activeCouple = m_leaderboardCharacters[m_activeIndex];
           if(activeCouple != null)
           {
               var currPos = m_camera.transform.position;
               float xPos = Mathf.Lerp(currPos.x, m_leaderboardCharacters[m_activeIndex].transform.position.x, m_lerpTime);
               m_camera.transform.position = new Vector3(xPos, m_camera.transform.position.y, m_camera.transform.position.z);
               // Swipes and the stats refresh run only while input is enabled; the stats are
               // repopulated whenever the character they show differs from the cursor.
               if (m_inputEnabled)
               {
                   UpdateInput();
                   if (LeaderboardStats.Instance != null)
                   {
                       if (LeaderboardStats.Instance.m_activeCharacter != m_activeIndex)
                       {
                           LeaderboardStats.Instance.PopulateStats();
                       }
                   }
               }
           }
       }
    }

    bool InDangerZone(int i)
    {
        var leagueConfig = LeaderboardConfigToUse();
        // League version 0 has no danger zone, and first place is never in it; otherwise a
        // position is in danger when its tier entry has no tierUp. i must lie within the tier
        // positions array.
        if (leagueConfig.leagueVersion != 0)
        {
            if (i == 0)
            {
                return false;
            }
            var tierConfig = leagueConfig.GetPlayerTier();
            if (!tierConfig.positions[i].tierUp)
            {
                return true;
            }
        }
        return false;
    }

    void UpdateInput()
    {
        TouchInfo[] touches = BRIBERO.Input.ComputeTouchInfo();

        for (int i = 0; i < touches.Length; i++)
        {
            if (touches[i].Phase == TouchPhase.Ended)
            {
                switch (touches[i].SwipePhase)
                {
                    // Swipe direction is inverted: swiping right brings in the couple to the left,
                    // which has a better rank.
                    case TouchInfo.SwipePhaseEnum.IsSwipeRight:
                        MoveLeft();
                        break;
                    case TouchInfo.SwipePhaseEnum.IsSwipeLeft:
                        MoveRight();
                        break;
                }
            }
        }
    }

    public void MoveLeft()
    {
        m_prizePanel.SetActive(false);
        m_lerpTime = 0.0f;
        // Clamped at first place, just as MoveRight clamps at the last couple, so more swipes at
        // an end only repeat the refresh.
        m_activeIndex = Mathf.Max(0, m_activeIndex-1);
        SetupPostMove();
    }
    /// <summary>
    /// Unlike MoveLeft and MoveRight, this method and MoveToEnd leave the prize panel as it is.
    /// </summary>
    public void MoveToStart()
    {
        m_lerpTime = 0.0f;
        m_activeIndex = 0;
        SetupPostMove();
    }
    public void MoveToEnd()
    {
        m_lerpTime = 0.0f;
        var leaderboardData = LeaderboardDataToUse();
        m_activeIndex = leaderboardData.m_players.Count - 1;
        SetupPostMove();
    }

    private void MoveToPlayer()
    {
        m_lerpTime = 0.0f;
        var leaderboardData = LeaderboardDataToUse();
        // PlayerPosition is 1-based, so position 1 maps to index 0.
        m_activeIndex = leaderboardData.PlayerPosition - 1;
        SetupPostMove();
    }

    public void MoveRight()
    {
        m_prizePanel.SetActive(false);
        m_lerpTime = 0.0f;
        m_activeIndex = Mathf.Min(m_coupleCount - 1, m_activeIndex + 1);
        SetupPostMove();
    }

    /// <summary>
    /// Shared follow-up for every move: the lights, the three text slots and, when input is on, the
    /// stats panel all switch to the new cursor.
    /// </summary>
    void SetupPostMove()
    {
        if (InDangerZone(m_activeIndex))
        {
            m_leaderboardLights.DangerZoneLightsOn();
        }
        else
        {
            m_leaderboardLights.DangerZoneLightsOff();
        }

        SetupTexts();
	
        if (LeaderboardStats.Instance != null && m_inputEnabled)
        {
            LeaderboardStats.Instance.PopulateStats();
        }
    }

    void LoadCharactersInProperOrder()
    {
        // Works outward from the active couple so that the one in view is dressed first: with 5
        // couples and active 2, the order is 2, then 1 and 3, then 0 and 4. count - 1 steps always
        // reach both ends.
        int leftIndex = m_activeIndex;
        int rightIndex = m_activeIndex;
        var leaderboardData = LeaderboardDataToUse();
        // Here only the active couple can get the player's own look; UpdatePlayerCharacterData
        // applies it to the player's couple directly.
        InitialiseAllCoupleCustomisations(m_leaderboardCharacters[m_activeIndex], m_activeIndex == thisPlayerIndex, leaderboardData.m_players[m_activeIndex].metadata);
	
        for (int i = 1; i < m_coupleCount; ++i)
        {
            --leftIndex;
            ++rightIndex;

            if (leftIndex >= 0)
            {
                InitialiseAllCoupleCustomisations(m_leaderboardCharacters[leftIndex], false, leaderboardData.m_players[leftIndex].metadata);
            }

            if (rightIndex < m_coupleCount)
            {
                InitialiseAllCoupleCustomisations(m_leaderboardCharacters[rightIndex], false, leaderboardData.m_players[rightIndex].metadata);
            }
        }
    }

    void InitialiseAllCoupleCustomisations(GameObject couple, bool isPlayerCouple,
            GalvodorApiLeaderboard.LeaderboardMetadata metaData)
    {
        CoupleCharacterDataGalvodorApi coupleData = metaData.character;

        ClothingDataInterface clothesData = null;

        // Clothing ids for both genders are looked up in the female customisation's clothes data.
        m_femaleCharacterCustomisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        clothesData = m_femaleCharacterCustomisation.Data.m_clothes;

        CharacterCustomisation[] IG_CharCustArray = couple.transform.GetComponentsInChildren<CharacterCustomisation>();
        foreach (CharacterCustomisation characterCustomisation in IG_CharCustArray)
        {
            // Each child customisation is set up by gender: start from profile defaults, add the
            // server metadata, then override it all with the local profile for the player's
            // couple.
            if (characterCustomisation.IsMale)
            {
                CharacterData maleData = m_playerProfile.GetDefaultPartnerCharacterData();
                // In couple format, the male data comes from the metadata and gains the pro's
                // features when the pro is male; in the old format, the male is replaced outright
                // by the pro's stored character when a partner id is given.
                if( metaData.character.coupleFormat )
                {
                    metaData.character.GetMaleData(ref maleData);
                    if (metaData.character.proIsMale && !string.IsNullOrEmpty(metaData.partnerID))
                    {
                        ProDancers.ProDancer pro = ProDancers.Instance.SafeGetProDancer(metaData.partnerID, true);
                        ProDancers.Instance.FillInProDancerFeatures(pro, ref maleData);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(metaData.partnerID))
                    {
                        ProDancers.ProDancer pro = ProDancers.Instance.SafeGetProDancer(metaData.partnerID, true);
                        maleData = pro.m_characterData;
                    }
                }

                if (isPlayerCouple)
                {
                    maleData = m_playerProfile.MaleCharacter;
                    CharacterData playerFemaleCharacter = m_playerProfile.FemaleCharacter;
                    // The male outfit lookup below then uses the player's current female clothing
                    // id instead of the one in the metadata.
                    coupleData.clothingId = playerFemaleCharacter.clothingId;
                }

                ClothingRecipe clothing = null;
                // Clothing is applied only when the id is present and found in the clothes data;
                // otherwise this step is skipped.
                if (!string.IsNullOrEmpty(coupleData.clothingId) && clothesData.TryGetItem(coupleData.clothingId, out clothing))
                {
                    characterCustomisation.SetCharacterDataForDance(ref maleData, clothing, clothing.m_dance, clothing.m_sku);
                }

                // Gaps left by partial metadata are filled with defaults before the customisation
                // coroutine starts.
                m_playerProfile.FillNullsWithMaleDefault(ref maleData);
                StartCoroutine(characterCustomisation.InitialiseFromCharacterData(maleData));
            }
            else
            {

                CharacterData femaleData = m_playerProfile.GetDefaultCharacterData();
                if (string.IsNullOrEmpty(coupleData.clothingId))
                {
                    femaleData = m_playerProfile.GetDefaultCharacterData();
                }
                if( metaData.character.coupleFormat )
                {
                    metaData.character.GetFemaleData(ref femaleData);
                    if (!metaData.character.proIsMale && !string.IsNullOrEmpty(metaData.partnerID))
                    {
                        ProDancers.ProDancer pro = ProDancers.Instance.SafeGetProDancer(metaData.partnerID, false);
                        ProDancers.Instance.FillInProDancerFeatures(pro, ref femaleData);
                    }
                }
                else
                {
                    metaData.character.GetOldFormatData(ref femaleData);
                }

                if (isPlayerCouple)
                {
                    femaleData = m_playerProfile.FemaleCharacter;
                }

                m_playerProfile.FillNullsWithFemaleDefault(ref femaleData);

                StartCoroutine(characterCustomisation.InitialiseFromCharacterData(femaleData));
            }
        }
    }
    public int GetCurrentCharacter()
    {
        return m_activeIndex;
    }

    void SetupTexts()
    {
        var leaderboardData = LeaderboardDataToUse();
        for (int i = 0; i < m_uiTexts.Length; ++i)
        {
            var uiTexts = m_uiTexts[i];
            // Slot i shows rank m_activeIndex + i - 1: with active 0, slot 0 would be -1 and is
            // hidden, while slots 1 and 2 show ranks 0 and 1.
            int playerIndex = m_activeIndex + i - 1;
            if (playerIndex >= 0 && playerIndex < m_coupleCount)
            {
                var playerData = leaderboardData.m_players[playerIndex];

                var dynamicLocalize = uiTexts.m_playerName.GetComponent<DynamicLocalize>();
                if (dynamicLocalize != null)
                {
                    ProDancers.ProDancer pro = ProDancers.Instance.SafeGetProDancer(playerData.metadata.partnerID, playerData.metadata.character.proIsMale);
                    // The player's own row uses the profile's current partner instead of the one
                    // stored on the server.
                    if (playerIndex == (leaderboardData.PlayerPosition - 1))
                    {
                        pro = m_playerProfile.PartnerProDancer;
                    }

                    dynamicLocalize.m_i2Tags.SetVariable("PLAYERNAME", m_playerInfo[playerIndex].name);
                    dynamicLocalize.m_i2Tags.SetVariable("PRO_DANCER_NAME", pro.m_name);
                    dynamicLocalize.DoTranslation();         
                }
                else
                {
                    uiTexts.m_playerName.text = m_playerInfo[playerIndex].name;
                }
            
                uiTexts.m_playerScore.text = TotalScoreToTextScript.FormatFans((long)playerData.score);
                uiTexts.m_position.text = AddSuffix(playerIndex + 1);

                uiTexts.m_playerName.enabled = true;
                uiTexts.m_playerScoreLabel.enabled = true;
                uiTexts.m_playerScore.enabled = true;
                uiTexts.m_position.enabled = true;

                if (m_activeIndex == playerIndex)
                {
                    // The rank icon uses total fans: the score plus the starting fame recorded in
                    // the metadata.
                    long fans = (long)(playerData.score + playerData.metadata.initialFame);
                    m_rankIcon.SetRank(fans);

                    int lastTrophyLevel =  playerData.metadata.GetMiscQuantity("LEADERBOARD_TROPHY", 0);

                    bool isLevelUp = false;
                    // For the player's row the badge level comes from local state; it counts as a
                    // level-up only when it differs from the last stored level, which is then
                    // saved, so a level-up shows once.
                    if( playerIndex == leaderboardData.PlayerPosition-1)
                    {
                        lastTrophyLevel = LeaderboardsBadge.GetBadgeLevel();
                        isLevelUp = PlayerPrefs.GetInt("LEADERBOARD_TROPHY", 0) != lastTrophyLevel;
                        PlayerPrefs.SetInt("LEADERBOARD_TROPHY",lastTrophyLevel);
                    }
                    m_badgeController.DisplayBadgeLevelElements(lastTrophyLevel, isLevelUp);
                }
            }
            else
            {
                uiTexts.m_playerName.enabled = false;
                uiTexts.m_playerScoreLabel.enabled = false;
                uiTexts.m_playerScore.enabled = false;
                uiTexts.m_position.enabled = false;
            }
        }
    }

    public void UpdatePlayerCharacterData()
    {
        var leaderboardData = LeaderboardDataToUse();
        InitialiseAllCoupleCustomisations(m_leaderboardCharacters[thisPlayerIndex], true, leaderboardData.m_players[thisPlayerIndex].metadata);
    }

    public string GetPlayerName(int playerIndex)
    {
        return m_playerInfo[playerIndex].name;
    }

    public string GetProName(int playerIndex)
    {
        return m_playerInfo[playerIndex].partnerName;
    }

    public static string AddSuffix(int position)
    {
        // Falls back to "uk", which no case matches, so a missing language code gives English
        // ordinals.
        var lang = "uk";
        if (LocalizationManager.CurrentLanguageCode != null)
        {
            lang = LocalizationManager.CurrentLanguageCode;
        }
        switch (lang)
        {
			// French uses "er" only for 1: 1 gives "1er" and 2 gives "2e".
			case "fr": return position + (position == 1 ? "er" : "e");
            case "de": return position + ".";
            case "es": return position + ".°";
            case "it": return position + "°";
            case "zh": return "名" + position;
            case "jp": return position + "位";
            case "ko": return position + "위";
            case "ru": return position + "-й";
            case "pt": return position + "º";
        }
        // Only 1, 2 and 3 get st, nd and rd; every other value, such as 4 or 11, gets "th".
        switch (position)
        {
            case 1: return position + "st";
            case 2: return position + "nd";
            case 3: return position + "rd";
            default: return position + "th";
        }
    }

    void EnableLeagueSpecificObjects(string leagueName)
    {
        if (m_leagueSpecificObjects != null)
        {
            // Deactivation runs before activation, so an object listed under both the current
            // league and another league ends up active.
            foreach (var los in m_leagueSpecificObjects)
            {
                if (los.m_leagueName != leagueName)
                {
                    if (los.m_objects != null)
                    {
                        foreach (var obj in los.m_objects)
                        {
                            if (obj != null)
                            {
                                obj.SetActive(false);
                            }
                        }
                    }
                }
            }

            foreach (var los in m_leagueSpecificObjects)
            {
                if (los.m_leagueName == leagueName)
                {
                    if (los.m_objects != null)
                    {
                        foreach (var obj in los.m_objects)
                        {
                            if (obj != null)
                            {
                                obj.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
    }
}
