/*
 * Runs the dance-shop tutorial. Start raises a setup event when the tutorial super state is
 * DanceShop. ScrollRightmost makes Update glide the shop list to the Quickstep card. Half a second
 * after arriving, a finger pointer is placed on that card and every other card's buttons are
 * turned off. Pressing the Quickstep card runs RemoveFingerPointer, which advances the tutorial
 * sub-state. Closing the info panel runs HandlePurchasePanelClose, which advances the super state
 * and gives back normal shop control. Only one pointer instance is tracked, in
 * m_instantiatedFingerPointer, which the delayed-show coroutines and both removal handlers share.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DanceShopFtue : MonoBehaviour
{
    [Inject]
    PlayerProfile m_playerProfile;

    [SerializeField]
    ScrollRect m_scrollRect;

    [SerializeField]
    Transform m_danceSelectContainer;

    [SerializeField]
    GameObject m_fingerPoitner;

    [SerializeField]
    GameObject m_ftueInputBlocker;

    [SerializeField]
    GameEventRaiser m_eventRaiser;

    [SerializeField]
    FtueScene m_ftueScene;

    [SerializeField]
    Button m_infoPanelCloseButton;

    [SerializeField]
    GameObject m_fingerClosePosition;

    [SerializeField]
    GameObject m_okayButton;

    const string START_JOURNEY_TERM = "START_JOURNEY_TERM";
    const string DANCE_SHOP_FTUE_LINE = "DANCE_SHOP_FTUE_LINE_";

    GameObject m_instantiatedFingerPointer;

    /// <summary>
    /// Set by ScrollRightmost and cleared by Update once the target is reached, so the pointer
    /// coroutine starts only once per scroll.
    /// </summary>
    bool m_scroll;
    float m_quickstepNormalisedPosition;

    void Start()
    {
        // In any other super state the tutorial is never set up, and the other methods here have
        // nothing to drive them.
        FtueStoreState.FTUEState superState = FtueStoreState.Instance.getSuperState();

        //start dance shop ftue only if shopping tutorial was not complete
        if (superState == FtueStoreState.FTUEState.DanceShop)
        {
            m_eventRaiser.RaiseEvent(EventManager.EventType.SetupForDanceFtue.ToString());
        }
    }

    void Update()
    {
        if (m_scroll)
        {
            // Once the target is reached or passed, the position is clamped exactly to it, so any
            // overshoot from one frame's step is removed.
            if (m_scrollRect.horizontalNormalizedPosition >= m_quickstepNormalisedPosition)
            {
                m_scrollRect.horizontalNormalizedPosition = m_quickstepNormalisedPosition;
                StartCoroutine(ShowFingerPointerAfterDelay());
                m_scroll = false;
            }
            else
            {
                // The position moves 2 normalised units per second. Going from 0 to a target of 1
                // takes about half a second, whatever the frame rate.
                m_scrollRect.horizontalNormalizedPosition += 2.0f * Time.deltaTime;
            }
        }
    }

    public void ScrollRightmost()
    {
        // Manual dragging stays off until HandlePurchasePanelClose turns it back on.
        m_scrollRect.horizontal = false;
        m_scroll = true;
        m_quickstepNormalisedPosition = DanceShopManager.Instance.GetQuickstepPosition();
    }

    public void ReparentBlockerBehindElement(int siblingIndex)
    {
        // Sibling order sets the draw order, so the blocker is drawn above the elements before the
        // given index and below the ones after it.
        m_ftueInputBlocker.transform.SetParent(m_danceSelectContainer);
        m_ftueInputBlocker.transform.SetSiblingIndex(siblingIndex);

        var rectTransform = m_ftueInputBlocker.GetComponent<RectTransform>();
        // Zero offsets make the blocker's edges sit exactly on its anchors.
        rectTransform.offsetMin = new Vector2(0.0f, 0.0f);
        rectTransform.offsetMax = new Vector2(0.0f, 0.0f);
    }

    public void OverrideDanceShopButtons()
    {
        DanceShopSelect[] shopSelects = m_danceSelectContainer.GetComponentsInChildren<DanceShopSelect>();
        // Assumes the container has at least one DanceShopSelect. The last one found is the card
        // that gets the pointer-removal action.
        DanceShopSelect infoPanelLastSelect = shopSelects[shopSelects.Length - 1];
        m_infoPanelCloseButton.onClick.AddListener(HandlePurchasePanelClose);
        // Both handlers remove themselves when they run, so each one fires once.
        infoPanelLastSelect.AddActionToButtons(RemoveFingerPointer);
    }

    public void OverrideShopText(int line)
    {
        // The line number is appended to the term prefix. For example, 2 gives the prefix followed
        // by "2".
        DanceShopManager.Instance.SetHeadingText(DANCE_SHOP_FTUE_LINE + line);
    }

    /// <summary>
    /// Fits a callback that receives a variable name and a builder. The name is ignored and the
    /// player's name is always appended.
    /// </summary>
    public void GetPlayerName(string variable, StringBuilder builder)
    {
        builder.Append(m_playerProfile.PlayerName);
    }

    public void ShowFingerOnCloseButton()
    {
        StartCoroutine(ActivateFingerPointerAfterDelay(m_fingerClosePosition));
    }

    public void ShowFingerOnOkayButton()
    {
		// Both finger targets share the same delayed display, so only the anchor object differs.
		StartCoroutine(ActivateFingerPointerAfterDelay(m_okayButton));
    }

    void RemoveFingerPointer()
    {
        // The sub-state moves forward before the listeners are removed.
        m_ftueScene.TriggerIncrementSubState();
        DanceShopSelect[] shopSelects = m_danceSelectContainer.GetComponentsInChildren<DanceShopSelect>();
        // The action is removed from every card, not only the one pressed, so the sub-state
        // advances just once.
        for (int index = 0; index < shopSelects.Length; index++)
        {
            shopSelects[index].RemoveActionFromButtons(RemoveFingerPointer);
        }

        if (m_instantiatedFingerPointer != null)
        {
            Destroy(m_instantiatedFingerPointer);
            m_instantiatedFingerPointer = null;
        }
    }

    void HandlePurchasePanelClose()
    {
        m_ftueScene.IncrementSuperState();
        // Removing its own listener makes later close-button presses do nothing for the tutorial.
        m_infoPanelCloseButton.onClick.RemoveListener(HandlePurchasePanelClose);
        m_ftueInputBlocker.gameObject.SetActive(false);
        DanceShopManager.Instance.SetHeadingText(START_JOURNEY_TERM);
        m_eventRaiser.RaiseEvent(EventManager.EventType.ShowOnlyShopBar.ToString());
        m_scrollRect.horizontal = true;
        DanceShopSelect[] shopSelects = m_danceSelectContainer.GetComponentsInChildren<DanceShopSelect>();
        for (int index = 0; index < shopSelects.Length; index++)
        {
            DanceShopSelect select = shopSelects[index];

            // Turns back on the card buttons that ShowFingerPointerOverQuickstep turned off.
            select.EnableButtons(true);
        }

        m_fingerClosePosition.gameObject.SetActive(false);
        if (m_instantiatedFingerPointer != null)
        {
            Destroy(m_instantiatedFingerPointer);
            m_instantiatedFingerPointer = null;
        }
    }


    IEnumerator ShowFingerPointerAfterDelay()
    {
        // Gives a short pause after the scroll has settled before the pointer appears.
        yield return new WaitForSeconds(0.5f);
        ShowFingerPointerOverQuickstep();
    }

    public void ShowFingerPointerOverQuickstep()
    {
        DanceShopSelect[] shopSelects = m_danceSelectContainer.GetComponentsInChildren<DanceShopSelect>();
        m_ftueInputBlocker.gameObject.SetActive(false);
        // This becomes true only when a Quickstep card is in the container. If none is found, the
        // tutorial skips straight to the close handling.
        bool isDanceOwned = false;
        for (int index = 0; index < shopSelects.Length; index++)
        {
            DanceShopSelect select = shopSelects[index];

            // The pointer is created in the container's parent, so it is not part of the scrolled
            // list's layout, and it is placed at the card's world position.
            if(select.CachedSetting.DanceType == DanceScript.DanceType.Quickstep)
            {
                isDanceOwned = true;

                m_instantiatedFingerPointer = Instantiate(m_fingerPoitner, m_danceSelectContainer.parent);
                m_instantiatedFingerPointer.transform.position = select.transform.position;
                m_instantiatedFingerPointer.SetActive(true);
                select.AddActionToButtons(RemoveFingerPointer);
            }
            else
            {
                // Every other card is made unclickable, which leaves Quickstep as the only way
                // forward.
                select.EnableButtons(false);
            }
        }

        if (!isDanceOwned)
        {
            HandlePurchasePanelClose();
        }
    }

    IEnumerator ActivateFingerPointerAfterDelay(GameObject parent)
    {
        // The pointer is created right away but stays hidden until the delay ends. It is stored in
        // the shared field so the removal handlers can destroy it sooner.
        m_instantiatedFingerPointer = Instantiate(m_fingerPoitner, parent.transform);
        m_instantiatedFingerPointer.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(2.0f);
        // If a handler destroyed the pointer during the 2 seconds, nothing is shown and the anchor
        // stays as it was.
        if (m_instantiatedFingerPointer != null)
        {
            parent.SetActive(true);
            m_instantiatedFingerPointer.SetActive(true);
        }
    }
}
