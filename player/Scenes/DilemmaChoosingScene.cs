// The dilemma choosing scene: DilemmaChoose picks the day's dilemma from the data of its source and
// switches to the dilemma's scene. The dilemma data assets, shared with the dilemma scene, are
// built here: a core loop dilemma and a red room one, each with two choices.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class DilemmaChoosingSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		DilemmaChoose choose = Placeholders.Child<DilemmaChoose>(package.gameObject, "DilemmaChoose");
		// Reading the properties creates the assets on first use and caches them, so this scene
		// and the dilemma scene share the same instances.
		choose.m_coreLoopDilemmaData = CoreLoopData;
		choose.m_redRoomDilemmaData = RedRoomData;
		choose.m_defaultSceneName = "DilemmaScene";
		Placeholders.Finish(scene);
	}

	/// <summary>
	/// Unity's bool test counts a destroyed asset as false, so a destroyed cached asset is rebuilt
	/// instead of returned. In this dilemma the second choice splits 0.5 and 0.5 between two
	/// results, while each single-result choice uses 1.
	/// </summary>
	public static DilemmaData CoreLoopData => s_coreLoopData ? s_coreLoopData : (s_coreLoopData = Data("CoreLoopDilemmaData", Dilemma.DilemmaSource.CoreLoop,
		One("DILEMMA_SPILT_DRINK", "A rival spills her drink on your dress just before the rehearsal.",
			Choice("Laugh it off", Dilemma.ChoiceRandomiserType.RandomNumber, Result(1f, "The crowd loves your good humour.", Dilemma.DilemmaRewardType.Fans, 50)),
			Choice("Demand an apology", Dilemma.ChoiceRandomiserType.RandomNumberDelayed,
				Result(0.5f, "She apologises in front of everyone.", Dilemma.DilemmaRewardType.Fans, 100),
				Result(0.5f, "She ignores you, and you rest instead.", Dilemma.DilemmaRewardType.Energy, 5)))));

	/// <summary>
	/// Both choices here have a single result with chance 1, rewarding 3 Energy or 20 Fans.
	/// </summary>
	public static DilemmaData RedRoomData => s_redRoomData ? s_redRoomData : (s_redRoomData = Data("RedRoomDilemmaData", Dilemma.DilemmaSource.RedroomNPC,
		One("DILEMMA_PRO_ADVICE", "A pro dancer offers to show you a secret step.",
			Choice("Take the lesson", Dilemma.ChoiceRandomiserType.RandomNumber, Result(1f, "You learn the step and feel ready.", Dilemma.DilemmaRewardType.Energy, 3)),
			Choice("Practise alone", Dilemma.ChoiceRandomiserType.RandomNumber, Result(1f, "Your fans admire your spirit.", Dilemma.DilemmaRewardType.Fans, 20)))));

	/// <summary>
	/// Static, so the cache lasts beyond one Build and both properties share it with every caller.
	/// </summary>
	static DilemmaData s_coreLoopData, s_redRoomData;

	/// <summary>A dilemma data asset: a blank prefab with the container that its inspector holds.</summary>
	static DilemmaData Data(string name, Dilemma.DilemmaSource source, params Dilemma[] dilemmas)
	{
		// The component sits on a prefab named by the first argument, such as
		// "CoreLoopDilemmaData".
		DilemmaData data = Placeholders.Prefab(name).AddComponent<DilemmaData>();
		var container = new DilemmaContainer { m_dilemmaSource = source, m_dilemmas = new List<Dilemma>(dilemmas) };
		// m_container is private to SerializableContainer<DilemmaContainer>, so it is set by
		// reflection on that declared type, which DilemmaData must derive from. If the field is
		// renamed, GetField returns null and SetValue throws a NullReferenceException.
		typeof(BRIBERO.XML.SerializableContainer<DilemmaContainer>).GetField("m_container", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, container);
		return data;
	}

	static Dilemma One(string name, string text, params Dilemma.Choice[] choices)
	{
		// Every dilemma is marked for all three territories: UK, US and IN.
		return new Dilemma { m_name = name, m_text = text, m_territories = Dilemma.TerritoryFlags.UK | Dilemma.TerritoryFlags.US | Dilemma.TerritoryFlags.IN, m_choices = new List<Dilemma.Choice>(choices) };
	}

	static Dilemma.Choice Choice(string text, Dilemma.ChoiceRandomiserType randomiser, params Dilemma.Choice.Result[] results)
	{
		// Every choice costs Nothing.
		return new Dilemma.Choice { m_text = text, m_randomiser = randomiser, m_cost = Dilemma.ChoiceCostType.Nothing, m_results = new List<Dilemma.Choice.Result>(results) };
	}

	static Dilemma.Choice.Result Result(float chance, string text, Dilemma.DilemmaRewardType reward, float amount)
	{
		// Each result carries exactly one reward of the given type and amount, such as Fans 50 for
		// laughing it off.
		return new Dilemma.Choice.Result { m_chance = chance, m_text = text, m_rewards = new List<Dilemma.Reward> { new Dilemma.Reward { m_type = reward, m_amount = amount } } };
	}
}
