/*
 * A single selectable tier button in the rewards panel. It holds a tier id and a display name,
 * supplies the name to localization through I2WeekName, and after Register forwards clicks to the
 * panel's SelectTier. Selecting it disables the button and fires the highlight animator trigger;
 * deselecting it enables the button again.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsTier : MonoBehaviour
{
	[SerializeField] private Button m_button = null;
	[SerializeField] private DynamicLocalize m_nameLocalization = null;

	public int Id { get; set; }
	private LeaderboardsRewardsPanel m_rewardsPanel;
	private string m_name = string.Empty;

	public void SetName(string name)
	{
		// The name is stored before DoTranslation runs, so any lookup through I2WeekName during
		// the translation gets the new name.
		m_name = name;
		if (m_nameLocalization != null) {
			m_nameLocalization.DoTranslation();
		}
	}

	public void I2WeekName(string variable, StringBuilder builder)
	{
		builder.Append (m_name);
	}

	/**
		Highlights this tier
	 */
	public void TriggerSelect()
	{
		Button b = gameObject.GetComponentInChildren<Button> ();
		if (b != null) {
			// A disabled button cannot be clicked, so the selected tier cannot be selected again.
			b.enabled = false;
			Animator anim = gameObject.GetComponentInChildren<Animator> ();
			if (anim != null) {
				anim.SetTrigger("HighlightedTextured");
			}
		}
	}

	/**
		Stops highlighting this tier.
	 */
	public void TriggerDeselect()
	{
		Button b = gameObject.GetComponentInChildren<Button> ();
		if (b != null) {
			b.enabled = true;
		}
	}

	private void OnClickListener()
	{
		if (m_rewardsPanel != null) {
			m_rewardsPanel.SelectTier (Id);
		}
	}

	public void Register(LeaderboardsRewardsPanel rewardsPanel)
	{
		m_rewardsPanel = rewardsPanel;
		if (m_button != null) {
			m_button.onClick.AddListener (OnClickListener);
		}
	}
}
