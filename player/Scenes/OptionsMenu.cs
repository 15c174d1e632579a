// The map's options sidebar: the button that opens it (and sends its analytics event), and the sidebar (OptionsMenuScript) with
// the version, its labels (I2 Localize terms), the language, redeem code and close buttons; and the
// player's name panel (PlayerNameScript) with its input overlay and errors, and the gender choice.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

public static class OptionsMenuBuilder
{
	public static void Build(GameObject parent)
	{
		GameObject canvas = Placeholders.Child(parent, "OptionsCanvas");
		canvas.AddComponent<Canvas>();
		GameObject open = Label(canvas, "OptionsButton", "OPTIONS");
		Button openButton = open.AddComponent<Button>();
		Placeholders.Wire(openButton.onClick, open.AddComponent<OpenOptionsWindow>(), "OpenOptionsWindowAction");
		AnalyticsOnClick openAnalytics = open.AddComponent<AnalyticsOnClick>();
		openAnalytics.analyticsData = new System.Collections.Generic.List<AnalyticsOnClick.AnalyticsData> { new AnalyticsOnClick.AnalyticsData { keys = "screen", values = "MapScene" } };
		Placeholders.Wire(openButton.onClick, openAnalytics, "SendAnalytics", "openOptions");

		GameObject menu = Placeholders.Child(canvas, "OptionsMenu");
		OptionsMenuScript options = menu.AddComponent<OptionsMenuScript>();
		options.version = Placeholders.Child<Text>(menu, "Version");
		Label(menu, "Title", "OPTIONS_TITLE");
		GameObject language = Label(menu, "LanguageButton", "OPTIONS_LANGUAGE");
		SetLanguage setLanguage = language.AddComponent<SetLanguage>();
		setLanguage._Language = "French";
		Placeholders.Wire(language.AddComponent<Button>().onClick, setLanguage, "ApplyLanguage");
		BuildRedeemCode(menu);
		OptionsGooglePlayBuilder.Build(menu);
		OptionsPrivacyBuilder.Build(menu);
		GameObject close = Label(menu, "CloseButton", "CLOSE");
		Placeholders.Wire(close.AddComponent<Button>().onClick, options, "CloseOptionsMenuAction");
	}

	/// <summary>The code field with its redeem button and the four answers, hidden.</summary>
	static void BuildRedeemCode(GameObject menu)
	{
		GameObject panel = Placeholders.Child(menu, "RedeemCode");
		RedeemCode redeem = panel.AddComponent<RedeemCode>();
		InputField input = Placeholders.Child<InputField>(panel, "CodeInput");
		input.textComponent = Placeholders.Child<Text>(input.gameObject, "Text");
		Placeholders.Set(redeem, "m_code", input.textComponent);
		GameObject button = Label(panel, "RedeemButton", "REDEEM");
		Placeholders.Wire(button.AddComponent<Button>().onClick, redeem, "StartRedeemCode");
		foreach (string answer in new[] { "success", "invalid", "expired", "used" })
		{
			GameObject go = Label(panel, "Redeem" + char.ToUpperInvariant(answer[0]) + answer.Substring(1), "REDEEM_" + answer.ToUpperInvariant());
			go.SetActive(false);
			Placeholders.Set(redeem, "m_" + answer, go);
		}
	}

	/// <summary>
	/// The name shown on the map, and the overlay that asks for one: the input field, the confirm
	/// button and the errors, hidden; the confirm pays for the name (the first one is free). The
	/// profanity list is the text asset Profanity.
	/// </summary>
	public static void BuildPlayerName(GameObject parent)
	{
		GameObject panel = Placeholders.Child(parent, "PlayerNameCanvas");
		panel.AddComponent<Canvas>();
		PlayerNameScript script = panel.AddComponent<PlayerNameScript>();
		Placeholders.Set(script, "m_playerNameBox", Placeholders.Child<Text>(panel, "PlayerName"));
		GameObject overlay = Placeholders.Child(panel, "NameOverlay");
		overlay.SetActive(false);
		Placeholders.Set(script, "m_overlay", overlay);
		Label(overlay, "Prompt", "NAME_PROMPT");
		InputField input = Placeholders.Child<InputField>(overlay, "NameInput");
		input.textComponent = Placeholders.Child<Text>(input.gameObject, "Text");
		Placeholders.Set(script, "m_inputField", input);
		GameObject confirm = Label(overlay, "ConfirmButton", "NAME_CONFIRM");
		Placeholders.Wire(confirm.AddComponent<Button>().onClick, script, "ButtonSubmitName");
		Placeholders.Set(script, "m_confirmButtonObj", confirm);
		foreach (string error in new[] { "TooShortError", "NotAllowedError", "SameNameError" })
		{
			GameObject go = Label(overlay, error, "NAME_" + error.Replace("Error", "").ToUpperInvariant());
			go.SetActive(false);
			Placeholders.Set(script, "m_" + char.ToLowerInvariant(error[0]) + error.Substring(1), go);
		}
		// The rename's cost: its term's COST tag filled by the name script's I2 variable callback.
		GameObject cost = Label(overlay, "Cost", "NAME_COST");
		I2Tags costTags = cost.AddComponent<I2Tags>();
		var renameCost = new LocalizationVariableEvent();
		Placeholders.Wire(renameCost, script, "SetTextCost");
		Placeholders.Set(costTags, "m_variableArray", new[] { new I2Variable { m_tag = "COST", m_context = new VariableContext(renameCost) } });
		cost.GetComponent<Localize>().LocalizeCallBack = new EventCallback { Target = costTags, MethodName = "OnModifyLocalization" };
		BuildGender(panel, overlay, script);
		Placeholders.Set(script, "m_profanityFiles", new[] { new PlayerNameScript.ProfanityFile { file = Resources.Load<TextAsset>("Profanity"), language = "en" } });
		var confirmed = new UnityEvent();
		Placeholders.Wire(confirmed, script, "PayForName", OptionsNameBuilder.Build(panel, overlay));
		Placeholders.Set(script, "m_onConfirmActions", new[] { confirmed });
	}

	/// <summary>
	/// The gender choice on the name panel: the overlay's male and female buttons (a pending change
	/// that the paid rename applies; the script is on the overlay, so each opening starts from the
	/// partner's gender), and the first choice's popup, whose buttons set the partner and close it.
	/// </summary>
	static void BuildGender(GameObject panel, GameObject overlay, PlayerNameScript script)
	{
		PlayerGenderScript gender = overlay.AddComponent<PlayerGenderScript>();
		Placeholders.Set(script, "m_playerGenderScript", gender);
		GameObject popup = Placeholders.Child(panel, "GenderPopup");
		popup.SetActive(false);
		Label(popup, "Prompt", "GENDER_PROMPT");
		Placeholders.Set(gender, "m_NTUEPopup", popup);
		foreach (bool male in new[] { true, false })
		{
			string name = male ? "MaleButton" : "FemaleButton", term = male ? "GENDER_MALE" : "GENDER_FEMALE";
			Button change = Label(overlay, name, term).AddComponent<Button>();
			Placeholders.Wire(change.onClick, gender, "SetChangeGender", male);
			Placeholders.Set(gender, male ? "m_maleButton" : "m_femaleButton", change);
			Button first = Label(popup, name, term).AddComponent<Button>();
			Placeholders.Wire(first.onClick, gender, "SetMale", male);
			Placeholders.Wire(first.onClick, popup, "SetActive", false);
		}
	}

	/// <summary>A text with its Localize term.</summary>
	internal static GameObject Label(GameObject parent, string name, string term)
	{
		GameObject go = Placeholders.Child<Text>(parent, name).gameObject;
		go.AddComponent<Localize>().mTerm = term;
		return go;
	}
}
