/*
 * Drives the gacha screens: the pick panel, background, vignette, full-size and small gacha boxes
 * and the wardrobe UI, mostly by setting "isHidden" on their Animators and toggling GameObjects.
 * The show and hide methods each start with RestoreAfterWeekly, so a background hidden by
 * HideAfterWeekly comes back before any other screen is set up. ShowGachaPick and HideGachaPick
 * also raise the inspector events for pick-open and bag-open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UIManager : MonoBehaviour
{
	[SerializeField]
	private UnityEvent m_eventOnBagOpen;
	[SerializeField]
	private UnityEvent m_eventOnPickOpen;
	
	public	Color 		m_UIColour;

	public	Animator	m_gachaPickPanel;
	public	Animator m_vignette;

	public	GameObject	m_gachaBG;
	/// <summary>
	/// Cached in Start from m_gachaBG; stays null when no background object is assigned.
	/// </summary>
	private	Animator	m_gachaBackground_anim;

	/// <summary>
	/// True between HideAfterWeekly and the next RestoreAfterWeekly; the three fields below hold
	/// the state to put back.
	/// </summary>
	private	bool		m_hiddenAfterWeekly;
	private	bool		m_imagesWereActive;
	private	bool		m_swooshWasActive;
	private	float		m_bgAlpha;

	public	GameObject 	m_images;
	public	GameObject 	m_swoosh;
	
	public Animator m_gachaBox;


	public GachaPresentSwapper m_newGachabox;
	public GachaPresentSwapper m_newSmallGachabox;

	public GameObject 	m_gachaParticle;

	public	GameObject 	m_openTheBox;
	public	GameObject 	m_boxContentsPanel;

	[SerializeField]
	private Animator m_wardrobeAnimator;

	private void Start()
	{
		if (m_gachaBG != null)
		{
			m_gachaBackground_anim = m_gachaBG.GetComponent<Animator>();
		}
	}

	public void ShowGachaPick()
	{
		RestoreAfterWeekly();
		m_gachaBG			.SetActive(false);
		// The small box used by ShowLeaderboardGachaPrize is hidden so it doesn't linger under the
		// pick panel.
		m_newSmallGachabox	.gameObject.SetActive(false);

		m_gachaPickPanel	.SetBool("isHidden", false);
		if (m_vignette != null) m_vignette.SetBool("isHidden", false);
		m_gachaBackground_anim.SetBool("isHidden", true);
		m_openTheBox.SetActive(false);

		m_eventOnPickOpen.Invoke();
	}
	
	public void HideGachaPick()
	{
		RestoreAfterWeekly();
		m_gachaPickPanel	.SetBool("isHidden", true);
		m_gachaBG			.SetActive(true);
		m_gachaBackground_anim.SetBool("isHidden", false);
		m_openTheBox.SetActive(true);
		m_gachaBox.gameObject.SetActive(true);
		m_gachaBox.SetBool("isHidden", false);

		m_eventOnBagOpen.Invoke();
	}

	public void HideAfterWeekly()
	{
		// The snapshot is taken only on the first hide, so a second call doesn't store the already
		// hidden state (inactive images, alpha 0) as the state to restore.
		if (!m_hiddenAfterWeekly)
		{
			m_hiddenAfterWeekly = true;
			m_imagesWereActive = m_images.activeSelf;
			m_swooshWasActive = m_swoosh.activeSelf;
			m_bgAlpha = m_gachaBG.GetComponent<Image>().color.a;
		}
		m_gachaBackground_anim.SetBool("isHidden", true);
		m_images.SetActive(false);

		// Only the alpha is cleared, keeping the background's colour for the restore.
		Image _bgImage  = m_gachaBG.GetComponent<Image>();
		Color _clr		= _bgImage.color;
		_clr.a            = 0f;
		_bgImage.color    = _clr;

		m_swoosh.SetActive(false);
	}

	private void RestoreAfterWeekly()
	{
		// Returns early unless HideAfterWeekly ran, so show methods can call this every time.
		if (!m_hiddenAfterWeekly) return;
		m_hiddenAfterWeekly = false;
		m_images.SetActive(m_imagesWereActive);
		m_swoosh.SetActive(m_swooshWasActive);
		Image _bgImage  = m_gachaBG.GetComponent<Image>();
		Color _clr		= _bgImage.color;
		_clr.a            = m_bgAlpha;
		_bgImage.color    = _clr;
	}

	/// <summary>
	/// Unlike ShowGachaPick and HideGachaPick, the FTUE variants touch only the pick panel: no
	/// restore, background change or event.
	/// </summary>
	public void FTUEHideGachaPick()
	{
		m_gachaPickPanel	.SetBool("isHidden", true);
	}
	
	public void FTUEShowGachaPick()
	{
		m_gachaPickPanel	.SetBool("isHidden", false);
	}

	public void JustShowGachaResults()
	{
		RestoreAfterWeekly();
		m_gachaBG			.SetActive(true);
		if(m_vignette != null) m_vignette.SetBool("isHidden", false);
		m_gachaBackground_anim.SetBool("isHidden", false);
		m_openTheBox.SetActive(true);
		m_gachaBox.gameObject.SetActive(true);
		m_gachaBox.SetBool("isHidden", false);
	}

	public void OpenGachaBox()
	{
		m_gachaBox.SetBool("isHidden", true);
	}

	public void ShowLeaderboardGachaPrize()
	{
		RestoreAfterWeekly();
		m_gachaBG			.SetActive(true);
		if(m_vignette != null) m_vignette.SetBool("isHidden", false);
		m_gachaBackground_anim.SetBool("isHidden", false);
		m_openTheBox.SetActive(true);
		// The small box takes the place of the full-size gacha box for this prize.
		m_gachaBox.gameObject.SetActive(false);
		m_newSmallGachabox.gameObject.SetActive (true);

		if(m_boxContentsPanel)
		{
			m_boxContentsPanel.SetActive(true);
		}

		// Resets the gacha API's reward index before OnClickNext, so the sequence starts from the
		// first reward.
		GameManager.Instance.m_galvodorApiGacha.ZeroRewardIndex();
		GameManager.Instance.m_galvodorApiGacha.OnClickNext();
		
	}

	public void GachaParticle()
	{
		Instantiate(m_gachaParticle);
	}

	public void ToggleWardrobeUI()
	{
		if(m_wardrobeAnimator)
		{
			// Flips the current animator value, so each call alternates hiding and showing the
			// wardrobe UI.
			m_wardrobeAnimator.SetBool("HideWardrobeUI", !m_wardrobeAnimator.GetBool("HideWardrobeUI"));
		}
		else
		{
			Debug.LogError("Wardrobe Animator is null. Fix this");
		}
	}
	
	public void ShowOrHideTopBar(bool on)
	{
		// During FTUE no top bar event is raised at all.
		if(!FtueStoreState.IsInFTUE())
		{
			if(on)
				GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowTopBar);
			else
				GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
		}
	}
}
