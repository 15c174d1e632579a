// The options menu's privacy button and what stands behind it: PrivacyPolicyOptionScript (the page at
// the server's stand-in, opened with the profile's token through the suspend scene), the options'
// restore on return (SuspendOptionsScript), the dimmer held while the deletion state is checked, and
// GDPRFlow with its native popups (terms, deletion cancel, deletion done) and the data wipe.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class OptionsPrivacyBuilder
{
	public static void Build(GameObject menu)
	{
		SuspendOptionsScript suspendOptions = Placeholders.Child<SuspendOptionsScript>(menu, "SuspendOptions");
		GameObject dimmer = Placeholders.Child(menu, "GdprDimmer");
		dimmer.SetActive(false);
		GDPRFlow flow = BuildFlow(menu, dimmer);

		GameObject button = OptionsMenuBuilder.Label(menu, "PrivacyButton", "OPTIONS_PRIVACY");
		PrivacyPolicyOptionScript privacy = button.AddComponent<PrivacyPolicyOptionScript>();
		Placeholders.Set(privacy, "m_baseUrl", GalvodorApiAdapter.Instance.BaseURI + "/privacy/");
		Placeholders.Set(privacy, "m_gdprFlow", flow);
		Placeholders.Set(privacy, "m_gdprDimmer", dimmer);
		Button click = button.AddComponent<Button>();
		Placeholders.Wire(click.onClick, suspendOptions, "SetRestoreRequired", true);
		Placeholders.Wire(click.onClick, privacy, "OpenPrivacyPolicyPage");
	}

	static GDPRFlow BuildFlow(GameObject menu, GameObject dimmer)
	{
		GDPRFlow flow = Placeholders.Child<GDPRFlow>(menu, "GDPRFlow");
		Placeholders.Set(flow, "m_wipePlayerData", flow.gameObject.AddComponent<WipePlayerData>());
		Placeholders.Set(flow, "m_suspendManagedScenes", true);
		var proceed = new UnityEvent();
		Placeholders.Wire(proceed, dimmer, "SetActive", false);
		Placeholders.Set(flow, "m_continueEvents", proceed);
		// Terms: accept; a requested deletion: cancel it; a deletion done: restart with no data.
		Placeholders.Set(flow, "m_acceptOrView", Popup(flow, "AcceptOrView", "GDPR_TOS", (flow, "GDPRAcceptCurrentTOS", null), (flow, "GDPRInvokeContinueEvents", null)));
		NativePopup cancel = Popup(flow, "CancelDeletion", "GDPR_CANCEL_DELETION", (flow, "GDPRCancelDeletion", null));
		// The deletion date in the cancel popup's text.
		I2Tags tags = cancel.gameObject.AddComponent<I2Tags>();
		var date = new LocalizationVariableEvent();
		Placeholders.Wire(date, flow, "I2GDPRDeletionDate");
		Placeholders.Set(tags, "m_variableArray", new[] { new I2Variable { m_tag = "DATE", m_context = new VariableContext(date) } });
		Placeholders.Set(cancel, "m_i2Tags", tags);
		Placeholders.Set(flow, "m_cancelDeletion", cancel);
		Placeholders.Set(flow, "m_deletionDone", Popup(flow, "DeletionDone", "GDPR_DELETION_DONE", (flow, "GDPRRestartApplication", null)));
		return flow;
	}

	/// <summary>A native popup: its terms (TERM_TITLE, TERM_BODY, TERM_BUTTON1/2) and its first button's calls.</summary>
	static NativePopup Popup(GDPRFlow flow, string name, string term, params (Object target, string method, object arg)[] button1)
	{
		NativePopup popup = Placeholders.Child<NativePopup>(flow.gameObject, name);
		Placeholders.Set(popup, "m_title", term + "_TITLE");
		Placeholders.Set(popup, "m_body", term + "_BODY");
		Placeholders.Set(popup, "m_button1Text", term + "_BUTTON1");
		Placeholders.Set(popup, "m_button2Text", term + "_BUTTON2");
		var first = new UnityEvent();
		foreach (var call in button1)
			Placeholders.Wire(first, call.target, call.method, call.arg);
		Placeholders.Set(popup, "m_button1Actions", first);
		Placeholders.Set(popup, "m_button2Actions", new UnityEvent());
		return popup;
	}
}

// The suspend scene: the game left for a website (SuspendSceneScript, which the package's transition
// in starts), with its button back to the game.
public static class SuspendSceneBuilder
{
	public static void Build(UnityEngine.SceneManagement.Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		SuspendSceneScript suspend = Placeholders.Child<SuspendSceneScript>(package.gameObject, "Suspend");
		Placeholders.Wire(Placeholders.Child<Button>(suspend.gameObject, "BackButton").onClick, suspend, "ButtonOverride");
		Placeholders.Finish(scene);
	}
}
