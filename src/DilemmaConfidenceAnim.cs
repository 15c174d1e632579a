/*
 * Animates a bar and a percent label from 0 up to the chance read from ShowDilemmaPanel, following
 * m_animCurve over m_time seconds and restarting each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DilemmaConfidenceAnim : MonoBehaviour
{
	private int				m_percent;
	public Image			m_barFill;
	public	Text			m_percentText;
	public	float			m_barFillAmount;
	public GameObject		m_dilemmaSettings;
	public AnimationCurve	m_animCurve;
	private float			timer;
	public float			m_time;

	void Awake()
	{
		m_percent = m_dilemmaSettings.GetComponent<ShowDilemmaPanel>().m_percentChance;
	}
	
	void OnEnable()
	{
		timer = 0;
	}
	
	void Update()
	{
		// Example: 75 percent at curve value 0.5 gives 37.5, shown as "37" with fill 0.375.
		float percent = Mathf.Lerp(0,m_percent,m_animCurve.Evaluate(timer / m_time));
		
		int roundedPercent = (int)percent;
	
		m_barFillAmount = percent*0.01f;
		m_percentText.text = roundedPercent.ToString();
		m_barFill.fillAmount = m_barFillAmount;
		timer += Time.deltaTime;
	}
}
