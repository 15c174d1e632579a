/*
 * A publish-subscribe hub: all handlers share one event and receive every raised EventType,
 * filtering by the payload's type. RaiseEvent first checks a per-type intercept table and may
 * divert the event to a single component. RaiseEventNoIntercepts skips that table and calls the
 * subscribers directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventManager
{
	public delegate void EventHandler(MonoBehaviour eventSource, EventPayload eventArgs);
	private event EventHandler EventFunctions;

    /// <summary>
    /// There is one interceptor per event type, and nothing here removes entries.
    /// </summary>
    Dictionary<EventType, MonoBehaviour> EventIntercepts = new Dictionary<EventType, MonoBehaviour>();

    /// <summary>
    /// Members take consecutive integer values from 0 in declaration order, so inserting or
    /// reordering a member renumbers every member after it.
    /// </summary>
    public enum EventType
    {
        // Generic events
        OpenIngameHUD,
        CloseIngameHUD,
        DayHasChanged,
        PauseGame,
        ResumeGame,
        ResolutionChanged,
        DebugAdvanceMatch3Stage,

        //UI events
        OpenOptionsMenu,
        CloseOptionsMenu,
        OpenStatsScreen,
        CloseStatsScreen,

        //lovebeat events
        RehearsalAvailablePopup,
        OpenGachaSelection,
        OpenGachaSelectionTrigger,
        CloseGachaSelection,
        OpenGachaBag,
        CloseGachaBag,
        OpenGachaBagSimple,
        OpenFtueScreen,
        CloseFtueScreen,
        LiveShowAvailablePopup,
        CloseLiveShowAvailablePopup,
        CloseDressRehearsalAvailablePopup,
        OpenTrainingCompletePopup,              
        OpenObjectivesCompletePopup,
        CloseTrainingCompletePopup,
        OpenMatch3Objectives,
        CloseMatch3Objectives,
        OpenRedRoomProDancer,
        CloseRedRoomProDancer,
        CloseOnlyRedRoomProDancer,
        OpenRedRoomCostumeDesigner,
        CloseRedRoomCostumeDesigner,
        OpenRedRoomCostumeDesignerMidWeek,
        CloseRedRoomCostumeDesignerMidWeek,
        ResetRedRoomCamera,

        //ads events
        ShowAd,
        ShowRewardAd,
        ShowNormalAd,

        // In Game popups events!
        OpenBuyEnergyConvoFromDressRehearsal,
        OpenBuyEnergyConvoFromTrainning,
        DoDressRehearsal,
        DoTrainning,
        ShowRewardAdForRehearsal,
        ShowRewardAdForTrainning,
        ShowRewardAdForRefillEnergy,

        //Shop events        
        CloseEnergyPanel,
        OpenEnergyPanel,
        OpenFTUEEnergyPanel, 
        OpenBuyMoreDanceMove,
        ShowRewardAdForMoreDanceMove,
        BuyFTUEEnergy,
        BuyNormalEnergy,
        BuyEnergyForTraining,
        DoAddMove,
        // Debug menu : DebugObjective1,
        DebugObjective1,
        // Debug menu : DebugObjective2,
        DebugObjective2,
        // Debug menu : DebugObjective3,
        DebugObjective3,
        // Debug menu : DebugObjective4,
        DebugObjective4,
        // Debug menu : DebugObjective5,
        DebugObjective5,
        UnlockAllStepTileObjectives,

        OpenLiveShowProDancer,
        CloseLiveShowProDancer,

        OpenDanceSelect,
        CloseDanceSelect,

        OpenJudgeSplitScreen,
        CloseJudgeSplitScreen,

        AdvanceJudgePanelScores,
        BuyExtraDanceMoves,
        EnergyPassTheLimit,

        // Atlas specifico
        OpenCurrencyCanvas,
        OpenCurrencyCanvasWithDimmer,
        CloseCurrencyCanvas,
        CloseSocialMediaScene,

        LiveShowWhiteStart,
        LiveShowWhiteEnd,

        CancelConversation,

        TestNoMoves,

        RunnerCovoIn,

        DailyLoginStart,
        DailyLoginEnd,

        SceneTransitionIn,
        SceneTransitionOut,

        HideTopBar,
        ShowTopBar,
        ShowOnlyShopBar,
        ShowPreviousTopBar,
        DanceShowToJudges,

        // new objectives
        Match3EndGame,
        Match3PostGameEmote,
        // Convo
        HideConvoCanvas,
        ShowConvoCanvas,

        CloseSeasonal,
        ShowRewardAdForGacha,
        IncrementSubState,

        ShowPromoContent,
        HidePromoContent,

        OpenSimpleCurrencyCanvas,
        CloseSimpleCurrencyCanvas,

        TrainingAdFinish,
        RehearsalAdFinish,
        ShowDilemmaButton,

        ShowChallengesAndShopBar,

        OpenFTUEName,
        OpenFTUEGender,
        FameMapOpening,
        FameMapClosing,

        PreloadDemandStart,
        PreloadDemandEnd,

        ToggleGlitter,

        OpenRespinTraining,
        OpenRespinRehearsal,

        RespinTrainingFinish,
        RespinRehearsalFinish,

        // Dance Bundles
        ShowBundleButton,
        HideBundleButton,
        
        ShowSpinner,
        HideSpinner,

        OpenDanceShop,
        CloseDanceShop,
        DanceBought,        
        HideNewDanceNotification,
        ShowNewDanceNotification,
        DanceShopConvoIn,
        SetupForDanceFtue,
        ShowDanceShopConvo
    }
    public static EventType ParseEventType(string value)
    {
        // Matching is case-insensitive. It throws for empty or unknown names, and a numeric string
        // parses to that number even if no member has it.
        EventType eventType = (EventType)System.Enum.Parse(typeof(EventType), value, true);

        return (eventType);
    }

    public static bool EventTypeExists(string value)
    {
        // This match is case-sensitive, unlike ParseEventType, so "pausegame" fails here yet
        // parses there.
        bool exists = System.Enum.IsDefined( typeof(EventType), value);

        return(exists);
    }

	public class EventPayload : System.EventArgs
	{
            public EventType Event { get; set; }
	}

	public void Subscribe(EventHandler handlingFunction)
	{
		// Subscribing the same handler twice makes it run twice per event; each Unsubscribe
		// removes one copy.
		EventFunctions += handlingFunction;
	}

	public void Unsubscribe(EventHandler handlingFunction)
	{
		EventFunctions -= handlingFunction;
	}

	public void RaiseEvent(MonoBehaviour eventSource, EventType eventType)
	{
        MonoBehaviour intercept;

        if(EventIntercepts.TryGetValue(eventType, out intercept))
        {
            // A destroyed interceptor compares equal to null under Unity's equality, so the event
            // falls through to normal dispatch.
            if(intercept != null)
            {
                // The interceptor must define GalvodorEventIntercept; the event reaches subscribers
                // only when that component raises it again.
                intercept.SendMessage("GalvodorEventIntercept", eventSource);
                return;
            }
        }

		RaiseEventNoIntercepts(eventSource, eventType);
	}

    public void RaiseEventNoIntercepts(MonoBehaviour eventSource, EventType eventType)
    {
		EventPayload payload = new EventPayload();
		payload.Event = eventType;

		// Handlers run synchronously in subscription order, and an exception in one stops the
		// rest.
		if(EventFunctions != null)
		{
			EventFunctions(eventSource, payload);
		}
    }

    public void SetIntercept(EventType eventType, MonoBehaviour interceptingBehaviour)
    {
        // Replaces any earlier interceptor for this type. Storing null restores normal dispatch,
        // because RaiseEvent ignores null entries.
        EventIntercepts[eventType] = interceptingBehaviour;
    }
}
