using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BRIBERO;

/// <summary>
/// Can be inserted into the ProDancerAbilityRender to populate particular abilities.
/// </summary>
public class ProDancerAbilityButton : MonoBehaviour
{
  [SerializeField]
  private GameObject m_root;

  [SerializeField]
  private Image m_image;

  [SerializeField]
  private GameObject m_popup;

  [SerializeField]
  private Text m_popupText;

  [SerializeField]
  private GameObject m_locked;

  [SerializeField]
  private float m_keepOpenTime = 2;

  [SerializeField]
  private Color m_lockedColour = new Color(1, 1, 1, 0.5f);

  private float m_vanishTimer;

  /// <summary>
  /// Prepare the button prefab for this level - called from the level render.
  /// </summary>
  /// <param name="ability"></param>
  public void Populate(ProDancerAbilityInfo.AbilityInfo info, ProDancerAbility ability, bool locked)
  {
    // The sprite and popup term come from the info lookup, and the ability itself is not read
    // here.
    m_image.sprite = info.m_image;
    if (m_popupText != null)
    {
      m_popupText.text = DynamicLocalize.Translate(info.m_popupTerm);
    }
    if (m_popup != null)
    {
      m_popup.SetActive(false);
    }
    // The locked overlay is assumed to be assigned, unlike the optional popup objects.
    m_locked.SetActive(locked);
    m_image.color = locked ? m_lockedColour : Color.white;
  }

  /// <summary>
  /// Call when clicked.
  /// </summary>
  public void TriggerPopup()
  {
    if (m_popup != null)
    {
      m_popup.SetActive(true);
      // Restarts the countdown, so repeated taps keep the popup open.
      m_vanishTimer = m_keepOpenTime;
    }
  }

  void Update()
  {
    // The popup is polled only while the timer runs, so touch handling costs nothing when it is
    // closed.
    if (m_vanishTimer > 0 && m_popup != null)
    {
      CheckForTouches();

      // The timer is reduced after the touch check, so touching the popup resets it before it can
      // expire on this frame.
      m_vanishTimer -= Time.deltaTime;
      if (m_vanishTimer <= 0)
      {
        ClosePopup();
      }
    }
  }

  private void CheckForTouches()
  {
    BRIBERO.TouchInfo[] touches = BRIBERO.Input.ComputeTouchInfo();

    for (int i = 0; i < touches.Length; i++)
    {
      switch (touches[i].Phase)
      {
        // Ended and cancelled touches are ignored. Any active touch that misses the popup closes
        // it straight away.
        case TouchPhase.Began:
        case TouchPhase.Moved:
        case TouchPhase.Stationary:
          bool wasOnButton = false;

          // We're going to do the raycast stuff here...
          EventSystem eventSystem = FindObjectOfType<EventSystem>();
          if (eventSystem != null)
          {
            PointerEventData e = new PointerEventData(eventSystem);
            // The raycast uses the mouse position rather than the touch position, so with several
            // touches every one tests the same point.
            e.position = UnityEngine.Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            eventSystem.RaycastAll(e, raycastResults);
            if (raycastResults.Count > 0)
            {
              // Ok, something was hit now, let's see if it's us.
              foreach (RaycastResult result in raycastResults)
              {
                // Only a hit on the popup root object counts; hits on the popup's children do not
                // match.
                if (result.gameObject == m_popup)
                {
                  wasOnButton = true;
                }
              }
            }
          }

          if (wasOnButton)
          {
            // keep it open while the user is touching down on the popup
            m_vanishTimer = m_keepOpenTime;
          }
          else
          {
            ClosePopup();
          }
          break;
      }
    }
  }

  private void ClosePopup()
  {
    if (m_popup != null)
    {
      m_popup.SetActive(false);
    }
  }
}
