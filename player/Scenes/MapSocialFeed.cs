// The map's social feed: the glitter button (SocialMediaToggler, with the new-messages badge) that opens
// and closes the feed (SocialMediaUI: the panel, its message prefab and the feed's users), and the
// private messages' generator (SocialMedia) with the messages each game event's MessageType draws from,
// wired to the events the map hears (a dance bought in the dance shop).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using UI.Sources;

public static class MapSocialFeedBuilder
{
	public static void Build(GameObject map)
	{
		GameObject root = Placeholders.Child(map, "SocialMedia");
		root.AddComponent<Canvas>();
		SocialMedia generator = root.AddComponent<SocialMedia>();
		I2Tags tags = root.AddComponent<I2Tags>();
		var userName = new LocalizationVariableEvent();
		Placeholders.Wire(userName, generator, "I2UserName");
		Placeholders.Set(tags, "m_variableArray", new[] { new I2Variable { m_tag = "PLAYERNAME", m_context = new VariableContext(userName) } });
		Placeholders.Set(generator, "m_tags", tags);
		var byFans = new List<SocialMedia.UserId> { SocialMedia.UserId.Glitterscoop, SocialMedia.UserId.Fan1, SocialMedia.UserId.Fan2 };
		Placeholders.Set(generator, "m_messsages", new List<SocialMedia.UserMessage>
		{
			new SocialMedia.UserMessage { m_type = SocialMedia.MessageType.Dance_LearnedNewDance, m_byUser = byFans, m_locString = "SOCIAL_NEW_DANCE" },
		});
		GameEventListener listener = root.AddComponent<GameEventListener>();
		var danceBought = new UnityEvent();
		Placeholders.Wire(danceBought, generator, "GeneratePrivateMessage", SocialMedia.MessageType.Dance_LearnedNewDance);
		listener.m_eventsToListenFor = new[] { new GameEventListener.SingleEventListener { m_eventToListenFor = "DanceBought", m_actionsOnEvent = danceBought } };

		SocialUsers users = Placeholders.Child<SocialUsers>(root, "Users");
		var known = new List<KeyValuePair<SocialMedia.UserId, SocialGlitterUser>>();
		foreach (SocialMedia.UserId id in byFans)
		{
			SocialGlitterUser user = Placeholders.Child<SocialGlitterUser>(users.gameObject, id.ToString());
			user.m_name = id.ToString();
			user.m_tag = "@" + id.ToString().ToLowerInvariant();
			user.m_avatar = Placeholders.Sprite(id + "Avatar");
			user.m_verified = id == SocialMedia.UserId.Glitterscoop;
			known.Add(new KeyValuePair<SocialMedia.UserId, SocialGlitterUser>(id, user));
		}
		users.m_users = known.ToArray();

		SocialMediaUI feed = root.AddComponent<SocialMediaUI>();
		feed.m_socialUsers = users;
		GameObject panel = Placeholders.Child(root, "Panel");
		panel.SetActive(false);
		Placeholders.Set(feed, "m_socialMediaPanel", panel);
		Placeholders.Set(feed, "m_messagesRoot", Placeholders.Child<VerticalLayoutGroup>(panel, "Messages").gameObject);
		Placeholders.Set(feed, "m_messagePrefab", MessagePrefab());
		Placeholders.Set(feed, "m_dynamicTags", Placeholders.Child<I2Tags>(panel, "DynamicTags"));
		Placeholders.Set(feed, "m_iconTags", Placeholders.Child<I2Tags>(panel, "IconTags"));
		Placeholders.Set(feed, "m_iconServer", Placeholders.Child<IconsForText>(panel, "Icons"));

		// The glitter button and the panel's close button toggle the feed; closing marks the messages read.
		SocialMediaToggler toggler = root.AddComponent<SocialMediaToggler>();
		Button open = Placeholders.Child<Button>(root, "GlitterButton");
		Placeholders.Wire(open.onClick, toggler, "SetFromWhere", "MapScene");
		Placeholders.Wire(open.onClick, toggler, "ToggleSocialMediaPanel", "MapButton");
		GameObject badge = Placeholders.Child(open.gameObject, "NewMessages");
		Placeholders.Set(open.gameObject.AddComponent<NewMessageNotificationToggler>(), "messageNotificationObj", badge);
		Button close = Placeholders.Child<Button>(panel, "CloseButton");
		Placeholders.Wire(close.onClick, feed, "MarkAllMessagesAsRead");
		Placeholders.Wire(close.onClick, toggler, "ToggleSocialMediaPanel", "CloseButton");
	}

	/// <summary>A message of the feed: the user's avatar, name, tag and mark, the date, the text and the new-message icon.</summary>
	static GameObject MessagePrefab()
	{
		GameObject prefab = Placeholders.Prefab("SocialMessage");
		prefab.AddComponent<LayoutElement>();
		MessageUIAdapter adapter = prefab.AddComponent<MessageUIAdapter>();
		adapter.m_avatar = Placeholders.Child<Image>(prefab, "Avatar");
		adapter.m_username = Placeholders.Child<Text>(prefab, "UserName");
		adapter.m_tag = Placeholders.Child<Text>(prefab, "Tag");
		adapter.m_verifiedUserObj = Placeholders.Child(prefab, "Verified");
		adapter.m_date = Placeholders.Child<Text>(prefab, "Date");
		Image panel = Placeholders.Child<Image>(prefab, "Panel");
		adapter.m_panel = panel.gameObject;
		adapter.m_contents = Placeholders.Child<TextWithIcon>(adapter.m_panel, "Contents");
		adapter.m_contents.rectTransform.sizeDelta = panel.rectTransform.sizeDelta = new Vector2(900, 160);
		adapter.m_newMessageIconObj = Placeholders.Child(prefab, "New");
		return prefab;
	}
}
