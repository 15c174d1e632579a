/*
 * Runs a conversation popup as a series of ConversationState objects, with at most one open at a
 * time. Starting or changing state closes the current state, invokes the change actions, then
 * applies the new state's dimmer, runner and popup positions and lets it spawn its panels under
 * the two hangers. Closing hides the popup, tears down the current state and invokes the close
 * actions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UI.Sources;
using System.Text;

public class ConversationScript : MonoBehaviour
{
    public ConversationTopPanel m_defaultTopPanelToUse;
    public ConversationOptionPanel m_defaultOptionPanelToUse;

    public GameObject m_conversationPopupPanel;
    public GameObject m_topPanelHanger;
    public GameObject m_optionPanelsHanger;
    public RectTransform m_chatPopupRect;
    public I2Tags m_i2Tags;

	[SerializeField] private Image m_dimmer;
    [SerializeField] private GameObject m_ftueRunner;
    [SerializeField] private float m_ftueRunnerLeftPosition;
    [SerializeField] private float m_ftueRunnerRightPosition;
    [SerializeField] private float m_popupRightPosition;
    [SerializeField] private float m_popupLeftPosition;

    public UnityEvent m_openActions;
    public UnityEvent m_changeStateActions;
    public UnityEvent m_closeActions;

    [Space(10)]
    public ConversationState m_startingState;
    private ConversationState m_currentState;

    public void ConversationStart()
    {
        ConversationChangeState(m_startingState);
        // The state opens before the popup panel is activated, so its panels already exist when
        // the popup first shows.
        InvokeActions();
    }

    public void InvokeActions()
    {
        if (m_openActions != null)
        {
            m_openActions.Invoke();
        }

        m_conversationPopupPanel.SetActive(true);
    }

    public void ConversationStartInState(ConversationState state)
    {
        ConversationChangeState(state);
        InvokeActions();
    }

    public void ConverationClose()
    {
        m_conversationPopupPanel.SetActive(false);
        CloseCurrentState();

        if (m_closeActions != null)
        {
            m_closeActions.Invoke();
        }
    }

    public void ConversationChangeState(ConversationState state)
    {
        // Closing first destroys the old state's spawned panels, so they never sit beside the new
        // ones in the hangers.
        CloseCurrentState();
        if (m_changeStateActions != null)
        {
            m_changeStateActions.Invoke();
        }
        OpenState(state);
    }

    private void CloseCurrentState()
    {
        if (m_currentState != null)
        {
            m_currentState.Depopulate();
            m_currentState = null;
        }

    }

    private void OpenState(ConversationState state)
    {
        m_currentState = state;

		if (m_dimmer != null)
		{
			// m_removeBlocker takes priority over m_dimBackground. When the blocker is kept, the
			// dimmer stays enabled at alpha 0.8 or at 0, which is fully transparent.
			if (m_currentState.m_removeBlocker)
			{
				m_dimmer.enabled = false;
			}
			else
			{
				m_dimmer.enabled = true;
				Color tempColor = m_dimmer.color;
				tempColor.a = m_currentState.m_dimBackground ? 0.8f : 0f;
				m_dimmer.color = tempColor;
			}
		}

		if (m_ftueRunner != null)
		{
			Vector3 tempPos = m_ftueRunner.transform.position;
			tempPos.x = m_currentState.m_moveRunnerLeft ? m_ftueRunnerLeftPosition : m_ftueRunnerRightPosition;
			m_ftueRunner.transform.position = tempPos;
		}

        if (m_chatPopupRect != null)
        {
            Vector2 anchoredPos = m_chatPopupRect.anchoredPosition;
            // The popup goes to the side opposite the runner, so a runner moved left puts the
            // popup at m_popupRightPosition.
            anchoredPos.x = m_currentState.m_moveRunnerLeft ? m_popupRightPosition : m_popupLeftPosition;
            m_chatPopupRect.anchoredPosition = anchoredPos;
        }

        m_currentState.SetDefaultPanels(m_defaultTopPanelToUse, m_defaultOptionPanelToUse);
        m_currentState.Populate(m_i2Tags, m_topPanelHanger, m_optionPanelsHanger);
    }

    public void I2SubstituteIcon(string variable, StringBuilder builder)
    {
        // Acts on whichever Text an option's Populate stored last in the static field, and does
        // nothing unless that Text is a TextWithIcon.
        if (TextWithIcon.m_currentlyPopulatingDynamicText != null)
        {
            var result = TextWithIcon.m_currentlyPopulatingDynamicText as TextWithIcon;
            if (result != null)
            {
                result.I2Image(variable, builder);
            }
        }
    }
}
