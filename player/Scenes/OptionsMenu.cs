// The map's options sidebar: the button that opens it, and the sidebar (OptionsMenuScript) with
// the version, its labels (I2 Localize terms), the language button and the close button.
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public static class OptionsMenuBuilder
{
	public static void Build(GameObject parent)
	{
		GameObject canvas = Placeholders.Child(parent, "OptionsCanvas");
		canvas.AddComponent<Canvas>();
		GameObject open = Label(canvas, "OptionsButton", "OPTIONS");
		Placeholders.Wire(open.AddComponent<Button>().onClick, open.AddComponent<OpenOptionsWindow>(), "OpenOptionsWindowAction");

		GameObject menu = Placeholders.Child(canvas, "OptionsMenu");
		OptionsMenuScript options = menu.AddComponent<OptionsMenuScript>();
		options.version = Placeholders.Child<Text>(menu, "Version");
		Label(menu, "Title", "OPTIONS_TITLE");
		GameObject language = Label(menu, "LanguageButton", "OPTIONS_LANGUAGE");
		SetLanguage setLanguage = language.AddComponent<SetLanguage>();
		setLanguage._Language = "French";
		Placeholders.Wire(language.AddComponent<Button>().onClick, setLanguage, "ApplyLanguage");
		GameObject close = Label(menu, "CloseButton", "CLOSE");
		Placeholders.Wire(close.AddComponent<Button>().onClick, options, "CloseOptionsMenuAction");
	}

	/// <summary>A text with its Localize term.</summary>
	static GameObject Label(GameObject parent, string name, string term)
	{
		GameObject go = Placeholders.Child<Text>(parent, name).gameObject;
		go.AddComponent<Localize>().mTerm = term;
		return go;
	}
}
