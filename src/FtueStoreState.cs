/*
 * Tracks the player's place in the first-time experience as CurrentSuperState and moves it along
 * the m_nextState links in SuperStateSequence. Start publishes the instance through the static
 * Instance, loads the saved state from the player profile and may jump past ProDilemma.
 * SuperStateIncrement resets the sub-states of every FtueScene and moves to the next state. When
 * the entry it reaches has m_saved set, it writes the state to the profile and stores a snapshot
 * of inventory and profile values in PlayerPrefs. The static helpers return Unknown, null or false
 * while no instance exists.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class FtueStoreState : BaseBehavior {
    /// <summary>
    /// One step of the sequence: its state, its successor, whether reaching it is saved, and the
    /// character value written to the restore snapshot.
    /// </summary>
    [Serializable]
    public class SuperState {
        public FtueStoreState.FTUEState m_state;

        public FtueStoreState.FTUEState m_nextState;

        public bool m_saved;

        public FtueStoreState.FtueCharacter m_ftueCharacter;
    }

    public enum FTUEState {
        Unknown,
        Boot,
        Match3Intro,
        BloggerIntro,
        DesignerIntro,
        WardrobeIntro,
        TrainingIntro,
        TrainingIntroProDancer,
        TrainingMatch3,
        TrainingResult,
        DressRehearsalIntro,
        GachaIntro,
        GachaRunnerIntro,
        GachaRunnerOutro,
        DressSelect,
        DressRehearsalMatch3,
        LeaderboardIntro,
        FameMapIntro,
        FameMapRankD,
        Outro,
        OutroProDancer,
        ProDilemma,
        FreeEnergy,
        LiveShowIntro,
        LiveShowPlaying,
        LiveShowOutro,
        End,
        DanceShop
    }

    public enum FtueCharacter {
        Default,
        CustomBlue,
        CustomYellow
    }

    [SerializeField]
    private FtueStoreState.FTUEState CurrentSuperState;

    /// <summary>
    /// FindSuperState searches this array by m_state, but IsFtueInStateRange and
    /// SaveFtueRestoreInfo index it by enum value. Those two rely on entry i holding the state
    /// whose enum value is i.
    /// </summary>
    public FtueStoreState.SuperState[] SuperStateSequence;

    private FtueScene[] FtueSceneManagerList;

    private static FtueStoreState m_instance;

    [Inject]
    private PlayerProfile m_playerProfile;

    [Inject]
    private PlayerInventory m_playerInventory;

    [Inject]
    private FacebookManager m_facebookManager;

    public static FtueStoreState Instance => FtueStoreState.m_instance;

    /// <summary>
    /// The instance must be set before any other code uses the static helpers, which treat a
    /// missing instance as outside the tutorial.
    /// </summary>
    private void Start() {
        FtueStoreState.m_instance = this;
        FixupCurrentFtueState();
        // Compares by enum declaration order: when the PlayerPrefs flag is non-zero, any state
        // declared up to and including ProDilemma jumps straight to ProDilemma's successor.
        if (CurrentSuperState <= FTUEState.ProDilemma && PlayerPrefs.GetInt("ProDilemmaFTUE", 0) != 0) {
            FtueStoreState.SuperState superState = FindSuperState(FTUEState.ProDilemma);
            FTUEState fTUEState = superState.m_nextState;
            SetCurrentState(fTUEState);
        }
        FtueSceneManagerList = (FtueScene[])UnityEngine.Object.FindObjectsOfType(typeof(FtueScene));
        DailyChallengeManager.Initialise();
    }

    public bool IsFtueInState(FtueStoreState.FTUEState name) {
        return CurrentSuperState == name;
    }

    /// <summary>
    /// Follows the m_nextState links from first and stops when it reaches last, so last itself is
    /// excluded. With links Match3Intro to BloggerIntro to DesignerIntro, the range Match3Intro to
    /// DesignerIntro matches the first two states only. When last is Unknown or equals first, only
    /// first matches.
    /// </summary>
    public bool IsFtueInStateRange(FtueStoreState.FTUEState first, FtueStoreState.FTUEState last) {
        if (last == FTUEState.Unknown || first == last)
        {
            return (CurrentSuperState == first);
        }

        var current = first;
        do
        {
            if(CurrentSuperState == current)
            {
                return true;
            }
            current = SuperStateSequence[(int)current].m_nextState;
        }
        while (current != last);

        return false;
    }

    public void FixupCurrentFtueStateIfZero() {
        if (Instance.CurrentSuperState == FTUEState.Unknown) {
            Instance.FixupCurrentFtueState();
        }
    }

    /// <summary>
    /// Notifies DailyChallengeManager with the old and new state only when the value actually
    /// changes. Setting the same state again does nothing.
    /// </summary>
    public void SetCurrentState(FtueStoreState.FTUEState currentState) {
        if (CurrentSuperState != currentState) {
            var oldState = getSuperState();
            CurrentSuperState = currentState;
            DailyChallengeManager.FtueStateChanged(oldState, getSuperState());
        }
    }

    /// <summary>
    /// Assigns the field directly, so DailyChallengeManager is not told of the change, and the
    /// state is always written to the profile.
    /// </summary>
    public void StartState(FtueStoreState.FTUEState currentState) {
        CurrentSuperState = currentState;
        StartCoroutine(m_playerProfile.SetFtueState(this.getSuperState(), null, null));
    }

    public void FixupCurrentFtueState() {
        // A stored value that is not a member of the enum falls back to Boot.
        FTUEState state = (!Enum.IsDefined(typeof(FtueStoreState.FTUEState), m_playerProfile.FtueState)) ? FtueStoreState.FTUEState.Boot : m_playerProfile.FtueState;
        SetCurrentState(state);
    }

    /// <summary>
    /// Sub-states are reset before the move, so each FtueScene starts the new state at sub-state 0.
    /// </summary>
    public void SuperStateIncrement() {
        ZeroSceneSubstates();
        // Moves on only while the tutorial is running. At End the state stays put, but the save
        // check below still runs for the current entry.
        if (Enum.IsDefined(typeof(FtueStoreState.FTUEState), CurrentSuperState) && IsInFTUE())
        {
            var nSuper = FindSuperState(CurrentSuperState);
            SetCurrentState(nSuper.m_nextState);
            // Completion is reported only on the step that lands on End.
            if (CurrentSuperState == FtueStoreState.FTUEState.End) {
                this.m_facebookManager.LogCompletedTutorialEvent("Finished_FTUE", true);
                SeldeVik.BratazoHelper.FtueFinished();
            }
        }
        // Checks m_saved on the entry reached after the move, not on the one that was left.
        var s = FindSuperState(CurrentSuperState);
        if(s.m_saved) {
        	StartCoroutine(m_playerProfile.SetFtueState(this.getSuperState(), null, null));
        	SaveFtueRestoreInfo();
        }
    }

    /// <summary>
    /// Fans are cast to int and so truncated. PlayerPrefs.Save is called after all six keys are
    /// set, so they are flushed together.
    /// </summary>
    public void SaveFtueRestoreInfo() {
        // Get number of move 1
        string dance1Step1ID = DanceScript.GenerateUniqueID(DanceScript.MoveType.QuickstepHopScotch);
        int numDance1Step1 = m_playerInventory.GetQuantityOf(dance1Step1ID);

        // get number of move 2
        string dance1Step2ID = DanceScript.GenerateUniqueID(DanceScript.MoveType.QuickstepSpin);
        int numDance1Step2 = m_playerInventory.GetQuantityOf(dance1Step2ID);

        // get number of jive 1
        string dance2Step1ID = DanceScript.GenerateUniqueID(DanceScript.MoveType.JiveStep1);
        int numDance2Step1 = m_playerInventory.GetQuantityOf(dance2Step1ID);

        // get number of fans
        int fans = (int)m_playerProfile.Fans;

        // get number of stars
        int stars = m_playerProfile.Stars;
      
        // get character
        string clothes = m_playerProfile.FemaleCharacter.clothingId;

        PlayerPrefs.SetInt("FtueQS1", numDance1Step1);
        PlayerPrefs.SetInt("FtueQS2", numDance1Step2);
        PlayerPrefs.SetInt("FtueJV1", numDance2Step1);
        PlayerPrefs.SetInt("FtueFans", fans);
        PlayerPrefs.SetInt("FtueStars", stars);
        // The character value comes from the current state's sequence entry, indexed by enum
        // value.
        PlayerPrefs.SetInt("FtueClothes", (int)SuperStateSequence[(int)CurrentSuperState].m_ftueCharacter);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Searches the scene again on each call, so FtueScene objects loaded after Start are included
    /// as well.
    /// </summary>
    private void ZeroSceneSubstates() {
        FtueSceneManagerList = (FtueScene[])UnityEngine.Object.FindObjectsOfType(typeof(FtueScene));
        for (int i = 0; i < FtueSceneManagerList.Length; i++) {
            FtueSceneManagerList[i].currentSubState = 0;
        }
    }

    public FtueStoreState.FTUEState getSuperState() {
        return this.CurrentSuperState;
    }

    /// <summary>
    /// Both jump helpers go through SetCurrentState, so they notify listeners, and then write the
    /// state to the profile.
    /// </summary>
    public void setSuperStateToLast() {
        SetCurrentState(FtueStoreState.FTUEState.End);
        StartCoroutine(m_playerProfile.SetFtueState(this.getSuperState(), null, null));
    }

    public void setSuperStateToStart() {
        SetCurrentState(FtueStoreState.FTUEState.Boot);
        StartCoroutine(m_playerProfile.SetFtueState(this.getSuperState(), null, null));
    }

    /// <summary>
    /// Returns false when no instance exists as well as when the state is End.
    /// </summary>
    public static bool IsInFTUE() {
        return Instance != null && !Instance.IsFtueInState(FTUEState.End);
    }

    public static FTUEState GetSuperState() {
        if (Instance == null) {
            return FTUEState.Unknown;
        }
        return Instance.getSuperState();
    }

    public static PlayerProfile GetPlayerProfile() {
        if (Instance == null) {
            return null;
        }
        return Instance.m_playerProfile;
    }

    /// <summary>
    /// Sends only after the tutorial has ended, always with "End" and "x" as the super- and
    /// sub-state values.
    /// </summary>
    public static void BeginPostFtueAnalyticEvent(string subStateName) {
        if (!FtueStoreState.IsInFTUE()) {
            var analyticsDict = new Dictionary<string, object> {{ "ftue_super", "End" }, { "ftue_sub", "x" }, { "ftue_name", subStateName } };
            AnalyticsManager.Instance.SendAnalytics("ftueFunnel", analyticsDict);
        }
    }

    /// <summary>
    /// Returns the first entry whose m_state matches, or null when none does.
    /// </summary>
    private FtueStoreState.SuperState FindSuperState(FtueStoreState.FTUEState state) {
        for (int index = 0; index < this.SuperStateSequence.Length; ++index) {
            if (this.SuperStateSequence[index].m_state == state)
                return this.SuperStateSequence[index];
        }
        return (FtueStoreState.SuperState)null;
    }



}
