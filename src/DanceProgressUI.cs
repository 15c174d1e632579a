/*
 * Builds and drives the results-screen dance progress. Initialize creates one bar per dance with
 * stats and a locked bar for each remaining public dance, and marks the played dance's bar as
 * current. It then reveals the bars in turn, and a key press skips the waits. Particle bursts from
 * result cards feed the current bar one unit per arrival, followed by the fan-level and gem-reward
 * animations. Busy combines the flags of each stage so a caller can wait between them. The gem
 * display override on GameStateVariables is held from Initialize until the component is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class DanceProgressUI : MonoBehaviour
{
  [Inject]
  GameStateVariables m_gameStateVariables;

  [Inject]
  PlayerProfile m_playerProfile;

  [SerializeField]
  private DanceColourData m_danceColourData;

  [SerializeField]
  private GameObject m_progressBarPrefab;

  [SerializeField]
  private List<DanceLevelProgressBar> m_progressBars;

  [SerializeField]
  private DanceCardImages m_danceLogoImages;

  [SerializeField]
  private Transform m_danceStatsRoot;

  [SerializeField]
  private GameObject m_fansRoot;

  [SerializeField]
  private GameObject m_fansLevelRoot;

  [SerializeField]
  private Text m_fansLevelText;

  [SerializeField]
  private UnityEngine.Events.UnityEvent m_barEndReachedEvent;

  [SerializeField]
  private GemFlyerBurst m_gemBurst;

  [SerializeField]
  private StepsDoneBurst m_stepsBurst;

  [SerializeField]
  private int m_particlesMultiplier;

  /// <summary>
  /// Taken from m_fansRoot in Start; FillFanLevel, UpdateFanLevel and DoubleProcessSpeed depend on
  /// it.
  /// </summary>
  private Animator m_fansLevelAnimator;

  private int m_displayedCurrency;
  private int m_fansLevel;

  private DanceLevelProgressBar m_currentProgressBar;
  private int m_rewardAmount;
  private int m_levelsToAdd;
  private bool m_viewingProgressBar;
  private bool m_updatingGems;
  private bool m_skip;

  private float overallProgress;

  private void Start()
  {
    m_fansLevelAnimator = m_fansRoot.GetComponent<Animator>();
  }

  /// <summary>
  /// danceType should match one of danceStats. If it does not, m_currentProgressBar stays unset and
  /// later calls that use it will throw. m_fansLevel adds to its existing value, so stats with
  /// levels 3 and 5 show 8 on the first call.
  /// </summary>
  public void Initialize(List<DanceProgression> danceStats, DanceScript.DanceType danceType, int potentialLevel, int previousGemCount, int rewardGems)
  {
    // Works on a copy so that removing stat-backed dances below leaves the static list intact.
    var allDances = new List<DanceScript.DanceType>();
    foreach (var dance in DanceScript.m_dancesForPublic)
    {
      allDances.Add(dance);
    }

    m_progressBars = new List<DanceLevelProgressBar>();
    for (int i = 0; i < danceStats.Count; i++)
    {
      var danceStat = danceStats[i];
      DanceLevelProgressBar newProgressBar = Instantiate(m_progressBarPrefab, m_danceStatsRoot).GetComponent<DanceLevelProgressBar>();

      //To prevent the dance icons from popping up before we start results screen flow
      newProgressBar.gameObject.SetActive(false);

      if (m_danceLogoImages != null)
      {
        Sprite logoImage = m_danceLogoImages.SafeGetLogoImage(danceStat.DanceType);
        newProgressBar.SetLogoImage(logoImage);
      }

      Color colour;
      bool useCustomColour = GetDanceColor(danceStat.DanceType, out colour);
      if (useCustomColour)
      {
        newProgressBar.SetBackgroundColour(colour);
      }
      newProgressBar.PopulateDanceLevelText(danceStat.DanceType, danceStat.DanceLevel);

      if (danceStat.DanceType == danceType)
      {
        m_currentProgressBar = newProgressBar;
        // Enlarges the played dance's bar to 120% of the prefab scale.
        m_currentProgressBar.transform.localScale *= 1.2f;
        // For example, potential level 6 and current level 4 give 2 levels. That count gates
        // FillFanLevel, UpdateFanLevel and AwardGems.
        m_levelsToAdd = potentialLevel - danceStat.DanceLevel;
      }

      // Initialise runs after the colour and text setup and receives the played dance as the main
      // type, so only the current bar stays fully opaque.
      newProgressBar.Initialise(danceStat, danceType, m_particlesMultiplier);
      m_progressBars.Add(newProgressBar);

      m_fansLevel += danceStat.DanceLevel;

      // List.Remove drops the first match, so after the loop allDances holds only public dances
      // with no stats.
      allDances.Remove(danceStat.DanceType);
    }

    for (int i = 0; i < allDances.Count; i++)
    {
      var dance = allDances[i];
      DanceLevelProgressBar newProgressBar = Instantiate(m_progressBarPrefab, m_danceStatsRoot).GetComponent<DanceLevelProgressBar>();

      //To prevent the dance icons from popping up before we start results screen flow
      newProgressBar.gameObject.SetActive(false);

      if (m_danceLogoImages != null)
      {
        Sprite logoImage = m_danceLogoImages.SafeGetLogoImage(dance);
        newProgressBar.SetLogoImage(logoImage);
      }

      Color colour;
      bool useCustomColour = GetDanceColor(dance, out colour);
      if (useCustomColour)
      {
        newProgressBar.SetBackgroundColour(colour);
      }

      newProgressBar.InsitiliseAsLocked();
      m_progressBars.Add(newProgressBar);
    }

    m_rewardAmount = rewardGems;
    m_displayedCurrency = previousGemCount;
    // Holds the displayed gem count at the pre-reward value until EndOfSegmentCoroutine raises it.
    m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_displayedCurrency;
    m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = true;
    m_fansLevelText.text = m_fansLevel.ToString();

    StartCoroutine(ShowProgressBars());
  }

  /// <summary>
  /// Spawns moves × multiplier particles, for example 4 × 3 = 12. Each arrival adds one unit, and
  /// the bar divides by required × multiplier, so each particle is one move's share.
  /// </summary>
  public void FillTheBar(ResultCard resultCard, int cardIndex, int movesDoneInSession)
  {
    m_stepsBurst.Spawn(resultCard.transform.position, m_currentProgressBar.transform, movesDoneInSession * m_particlesMultiplier, m_danceColourData.StepColours[cardIndex], OnBubleReached, 0f);
  }

  public void HideDanceLevelUI()
  {
    for (int i = 0; i < m_progressBars.Count; i++)
    {
      m_progressBars[i].gameObject.SetActive(false);
    }

    m_fansRoot.SetActive(false);
  }

  /// <summary>
  /// Callback for each step particle that reaches the current bar.
  /// </summary>
  void OnBubleReached()
  {
    overallProgress++;

    m_currentProgressBar.IncreaseProgress(1);

    AkSoundEngine.PostEvent("ui_ECL_match3_tileGet", WwiseAudioEvent.DefaultSoundObject);
  }

  /// <summary>
  /// Releases the gem display override when this component is disabled.
  /// </summary>
  private void OnDisable()
  {
    m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
    m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = false;
  }

  /// <summary>
  /// True while bars are revealing, particles are spawning, gems are being awarded or the current
  /// bar is still filling.
  /// </summary>
  public bool Busy()
  {
    return m_viewingProgressBar || m_stepsBurst.Spawning || m_updatingGems || m_currentProgressBar.IsFilling;
  }

  public void FillFanLevel()
  {
    m_fansRoot.SetActive(true);
    m_fansLevelAnimator.SetTrigger("SlideIn");

    if (m_levelsToAdd > 0)
    {
      // Particle count for the fan burst is multiplier × levels × 2; for example, 3 × 2 × 2 = 12.
      int fansToFillInBar = m_particlesMultiplier * m_levelsToAdd * 2;

      m_stepsBurst.Spawn(m_currentProgressBar.transform.position, m_fansRoot.gameObject.transform, fansToFillInBar, m_currentProgressBar.GetColor(), OnFanLevelFill, 1);
    }
  }

  /// <summary>
  /// Shows the new fan level but leaves m_fansLevel unchanged, so repeated calls show the same
  /// number.
  /// </summary>
  public void UpdateFanLevel()
  {
    if (m_levelsToAdd > 0)
    {
      int newFanLevel = m_fansLevel + m_levelsToAdd;
      m_fansLevelText.text = newFanLevel.ToString();

      m_fansRoot.SetActive(true);        

      AkSoundEngine.PostEvent("ui_ECL_fame_rankUp", WwiseAudioEvent.DefaultSoundObject);
      m_fansLevelAnimator.SetTrigger("LevelUp");
    }
  }

  private void OnFanLevelFill()
  {
    m_fansLevelAnimator.SetTrigger("FanLevelFill");

    AkSoundEngine.PostEvent("ui_ECL_dance_card_up", WwiseAudioEvent.DefaultSoundObject);
  }

  /// <summary>
  /// Shows each bar 0.5 seconds apart. A key press during any wait sets m_skip, and every later
  /// wait in the loop then returns at once. m_skip is cleared afterwards so later waits are not
  /// skipped.
  /// </summary>
  IEnumerator ShowProgressBars()
  {
    m_viewingProgressBar = true;

    for (int i = 0; i < m_progressBars.Count; i++)
    {
      m_progressBars[i].gameObject.SetActive(true);
      
      StartCoroutine(m_progressBars[i].ShowDanceLevelProgress());

      yield return StartCoroutine(SkippableWaitForSeconds(0.5f));
    }

    m_skip = false;

    int fansAmountEarned = FanLevelManager.Instance.GetFansForFanLevel(m_fansLevel);
    m_fansLevelText.text = m_fansLevel.ToString();

    m_viewingProgressBar = false;
    m_skip = false;
  }

  /// <summary>
  /// Does nothing when no levels were gained. Otherwise the UnityEvent runs first, then the gem
  /// sequence.
  /// </summary>
  public void AwardGems()
  {
    if (m_levelsToAdd > 0)
    {
      m_updatingGems = true;
      if (m_barEndReachedEvent != null)
      {
        m_barEndReachedEvent.Invoke();
      }

      // The coroutine runs on the OffNodeCoroutine instance rather than on this component, so its
      // lifetime follows that object.
      BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(EndOfSegmentCoroutine());
    }
  }

  /// <summary>
  /// Runs in one-second steps: wait, open the currency canvas and burst gems, raise the displayed
  /// total, then close the canvas and clear m_updatingGems.
  /// </summary>
  IEnumerator EndOfSegmentCoroutine()
  {
    yield return new WaitForSeconds(1);
    GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenSimpleCurrencyCanvas);

    var gemTarget = ShopScreenManager.Instance.GetGemsBarIcon();
    Vector3 pos = gemTarget.transform.position;
    // The gem icon position is treated as a screen point and converted to world space with the
    // main camera so the burst flies to it.
    Vector3 wpos = Camera.main.ScreenToWorldPoint(pos);

    var spawnPosition = m_currentProgressBar.transform.position;
    m_gemBurst.Spawn(spawnPosition , wpos, m_rewardAmount);
    AkSoundEngine.PostEvent("ui_ECL_fame_pipUp", WwiseAudioEvent.DefaultSoundObject);
    yield return new WaitForSeconds(1);
    m_displayedCurrency += m_rewardAmount;

    m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_displayedCurrency;

    yield return new WaitForSeconds(1);
    GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSimpleCurrencyCanvas);
    m_updatingGems = false;    
  }

  /// <summary>
  /// Returns whether the dance has its own colour. On a miss, danceColour keeps the first entry, so
  /// DanceColours must not be empty.
  /// </summary>
  private bool GetDanceColor(DanceScript.DanceType danceType, out Color danceColour)
  {
    bool colourFound = false;
    List<DanceColourData.DanceColour> danceColours = m_danceColourData.DanceColours;
    danceColour = danceColours[0].Colour;

    for (int i = 0; i < danceColours.Count; i++)
    {
      if (danceColours[i].DanceType == danceType)
      {
        colourFound = true;
        danceColour = danceColours[i].Colour;
        break;
      }
    }

    return colourFound;
  }

  /// <summary>
  /// Doubles the fan animator speed, the current bar's fill speed and the particle speed.
  /// </summary>
  public void DoubleProcessSpeed()
  {
    m_fansLevelAnimator.SetFloat("AnimationSpeed", 2);
    m_currentProgressBar.DoubleFillSpeed();
    m_stepsBurst.SpeedUpParticle();
  }

  /// <summary>
  /// Waits up to the given seconds, ending early on any key press; once m_skip is set it returns
  /// immediately.
  /// </summary>
  IEnumerator SkippableWaitForSeconds(float seconds)
  {
    if (m_skip)
    {
      yield break;
    }

    float timeElapsed = 0;

    while (timeElapsed < seconds)
    {
      if (Input.anyKeyDown)
      {
        m_skip = true;
        yield break;
      }

      timeElapsed += Time.deltaTime;
      yield return null;
    }
  }

  public void SpawnParticle(int i)
  {
    int zem = 5;

    // Indices outside 0..6 become a random index from 0 to 5, because the int Random.Range
    // excludes its upper bound. DanceColours must hold at least 7 entries for direct index 6.
    if (i < 0 || i >= 7)
    {
      i = UnityEngine.Random.Range(0, 6);
    }

    m_stepsBurst.Spawn(m_currentProgressBar.transform.position, m_fansLevelRoot.gameObject.transform, zem, m_danceColourData.DanceColours[i].Colour, null, 1f);
  }
}
