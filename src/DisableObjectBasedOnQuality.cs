/*
 * Decides whether its GameObject is shown by passing it through three filters in turn: day, SKU
 * and quality level. Awake evaluates once and, if any day or day-type filter is set, subscribes to
 * GameManager events so the check reruns on each DayHasChanged; OnDestroy removes that
 * subscription. Each evaluation starts from inactive, and every later filter runs only while the
 * object is still active, so a later filter can hide it but none after the day step can bring it
 * back.
 */
using UnityEngine;
using System;
using BRIBERO;

public class DisableObjectBasedOnQuality : MonoBehaviour {
    public QualityManager m_QualityManager;
    public SKUMode m_SKU;
    public QualityMode m_EnableIn;
    public bool m_EnableEveryDays;
    public DayOfWeek[] m_enabledOnDays;
    public DaysByType[] m_enabledOnDayTypes;
    public enum DaysByType {
        TrainingFirstDay,
        TrainingOtherDay,
        TVShowDay,
        TrainingDay,
        FullDanceTrainingDay
    }
    public enum QualityMode {
        Highest,
        Lowest,
        Both
    }

    /// <summary>
    /// Set only when Awake subscribed, so OnDestroy never unsubscribes a handler that was not
    /// added.
    /// </summary>
    private bool m_listeningForDayEvents;

    // Use this for initialization
    void Awake() {
        m_QualityManager = GameObject.FindObjectOfType<QualityManager>();
        SetActivationOnObjective();
        if (m_enabledOnDays.Length > 0 || m_enabledOnDayTypes.Length > 0) {
            Singleton<GameManager>.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
            m_listeningForDayEvents = true;
        }
    }

    void OnDestroy() {
        // Skips unsubscribing when the GameManager singleton or its event manager is already null.
        if (m_listeningForDayEvents && Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.m_eventManager != null) {
            Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
    }

    private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs) {
        switch(eventArgs.Event) {
        case EventManager.EventType.DayHasChanged:
            SetActivationOnObjective(); 
            break;
        }
    }

    /// <summary>
    /// Activating first lets Unity run Awake if the object has never been active; the evaluation
    /// that follows may hide it again.
    /// </summary>
    public void ForceActivation() {
        transform.gameObject.SetActive(true);
        SetActivationOnObjective();
    }


    void SetActivationOnObjective() {
        if (m_QualityManager == null) {
            m_QualityManager = GameObject.FindObjectOfType<QualityManager>();
        }
        if (m_QualityManager != null) {
            m_QualityManager.UpdateQualitySetting(false);
        }
        transform.gameObject.SetActive(false);
        // set if enabled every days
        if (!m_EnableEveryDays) {
            // With m_EnableEveryDays off and both day arrays empty, CheckAndSetActive finds no
            // match and the object stays hidden.
            CheckAndSetActive();
        } else {
            transform.gameObject.SetActive(true);
        }

        // set sku
        if (transform.gameObject.activeSelf) {
            // GLOBAL passes everywhere; otherwise an English system language keeps only USA
            // objects and any other language keeps only ROTW objects, e.g. a USA object on a
            // French device is hidden.
            if (m_SKU != SKUMode.GLOBAL) {
                if (Application.systemLanguage == SystemLanguage.English) {
                    if (m_SKU != SKUMode.USA) {
                        transform.gameObject.SetActive(false);
                    }
                }
                else {
                    if (m_SKU != SKUMode.ROTW) {
                        transform.gameObject.SetActive(false);
                    }
                }
            }
        }

        if (transform.gameObject.activeSelf) {
            if (m_QualityManager == null) {
                m_QualityManager = GameObject.FindObjectOfType<QualityManager>();
            }
            if (m_QualityManager != null) {
                if (m_EnableIn == QualityMode.Both) {
                    transform.gameObject.SetActive(true);
                }
                else {
                // Levels 3 to 5 keep only Highest objects and levels 1 and 2 keep only Lowest
                // objects; levels not listed leave the object as it is.
                switch (m_QualityManager.m_CurrentQuality) {
                    case 5:
                        if (m_EnableIn != QualityMode.Highest) {
                            transform.gameObject.SetActive(false);
                        }
                        break;
                    case 4:
                        if (m_EnableIn != QualityMode.Highest) {
                            transform.gameObject.SetActive(false);
                        }
                        break;
                    case 3:
                        if (m_EnableIn != QualityMode.Highest) {
                            transform.gameObject.SetActive(false);
                        }
                        break;
                    case 2:
                        if (m_EnableIn != QualityMode.Lowest) {
                            transform.gameObject.SetActive(false);
                        }
                        break;
                    case 1:
                        if (m_EnableIn != QualityMode.Lowest) {
                            transform.gameObject.SetActive(false);
                        }
                        break;
                    }
                }
                // This block is reached only while the object is active and the switch has no case
                // 0, so level 0 keeps the object shown whatever m_EnableIn says.
                if (m_QualityManager.m_CurrentQuality == 0) {
                    transform.gameObject.SetActive(true);
                }
            }
        }
    }


    void Update() {
    }

    /// <summary>
    /// Sets the active state straight from the day filters: true as soon as today's local day of
    /// week is in m_enabledOnDays, otherwise if any listed day type matches the GameManager's
    /// current state.
    /// </summary>
    public void CheckAndSetActive() {
        bool isThisDay = false;
        DayOfWeek todayDay = Singleton<GameManager>.Instance.GetLocalDayOfWeek();
        for (int i = 0; i < m_enabledOnDays.Length; i++) {
            if (m_enabledOnDays[i] == todayDay) {
                isThisDay = true;
                break;
            }
        }

        // The loop condition stops at the first match and skips the loop entirely when a weekday
        // already matched.
        for(int i = 0; i < m_enabledOnDayTypes.Length && !isThisDay; i++) {
            switch(m_enabledOnDayTypes[i]) {
            case DaysByType.TrainingFirstDay:
                if(Singleton<GameManager>.Instance.IsFirstDayOfRound(todayDay)){
                    isThisDay=true;
                }
                break;
            case DaysByType.FullDanceTrainingDay:
                if(Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceTraining){
                    isThisDay=true;
                }
                break;
            case DaysByType.TVShowDay:
                if(Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow){
                    isThisDay=true;
                }
                break;
            case DaysByType.TrainingDay:
                // TrainingDay and FullDanceTrainingDay both test for a FullDanceTraining day type,
                // while TrainingOtherDay also requires that today is not the first day of the
                // round.
                if(Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceTraining){
                    isThisDay=true;
                }
                break;
            case DaysByType.TrainingOtherDay:
                if(!Singleton<GameManager>.Instance.IsFirstDayOfRound(todayDay) && Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceTraining){
                    isThisDay=true;
                }
                break;
                }
            }
        transform.gameObject.SetActive(isThisDay);
        }
    }
