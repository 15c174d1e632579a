/*
 * Drives one dance's radial level ring on the results screen. Initialise sets the ring from the
 * stored progression. IncreaseProgress queues progress units and sets IsFilling. Update then moves
 * the fill toward a target ratio, raising the dance level each time the ring fills, until no units
 * are pending or the maximum fan level is hit. A locked bar never animates, because Update returns
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DanceLevelProgressBar : MonoBehaviour
{
  [SerializeField]
  private Image m_background;
  [SerializeField]
  private Image m_radialFill;
  [SerializeField]
  private Image m_radialBackground;
  [SerializeField]
  private Image m_glow;
  [SerializeField]
  private float m_speed = 1.0f;
  [SerializeField]
  private Animator m_animateLevelText;
  [SerializeField]
  private CanvasGroup m_canvasGroup;
  [SerializeField]
  private ResultsDanceLevelText m_danceLevelText;
  [SerializeField]
  private Image m_danceLogoImage;
  [SerializeField]
  private Image m_levelBackground;
  [SerializeField]
  private Image m_lockedImage;

  /// <summary>
  /// Trigger hashes are computed once per instance, so SetTrigger calls don't hash the names again.
  /// </summary>
  private int m_animateDanceLogoHash = Animator.StringToHash("TriggerDanceLogo");
  private int m_animateDancePopupHash = Animator.StringToHash("TriggerDancePopup");
  private int m_animateAddProgressHash = Animator.StringToHash("TriggerAddProgress");

  private DanceProgression m_danceProgression;
  private float m_progressToAdd;
  private float m_progressAdded;
  private int m_totalMovesDone;
  private int m_rewardAmount;
  private int m_particlesMultiplier;

  /// <summary>
  /// Fill ratio the ring is animating toward, kept in 0..1 by the clamps in Update.
  /// </summary>
  private float m_radialTarget;
  private int m_displayedCurrency;
  private DanceScript.DanceType m_danceType;
  private bool m_maxLevelReached;
  private bool m_locked;

  /// <summary>
  /// Read by DanceProgressUI.Busy. It is true from IncreaseProgress until queued progress is used
  /// up or the maximum level is reached.
  /// </summary>
  public bool IsFilling;

  private void Update()
  {
    if (m_locked)
    {
      return;
    }

    if (m_maxLevelReached)
    {
      return;
    }

    // Fill grows by m_speed per second and is clamped so a large frame time cannot overshoot the
    // target.
    if (m_radialFill.fillAmount < m_radialTarget)
    {
      m_radialFill.fillAmount += Time.deltaTime * m_speed;

      if (m_radialFill.fillAmount > m_radialTarget)
      {
        m_radialFill.fillAmount = m_radialTarget;
      }

      m_glow.fillAmount = m_radialFill.fillAmount;
    }
    else
    {
      // The ring has caught up to its target; a full ring means a level-up, anything less means
      // checking for queued progress.
      if (m_radialFill.fillAmount >= 1)
      {
        m_danceProgression.IncreaseLevel();
        m_animateLevelText.SetTrigger(m_animateDanceLogoHash);
        m_danceLevelText.IncrementLevel();

        // At the maximum level the ring stays full and Update stops. Below it, fill and target go
        // back to 0 so any carried-over progress fills the next level.
        if (m_danceProgression.DanceLevel >= FanLevelManager.Instance.GetMaxLevel())
        {
          m_maxLevelReached = true;
          IsFilling = false;
        }
        else
        {
          m_radialFill.fillAmount = 0;
          m_glow.fillAmount = 0;
          m_radialTarget = 0;
        }
      }
      else
      {
        // Target = (moves done × multiplier + queued units) / (required × multiplier). For
        // example, done 3, required 10, multiplier 2 and 5 units gives 11/20 = 0.55.
        if (m_progressToAdd > m_progressAdded)
        {
          m_progressAdded = m_progressToAdd;
          float danceMovesDone = (m_danceProgression.DanceMovesDone * m_particlesMultiplier) + m_progressAdded;
          int danceMovesRequired = m_danceProgression.DanceMovesRequired * m_particlesMultiplier;

          m_radialTarget = danceMovesDone / (float)danceMovesRequired;

          // Overflow is carried over. With done 3, required 10, multiplier 2 and 18 units, 24/20
          // caps the target at 1 and leaves 4 units for the next level.
          if (m_radialTarget >= 1)
          {
            m_radialTarget = 1;
            m_progressToAdd = danceMovesDone - danceMovesRequired;
            m_progressAdded = 0;
          }
        }
        else
        {
          // No new units since the last target, so the bar reports it is idle.
          IsFilling = false;
        }
      }
    }
  }

  /// <summary>
  /// Only the bar whose dance equals mainDanceType gets glow and full alpha; the others are dimmed
  /// to 0.3. The multiplier is stored here and used later, when Update turns queued units into a
  /// target.
  /// </summary>
  public void Initialise(DanceProgression danceProgression, DanceScript.DanceType mainDanceType, int particlesMultiplier)
  {
    m_danceType = danceProgression.DanceType;

    if (m_canvasGroup != null)
    {
      if (mainDanceType == m_danceType)
      {
        m_glow.gameObject.SetActive(true);
        m_canvasGroup.alpha = 1;
      }
      else
      {
        m_glow.gameObject.SetActive(false);
        m_canvasGroup.alpha = 0.3f;
      }
    }

    m_progressToAdd = 0;
    m_danceProgression = danceProgression;

    // At the maximum level the fill is left as the prefab set it, and Update returns early from
    // then on.
    if (danceProgression.DanceLevel < FanLevelManager.Instance.GetMaxLevel())
    {
      m_radialFill.fillAmount = (float)m_danceProgression.DanceMovesDone / (float)m_danceProgression.DanceMovesRequired;
      m_glow.fillAmount = m_radialFill.fillAmount;
      m_radialTarget = m_radialFill.fillAmount;
    }
    else
    {
      m_maxLevelReached = true;
    }

    m_danceLevelText.Populate(m_danceType, danceProgression.DanceLevel, 0);

    m_particlesMultiplier = particlesMultiplier;
  }

  /// <summary>
  /// Makes Update a no-op and swaps the ring visuals for the lock image. Unlike Initialise, it
  /// needs m_canvasGroup to be assigned.
  /// </summary>
  public void InsitiliseAsLocked()
  {
    m_locked = true;
    m_canvasGroup.alpha = 0.3f;
    m_radialBackground.gameObject.SetActive(false);
    m_radialFill.gameObject.SetActive(false);
    m_glow.gameObject.SetActive(false);
    m_lockedImage.gameObject.SetActive(true);
    m_levelBackground.gameObject.SetActive(false);
  }

  public void SetBackgroundColour(Color colour)
  {
    m_background.color = colour;
    m_levelBackground.color = colour;
  }

  public void SetLogoImage(Sprite logoImage)
  {
    m_danceLogoImage.overrideSprite = logoImage;
  }

  public void PopulateDanceLevelText(DanceScript.DanceType danceType, int danceLevel)
  {
    m_danceLevelText.Populate(danceType, danceLevel, 0);
  }

  /// <summary>
  /// The add-progress animation always plays, but units are only queued below the maximum level, so
  /// a maxed bar never reports IsFilling.
  /// </summary>
  public void IncreaseProgress(float danceMovesMade)
  {
    m_animateLevelText.SetTrigger(m_animateAddProgressHash);

    if (!m_maxLevelReached)
    {
      m_progressToAdd += danceMovesMade;
      IsFilling = true;
    }
  }

  /// <summary>
  /// Fires the popup trigger and ends after one frame, so a caller yielding on it waits just one
  /// frame.
  /// </summary>
  public IEnumerator ShowDanceLevelProgress()
  {
    m_animateLevelText.SetTrigger(m_animateDancePopupHash);
    yield return null;
  }

  public Color GetColor()
  {
    return m_background.color;
  }

  public int GetCurrentLevel()
  {
    return m_danceProgression.DanceLevel;
  }

  /// <summary>
  /// Each call doubles the current speed again, so two calls give four times the base rate.
  /// </summary>
  public void DoubleFillSpeed()
  {
    m_speed *= 2;
  }
}
