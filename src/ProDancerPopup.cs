/*
 * Runs a three-choice popup for training, dress rehearsal and live show. OnPopupEnabled sets a
 * flag, and on the next Update the window is opened: objectives are ensured, dance sprites and
 * names are filled in, and m_startMoveRehearsalSlider is set. From then on, every frame
 * HideGlowsIfNeeded either clears the glows while something covers the popup, or starts the
 * MoveRehearsalSlider coroutine. That coroutine fills the star animators one at a time, unlocks
 * the rehearsal at the star threshold, and moves the glow and finger onto the suggested button.
 * Star and unlock progress persist in PlayerPrefs, and purchase callbacks reset the glow state so
 * the sequence replays.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Zenject;

public class ProDancerPopup : MonoBehaviour
{
  /// <summary>
  /// Injected by Zenject; its m_objectiveLists is read by core loop type to find each button's
  /// dance.
  /// </summary>
  [Inject] private Match3Objectives m_match3Objectives;

  [Inject] private PlayerProfile m_playerProfile;

  #region Public Variables

  public Animator m_choicePanel;

  public PopupHandler m_popupHandler;

  public GameObject m_dressRehearsalPanel;

  public GameObject m_noDressRehearsalPanel;

  public GameObject m_trainingPanel;

  public GameObject m_rehearsalAvailable;

  public GameObject m_liveShowNotAvailable;

  public GameObject m_liveShowAvailable;

  public GameObject m_trainingOverlay;

  public GameObject m_dressRehearsalOverlay;

  public GameObject m_liveShowOverlay;

  public GameObject m_finger;

  public DanceCardImages m_danceImages;

  public Image m_rehearsalDanceImage;

  public Image m_noRehearsalDanceImage;

  public Image m_trainingDanceImage;

  public Text m_rehearsalDanceText;

  public Text m_noRehearsalDanceText;

  public Text m_trainingDanceText;

  public Image[] m_rehearsalDanceLogoImage;

  public Image[] m_trainingDanceLogoImage;

  [Tooltip("The VFX to play when we unlock the rehersal")]
  [SerializeField] ParticleSystem m_rehersalUnlockedVFX;

  /// <summary>
  /// Star animators are filled in array order; the array length also caps how many stars are
  /// animated.
  /// </summary>
  public Animator[] m_fillStars;

  /// <summary>
  /// Lets the rehearsal unlock sound post once; set true when the sound posts and set false again
  /// each time a new star fills.
  /// </summary>
  private bool m_dressRehUnlockSound;

  /// <summary>
  /// Set to true once the window has opened; after that, Update checks the glows every frame.
  /// </summary>
  private bool m_startMoveRehearsalSlider = false;

  /// <summary>
  /// Stops the slider coroutine from starting twice. Every path that sets the glows to None also
  /// clears this flag, so the next frame can restart the sequence.
  /// </summary>
  private bool m_moveRehearsalSliderStarted = false;

  #region Button Glow
  /// <summary>
  /// The values double as indices into m_buttonGlows. None is 3, which matches no index of a
  /// three-entry array, so passing None turns every glow off.
  /// </summary>
  private enum GlowItem
  {
    TrainingGlow = 0,
    RehearsalGlow = 1,
    LiveShowGlow = 2,
    None = 3,
  };

  public GameObject[] m_buttonGlows;
  #endregion

  public Slider m_rehearsalSlider;

  /// <summary>
  /// Loaded from PlayerPrefs when the window opens; a value below 1 forces the no-rehearsal panel
  /// outside the FTUE.
  /// </summary>
  private float m_previousRehearsalSliderValue = 0f;

  public float m_sliderFillSpeed;

  public Animator m_padlockAnimator;

  #endregion

  #region Private Variables

  private GlowItem m_currentActiveGlow = GlowItem.None;

  /// <summary>
  /// Hashed once so SetTrigger avoids a string lookup on every unlock.
  /// </summary>
  private int m_padlockUnlockTrigger = Animator.StringToHash("PadlockUnlockTrigger");

  /// <summary>
  /// Raised by OnPopupEnabled and cleared at the end of OpenSelectionWindowCommon, so the open work
  /// runs once per enable.
  /// </summary>
  private bool m_openFunctionCallRequired = false;

  #endregion

  #region Functions
  private void Start()
  {
    if (m_popupHandler == null)
    {
      // Fallback when the field is not assigned: the PopupHandler is taken from the choice panel's
      // grandparent.
      m_popupHandler = m_choicePanel.transform.parent.parent.gameObject.GetComponent<PopupHandler>();
    }
    SetButtonGlows(GlowItem.None);
    m_moveRehearsalSliderStarted = false;
    // Both energy purchase kinds share one success and one failure handler; OnDestroy removes both
    // pairs.
    PurchaseCallbacks.NormalEnergyPurchase.Add(new PurchaseCallback(PurchaseSucceededCallback), new PurchaseCallback(PurchaseFailedCallback));
    PurchaseCallbacks.AddEnergyPurchase.Add(new PurchaseCallback(PurchaseSucceededCallback), new PurchaseCallback(PurchaseFailedCallback));
  }

  private void OnDestroy()
  {
    PurchaseCallbacks.NormalEnergyPurchase.Remove(new PurchaseCallback(PurchaseSucceededCallback), new PurchaseCallback(PurchaseFailedCallback));
    PurchaseCallbacks.AddEnergyPurchase.Remove(new PurchaseCallback(PurchaseSucceededCallback), new PurchaseCallback(PurchaseFailedCallback));
  }

  public void OnPopupEnabled()
  {
    m_openFunctionCallRequired = true;
  }

  public void OnPopupDisabled()
  {
    m_openFunctionCallRequired = false;
  }

  private void PurchaseFailedCallback()
  {
    // Clearing the glows and the started flag makes HideGlowsIfNeeded restart MoveRehearsalSlider
    // on the next frame once the popup is uncovered.
    SetButtonGlows(GlowItem.None);
    m_moveRehearsalSliderStarted = false;
  }

  private void PurchaseSucceededCallback()
  {
    SetButtonGlows(GlowItem.None);
    m_moveRehearsalSliderStarted = false;
  }

  public IEnumerator MoveRehearsalSlider()
  {
    // Example: the profile has 5 stars, there are 3 animators, and 1 star was saved earlier. Stars
    // is clamped to 3, and star 0 fills at once. Stars 1 and 2 fill 0.5 s apart and post
    // ui_ECL_star2 and ui_ECL_star3, then 3 is saved.
    int stars = m_playerProfile.Stars;
    int prevstars = PlayerPrefs.GetInt("PreviousStars", 0);

    // With no stars, all progress is reset to locked, including the unlock flag, so the unlock
    // effects play again later.
    if (stars == 0)
    {
      m_previousRehearsalSliderValue = 0;
      PlayerPrefs.SetInt("DR_UNLOCKED", 0);
      foreach (Animator anim in m_fillStars)
      {
        PlayerPrefs.SetInt("PreviousStars", 0);
        anim.SetTrigger("Lock");
      }

    }
    else
    {
      if (stars > m_fillStars.Length)
      {
        stars = m_fillStars.Length;
      }

      // A saved count above the current count is treated as stale, so every star replays from
      // empty.
      if (prevstars > stars)
      {
        prevstars = 0;
      }

      for (int i = 0; i < prevstars; i++)
      {
        m_fillStars[i].SetTrigger("Fill");
      }

      while (prevstars < stars)
      {
        yield return new WaitForSeconds(0.5f);
        // Only fills a star while the index is inside the array; the sound still posts for each
        // step.
        if (prevstars >= 0 && prevstars < m_fillStars.Length)
        {
          m_fillStars[prevstars].SetTrigger("Fill");
        }
        AkSoundEngine.PostEvent("ui_ECL_star" + (prevstars + 1), WwiseAudioEvent.DefaultSoundObject);
        m_dressRehUnlockSound = false;
        prevstars++;
      }
      PlayerPrefs.SetInt("PreviousStars", prevstars);
    }

    // This compares the clamped star count, while UnlockRehearsal recomputes availability from the
    // unclamped profile stars.
    if (stars >= GameManager.Instance.CoreLoopStarsRequiredForRehearsal)
    {
      // The extra pause happens only before the first unlock, so the last star's fill is seen
      // before the padlock opens.
      if (PlayerPrefs.GetInt("DR_UNLOCKED", 0) == 0)
      {
        yield return new WaitForSeconds(1f);
      }

      UnlockRehearsal();

      // if player has more stars show buttons until show
      if (m_playerProfile.ShowAvailable &&
          GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
      {
        SetButtonGlows(GlowItem.LiveShowGlow);
        m_trainingOverlay.SetActive(true);
        m_dressRehearsalOverlay.SetActive(true);
        m_liveShowOverlay.SetActive(false);
        // The finger is re-parented and zeroed so it sits on the suggested button.
        m_finger.transform.SetParent(m_liveShowAvailable.transform);
        m_finger.transform.localPosition = Vector3.zero;
      }
      else
      {
        SetButtonGlows(GlowItem.RehearsalGlow);
        m_trainingOverlay.SetActive(true);
        m_dressRehearsalOverlay.SetActive(false);
        m_finger.transform.SetParent(m_dressRehearsalPanel.transform);
        m_finger.transform.localPosition = Vector3.zero;
      }
    }
    else
    {
      // Below the threshold, the live show is still suggested when available, except during the
      // FTUE; otherwise training is suggested.
      if (m_playerProfile.ShowAvailable &&
          GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow &&
          !FtueStoreState.IsInFTUE())
      {
        SetButtonGlows(GlowItem.LiveShowGlow);
        m_trainingOverlay.SetActive(true);
        m_dressRehearsalOverlay.SetActive(true);
        m_liveShowOverlay.SetActive(false);
        m_finger.transform.SetParent(m_liveShowAvailable.transform);
        m_finger.transform.localPosition = Vector3.zero;
      }
      else
      {
        SetButtonGlows(GlowItem.TrainingGlow);
        m_trainingOverlay.SetActive(false);
        m_dressRehearsalOverlay.SetActive(true);
        m_finger.transform.SetParent(m_trainingPanel.transform);
        m_finger.transform.localPosition = Vector3.zero;
      }
    }
  }

  /// <summary>
  /// Records the chosen glow so HideGlowsIfNeeded can tell whether the glows are currently cleared.
  /// </summary>
  private void SetButtonGlows(GlowItem itemToEnable)
  {
    // Set all button glows off except the given one
    m_currentActiveGlow = itemToEnable;
    for (int i = 0; i < m_buttonGlows.Length; i++)
    {
      // Null slots are skipped, so unused glow entries can be left empty.
      if (m_buttonGlows[i] != null)
      {
        bool enableObject = (i == (int)itemToEnable);
        m_buttonGlows[i].SetActive(enableObject);
      }
    }
  }

  private void UnlockRehearsal()
  {
    // Writes availability back to GameManager, which OpenSelectionWindowCommon reads the next time
    // the window opens.
    GameManager.Instance.DressRehearsalAvailable = m_playerProfile.Stars >= GameManager.Instance.CoreLoopStarsRequiredForRehearsal;
    bool available = GameManager.Instance.DressRehearsalAvailable;

    m_previousRehearsalSliderValue = 0f;
    m_dressRehearsalPanel.SetActive(available);
    m_noDressRehearsalPanel.SetActive(!available);

    // The padlock trigger fires on every call; the sound and VFX play only while DR_UNLOCKED is
    // still 0.
    m_padlockAnimator.SetTrigger(m_padlockUnlockTrigger);

    if (PlayerPrefs.GetInt("DR_UNLOCKED", 0) == 0)
    {
      if (!m_dressRehUnlockSound)
      {
        AkSoundEngine.PostEvent("ui_ECL_dressReh_unlock", WwiseAudioEvent.DefaultSoundObject);
        m_dressRehUnlockSound = true;
      }
      m_rehersalUnlockedVFX.Play();
    }
    // Marks the rehearsal as unlocked, so later calls skip the effects and MoveRehearsalSlider
    // skips the 1 s pause.
    PlayerPrefs.SetInt("DR_UNLOCKED", 1);
  }

  void Update()
  {
    if (m_openFunctionCallRequired)
    {
      OpenSelectionWindowFromUpdate();
    }

    // Live show objects are refreshed every frame because FTUE state and day type can change while
    // the popup is open.
    LiveShowObjects();

    if (m_startMoveRehearsalSlider)
    {
      HideGlowsIfNeeded();
    }
  }

  void HideGlowsIfNeeded()
  {
    // The popup counts as covered when the fame map is up, another popup is current, a popup
    // window is open, or the training image has negative depth, which Unity's Graphic reports when
    // the canvas is not drawing it.
    if (FameMap.IsActive() ||
      (PopupManager.Instance.AnyPopupsActive() && (PopupManager.Instance.GetCurrentlyActive() != m_popupHandler)) ||
      PopupWindowManager.Instance.m_popupsOpen > 0 ||
      ((m_trainingDanceImage != null) && (m_trainingDanceImage.depth < 0)))
    {
      SetButtonGlows(GlowItem.None);
      m_moveRehearsalSliderStarted = false;
    }
    else if (m_currentActiveGlow == GlowItem.None && m_rehearsalSlider && !m_moveRehearsalSliderStarted)
    {
      m_moveRehearsalSliderStarted = true;
      StartCoroutine(MoveRehearsalSlider());
    }
  }

  private void LiveShowObjects()
  {

    // During the FTUE, the live show button appears only in the LiveShowIntro state and both
    // variants stay hidden otherwise. Outside the FTUE, the day type picks which variant shows.
    if (FtueStoreState.IsInFTUE())
    {
      if (FtueStoreState.GetSuperState() == FtueStoreState.FTUEState.LiveShowIntro)
      {
        m_liveShowAvailable.SetActive(true);
        m_liveShowNotAvailable.SetActive(false);
      }
      else
      {
        m_liveShowAvailable.SetActive(false);
        m_liveShowNotAvailable.SetActive(false);
      }
    }
    else
    {
      if (GameManager.Instance.DayType != GameManager.CoreLoopTypeEnum.FullDanceShow)
      {
        m_liveShowAvailable.SetActive(false);
        m_liveShowNotAvailable.SetActive(true);
      }
      else
      {
        m_liveShowAvailable.SetActive(true);
        m_liveShowNotAvailable.SetActive(false);
      }
    }
  }

  void OpenSelectionWindowFromUpdate()
  {
    OpenSelectionWindowCommon();
  }

  public void OpenSelectionWindow()
  {
  }

  private void OpenSelectionWindowCommon()
  {

    // Pop up sequence selection panel

    SetButtonGlows(GlowItem.None);
    m_moveRehearsalSliderStarted = false;

    // Objectives must exist before m_objectiveLists is indexed by these keys below.
    m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
    m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceTraining);
    m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceShow);

    bool available = GameManager.Instance.DressRehearsalAvailable;
    m_previousRehearsalSliderValue = PlayerPrefs.GetFloat("PreviousRehearsalSliderValue", 0f);

    // During the FTUE the panels keep whatever state they already have.
    if (!FtueStoreState.IsInFTUE())
    {
      if (m_previousRehearsalSliderValue < 1f)
      {
        m_dressRehearsalPanel.SetActive(false);
        m_noDressRehearsalPanel.SetActive(true);
      }
      else
      {
        m_dressRehearsalPanel.SetActive(available);
        m_noDressRehearsalPanel.SetActive(!available);
      }
    }

    // The rehearsal-available notice is shown once, the first time availability is seen while
    // GameManager's flag is unset.
    if (!GameManager.Instance.DressRehearsalPopupTriggered)
    {
      if (available)
      {
        GameManager.Instance.DressRehearsalPopupTriggered = true;
        if (m_rehearsalAvailable != null)
        {
          m_rehearsalAvailable.SetActive(true);
        }
      }
    }

    // Both dance types are read before ChooseObjectives runs, so the labels use the objectives as
    // they stood when the window opened.
    DanceScript.DanceType trainingDance = m_match3Objectives.m_objectiveLists[GameManager.CoreLoopTypeEnum.SingleMoveTraining].m_danceType;
    DanceScript.DanceType rehearsalDance = m_match3Objectives.m_objectiveLists[GameManager.CoreLoopTypeEnum.FullDanceTraining].m_danceType;
    m_match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.SingleMoveTraining);

    m_trainingDanceImage.sprite = m_danceImages.SafeGetUnlockedTrainingLogo(trainingDance);
    m_rehearsalDanceImage.sprite = m_danceImages.SafeGetUnlockedLogoImage(rehearsalDance);
    m_noRehearsalDanceImage.sprite = m_danceImages.SafeGetUnlockedLogoImage(rehearsalDance);
    m_trainingDanceText.text = DanceScript.DanceToDanceName(trainingDance);
    m_rehearsalDanceText.text = DanceScript.DanceToDanceName(rehearsalDance);
    m_noRehearsalDanceText.text = DanceScript.DanceToDanceName(rehearsalDance);

    if (m_trainingDanceLogoImage.Length > 0)
    {
      foreach (Image rehearsalDanceLogoImage in m_trainingDanceLogoImage)
      {
        rehearsalDanceLogoImage.sprite = m_danceImages.SafeGetUnlockedTrainingLogo(trainingDance);
      }
    }

    if (m_rehearsalDanceLogoImage.Length > 0)
    {
      foreach (Image rehearsalDanceLogoImage in m_rehearsalDanceLogoImage)
      {
        rehearsalDanceLogoImage.sprite = m_danceImages.SafeGetLogoImage(rehearsalDance);
      }
    }

    // From here, Update starts calling HideGlowsIfNeeded each frame.
    m_startMoveRehearsalSlider = true;

    // The Animator's isHidden bool drives the panel's show and hide animation; HideSelectionWindow
    // sets it back to true.
    m_choicePanel.SetBool("isHidden", false);

    m_openFunctionCallRequired = false;
  }

  /// <summary>
  /// Refreshes the labels for one button after its dance changes; loop types other than these three
  /// are ignored. For FullDanceShow, the no-rehearsal image and text are the ones updated.
  /// </summary>
  public void ChangeDance(GameManager.CoreLoopTypeEnum coreLoopType)
  {
    DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[coreLoopType].m_danceType;

    if (coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
    {
      m_trainingDanceImage.sprite = m_danceImages.SafeGetUnlockedLogoImage(danceType);
      m_trainingDanceText.text = DanceScript.DanceToDanceName(danceType);
      if (m_trainingDanceLogoImage.Length > 0)
      {
        foreach (Image rehearsalDanceLogoImage in m_trainingDanceLogoImage)
        {
          rehearsalDanceLogoImage.sprite = m_danceImages.SafeGetUnlockedTrainingLogo(danceType);
        }
      }
    }
    else if (coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
    {
      m_rehearsalDanceImage.sprite = m_danceImages.SafeGetUnlockedLogoImage(danceType);
      m_rehearsalDanceText.text = DanceScript.DanceToDanceName(danceType);
      if (m_rehearsalDanceLogoImage.Length > 0)
      {
        foreach (Image rehearsalDanceLogoImage in m_rehearsalDanceLogoImage)
        {
          rehearsalDanceLogoImage.sprite = m_danceImages.SafeGetLogoImage(danceType);
        }
      }
    }
    else if (coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
    {
      m_noRehearsalDanceImage.sprite = m_danceImages.SafeGetUnlockedLogoImage(danceType);
      m_noRehearsalDanceText.text = DanceScript.DanceToDanceName(danceType);
    }
  }

  public void HideSelectionWindow()
  {
    m_choicePanel.SetBool("isHidden", true);
  }

  /// <summary>
  /// These three setters pick the core loop mode that GameManager will run; they only assign the
  /// value.
  /// </summary>
  public void SetCoreLoopSingleMoveTraining()
  {
    GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
  }

  public void SetCoreLoopFullDanceTraining()
  {
    GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
  }

  public void SetCoreLoopFullDanceFinal()
  {
    GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
  }
  #endregion
}
