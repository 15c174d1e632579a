/*
 * Appends the display name of the dance set for the current core loop's objective list, in the
 * (variable, builder) shape that LocalizationVariableEvent listeners use.
 */
using System.Text;
using UnityEngine;
using Zenject;

public class I2DanceTags : MonoBehaviour
{
	[Inject]
	private Match3Objectives m_match3Objectives;

	public void I2DanceOfTheWeek(string variable, StringBuilder builder)
	{
		var danceType = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_danceType;
		var danceText = DanceScript.DanceToDanceName(danceType);
		builder.Append(danceText);
	}

}
