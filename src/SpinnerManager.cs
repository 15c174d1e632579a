/*
 * Shows and spins a spinner canvas, and remembers which environment asked for it. HideSpinner only
 * acts for that same environment, so a hide from an earlier requester is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpinnerManager : MonoBehaviour 
{
	public enum ActivationEnvironment
	{
		None,
		MapScene,
		ShopScene,
		DanceShopScene
	}
	[SerializeField]
	private GameObject m_spinnerCanvas;
	[SerializeField]
	private Image m_spinnerImage;
	[SerializeField]
	private float m_spinSpeed;
	private bool m_isActive = false;
	private ActivationEnvironment m_environment;

	// Update is called once per frame
	void Update () 
	{
		if (m_isActive)
		{	
			// Each frame turns fixedDeltaTime × m_spinSpeed × 360 degrees: with 0.02 and a speed
			// of 1, that is 7.2 degrees.
			m_spinnerImage.rectTransform.Rotate(0, 0, Time.fixedDeltaTime * m_spinSpeed * 360);
		}
	}

	public bool IsActive()
	{
		return m_isActive;
	}

	public void ShowSpinner(ActivationEnvironment environment)
	{
		m_environment = environment;
		m_spinnerCanvas.SetActive(true);
		m_isActive = true;
	}

	public void HideSpinner(ActivationEnvironment environment)
	{
		if (m_environment == environment)
		{
			m_environment = ActivationEnvironment.None;
			m_spinnerCanvas.SetActive(false);
			m_isActive = false;
		}
	}
}
