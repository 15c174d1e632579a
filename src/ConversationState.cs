/*
 * Holds one step of a conversation: a top panel, a set of option descriptions and an optional
 * close button. Populate spawns copies of these under the hangers ConversationScript passes in. It
 * records each shown option with the panel made for it, so Update can refresh their text.
 * Depopulate destroys everything Populate made. SetDefaultPanels must run before Populate, so that
 * a top panel or option with no panel prefab falls back to the defaults.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConversationState : MonoBehaviour
{
    public ConversationTopPanelInstance m_topPanel;
    public ConversationOptionPanelInstance[] m_optionsPanels;
    public GameObject m_closeButton;

    public bool m_dimBackground;    // If set to true, this state will cover the area behind the ftue popup with an 80% opaque black image
    public bool m_removeBlocker;    // If true, the above image will not be shown for this state
    public bool m_moveRunnerLeft;   // If true, the FTUE runner moves to its left position and the popup to its right position

    private ConversationTopPanel m_defaultTop;
    private ConversationOptionPanel m_defaultOption;
    private List<ConversationOptionPanel> m_optionObjects = new List<ConversationOptionPanel>();
    private List<ConversationOptionPanelInstance> m_optionInstances = new List<ConversationOptionPanelInstance>();
    private GameObject m_topObject;
    private GameObject m_convoCloseButton;
    private I2Tags m_tags;

    /// <summary>
    /// Written by SetReplaceIndex and read by ReplaceOptionPanel; it starts at 0.
    /// </summary>
    private int replaceIndex;

    void Start()
    {
    }

    // Update is called once per frame    
    void Update()
    {
        // Option objects only hold the options that passed their condition; m_optionInstances
        // holds the option that spawned each of them, at the same index.
        if (m_optionObjects.Count > 0)
        {
            for (int i = 0; i < m_optionInstances.Count && i < m_optionObjects.Count; i++)
            {
                if (m_optionInstances[i] != null)
                {
                    ConversationOptionPanelInstance instance = m_optionInstances[i];

                    instance.ActiveUpdate(m_optionObjects[i], m_tags);
                }
            }
        }
    }

    public void SetDefaultPanels(ConversationTopPanel top, ConversationOptionPanel option)
    {
        m_defaultTop = top;
        m_defaultOption = option;
    }

    public void Populate(I2Tags tags, GameObject topPanelHanger, GameObject optionPanelsHanger)
    {
        m_tags = tags;
        ConversationTopPanel topPanel = m_topPanel.m_topPanelToUse;
        if (topPanel == null)
        {
            topPanel = m_defaultTop;
        }

        ConversationTopPanel topPanelInstance = Instantiate(topPanel);
        m_topObject = topPanelInstance.gameObject;
        topPanelInstance.transform.SetParent(topPanelHanger.transform, false);
        m_topPanel.Populate(topPanelInstance, tags);
        topPanelInstance.gameObject.SetActive(true);

        if (m_closeButton != null)
        {
            GameObject closeButtonInstance = GameObject.Instantiate(m_closeButton);
            m_convoCloseButton = closeButtonInstance;
            closeButtonInstance.transform.SetParent(topPanelHanger.transform, false);
            closeButtonInstance.SetActive(true);
        }

        for (int i = 0; i < m_optionsPanels.Length; i++)
        {
            if (m_optionsPanels[i] != null)
            {
                ConversationOptionPanelInstance option = m_optionsPanels[i];
                if (option != null)
                {
                    // RefBool starts true, so an option is shown when it has no condition or when
                    // its listeners leave the value alone; any listener can set it false to hide
                    // the option. For example, with three options where only the second's
                    // condition sets false, two panels spawn and the lists hold options 0 and 2 at
                    // indices 0 and 1.
                    ConversationOptionPanelInstance.RefBool val = new ConversationOptionPanelInstance.RefBool();
                    if (option.m_condition != null)
                    {
                        option.m_condition.Invoke(val);
                    }

                    if (val.value)
                    {
                        AddOptionPanel(option, tags, optionPanelsHanger);
                    }
                }
            }
        }
    }

    public void Depopulate()
    {
        // Clearing both lists stops Update from refreshing options whose panels are being
        // destroyed.
        m_tags = null;
        for (int i = 0; i < m_optionObjects.Count; i++)
        {
            Destroy(m_optionObjects[i].gameObject);
        }
        m_optionObjects.Clear();
        m_optionInstances.Clear();
        Destroy(m_topObject);
        m_topObject = null;

        Destroy(m_convoCloseButton);
        m_convoCloseButton = null;
    }

    private void AddOptionPanel(ConversationOptionPanelInstance option, I2Tags tags, GameObject optionPanelsHanger)
    {
        ConversationOptionPanel optionPanel = option.m_optionPanelToUse;
        if (optionPanel == null)
        {
            optionPanel = m_defaultOption;
        }

        ConversationOptionPanel optionPanelInstance = Instantiate(optionPanel);
        // If the option has its own container, the panel goes there instead of the shared hanger.
        // In both cases the panel receives the option's action and text before it is recorded.
        if (option.m_containerIns == null)
        {
            optionPanelInstance.transform.SetParent(optionPanelsHanger.transform, false);
            optionPanelInstance.gameObject.SetActive(true);
            optionPanelInstance.ConversationEvents = option.m_action;
            option.Populate(optionPanelInstance, tags);
        }
        else
        {
            optionPanelInstance.transform.SetParent(option.m_containerIns.transform, false);
            optionPanelInstance.gameObject.SetActive(true);
            optionPanelInstance.ConversationEvents = option.m_action;
            option.Populate(optionPanelInstance, tags);
        }

        // Both lists grow together, so each panel keeps the same index as the option that made it.
        m_optionObjects.Add(optionPanelInstance);
        m_optionInstances.Add(option);
    }

    public void RemoveOptionPanel(int index)
    {
        // Edits only the option list; panels already on screen stay until the state is populated
        // again.
        m_optionsPanels[index] = null;
    }

    public void ReplaceOptionPanel(ConversationOptionPanelInstance OptionPanel)
    {
        // Uses the index from the last SetReplaceIndex call, so that call must come first; the
        // change shows on the next Populate.
        m_optionsPanels[replaceIndex] = OptionPanel;
    }

    public void SetReplaceIndex(int index)
    {
        replaceIndex = index;
    }
}
