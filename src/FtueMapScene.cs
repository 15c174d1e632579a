/*
 * Scene component holding map FTUE state counters and references to objects it toggles; only the
 * substate counter and the runner and pro dancer toggles act.
 */
using UnityEngine;
using FullInspector;
using UnityEngine.Events;

public class FtueMapScene : BaseBehavior
{

    public int State;
    public int SubState;

    FtueStoreState ftueStore;

    public GameObject Blocker;
    public GameObject Runner;
    public GameObject ProDancer;

    public UnityEvent[] m_eventList;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void IncrementSubState()
    {
        SubState++;
    }

    public void Increment()
    {
        
    }

    public void TriggerIncrementState()
    {
    }

    /// <summary>
    /// Needs Runner assigned; the same applies to ProDancer below.
    /// </summary>
    public void TriggerRunner(bool input)
    {
        Runner.SetActive(input);
    }

    public void TriggerProDancer(bool input)
    {
        ProDancer.SetActive(input);
    }
}
