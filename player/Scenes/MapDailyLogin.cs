// The daily login: the manager that fires on a day's first start, and the panel it opens,
// with its message (a term of each kind), its OK button and, while the free bag is ready, the button
// that opens the free bag; both close the panel and bring the map's pointers back.
using UnityEngine;
using UnityEngine.UI;

public static class MapDailyLogin
{
	public static void Add(GameObject map)
	{
		DailyLoginManager manager = Placeholders.Child<DailyLoginManager>(map, "DailyLogin");
		manager.m_pointers = Placeholders.Child(map, "Pointers");
		GameObject panel = Placeholders.Child(manager.gameObject, "DailyLoginPanel");
		panel.SetActive(false);
		var opened = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(opened, panel, "SetActive", true);
		Placeholders.Set(manager, "events", opened);

		DailyLoginText text = panel.AddComponent<DailyLoginText>();
		text.m_text = Placeholders.Child<Text>(panel, "Message");
		text.m_I2Tags = panel.AddComponent<I2Tags>();
		text.m_freeGacha = new[] { "DAILY_LOGIN_FREE_GACHA" };
		text.m_dressRehearsal = new[] { "DAILY_LOGIN_DRESS_REHEARSAL" };
		text.m_NoDressRehearsal = new[] { "DAILY_LOGIN_NO_DRESS_REHEARSAL" };
		text.m_okButton = Placeholders.Child(panel, "OKButton");
		text.m_gatchaButton = Placeholders.Child(panel, "GachaButton");
		Button gacha = text.m_gatchaButton.AddComponent<Button>();
		Placeholders.Wire(gacha.onClick, map.transform.Find("Gacha/GachaPick/FreeBag").GetComponent<GachaTrigger>(), "Trigger");
		foreach (Button close in new[] { text.m_okButton.AddComponent<Button>(), gacha })
		{
			Placeholders.Wire(close.onClick, panel, "SetActive", false);
			Placeholders.Wire(close.onClick, manager, "OnPanelHidden");
		}
	}
}
