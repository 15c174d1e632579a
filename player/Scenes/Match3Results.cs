// The round's results past the objectives: the dance level bars (DanceProgressUI with its bar
// prefab and particle bursts), the feedback texts, the tap to continue, the multiplier slider, and
// the currency bar that the gems claimed on a dance level's rise fly to.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Match3Results
{
	public static void Add(GameObject resultsObject, ObjectiveSceneScript results)
	{
		var feedback = new Text[3];
		for (int i = 0; i < feedback.Length; i++)
		{
			feedback[i] = Placeholders.Child<Text>(resultsObject, "FeedbackText" + i);
			feedback[i].gameObject.AddComponent<Animator>();
		}
		Placeholders.Set(results, "m_feedbackText", feedback);
		// The feedback texts' tags, filled by the results' I2 callbacks.
		I2Tags tags = resultsObject.AddComponent<I2Tags>();
		var variables = new List<I2Variable>();
		foreach (string name in new[] { "NewDanceMove", "PreviousDanceMove", "NextDanceMove", "MoveUpgradeLevel", "DanceType", "DanceUpgradeLevel" })
		{
			var value = new LocalizationVariableEvent();
			Placeholders.Wire(value, results, "I2" + name);
			variables.Add(new I2Variable { m_tag = name.ToUpperInvariant(), m_context = new VariableContext(value) });
		}
		Placeholders.Set(tags, "m_variableArray", variables.ToArray());
		Placeholders.Set(results, "m_i2Tags", tags);
		GameObject tap = Placeholders.Child<Text>(resultsObject, "TapToContinue").gameObject;
		// Its Localize takes the text as its term.
		tap.GetComponent<Text>().text = "TAP_TO_CONTINUE";
		tap.AddComponent<I2.Loc.Localize>();
		tap.SetActive(false);
		Placeholders.Set(results, "m_tapToContinue", tap);
		Placeholders.Set(results, "m_multiplierSlider", Placeholders.Child<Slider>(resultsObject, "MultiplierSlider"));
		Placeholders.Set(results, "m_danceProgressUI", ProgressUI(resultsObject));
		// A reward card hides itself once the player has seen it.
		const BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
		foreach (GameObject card in (GameObject[])typeof(ObjectiveSceneScript).GetField("m_rewardsObjList", own).GetValue(results))
			typeof(ResultObjective).GetField("m_rewardCardHide", own).SetValue(card.GetComponent<ResultCard>(), card);
		CurrencyBar(resultsObject.transform.parent.gameObject);
	}

	/// <summary>The dance level bars: one per dance from the bar prefab, the fan level, and the step and gem bursts.</summary>
	static DanceProgressUI ProgressUI(GameObject parent)
	{
		DanceProgressUI ui = Placeholders.Child<DanceProgressUI>(parent, "DanceProgress");
		GameObject go = ui.gameObject;
		DanceColourData colours = ScriptableObject.CreateInstance<DanceColourData>();
		colours.StepColours = new List<Color> { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta };
		colours.DanceColours = new List<DanceColourData.DanceColour>();
		foreach (DanceScript.DanceType dance in DanceScript.m_dancesForPublic)
			colours.DanceColours.Add(new DanceColourData.DanceColour { DanceType = dance, Colour = Color.cyan });
		Placeholders.Set(ui, "m_danceColourData", colours);
		Placeholders.Set(ui, "m_progressBarPrefab", ProgressBar());
		Placeholders.Set(ui, "m_danceStatsRoot", Placeholders.Child(go, "DanceStats").transform);
		GameObject fans = Placeholders.Child(go, "FanLevel");
		fans.AddComponent<Animator>();
		fans.SetActive(false);
		Placeholders.Set(ui, "m_fansRoot", fans);
		Placeholders.Set(ui, "m_fansLevelRoot", fans);
		Placeholders.Set(ui, "m_fansLevelText", Placeholders.Child<Text>(fans, "Level"));
		Placeholders.Set(ui, "m_barEndReachedEvent", new UnityEngine.Events.UnityEvent());
		Placeholders.Set(ui, "m_particlesMultiplier", 2);

		StepsDoneBurst steps = Placeholders.Child<StepsDoneBurst>(go, "StepsBurst");
		FlyingParticle particle = Placeholders.Prefab("StepParticle").AddComponent<FlyingParticle>();
		Placeholders.Set(particle, "m_image", particle.gameObject.AddComponent<Image>());
		Placeholders.Set(particle, "m_glow", Placeholders.Child<Image>(particle.gameObject, "Glow"));
		Placeholders.Set(particle, "m_speed", 2000f);
		Placeholders.Set(particle, "m_minScaleRate", 1f);
		Placeholders.Set(particle, "m_maxsScaleRate", 1f);
		Placeholders.Set(particle, "m_minScale", 1f);
		Placeholders.Set(particle, "m_maxsScale", 1f);
		Placeholders.Set(steps, "m_particleObject", particle);
		Placeholders.Set(steps, "m_particles", new List<FlyingParticle>());
		Placeholders.Set(steps, "m_minSpawn", 0.5f);
		Placeholders.Set(steps, "m_maxSpawn", 0.5f);
		Placeholders.Set(steps, "m_spawnDelay", 0.1f);
		Placeholders.Set(ui, "m_stepsBurst", steps);

		GemFlyerBurst gems = Placeholders.Child<GemFlyerBurst>(go, "GemBurst");
		gems.m_particleObject = Placeholders.Child<Image>(gems.gameObject, "Gem").gameObject;
		gems.m_particleObject.SetActive(false);
		gems.m_burstTime = 0.2f;
		gems.m_flyTime = 0.5f;
		gems.m_burstProgressCurve = gems.m_travelProgressCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		gems.m_midOffsetCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		Placeholders.Set(ui, "m_gemBurst", gems);
		return ui;
	}

	/// <summary>The prefab of one dance's level bar: its radial fill, logo, lock and level text.</summary>
	static GameObject ProgressBar()
	{
		GameObject bar = Placeholders.Prefab("DanceLevelProgressBar");
		DanceLevelProgressBar script = bar.AddComponent<DanceLevelProgressBar>();
		Placeholders.Set(script, "m_background", bar.AddComponent<Image>());
		foreach (string image in new[] { "m_radialFill", "m_radialBackground", "m_glow", "m_danceLogoImage", "m_levelBackground", "m_lockedImage" })
			Placeholders.Set(script, image, Placeholders.Child<Image>(bar, image.Substring(2)));
		Placeholders.Set(script, "m_animateLevelText", bar.AddComponent<Animator>());
		Placeholders.Set(script, "m_canvasGroup", bar.AddComponent<CanvasGroup>());
		ResultsDanceLevelText level = Placeholders.Child<ResultsDanceLevelText>(bar, "DanceLevel");
		level.m_justNumberText = level.gameObject.AddComponent<Text>();
		Placeholders.Set(level, "m_justNumberIncrementText", Placeholders.Child<Text>(level.gameObject, "Increment"));
		Placeholders.Set(level, "m_tags", level.gameObject.AddComponent<I2Tags>());
		Placeholders.Set(script, "m_danceLevelText", level);
		return bar;
	}

	/// <summary>The round's currency bar: the gems bar icon that the claimed gems fly to.</summary>
	static void CurrencyBar(GameObject canvas)
	{
		GameObject currency = Placeholders.Child(canvas, "CurrencyBar");
		ShopScreenManager screen = currency.AddComponent<ShopScreenManager>();
		GameObject gems = Placeholders.Child(currency, "GemsBar");
		gems.AddComponent<Text>();
		gems.AddComponent<CashTextUpdater>();
		Placeholders.Set(screen, "m_gemsBarIcon", gems);
		// Found when the gems fly; the map's shop stays the one that its Start registers.
		screen.enabled = false;
	}
}
