/*
 * Animated panel offering a safe or a risky choice for a move, reporting the pick as a bool
 * through OnShowDilemmaChoicePressed. Enabling shows it. A choice or running out of time restores
 * normal time scale and plays the hide animation, whose event then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowDilemmaPanel : MonoBehaviour
{
	Animator m_animator;

	public Text m_moveName;
	public int m_percentChance;
	public float m_sliderFill;
	public BarColours[] m_barColours;

	public event System.Action<bool> OnShowDilemmaChoicePressed;

	bool m_open = false;

	[System.Serializable]
	public struct BarColours
	{
		[Range(0.0f, 1.0f)]
		public float m_lowThreshold;
		public Color m_colour;
	}

	void Awake()
	{
		m_animator = GetComponent<Animator>();
	}

	public void Setup(string moveName, float fraction)
	{
		m_moveName.text = moveName;
		// Truncates toward zero: 0.756 gives 75.
		int p = (int)(fraction * 100);
		m_percentChance = p;

		m_sliderFill = fraction;

		int i = m_barColours.Length - 1;
		while (fraction < m_barColours[i].m_lowThreshold)
		{
			i--;
		}
	}

	void OnEnable()
	{
		m_animator.SetBool("isHidden", false);
		m_open = true;
	}

	private void OnPanelAnimatedIn() //called via an anim event
	{
	}

	private void OnPanelAnimatedOut() //called via an anim event
	{
		gameObject.SetActive(false);
	}

	public void OnOutOfTime()
	{
		ClosePanel();
	}

	public void OnSafeButtonPressed()
	{
		if (OnShowDilemmaChoicePressed != null)
			OnShowDilemmaChoicePressed(false);

		ClosePanel();
	}

	public void OnRiskButtonPressed()
	{
		if (OnShowDilemmaChoicePressed != null)
			OnShowDilemmaChoicePressed(true);

		ClosePanel();
	}

	void ClosePanel()
	{
		//close this panel
		if (m_open)
		{
			Time.timeScale = 1.0f;
			m_animator.SetBool("isHidden", true);
			m_open = false;
		}
	}
}
