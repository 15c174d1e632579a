/*
 * Refreshes the energy HUD each frame once server info exists: count text, time and total meters,
 * full-state object, add-energy button and low-energy warning. Energy comes from the profile, or
 * from the static fake value that Start enables during the first-time flow. Cached last values
 * stop the text and meters being rewritten every frame. Along the way it stores analytics
 * timestamps in the profile and caps the dilemma counter at full energy.
 */
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;
using Zenject;

public class EnergyRenderer : MonoBehaviour
{
  [Inject]
  GalvodorApiGeneral m_galvodorApiGeneral;

  [Inject]
  PlayerProfile m_playerProfile;

  [Inject]
  AnalyticsHelper m_analyticsHelper;

  public Text m_energyText;
  public Image m_energyTimeMeter;
  public Image m_energyTotalMeter;
  public GameObject m_disabledWhenFull;
  public GameObject m_addEnergyButton;
  public Button m_realButton;
  public Image m_energyIcon;
  public Animator m_lowEnergyAnimation;
  public Color m_WarningColor;
  public Color m_IdelColor;

  /// <summary>
  /// The -1 sentinels differ from any real energy value, so the first frame always writes the UI.
  /// </summary>
  private float m_oldEnergy = -1.0f;
  private float m_oldFraction = -1.0f;
  private float m_oldFill = -1.0f;
  private float energy;

  public static bool FakeEnergy { get; set; }
  public static float FakeEnergyValue { get; set; }

  private int isFullFromStart;
  private bool isSubmit;
  private bool isLessThanTenCheck;

  private int timeEnergyLessThanTen;
  private int timeSinceLastEmpty;

  [SerializeField]
  UnityEngine.Events.UnityEvent m_OnEnergyFilling;

  [SerializeField]
  UnityEngine.Events.UnityEvent m_OnEnergyFilled;

  private void Start()
  {
    if (m_playerProfile.AnalyticsInfo.energyLessThanTenTime != 0)
    {
      timeEnergyLessThanTen = m_playerProfile.AnalyticsInfo.energyLessThanTenTime;
    }

    // The fake value is static, so zero energy stays in force for every renderer until something
    // resets it.
    if (FtueStoreState.IsInFTUE())
    {
      FakeEnergy = true;
      FakeEnergyValue = 0.0f;
    }
  }

  private void Update()
  {
    if(m_galvodorApiGeneral.ServerInfo == null)
    {
      return;
    }

    if(FakeEnergy)
    {
      energy = FakeEnergyValue;
    }
    else
    {
      energy = m_playerProfile.Energy;
    }

    //Analytics code mofo.
    if (energy < m_playerProfile.EnergyMax())
    {
      isSubmit = false;

      // The timestamp is written only on the first frame below 10. The flag re-arms once energy is
      // back at 10 or more.
      if (!isLessThanTenCheck && energy < 10.0f)
      {
        m_playerProfile.AnalyticsInfo.energyLessThanTenTime = BRIBERODateTimeExtentions.GetUnixTimestamp(System.DateTime.UtcNow);
        isLessThanTenCheck = true;
      }

      if (energy >= 10.0f)
      {
        isLessThanTenCheck = false;
      }

      if (m_playerProfile.AnalyticsInfo.isReportEnergyStart == 0)
      {
        if (timeEnergyLessThanTen != 0)
        {
          timeSinceLastEmpty = timeEnergyLessThanTen - BRIBERODateTimeExtentions.GetUnixTimestamp(System.DateTime.UtcNow);
        }
        else
        {
          timeSinceLastEmpty = 0;
        }
      }
    }

    //Reset dilemma.
    else
    {
      // At full energy, the loops-till-dilemma counter is capped at the core loops begun today.
      Singleton<DilemmaManager>.Instance.CoreLoopsTillCoreDilemma = System.Math.Min(Singleton<DilemmaManager>.Instance.CoreLoopsTillCoreDilemma, Singleton<GameManager>.Instance.CoreLoopsBegunToday);
    }

    //Analytics code mofo.
    if (m_playerProfile.AnalyticsInfo.isReportEnergyStart == 1 && !isSubmit && energy >= m_playerProfile.EnergyMax())
    {
      // isSubmit makes this run once per return to full; it is cleared on every frame below
      // maximum.
      isSubmit = true;

      m_playerProfile.AnalyticsInfo.isReportEnergyStart = 0;

      if (BootstrapScript.m_energyAtStart >= m_playerProfile.EnergyMax())
      {
        isFullFromStart = 1;
        BootstrapScript.m_energyAtStart = -1.0f;
      }
      else
      {
        isFullFromStart = 0;
      }

      m_playerProfile.AnalyticsInfo.lastTimeEnergyFull = BRIBERODateTimeExtentions.GetUnixTimestamp(System.DateTime.UtcNow);
    }    

    // With energy 23.4 and a maximum of 50, fill is 0.4 for the time meter and fraction is 0.468
    // for the total meter.
    var fill = energy - Mathf.Floor(energy);
    var fraction = m_playerProfile ? energy / m_playerProfile.EnergyMax() : 0.0f;

    // The text changes only when the whole-number part changes.
    if (Mathf.Floor(energy) != Mathf.Floor(m_oldEnergy))
    {
      m_oldEnergy = energy;
      if (m_energyText != null)
      {
        m_energyText.text = ((int)energy).ToString();
      }
    }
    if (fill != m_oldFraction)
    {
      m_oldFraction = fill;
      if (m_energyTimeMeter != null)
      {
        m_energyTimeMeter.transform.localScale = new Vector3(fill, 1.0f, 1.0f);
      }
    }
    if (fraction != m_oldFill)
    {
      m_oldFill = fraction;
      if (m_energyTotalMeter != null)
      {
        m_energyTotalMeter.transform.localScale = new Vector3(fraction, 1.0f, 1.0f);
      }
    }

    if (m_disabledWhenFull != null)
    {
      if (fraction >= 1.0f && m_disabledWhenFull.activeSelf == true)
      {
        m_disabledWhenFull.SetActive(false);
      }
      else if (fraction < 1.0f && m_disabledWhenFull.activeSelf == false)
      {
        m_disabledWhenFull.SetActive(true);
      }
    }

    if (m_addEnergyButton != null)
    {
      // Uses profile energy, not the possibly fake displayed value. The events fire only when the
      // button's interactable state flips.
      if (m_playerProfile.Energy < m_playerProfile.EnergyMax())
      {
        if (m_realButton.interactable == false && m_OnEnergyFilling != null)
        {
          m_OnEnergyFilling.Invoke();
        }
        m_realButton.interactable = true;
      }
      else
      {
        if (m_realButton.interactable == true && m_OnEnergyFilled != null)
        {
          m_OnEnergyFilled.Invoke();
        }
        m_realButton.interactable = false;
      }
    }
    
    if (m_energyIcon != null)
    {
      // Warns below 15 profile energy. m_lowEnergyAnimation and m_energyText must be assigned
      // whenever m_energyIcon is.
      if (m_playerProfile.Energy < 15.0f)
      {
        m_lowEnergyAnimation.enabled = true;
        m_energyIcon.color = m_WarningColor;
        m_energyText.color = m_WarningColor;
      }
      else
      {
        m_lowEnergyAnimation.enabled = false;
        m_energyIcon.color = m_IdelColor;
        m_energyText.color = m_IdelColor;
      }
    }    
  }
}
