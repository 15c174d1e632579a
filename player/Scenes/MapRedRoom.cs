// The map's red room, as far as the respin of the week's dance and the costume designer need it:
// the pro dancer popup with the respin buttons (paid through the map's purchase panels), the dance
// select popup that the respin's events open, whose cards re-roll the week's objectives, and the
// costume designer popup with its dress and accessory panels and the quit script that saves the costume.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the map's red room and wires its three parts through shared objects and named game
/// events. Build creates the pro dancer popup and its PopupHandler, then passes that handler to the
/// respin, to Choice and to DanceSelect, and passes the map's purchase panels to the respin and to
/// CostumeDesigner. Choice returns the popup's close event, and DanceSelect plugs it into the
/// CloseRedRoomProDancer event. The respin results and the back button raise OpenRedRoomProDancer,
/// which the room's own listener turns back into the handler's open request. The map must already
/// hold Shop/PurchasePanels and a SetRedroomStatus with m_proDancer set, because both are looked
/// up, not created.
/// </summary>
public static class MapRedRoomBuilder
{
	public static void Build(GameObject map)
	{
		GameObject room = Placeholders.Child(map, "RedRoom");
		// Transform.Find returns null when the path is missing, and reading .gameObject from it
		// then throws, so the map's shop must be built before this runs.
		GameObject panels = map.transform.Find("Shop/PurchasePanels").gameObject;

		// The pro dancer: her button asks the map's popup manager to open her popup, which holds the respin.
		GameObject popup = Placeholders.Child(room, "ProDancerPopup");
		// It starts hidden; the handler's open action built in Choice is what activates it.
		popup.SetActive(false);
		PopupHandler handler = popup.AddComponent<PopupHandler>();
		// The button, the pro dancer's touch, the respin and the OpenRedRoomProDancer listener all
		// use this one handler, so they all go through its priority check.
		Placeholders.Set(handler, "m_enableThroughRequest", true);
		Placeholders.Set(handler, "m_priority", 3);
		Placeholders.Set(handler, "m_popupContainer", popup);
		// The button is a sibling of the popup under the room, so it stays clickable while the
		// popup is hidden.
		Placeholders.Wire(Placeholders.Child<Button>(room, "ProDancerButton").onClick, handler, "OpenIfHighEnoughPriorityOtherwiseDont");
		// Back from a round, the red room's status touches the pro dancer, which opens her popup again.
		InteractableObject proDancer = map.GetComponentInChildren<SetRedroomStatus>(true).m_proDancer.AddComponent<InteractableObject>();
		// The component is freshly added, so its touch event is created here before a listener is
		// wired into it.
		proDancer.m_onTouchEvent = new UnityEvent();
		Placeholders.Wire(proDancer.m_onTouchEvent, handler, "OpenIfHighEnoughPriorityOtherwiseDont");
		RespinDance respin = Placeholders.Child<RespinDance>(popup, "Respin");
		Placeholders.Set(respin, "m_proDancerPopupHandler", handler);
		Placeholders.Set(respin, "m_panelDataObject", panels);
		// This gives two buttons, RespinTrainingButton and RespinRehearsalButton. Each click first
		// calls SetTraining or SetRehearsal and then PaidRespin, so the mode is chosen before the
		// paid respin runs. Each button's object is stored in m_respinTrainingButton or
		// m_respinRehearsalButton.
		foreach (string mode in new[] { "Training", "Rehearsal" })
		{
			Button button = Placeholders.Child<Button>(respin.gameObject, "Respin" + mode + "Button");
			Placeholders.Wire(button.onClick, respin, "Set" + mode);
			Placeholders.Wire(button.onClick, respin, "PaidRespin");
			Placeholders.Set(respin, "m_respin" + mode + "Button", button.gameObject);
		}

		// Choice must run first, because DanceSelect needs the close event that Choice returns.
		DanceSelect(room, Choice(popup, handler), handler);
		CostumeDesigner(room, panels);
	}

	// The pro dancer's choice of training, rehearsal or show: the popup opens it when it opens, and its
	// buttons go through the trainer's energy check to the round. Returns the popup's close.
	static UnityEvent Choice(GameObject popup, PopupHandler handler)
	{
		ProDancerPopup choice = popup.AddComponent<ProDancerPopup>();
		choice.m_popupHandler = handler;
		var open = new UnityEvent();
		// The open action activates the popup before OnPopupEnabled runs. Close runs
		// OnPopupDisabled before hiding the popup.
		Placeholders.Wire(open, popup, "SetActive", true);
		Placeholders.Wire(open, choice, "OnPopupEnabled");
		Placeholders.Set(handler, "m_openAction", open);
		var close = new UnityEvent();
		Placeholders.Wire(close, choice, "OnPopupDisabled");
		Placeholders.Wire(close, popup, "SetActive", false);
		Placeholders.Set(handler, "m_closeAction", close);
		choice.m_choicePanel = Placeholders.Child<Animator>(popup, "ChoicePanel");
		GameObject panel = choice.m_choicePanel.gameObject;
		choice.m_trainingPanel = Placeholders.Child(panel, "TrainingPanel");
		choice.m_dressRehearsalPanel = Placeholders.Child(panel, "DressRehearsalPanel");
		choice.m_noDressRehearsalPanel = Placeholders.Child(panel, "NoDressRehearsalPanel");
		choice.m_rehearsalAvailable = Placeholders.Child(panel, "RehearsalAvailable");
		// The rehearsal-available marker starts hidden.
		choice.m_rehearsalAvailable.SetActive(false);
		choice.m_liveShowAvailable = Placeholders.Child(panel, "LiveShowAvailable");
		choice.m_liveShowNotAvailable = Placeholders.Child(panel, "LiveShowNotAvailable");
		choice.m_trainingOverlay = Placeholders.Child(choice.m_trainingPanel, "Overlay");
		choice.m_dressRehearsalOverlay = Placeholders.Child(choice.m_dressRehearsalPanel, "Overlay");
		choice.m_liveShowOverlay = Placeholders.Child(choice.m_liveShowAvailable, "Overlay");
		choice.m_finger = Placeholders.Child(panel, "Finger");
		choice.m_danceImages = Placeholders.Child<DanceCardImages>(panel, "DanceCardImages");
		choice.m_danceImages.m_logoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		choice.m_danceImages.m_logoImagesUnlocked = new Dictionary<DanceScript.DanceType, Sprite>();
		choice.m_danceImages.m_trainingLogoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		// One named sprite fills all three logo tables for each public dance. Dances missing from
		// m_dancesForPublic get no entry in any table.
		foreach (DanceScript.DanceType dance in DanceScript.m_dancesForPublic)
			choice.m_danceImages.m_logoImages[dance] = choice.m_danceImages.m_logoImagesUnlocked[dance] = choice.m_danceImages.m_trainingLogoImages[dance] = Placeholders.Sprite(dance.ToString());
		choice.m_trainingDanceImage = Placeholders.Child<Image>(choice.m_trainingPanel, "DanceImage");
		choice.m_trainingDanceText = Placeholders.Child<Text>(choice.m_trainingPanel, "DanceName");
		choice.m_rehearsalDanceImage = Placeholders.Child<Image>(choice.m_dressRehearsalPanel, "DanceImage");
		choice.m_rehearsalDanceText = Placeholders.Child<Text>(choice.m_dressRehearsalPanel, "DanceName");
		choice.m_noRehearsalDanceImage = Placeholders.Child<Image>(choice.m_noDressRehearsalPanel, "DanceImage");
		choice.m_noRehearsalDanceText = Placeholders.Child<Text>(choice.m_noDressRehearsalPanel, "DanceName");
		// The logo image arrays are empty, so there are no extra logo images to fill.
		choice.m_trainingDanceLogoImage = new Image[0];
		choice.m_rehearsalDanceLogoImage = new Image[0];
		Placeholders.Set(choice, "m_rehersalUnlockedVFX", Placeholders.Child<ParticleSystem>(choice.m_dressRehearsalPanel, "UnlockedVFX"));
		// Five star animators are created as Star0 to Star4 under the no-rehearsal panel.
		choice.m_fillStars = new Animator[5];
		for (int i = 0; i < choice.m_fillStars.Length; i++)
			choice.m_fillStars[i] = Placeholders.Child<Animator>(choice.m_noDressRehearsalPanel, "Star" + i);
		// There are three glows, in order: training, rehearsal, live show.
		choice.m_buttonGlows = new[] { Placeholders.Child(choice.m_trainingPanel, "Glow"), Placeholders.Child(choice.m_dressRehearsalPanel, "Glow"), Placeholders.Child(choice.m_liveShowAvailable, "Glow") };
		choice.m_rehearsalSlider = Placeholders.Child<Slider>(choice.m_noDressRehearsalPanel, "Slider");
		choice.m_padlockAnimator = Placeholders.Child<Animator>(choice.m_noDressRehearsalPanel, "Padlock");

		// The trainer: enough energy starts the round, else an advert (never ready) or the energy offer.
		TrainerConversationScript trainer = Placeholders.Child<TrainerConversationScript>(panel, "Trainer");
		trainer.m_i2Tags = trainer.gameObject.AddComponent<I2Tags>();
		// One AdvertRenderer serves both the training branch and the rehearsal branch.
		trainer.m_adRenderer = trainer.m_adRendererRehearsal = trainer.gameObject.AddComponent<AdvertRenderer>();
		StartCoreLoop coreLoop = trainer.gameObject.AddComponent<StartCoreLoop>();
		trainer.gameObject.AddComponent<SwitchManagedScene>();
		// Every listed event gets an empty UnityEvent, so no field is left null. Of these, only
		// m_enoughEnergy and m_enoughEnergyRehearsal get a listener below.
		foreach (string field in new[] { "m_enoughEnergy", "m_adAvailable", "m_notEnoughEnergy", "m_enoughEnergyRehearsal", "m_adAvailableRehearsal", "m_notEnoughEnergyRehearsal", "m_commonClose", "m_commonGoToTraining", "m_commonGoToRehearsal" })
			Placeholders.Set(trainer, field, new UnityEvent());
		foreach (string field in new[] { "m_notEnoughEnergy", "m_beforeCoreLoopChecks", "m_cancelCoreLoop", "m_commonGoToCoreLoop" })
			Placeholders.Set(coreLoop, field, new UnityEvent());
		// With enough energy, the trainer hands off to coreLoop: training goes to
		// BeginGoToTraining and rehearsal to BeginGoToDressRehearsal.
		Placeholders.Wire(trainer.m_enoughEnergy, coreLoop, "BeginGoToTraining");
		Placeholders.Wire(trainer.m_enoughEnergyRehearsal, coreLoop, "BeginGoToDressRehearsal");
		Button training = Placeholders.Child<Button>(choice.m_trainingPanel, "TrainingButton");
		// The click first sets the choice's core loop type and only then asks the trainer to check
		// energy, so the type is set when the round begins.
		Placeholders.Wire(training.onClick, choice, "SetCoreLoopSingleMoveTraining");
		Placeholders.Wire(training.onClick, trainer, "BranchDependingOnEnergyForDance");
		Button rehearsal = Placeholders.Child<Button>(choice.m_dressRehearsalPanel, "RehearsalButton");
		Placeholders.Wire(rehearsal.onClick, choice, "SetCoreLoopFullDanceTraining");
		Placeholders.Wire(rehearsal.onClick, trainer, "BranchDependingOnEnergyForRehearsal");
		// The show, on its day: its own core loop start.
		Button show = Placeholders.Child<Button>(choice.m_liveShowAvailable, "LiveShowButton");
		// The show has its own StartCoreLoop of type FullDanceShow. Its button calls
		// BeginStartCoreLoop directly, without the trainer's energy branch.
		StartCoreLoop showLoop = show.gameObject.AddComponent<StartCoreLoop>();
		show.gameObject.AddComponent<SwitchManagedScene>();
		showLoop.m_coreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
		foreach (string field in new[] { "m_notEnoughEnergy", "m_beforeCoreLoopChecks", "m_cancelCoreLoop", "m_commonGoToCoreLoop" })
			Placeholders.Set(showLoop, field, new UnityEvent());
		Placeholders.Wire(show.onClick, choice, "SetCoreLoopFullDanceFinal");
		Placeholders.Wire(show.onClick, showLoop, "BeginStartCoreLoop");
		// Only the close event leaves this method; the rest is reached through the popup's
		// components.
		return close;
	}

	// The dance select popup: a paid respin's event fills it with a card per dance, a card's tap
	// generates the week's objectives again for that dance; then, or on its back button, it closes and
	// raises OpenRedRoomProDancer, which opens the pro dancer's popup again.
	static void DanceSelect(GameObject room, UnityEvent closeProDancer, PopupHandler proDancer)
	{
		// The select popup is a child of the room, beside the pro dancer popup, not inside it.
		DanceSelectPopup select = Placeholders.Child<DanceSelectPopup>(room, "DanceSelect");
		GameObject go = select.gameObject;
		DanceCardImages images = Placeholders.Child<DanceCardImages>(go, "DanceCardImages");
		// Only the unlocked and training logo tables are filled here; m_logoImages is left as it
		// was.
		images.m_logoImagesUnlocked = new Dictionary<DanceScript.DanceType, Sprite>();
		images.m_trainingLogoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		foreach (DanceScript.DanceType dance in DanceScript.m_dancesForPublic)
			images.m_logoImagesUnlocked[dance] = images.m_trainingLogoImages[dance] = Placeholders.Sprite(dance.ToString());
		Placeholders.Set(select, "m_danceImages", images);
		Placeholders.Set(select, "m_scrollWindow", Placeholders.Child<ScrollRect>(go, "Dances").gameObject);
		Button backToRedroom = Placeholders.Child<Button>(go, "BackToRedroom");
		var back = new UnityEvent();
		// One raiser on the room serves both the back event and the back button.
		GameEventRaiser raiser = room.AddComponent<GameEventRaiser>();
		// The shared back event and the button's click get the same two listeners: raise
		// OpenRedRoomProDancer, then hide this popup.
		foreach (UnityEvent closing in new[] { back, backToRedroom.onClick })
		{
			Placeholders.Wire(closing, raiser, "RaiseEvent", "OpenRedRoomProDancer");
			Placeholders.Wire(closing, go, "SetActive", false);
		}
		Placeholders.Set(select, "m_backToRedroomButton", backToRedroom.gameObject);
		Placeholders.Set(select, "m_respinHeading", Placeholders.Child(go, "RespinHeading"));
		Placeholders.Set(select, "m_liveShowHeading", Placeholders.Child(go, "LiveShowHeading"));
		Placeholders.Set(select, "m_backButtonRoot", Placeholders.Child(go, "BackButtonRoot"));
		DanceSelectLockedPopup locked = Placeholders.Child<DanceSelectLockedPopup>(go, "LockedPopup");
		Placeholders.Set(locked, "m_popupObject", Placeholders.Child(locked.gameObject, "Popup"));
		Placeholders.Set(select, "m_lockedPopup", locked);
		foreach (string events in new[] { "m_danceChosenEvents", "m_respinChosenEventsTrainingOK", "m_respinChosenEventsTrainingFail", "m_respinChosenEventsRehearsalOK", "m_respinChosenEventsRehearsalFail" })
		{
			// Substring(2) drops the leading "m_" from the field name. For example,
			// m_danceChosenEvents becomes a child called "danceChosenEvents".
			EventsCollection collection = Placeholders.Child<EventsCollection>(go, events.Substring(2));
			// m_danceChosenEvents gets its own empty event. The four respin outcomes, OK or Fail,
			// share back, so any respin result raises OpenRedRoomProDancer and closes the select
			// popup.
			collection.m_eventsCollection = events == "m_danceChosenEvents" ? new UnityEvent() : back;
			Placeholders.Set(select, events, collection);
		}

		// The dance card prefab: its texts, logo, background and button.
		GameObject card = Placeholders.Prefab("DanceCard");
		DanceInformationPanel info = card.AddComponent<DanceInformationPanel>();
		Placeholders.Set(info, "m_levelText", Placeholders.Child<Text>(card, "Level"));
		Placeholders.Set(info, "m_danceText", Placeholders.Child<Text>(card, "Dance"));
		Placeholders.Set(info, "m_danceImage", Placeholders.Child<Image>(card, "Logo"));
		Placeholders.Set(info, "m_background", Placeholders.Child<Image>(card, "Background"));
		Placeholders.Set(info, "m_button", card.AddComponent<Button>());
		// The colour data is created at run time with an empty list, so cards find no colour for
		// any dance.
		DanceColourData colours = ScriptableObject.CreateInstance<DanceColourData>();
		colours.DanceColours = new List<DanceColourData.DanceColour>();
		Placeholders.Set(info, "m_danceColours", colours);
		// The card has no locked or unlocked objects to toggle.
		Placeholders.Set(info, "m_lockedObjects", new GameObject[0]);
		Placeholders.Set(info, "m_unlockedObjects", new GameObject[0]);
		// The card built above becomes the prefab that the popup fills with one card per dance.
		Placeholders.Set(select, "m_dancePrefab", card);

		// The respin's events close the pro dancer's popup and open this one (hidden till then) for the mode that was paid for.
		go.SetActive(false);
		// The listener sits on the room, which stays active while the two popups are hidden.
		GameEventListener listener = room.AddComponent<GameEventListener>();
		var open = new UnityEvent();
		// This is the other end of the raiser above: OpenRedRoomProDancer goes back through the
		// pro dancer's handler.
		Placeholders.Wire(open, proDancer, "OpenIfHighEnoughPriorityOtherwiseDont");
		var training = new UnityEvent();
		// Each mode activates the select popup first, then fills it for that mode's respin.
		Placeholders.Wire(training, go, "SetActive", true);
		Placeholders.Wire(training, select, "PopulateForTrainingRespin");
		var rehearsal = new UnityEvent();
		Placeholders.Wire(rehearsal, go, "SetActive", true);
		Placeholders.Wire(rehearsal, select, "PopulateForRehearsalRespin");
		listener.m_eventsToListenFor = new[]
		{
			new GameEventListener.SingleEventListener { m_eventToListenFor = "CloseRedRoomProDancer", m_actionsOnEvent = closeProDancer },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenRedRoomProDancer", m_actionsOnEvent = open },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenRespinTraining", m_actionsOnEvent = training },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenRespinRehearsal", m_actionsOnEvent = rehearsal },
		};
	}

	// The costume designer: its button opens the popup, which recommends dresses for the week's dance
	// and then accessories for the chosen dress; Done saves the costume to the profile and closes it.
	static void CostumeDesigner(GameObject room, GameObject panels)
	{
		// The recommends script gets empty tile, multiplier and boost parameters, plus a default
		// item code for each slot.
		Placeholders.Child<RecommendsScript>(room, "Recommends").m_recommendsParameters = new RecommendsParameters
		{
			m_tileBonusParameters = new RecommendTileParameters(), m_multiplierBonusParameters = new RecommendTileParameters(), m_recommendBoosts = new RecommendBoostParameters(),
			m_defaultShoes = "SHOES2", m_defaultAmulet = "AMULET1", m_defaultAccessory = "ACCESSORY2", m_defaultMakeup = "MAKEUP2", m_defaultFemaleHair = "HAIR2", m_defaultMaleHair = "HAIRM2",
		};
		CostumeDesignerPopup designer = Placeholders.Child<CostumeDesignerPopup>(room, "CostumeDesignerPopup");
		GameObject go = designer.gameObject;
		Button open = Placeholders.Child<Button>(room, "CostumeDesignerButton");
		// The button activates the designer before calling OpenSelectionWindow.
		Placeholders.Wire(open.onClick, go, "SetActive", true);
		Placeholders.Wire(open.onClick, designer, "OpenSelectionWindow");
		designer.m_choicePanel = Placeholders.Child<Animator>(go, "ChoicePanel");
		designer.m_canvasGroup = go.AddComponent<CanvasGroup>();
		designer.m_dressPanel = Placeholders.Child(go, "Dresses");
		designer.m_dressText = Placeholders.Child<Text>(designer.m_dressPanel, "DressText").gameObject;
		designer.m_mostRecentPanel = Placeholders.Child(designer.m_dressPanel, "MostRecent");
		designer.m_optimalPanel = Placeholders.Child(designer.m_dressPanel, "Optimal");
		designer.m_optimalPanel2 = Placeholders.Child(designer.m_dressPanel, "Optimal2");
		designer.m_recommendedAccessoryPanel = Placeholders.Child(go, "Accessories");
		designer.m_recommendedAccessoryText = Placeholders.Child<Text>(designer.m_recommendedAccessoryPanel, "AccessoryText").gameObject;
		designer.m_accessoryPanel = Placeholders.Child(designer.m_recommendedAccessoryPanel, "List");
		// The accessory panel and the Done button start hidden.
		designer.m_recommendedAccessoryPanel.SetActive(false);
		designer.m_doneButton = Placeholders.Child(go, "DoneButton");
		Placeholders.Wire(designer.m_doneButton.AddComponent<Button>().onClick, designer, "DoneButtonPressed");
		designer.m_doneButton.SetActive(false);
		// Each reference thumbnail is a wardrobe item prefab with a WardrobeClickScript added by
		// Item.
		designer.m_referenceThumbnailItem = Item("DesignerDressItem");
		designer.m_referenceAccessoryThumbnailItem = Item("DesignerAccessoryItem");
		designer.m_referenceShoesThumbnailItem = Item("DesignerShoesItem");
		designer.m_referenceMakeupThumbnailItem = Item("DesignerMakeupItem");
		designer.m_referenceHairThumbnailItem = Item("DesignerHairItem");

		// The mannequin the thumbnails are made from; it is dressed only by the thumbnail requests.
		CharacterCustomisation reference = Placeholders.Child(go, "Mannequin").AddComponent<CharacterCustomisation>();
		// With m_initialiseOnStart false, the mannequin does not dress itself on Start.
		reference.m_initialiseOnStart = false;
		Placeholders.Set(designer, "m_referenceCharacter", reference);
		Placeholders.Set(designer, "m_thumbnailGenerator", WardrobeSceneBuilder.Thumbnails(go));
		// Its accessories are bought through the map's purchase panels.
		WardrobePurchases purchases = Placeholders.Child<WardrobePurchases>(go, "Purchases");
		// The same purchase panels object that Build gave the respin is shared here.
		Placeholders.Set(purchases, "m_purchasePanelsData", panels);
		Placeholders.Set(designer, "m_wardrobePurchases", purchases);

		// Done saves the costume, then closes the designer; leaving for the wardrobe saves it too.
		foreach (string quit in new[] { "m_quitToMatch3Script", "m_quitToWardrobeScript" })
		{
			// This creates two children, quitToMatch3Script and quitToWardrobeScript, each marked
			// as belonging to the costume designer.
			WardrobeQuitScript script = Placeholders.Child<WardrobeQuitScript>(go, quit.Substring(2));
			Placeholders.Set(script, "m_scriptLocation", WardrobeQuitScript.ScriptLocation.CostumeDesigner);
			// Each quit script gets its own after-save event, and both events hide the designer.
			var afterSave = new UnityEvent();
			Placeholders.Wire(afterSave, go, "SetActive", false);
			Placeholders.Set(script, "m_eventsAfterCostumeSave", afterSave);
			Placeholders.Set(designer, quit, script);
		}
		// The designer is hidden only after all its children and events are set up.
		go.SetActive(false);
	}

	/// <summary>
	/// Item wraps WardrobeSceneBuilder.ItemPrefab and adds a WardrobeClickScript, so each thumbnail
	/// copy carries its click handling.
	/// </summary>
	static GameObject Item(string name)
	{
		GameObject prefab = WardrobeSceneBuilder.ItemPrefab(name);
		prefab.AddComponent<WardrobeClickScript>();
		return prefab;
	}
}
