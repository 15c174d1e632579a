/*
 * Coordinates the red room hub around leaderboard results, harvest attempts and returning dialogs.
 * Start may begin a leaderboard sync and subscribes to game events to track whether the pro dancer
 * UI is open. Once results exist, Update waits for a state where a results dialog can be shown,
 * then closes the pro dancer UI. Each frame, and on resume or focus, a new harvest is attempted
 * when no results are pending and the room is idle. SetupStatus must be called once to enable
 * these checks and to reopen the pro dancer or costume designer flow, or prompt for a rating.
 * SetupBackdrop picks one of three backdrops.
 */
using System;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;

public class SetRedroomStatus : MonoBehaviour
{
    //Injection
    [Inject]
    private GameStateVariables m_gameStateVariables;

    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    [Inject]
    private PlayerProfile m_playerProfile;

    public GameObject m_proDancer;
    public GameObject m_costumeDesigner;

    private FtueStoreState m_ftueScene;
    private bool m_debugForceRate;

    private bool m_ftueOnStart;

    private LeaderboardsResultManager m_leaderboardsResultManager;

    /// <summary>
    /// Stays false until SetupStatus runs, and while false it blocks every harvest attempt and
    /// results dialog.
    /// </summary>
    private bool m_firstCheckDone;

    /// <summary>
    /// Blocks harvests and dialogs while set; Update clears it later in the same call.
    /// </summary>
    private bool m_leaving;

    /// <summary>
    /// Tracked from events; an open pro dancer UI lets the results dialog proceed even when the
    /// centre-screen raycast hits UI.
    /// </summary>
    private bool m_proDancerOpen;

    [SerializeField]
    private UnityEvent m_rateGameScript;

    [SerializeField]
    private int m_starThreshold;

    [SerializeField]
    private int m_fanThreshold;

    //Backdrops
    public GameObject m_normalBackdrop;
    public GameObject m_liveBackdrop;
    public GameObject m_ftueBackdrop;

    private void Start()
    {
        m_ftueScene = FindObjectOfType<FtueStoreState>();
        // Starts a sync only when there are no results yet, a leaderboard exists, it has not been
        // harvested and no harvest is already in progress. This call does not wait for
        // SetupStatus.
        if (m_galvodorApiLeaderboard.m_leaderboardResults == null &&
			m_galvodorApiLeaderboard.Leaderboard != null &&
			!m_galvodorApiLeaderboard.Leaderboard.Harvested &&
			!GalvodorApiLeaderboard.AttemptingHarvest)
        {
            m_galvodorApiLeaderboard.BeginSyncAndTryHarvestLeaderboard();
        }

        // The handler is removed in OnDestroy, so the event manager keeps no reference to a
        // destroyed room.
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
    }

    private void OnDestroy()
    {
        if (BRIBERO.Singleton<GameManager>.Instance != null && BRIBERO.Singleton<GameManager>.Instance.m_eventManager != null)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
    }

    private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        switch (eventArgs.Event)
        {
            case EventManager.EventType.OpenRedRoomProDancer:
                m_proDancerOpen = true;
                break;
            case EventManager.EventType.CloseRedRoomProDancer:
                m_proDancerOpen = false;
                break;
            default:
                break;
        }
    }

    private void Update()
    {
        if (m_galvodorApiLeaderboard.m_leaderboardResults != null)
        {
            // Raised on every frame that results are present, not once.
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSeasonal);

            if (GalvodorApiLeaderboard.LeaderboardsResultState != LeaderboardsResultManager.LeaderboardDisplayState.InProgress
				&& RedroomIsInSuitableStateForDialog()
				&& m_leaderboardsResultManager != null
				&& m_leaderboardsResultManager.CheckForDisplayResultsInfo())
            {
                PlayerPrefs.SetInt("HarvestTestShown", 1);
                PlayerPrefs.Save();

				m_leaving = true;
				if (m_proDancer) {
					//close UI BEFORE results from the Pro Dancer since her interactable can open a UI of its own.
					//this MUST be after setting m_leaving to true, otherwise she will try to reinvoke the leaderboards dialog
					BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseRedRoomProDancer);
				}
			}
        }

        // Clearing here, before CheckForHarvest, keeps the flag from blocking this frame's harvest
        // check; within Update it is only true while the close event is raised.
        if (m_leaving)
        {
            m_leaving = false;
        }

        CheckForHarvest();
    }

    private void CheckForHarvest()
    {
        const int HARVEST_TIME_GAP = 300;
        // Both times are seconds since the Unix epoch. With a stored stamp of 1000 and now 1301,
        // the gap is 301 > 300, so an attempt is made. A missing stamp reads as 0, so the first
        // check always passes the gap test.
        int now = (int)(DateTime.UtcNow - BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds;
        int lastHarvestTimeStamp = PlayerPrefs.GetInt(HarvestTimeStamp, 0);
        // The stamp is written only when HarvestIfSuitable actually starts a sync, so while
        // conditions block it this check repeats every frame.
        if (now - lastHarvestTimeStamp > HARVEST_TIME_GAP)
        {
            HarvestIfSuitable();
        }
    }

	private const string HarvestTimeStamp = "lastHarvestTimeStamp";

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // A pause callback with false means the app resumed. Both this and gaining focus try a
            // harvest without the 300-second gap.
            HarvestIfSuitable();
        }
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            HarvestIfSuitable();
        }
    }

    /// <summary>
    /// Returns true only when a sync was started. It then records the attempt time that
    /// CheckForHarvest uses to space later attempts.
    /// </summary>
    private bool HarvestIfSuitable()
    {
        if (!m_firstCheckDone)
        {
            return false;
        }

        if (m_leaving)
        {
            return false;
        }

        if (m_galvodorApiLeaderboard.m_leaderboardResults != null)
        {
            return false;
        }

        if (m_galvodorApiLeaderboard.Leaderboard == null)
        {
            return false;
        }

        if (m_galvodorApiLeaderboard.Leaderboard.Harvested)
        {
            return false;
        }

        if (!RedroomIsInSuitableStateForHarvestAttempt())
        {
            return false;
        }

        int now = (int)(DateTime.UtcNow - BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds;
        PlayerPrefs.SetInt(HarvestTimeStamp, now);
        m_galvodorApiLeaderboard.BeginSyncAndTryHarvestLeaderboard();
        return true;
    }

    private bool RedroomIsInSuitableStateForHarvestAttempt()
    {
        if (!m_firstCheckDone)
        {
            return false;
        }

        if (GalvodorApiLeaderboard.AttemptingHarvest)
        {
            return false;
        }

        if (m_leaving)
        {
            return false;
        }

        if (m_ftueOnStart || FtueStoreState.IsInFTUE())
        {
            return false;
        }

        return true;
    }

    private bool RedroomIsInSuitableStateForDialog()
    {
        if (!m_firstCheckDone)
        {
            return false;
        }

        if (GalvodorApiLeaderboard.AttemptingHarvest)
        {
            return false;
        }

        if (m_leaving)
        {
            return false;
        }

        if (m_ftueOnStart || FtueStoreState.IsInFTUE())
        {
            return false;
        }

        // avoid the situation where the app is closed while a dialog waiting
        // to invoke at end of FTUE. It is currently bad to override this dialog
        if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0)
        {
            return false;
        }

        // Raycasts the event system at the screen centre. Any hit there blocks the dialog unless
        // the pro dancer UI is the one open.
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, raycastResults);
        if (raycastResults.Count > 0)
        {
            if (!m_proDancerOpen)
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Sets m_firstCheckDone, so calling this unlocks harvests and dialogs. Results info found
    /// through the result manager takes priority over reopening the pro dancer or costume designer.
    /// </summary>
    public void SetupStatus()
    {
        BRIBERO.Singleton<GameManager>.Instance.GameBooted = true;

        bool resultsFound = false;

        if (m_leaderboardsResultManager == null)
        {
            m_leaderboardsResultManager = FindObjectOfType<LeaderboardsResultManager>();
        }

        if (m_leaderboardsResultManager != null && m_leaderboardsResultManager.CheckForDisplayResultsInfo())
        {
            resultsFound = true;
        }


        BRIBERO.Singleton<GameManager>.Instance.GameBooted = true;

        if (!resultsFound)
        {
            if (BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToProDancer)
            {
                int day = DateTime.Today.Day;
                // The default of 99 never equals a day of the month, so a player never prompted
                // before passes the once-per-day check.
                int lastPromptedForRate = PlayerPrefs.GetInt("LAST_PROMPTED_FOR_RATE", 99);
                int neverAskAgain = PlayerPrefs.GetInt("NEVER_ASK_AGAIN", 0);
                int count = PlayerPrefs.GetInt("RATE_GAME_COUNTER", 0);

                if (neverAskAgain == 0)
                {
                    // The rate prompt is considered only while the stored rated version differs
                    // from the current one. A non-empty, different stored version resets the
                    // counter and clears the stored version first.
                    if (PlayerPrefs.GetString("RATED_VERSION", string.Empty) != BRIBERO.Singleton<GameManager>.Instance.Version)
                    {
                        if (PlayerPrefs.GetString("RATED_VERSION", string.Empty) != string.Empty)
                        {
                            count = 0;
                            PlayerPrefs.SetInt("RATE_GAME_COUNTER", count);
                            PlayerPrefs.SetString("RATED_VERSION", string.Empty);
                        }

                        // Either threshold alone is enough: the stored new fans reaching
                        // m_fanThreshold or the stored new stars reaching m_starThreshold.
                        if (!FtueStoreState.IsInFTUE() &&
                            (PlayerPrefs.GetInt("New_Fans", 0) >= m_fanThreshold ||
                             PlayerPrefs.GetInt("New_Stars", 0) >= m_starThreshold))
                        {
                            // the player can only be prompted to rate ONCE per day
                            if (lastPromptedForRate != day)
                            {
                                BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToProDancer = false;
                                count++;
                                PlayerPrefs.SetInt("RATE_GAME_COUNTER", count);
                                m_rateGameScript.Invoke();
                                PlayerPrefs.SetInt("LAST_PROMPTED_FOR_RATE", day);
                            }
                            else
                            {
                                m_proDancer.GetComponent<InteractableObject>().InvokeTouchEvent();
                            }

                            // The fan and star tallies reset whether or not a prompt was shown, so
                            // the next prompt needs fresh progress.
                            PlayerPrefs.SetInt("New_Fans", 0);
                            PlayerPrefs.SetInt("New_Stars", 0);
                        }
                        else
                        {
                            // Recording today here means no rate prompt can follow later on the
                            // same day.
                            PlayerPrefs.SetInt("LAST_PROMPTED_FOR_RATE", day);
                            m_proDancer.GetComponent<InteractableObject>().InvokeTouchEvent();
                        }
                    }
                    else
                    {
                        m_proDancer.GetComponent<InteractableObject>().InvokeTouchEvent();
                    }
                }
                else
                {
                    m_proDancer.GetComponent<InteractableObject>().InvokeTouchEvent();
                }

                // The return flag is cleared on every path through the pro dancer branch, so the
                // return happens once.
                BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToProDancer = false;
            }
            else if (BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToCostumeDesigner)
            {
                BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenRedRoomCostumeDesigner);
                BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToCostumeDesigner = false;
            }
        }

        m_firstCheckDone = true;
        m_leaving = false;

        // m_ftueOnStart is only ever set to true, so once the room starts in the first-time flow
        // it blocks harvests and dialogs for the rest of this object's life.
        if (FtueStoreState.IsInFTUE())
        {
            m_ftueOnStart = true;
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
        }
    }

    /// <summary>
    /// Exactly one backdrop is active: the first-time backdrop during that flow, otherwise the live
    /// one on full dance show days and the normal one on other days.
    /// </summary>
    public void SetupBackdrop()
    {
        m_ftueBackdrop.SetActive(FtueStoreState.IsInFTUE());
        m_normalBackdrop.SetActive(!FtueStoreState.IsInFTUE() && BRIBERO.Singleton<GameManager>.Instance.DayType != GameManager.CoreLoopTypeEnum.FullDanceShow);
        m_liveBackdrop.SetActive(!FtueStoreState.IsInFTUE() && BRIBERO.Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow);
    }
}
