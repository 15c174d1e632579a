/*
 * Decides whether and how to show last week's league result when weekly leaderboard results are
 * waiting. CheckForDisplayResultsInfo reads the shared result state and the results' league config
 * and opens at most one popup: legacy, ultimate, a screenshot-based season finale, or the normal
 * placement popup with an optional tier-up. The finale loads a screenshot scene asynchronously and
 * waits for its image generator. It then copies the rendered texture into one this component owns,
 * which is freed on the next Completed check or on destroy. The I2 methods feed tier names, week
 * text and the ordinal place into localized strings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;
using System.Text;
using System.Collections.Generic;
using System.Collections;

public class LeaderboardsResultManager : MonoBehaviour
{
    // zenject
    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

    // unity
    [SerializeField]
    private GameObject m_resultCanvasObj;

    [SerializeField]
    private Button m_resultContinueButton;

    [SerializeField]
    private UnityEvent m_openLeaderboardEvent;

    [SerializeField]
    private UnityEvent m_openGachaEvent;

    [SerializeField]
    private GameObject m_weeklyLeaderboardsResults;

    [SerializeField]
    private GameObject m_legacyResultPopup;

    [SerializeField]
    private GameObject m_ultimateResultPopup;

    [SerializeField]
    private GameObject m_resultPopup;

    [SerializeField]
    private GameObject m_newLeaguePopup;

    [SerializeField]
    private GameObject m_newSeriesPopup;

    [SerializeField]
    private GameObject m_lastWeekWonScreenshotPopup;

    [SerializeField]
    private RawImage m_lastWeekWonScreenshotPopupImage;

    [SerializeField]
    private LeaderboardsTierResultDisplay m_resultDisplay;

    [SerializeField]
    private LeaderboardsTierUpDisplay m_tierUpDisplay;

    [SerializeField]
    private Text m_bodyText;

    [SerializeField]
    private I2Tags m_bodyLocalizationTags;

    [SerializeField]
    private I2Tags m_headerLocalizationTags;

    //Screenshot scene
    [SerializeField]
    private string m_screenshotScene;

    //Asset Load Handle
    private AsyncOperation m_screenshotSceneLoadHandle;

    public enum LeaderboardDisplayState
    {
        InProgress,
        Completed,
        Rewards
    }

    private string m_shareImage = string.Empty;
    /// <summary>
    /// Owned copy of the generator's render texture, released by
    /// DestroyLastWeekImageCaptureTextureCopy.
    /// </summary>
    private RenderTexture m_lastWeekImageCaptureTextureCopy;

    private void OnDestroy()
    {
        DestroyLastWeekImageCaptureTextureCopy();
    }

    private void DestroyLastWeekImageCaptureTextureCopy()
    {
        if (m_lastWeekImageCaptureTextureCopy != null)
        {
            DestroyImmediate(m_lastWeekImageCaptureTextureCopy);
            m_lastWeekImageCaptureTextureCopy = null;
        }
    }

    /// <summary>
    /// Checks for should display additional results popup, if game results are available, false otherwise
    /// </summary>
    public bool CheckForDisplayResultsInfo()
    {
        // hide the results for the new player flow until they are through the dilemmas to help with data analytics
        if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0)
        {
            // Also the result when the preference was never set, since 0 is the default.
            return false;
        }

        // Returns true whenever results exist outside the FTUE, even when nothing opens below
        // (Rewards state, a popup already open, or an unrecognised league version).
        if (m_galvodorApiLeaderboard.m_leaderboardResults != null && !FtueStoreState.IsInFTUE())
        {
            switch (GalvodorApiLeaderboard.LeaderboardsResultState)
            {
                case LeaderboardDisplayState.Completed:
                    // Frees a texture copied by an earlier season-finale display before a new one
                    // can be made.
                    DestroyLastWeekImageCaptureTextureCopy();
                    // An open panel already showing a popup means the results are on screen, so
                    // nothing is rebuilt.
                    if (m_resultCanvasObj.activeSelf && m_weeklyLeaderboardsResults.activeSelf
                        && (m_resultPopup.activeSelf || m_newSeriesPopup.activeSelf || m_lastWeekWonScreenshotPopup.activeSelf || m_legacyResultPopup.activeSelf))
                    {
                        break;
                    }
                    else
                    {
                        // Stays -1 when there is no results config, which lands in the default
                        // case and shows nothing.
                        int tierConfigIndex = -1;
                        LeagueConfig resultsLeagueConfig = GalvodorApiLeaderboard.LeagueConfigForWeeklyResultsLeaderboard();
                        if (resultsLeagueConfig != null)
                        {
                            tierConfigIndex = resultsLeagueConfig.leagueVersion;
                        }
                        switch (tierConfigIndex)
                        {
                            case 0: // if legacy config, display legacy result popup
                                m_resultContinueButton.onClick.AddListener(OnClickListenerOpenLeaderboard);
                                EnablePanel(true);
                                m_legacyResultPopup.SetActive(true);
                                break;
                            case 1: // if v1 config, display new result popup
                                if (resultsLeagueConfig.id == "ultimate1")
                                {
                                    EnablePanel(true);
                                    m_ultimateResultPopup.SetActive(true);
                                    return true;
                                }
                                // PlayerPosition is 1-based, so first place gives index 0.
                                int resultWeekIndex = m_galvodorApiLeaderboard.m_leaderboardResults.leaderboardData.PlayerPosition - 1;
                                int resultTierIndex;
                                LeagueTierConfig resultsTierResult = resultsLeagueConfig.GetPlayerTier(out resultTierIndex); //tier player just finished in
                                List<LeagueTierConfig> tiers = resultsLeagueConfig.tiers;
                                // Season finale needs three things: the tier played has an id at
                                // least that of the last configured tier, the player came first,
                                // and a screenshot scene is set. Anything else gets the normal
                                // popup.
                                if (tiers[tiers.Count - 1].id <= resultsTierResult.id && !string.IsNullOrEmpty(m_screenshotScene) && resultWeekIndex == 0)
                                {
                                    EnablePanel(true);
                                    // Kept so ShowNewSeasonResult can poll isDone; a null handle
                                    // makes it show the week-10 popup instead.
                                    m_screenshotSceneLoadHandle = BRIBERO.Singleton<BRIBERO.AssetBundles.BundleManager>.Instance.LoadLevelAsync(m_screenshotScene, true);
                                    StartCoroutine(ShowNewSeasonResult(resultsLeagueConfig));
                                }
                                else // display normal ending page
                                {
                                    EnablePanel(true);
                                    m_resultPopup.SetActive(true);

                                    if (resultWeekIndex < 0)
                                    {
                                        resultWeekIndex = 0; // place, so cannot be less than 0
                                    }
                                    m_resultDisplay.SetProperties(resultsTierResult, resultWeekIndex);

                                    string resultBodyText = DynamicLocalize.Translate("LEADERBOARD_YOU_CAME", m_bodyLocalizationTags);
                                    string tierUpBodyText = string.Empty;
                                    bool show;
                                    // The pre-increment moves resultTierIndex to the next tier
                                    // before both the bounds check and its use below. Example:
                                    // with three tiers and the player in index 1 it becomes 2,
                                    // which exists, so tiers[2] is shown if this position is
                                    // flagged tierUp. In the top tier the check fails and the
                                    // position is never read.
                                    if ((show = tiers.Count > ++resultTierIndex) && resultsTierResult.positions[resultWeekIndex].tierUp)
                                    {
                                        m_tierUpDisplay.gameObject.SetActive(true);
                                        LeagueTierConfig nextWeekTier = tiers[resultTierIndex];
                                        m_tierUpDisplay.SetTierName(nextWeekTier.name);
                                        tierUpBodyText = DynamicLocalize.Translate("LEADERBOARD_CONGRATS", m_bodyLocalizationTags);
                                    }
                                    else
                                    {
                                        m_tierUpDisplay.gameObject.SetActive(false);
                                    }

                                    m_resultDisplay.SetProperties(resultsTierResult, resultWeekIndex);

                                    // The audio parameter gets the 1-based place.
                                    AkSoundEngine.SetRTPCValue("WeeklyScore", resultWeekIndex + 1);
                                    AkSoundEngine.PostEvent("vox_ECL_leagueResults", gameObject);
                                    AkSoundEngine.PostEvent("ui_ECL_leagueResults_popup_normal", gameObject);
                                    if (m_bodyText != null)
                                    {
                                        m_bodyText.text = string.Format("{0} {1}", resultBodyText, tierUpBodyText);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case LeaderboardDisplayState.Rewards:
                    break;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Shows or hides the canvas and results container. Every popup is always hidden, so the caller
    /// can then activate just one.
    /// </summary>
    private void EnablePanel(bool enable)
    {
        m_resultCanvasObj.SetActive(enable);
        m_weeklyLeaderboardsResults.SetActive(enable);

        m_resultPopup.SetActive(false);
        m_newSeriesPopup.SetActive(false);
        m_lastWeekWonScreenshotPopup.SetActive(false);
        m_legacyResultPopup.SetActive(false);
        m_ultimateResultPopup.SetActive(false);
    }

    /// <summary>
    /// Show results for the last season played, but also triggers events relevant to new season that's begun
    /// </summary>
    private IEnumerator ShowNewSeasonResult(LeagueConfig resultsLeagueConfig)
    {
        // Without a load handle there is no screenshot, so the week-10 popup is shown directly.
        if (m_screenshotSceneLoadHandle == null)
        {
            m_lastWeekWonScreenshotPopup.SetActive(false);
            ShowRelevantWeek10Popup();
            yield break;
        }
        while (m_screenshotSceneLoadHandle != null && !m_screenshotSceneLoadHandle.isDone)
        {
            yield return null;
        }
        // Looked up only after the scene has loaded. If none is found, the scene is unloaded and
        // no popup appears.
        FinalWeekImage imageGenerator = FinalWeekImage.GetInstance(m_screenshotScene);
        if (imageGenerator != null)
        {
            // The body runs when the generator reports completion, not in this coroutine, which
            // ends right after subscribing.
            imageGenerator.OnComplete += () =>
            {
                if (m_lastWeekWonScreenshotPopupImage != null)
                {
                    RenderTexture imageGeneratorRT = imageGenerator.GetRenderTexture();
                    // Copied with matching size, depth and format before DestroyTextures is called
                    // below, so the popup shows a texture this component controls.
                    m_lastWeekImageCaptureTextureCopy = new RenderTexture(imageGeneratorRT.width, imageGeneratorRT.height, imageGeneratorRT.depth, imageGeneratorRT.format);

                    Graphics.Blit(imageGeneratorRT, m_lastWeekImageCaptureTextureCopy);

                    m_lastWeekWonScreenshotPopupImage.texture = m_lastWeekImageCaptureTextureCopy;
                }

                m_lastWeekWonScreenshotPopup.SetActive(true);

                imageGenerator.DestroyTextures();
                // This path is what Share sends later.
                m_shareImage = imageGenerator.GetPath();
                SceneManager.UnloadScene(m_screenshotScene);
            };
        }
        else
        {
            SceneManager.UnloadScene(m_screenshotScene);
        }
    }

    /// <summary>
    /// A synced league id that differs from the results' id means a new league began. With no
    /// synced config, the results' id is used, so it counts as the same league. The new-series
    /// popup is also shown when no new-league popup is assigned.
    /// </summary>
    public void ShowRelevantWeek10Popup()
    {
        LeagueConfig resultsLeagueConfig = GalvodorApiLeaderboard.LeagueConfigForWeeklyResultsLeaderboard();
        LeagueConfig leagueConfig = LeaderboardsLeagueManager.Instance.Config;
        string currentId = leagueConfig == null ? resultsLeagueConfig.id : leagueConfig.id;

        bool isNewLeague = resultsLeagueConfig.id != currentId;// don't check for null as backend not always set

        if (m_newLeaguePopup != null && isNewLeague == true)
        {
            m_newLeaguePopup.SetActive(true);
        }
        else
        { // keep backwards compatibility
            m_newSeriesPopup.SetActive(true);
        }
    }

    /// <summary>
    /// Writes the static state that CheckForDisplayResultsInfo and the OK button read.
    /// </summary>
    private void SetVisit(LeaderboardDisplayState visit)
    {
        GalvodorApiLeaderboard.LeaderboardsResultState = visit;
    }

    public void OnClickListenerOpenLeaderboard()
    {
        EnablePanel(false);
        m_openLeaderboardEvent.Invoke();
    }

    public void Share()
    {
        // Does nothing unless the season-finale flow recorded an image path.
        if (!string.IsNullOrEmpty(m_shareImage))
        {
            ShareManager.ShareImageAndTextHelper(m_shareImage, ShareManager.GetSKUHashTag(), ShareManager.GetSKUHashTag());
        }
    }

    /// <summary>
    /// Append-style localization callbacks; the variable argument is not read.
    /// </summary>
    public void I2NextWeekName(string variable, StringBuilder builder)
    {
        builder.Append(m_tierUpDisplay.GetTierName());
    }

    public void I2NextWeekTierName(string variable, StringBuilder builder)
    {
        // Uses the body tags, while I2WeekTierName translates the same term with the header tags.
        string weekString = DynamicLocalize.Translate("LEADERBOARD_WEEK_X", m_bodyLocalizationTags);
        builder.Append(weekString);
    }

    public void I2WeekName(string variable, StringBuilder builder)
    {
        builder.Append(m_resultDisplay.GetTierName());
    }

    public void I2WeekTierName(string variable, StringBuilder builder)
    {
        string weekString = DynamicLocalize.Translate("LEADERBOARD_WEEK_X", m_headerLocalizationTags);
        builder.Append(weekString);
    }

    /// <summary>
    /// Renders the player's place as one localized ordinal. PlayerPosition 3 gives index 2 for both
    /// ends, so GetPositionSetText looks up LEADERBOARD_3RD, and prefix, number and suffix are
    /// joined.
    /// </summary>
    public void I2ResultPosition(string variable, StringBuilder builder)
    {
        int playerWeekIndex = m_galvodorApiLeaderboard.m_leaderboardResults.leaderboardData.PlayerPosition - 1;
        var textData = LeaderboardsLeagueManager.GetPositionSetText(playerWeekIndex, playerWeekIndex);
        builder.Append(textData.Prefix).Append(textData.Text).Append(textData.Suffix);
    }
}
