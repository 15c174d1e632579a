/*
 * Each time the object is enabled, turns each configured GameObject on or off depending on whether
 * the objective list for its core loop type holds a threat with the configured name.
 */
using UnityEngine;
using FullInspector;
using Zenject;

public class EnableDependingOnThreat : BaseBehavior
{
    private struct ThingToEnable
    {
        public GameObject m_gameObject;
        public GameManager.CoreLoopTypeEnum m_coreLoopType;
        public string m_threatName;
    }

    [Inject]
    private Match3Objectives m_match3Objectives;

    [SerializeField]
    private ThingToEnable[] m_thingsToEnable;

    private void OnEnable()
    {
        CheckForThreats();
    }

    private void CheckForThreats()
    {
        foreach (ThingToEnable thingToEnable in m_thingsToEnable)
        {
            bool thingEnabled = false;

            Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[thingToEnable.m_coreLoopType];
            // A missing objective list or threat list counts as no match, so that object ends up
            // disabled.
            if (objectiveList != null && objectiveList.m_threats != null)
            {
                foreach (ThreatLevelSettings threat in objectiveList.m_threats)
                {
                    if (threat.m_name == thingToEnable.m_threatName)
                    {
                        thingEnabled = true;
                        break;
                    }
                }
            }

            // The object is set in both cases, so one that was enabled earlier is turned off once
            // its threat is gone.
            thingToEnable.m_gameObject.SetActive(thingEnabled);
        }
    }
}
