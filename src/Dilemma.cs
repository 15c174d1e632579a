/*
 * Authoring data for one dilemma: its text, the choices a player can take, and a rank bit filter
 * and a territory bit filter used when a dilemma is picked. Each choice has a cost, a randomiser
 * type and weighted results that grant rewards. The dilemma also builds a custom inspector row
 * with its name field and an Edit button that publishes it through a static property.
 */
using BRIBERO.XML;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

[System.Serializable]
public class Dilemma : fiInspectorOnly, tkCustomEditor
{
	[System.Serializable]
	public class Choice
	{
		[System.Serializable]
		public class Result
		{
			/// <summary>
			/// Chances are relative weights: DilemmaInstance sums a choice's chances, so they need
			/// not total 1.
			/// </summary>
			[Range(0.0f, 1.0f)]
			public float m_chance;
			public string m_text;
			public List<Reward> m_rewards;
		}

		public string m_text;
		public ChoiceRandomiserType m_randomiser;
		public ChoiceCostType m_cost;
		public float m_amount;
		public List<Result> m_results;
	}

	[System.Flags]
	public enum RankFlags
	{
		E = 1,
		D = 2,
		C = 4,
		B = 8,
		A = 16
	}

	public enum DilemmaSource
	{
		None,
		CoreLoop,
		RedroomNPC,
		Noof,

	}

	public enum DilemmaRewardType
	{
		Nothing,
		Fans,
		Energy,
		Confidence
	}

	public enum ChoiceRandomiserType
	{
		None,
		RandomNumber,
		RandomNumberDelayed,
		Microgame,
	}

	public enum ChoiceCostType
	{
		Nothing,
		Fans,
		Energy,
	}

	[System.Serializable]
	public class Reward
	{
		public DilemmaRewardType m_type;
		public float m_amount;
	}

	public string 					m_name;

	[HideInInspector]
	public string 					m_text;
	[HideInInspector]
	[EnumFlag]
	public TerritoryFlags 			m_territories;
	[EnumFlag]
	[HideInInspector]
	public RankFlags 				m_rankFilter = RankFlags.E|RankFlags.D|RankFlags.C|RankFlags.B|RankFlags.A;
	[HideInInspector]
	public string					m_sceneName;
	public List<Choice> 			m_choices;

	public static Dilemma DilemmaWantsEditing { get; set; }

	[InspectorName("Edit")]
	public void onClicked()
	{
		DilemmaWantsEditing = this;
	}

	tkControlEditor tkCustomEditor.GetEditor()
	{
		var group = new tk<Dilemma, tkDefaultContext>.HorizontalGroup();
		group.Add(new tk<Dilemma, tkDefaultContext>.PropertyEditor("m_name"));
		// The row is the name field, a gap of 20 and a button 60 wide that calls onClicked.
		group.Add(20);
		group.Add(60, new tk<Dilemma, tkDefaultContext>.Button("onClicked"));
		return new tkControlEditor(group);
	}

	[System.Flags]
	public enum TerritoryFlags
	{
		UK = 1,
		US = 2,
		IN = 4
	}
}
