// The options menu's Google Play button (GooglePlayOptionsMenu): its label says whether the player is signed in, its tap signs in or out.
using UnityEngine;
using UnityEngine.UI;

public static class OptionsGooglePlayBuilder
{
	public static void Build(GameObject menu)
	{
		Text label = Placeholders.Child<Text>(menu, "GooglePlayButton");
		GooglePlayOptionsMenu googlePlay = label.gameObject.AddComponent<GooglePlayOptionsMenu>();
		Placeholders.Set(googlePlay, "m_text", label);
		Placeholders.Wire(label.gameObject.AddComponent<Button>().onClick, googlePlay, "OnClick");
	}
}
