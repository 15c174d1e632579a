/*
 * Represents one day tile in the reward strip: it holds the tile's day number and gem value, shows
 * the value text, a collected tick and a current-day highlight, and hands the day number to text
 * through I2Day.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class DailyReward : MonoBehaviour {
	[SerializeField]
	private Text m_valueText;
	[SerializeField]
	private int m_day=0;
	[SerializeField]
	private int m_value=0;

	[SerializeField]
	private GameObject m_collected;
	[SerializeField]
	private Animator m_tickAnim;

	[SerializeField]
	private GameObject m_current;

	public int Value
	{
		get { return m_value; }
	}

	public void I2Day(string variable, StringBuilder builder)
	{
		builder.Append(m_day.ToString());
	}
	
	public void SetDay(int day)
	{
		m_day = day;
	}

	public void SetValue(int value)
	{
		m_value = value;
		m_valueText.text = m_value.ToString();
	}

	public void Collected(bool collected)
	{
		m_collected.SetActive(collected);
	}

	/// <summary>
	/// Collecting also drops the current-day highlight, so a collected tile never stays
	/// highlighted.
	/// </summary>
	public void CollectReward()
	{
		m_collected.SetActive(true);
		m_tickAnim.SetTrigger("PlayAnim");
		CurrentDay(false);
	}

	public void CurrentDay(bool active)
	{
		m_current.SetActive(active);
	}
}
