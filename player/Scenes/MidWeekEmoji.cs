// The mid-week event's emoji game, a panel of the map that the event's intro opens: the couple posing,
// the spawn area, the emoji button that the game copies (its tap counts and fades it), the background
// mesh, the results panel with its lines and the button that collects the fans and closes the panel.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MidWeekEmojiBuilder
{
	public static void Add(GameObject map, GameObject intro)
	{
		// The game panel starts hidden, and the intro's play button shows it later, so the map
		// opens with only the intro visible.
		GameObject game = Placeholders.Child(map, "EmojiGame");
		game.SetActive(false);
		GameObject canvas = Placeholders.Child(game, "PlayArea");
		canvas.AddComponent<Canvas>();
		// The play area is sized 1080 by 1920, a portrait layout that every canvas child below is
		// laid out in.
		canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
		MidWeekScreenScript screen = game.AddComponent<MidWeekScreenScript>();
		Button play = Placeholders.Child<Button>(intro, "PlayButton");
		Placeholders.Wire(play.onClick, game, "SetActive", true);
		// This hides the intro's parent rather than the intro itself, so the intro must sit under
		// a parent object or this line throws.
		Placeholders.Wire(play.onClick, intro.transform.parent.gameObject, "SetActive", false);

		GameObject spawn = Placeholders.Child(canvas, "SpawnArea");
		// The spawn area is 900 by 1200, smaller than the 1080 by 1920 play area, so spawned
		// emojis stay inside the canvas with a margin.
		spawn.AddComponent<RectTransform>().sizeDelta = new Vector2(900f, 1200f);
		spawn.AddComponent<Image>();
		screen.m_spawnArea = spawn;

		GameObject emoji = Placeholders.Child(canvas, "EmojiButton");
		emoji.AddComponent<RectTransform>();
		emoji.AddComponent<Animator>();
		Button button = emoji.AddComponent<Button>();
		EmojiObject emojiObject = emoji.AddComponent<EmojiObject>();
		emojiObject.m_EmojiIcon = Placeholders.Child<Image>(emoji, "Icon").gameObject;
		emojiObject.MWScreen = screen;
		// A tap first runs RegisterClick on the emoji, then KillEmojiTapped on the screen with the
		// tapped button itself as the argument, in the order the listeners are wired.
		Placeholders.Wire(button.onClick, emojiObject, "RegisterClick");
		Placeholders.Wire(button.onClick, screen, "KillEmojiTapped", emoji);
		screen.m_EmojiButton = emoji;

		GameObject couple = Placeholders.Child(game, "Couple");
		CoupleAnimScript poses = couple.AddComponent<CoupleAnimScript>();
		// The third argument to Character is false for the female and true for the male, and each
		// character's Animator goes into the pose script.
		Placeholders.Set(poses, "m_animatorFemale", WardrobeSceneBuilder.Character(couple, "Female", false).GetComponent<Animator>());
		Placeholders.Set(poses, "m_animatorMale", WardrobeSceneBuilder.Character(couple, "Male", true).GetComponent<Animator>());
		screen.m_couple = couple;
		screen.m_backgroundMesh = Placeholders.Child<MeshRenderer>(game, "Background").gameObject;
		screen.m_backgroundMesh.GetComponent<MeshRenderer>().material = new Material((Shader)null);
		screen.m_debugDessScore = Placeholders.Child<Text>(canvas, "DressScore");

		// Four sprites are set here, and each chance array below also has four entries.
		Placeholders.Set(screen, "m_emojiSprites", new[] { Placeholders.Sprite("Like"), Placeholders.Sprite("Heart"), Placeholders.Sprite("Star"), Placeholders.Sprite("Crown") });
		Placeholders.Set(screen, "m_photoActions", new UnityEvent());
		Placeholders.Set(screen, "m_customParams", new MidWeekScreenScript.MidWeekParameters { numberOfRounds = 1 });
		// Categories are listed by rising m_minScore (0, 15, 40), and each category's chances add
		// up to one: 0.7 + 0.3, 0.4 + 0.3 + 0.2 + 0.1, and 0.1 + 0.2 + 0.3 + 0.4.
		Placeholders.Set(screen, "m_emojiDressScoreChances", new[]
		{
			new MidWeekScreenScript.DressScoreEmojiChances { m_category = "low", m_minScore = 0, m_emojiChance = new[] { 0.7f, 0.3f, 0f, 0f } },
			new MidWeekScreenScript.DressScoreEmojiChances { m_category = "mid", m_minScore = 15, m_emojiChance = new[] { 0.4f, 0.3f, 0.2f, 0.1f } },
			new MidWeekScreenScript.DressScoreEmojiChances { m_category = "high", m_minScore = 40, m_emojiChance = new[] { 0.1f, 0.2f, 0.3f, 0.4f } },
		});

		GameObject results = Placeholders.Child(canvas, "Results");
		Placeholders.Set(screen, "m_resultsPanel", results);
		// One results line carries an image and three texts, Count, Score and Total, and is given
		// to the screen as m_resultsEmoji.
		GameObject line = Placeholders.Child(results, "Emoji");
		line.AddComponent<Image>();
		foreach (string text in new[] { "Count", "Score", "Total" })
			Placeholders.Child<Text>(line, text);
		Placeholders.Set(screen, "m_resultsEmoji", line);
		GameObject total = Placeholders.Child(results, "TotalScore");
		Placeholders.Child<Text>(total, "Label");
		Placeholders.Child<Text>(total, "Value");
		Placeholders.Set(screen, "m_TotalScore", total);
		GameObject rank = Placeholders.Child(results, "Rank");
		Placeholders.Child<Text>(rank, "Value");
		Placeholders.Set(screen, "m_Rank", rank);
		GameObject fans = Placeholders.Child(results, "Fans");
		Placeholders.Child<Text>(fans, "Value");
		Placeholders.Set(screen, "m_Fans", fans);
		Button collect = Placeholders.Child<Button>(results, "CollectButton");
		// AwardFans is wired before the game panel is hidden, so the fans are awarded before the
		// panel closes.
		Placeholders.Wire(collect.onClick, screen, "AwardFans");
		Placeholders.Wire(collect.onClick, game, "SetActive", false);
	}
}
