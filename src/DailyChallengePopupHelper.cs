/*
 * Wires an open and a close button to show and hide a daily challenge panel, and each frame
 * refreshes a notification marker and a completed-count badge from DailyChallengeManager. Awake
 * hands the gem target panel, particle camera and template cell to the popup script, then hides
 * the panel and the template. Open and Close toggle the input blocker and panel, fire the animator
 * triggers when ShouldAnimate allows, raise top-bar events and report to DailyChallengeManager
 * with m_fromWhere.
 */
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

public class DailyChallengePopupHelper : MonoBehaviour
{
	[SerializeField]
	private Camera m_gemParticleCamera;

	[SerializeField]
	private CurrencyGemTargetPanel m_gemTargetPanel;

	[SerializeField]
	private DailyChallengePopupScript m_popupScript;

	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private Animator m_animator;

	[SerializeField]
	private string m_openAnimatorTrigger = "DailyChallengesOn";

	[SerializeField]
	private string m_closeAnimatorTrigger = "DailyChallengesOff";

	[SerializeField]
	private GameObject m_bringToAttention;

	[SerializeField]
	private Text m_bringToAttentionNumber;

	[SerializeField]
	private GameObject m_inputBlocker;

	[SerializeField]
	private Button m_openButton;

	[SerializeField]
	private Button m_closeButton;

	[SerializeField]
	private string m_fromWhere;

	[SerializeField]
	private GameObject m_referenceDailyChallengeCell;

	/// <summary>
	/// Last marker state pushed to m_bringToAttention; with m_shouldNotifySet it lets Update touch
	/// the object only on the first frame or when the value changes.
	/// </summary>
	private bool m_shouldNotify;

	private bool m_shouldNotifySet;

	/// <summary>
	/// Last count pushed to the badge, paired with m_shouldNotifyNumberSet the same way, so the
	/// text is rewritten only when the count changes.
	/// </summary>
	private int m_shouldNotifyNumber;

	private bool m_shouldNotifyNumberSet;

	private void Awake()
	{
		if (m_popupScript != null)
		{
			m_popupScript.Prepare(m_gemTargetPanel, m_gemParticleCamera, m_referenceDailyChallengeCell);
		}
		if (m_openButton != null)
		{
			m_openButton.onClick.AddListener(delegate
			{
				Open();
			});
		}
		if (m_closeButton != null)
		{
			m_closeButton.onClick.AddListener(delegate
			{
				Close();
			});
		}
		if (m_panel != null)
		{
			m_panel.SetActive(value: false);
		}
		if (m_referenceDailyChallengeCell != null)
		{
			// The template is only a source for clones made by the popup script, which activates
			// each clone itself.
			m_referenceDailyChallengeCell.SetActive(value: false);
		}
	}

	private void Update()
	{
		DailyChallengeManager.CheckChallenges();
		ActiveChallenges activeChallenges = DailyChallengeManager.GetActiveChallenges();
		int completedCount = 0;
		bool shouldNotify = false;
		if (activeChallenges != null)
		{
			completedCount = activeChallenges.GetCompletedButNotTakenCount();
			// The marker is only considered when nothing awaits collection; with a count of 2 the
			// marker is hidden and the badge shows 2.
			if (completedCount == 0)
			{
				shouldNotify = activeChallenges.ShouldNotify();
			}
		}
		if (m_bringToAttention != null && (!m_shouldNotifySet || shouldNotify != m_shouldNotify))
		{
			m_bringToAttention.SetActive(shouldNotify);
			m_shouldNotify = shouldNotify;
			m_shouldNotifySet = true;
		}
		if (m_bringToAttentionNumber != null && (!m_shouldNotifyNumberSet || m_shouldNotifyNumber != completedCount))
		{
			if (completedCount == 0)
			{
				// The badge's parent is hidden at zero, so no "0" is ever displayed.
				m_bringToAttentionNumber.transform.parent.gameObject.SetActive(value: false);
			}
			else
			{
				m_bringToAttentionNumber.transform.parent.gameObject.SetActive(value: true);
				m_bringToAttentionNumber.text = completedCount.ToString();
			}
			m_shouldNotifyNumber = completedCount;
			m_shouldNotifyNumberSet = true;
		}
	}

	/// <summary>
	/// The animator and both triggers must be set; if any one is missing, both open and close skip
	/// animation, so the two stay paired.
	/// </summary>
	private bool ShouldAnimate()
	{
		if (m_animator == null)
		{
			return false;
		}
		if (string.IsNullOrEmpty(m_openAnimatorTrigger))
		{
			return false;
		}
		if (string.IsNullOrEmpty(m_closeAnimatorTrigger))
		{
			return false;
		}
		return true;
	}

	public void Open()
	{
		Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
		if (m_inputBlocker != null)
		{
			m_inputBlocker.SetActive(value: true);
		}
		if (m_panel != null)
		{
			m_panel.SetActive(value: true);
		}
		if (ShouldAnimate())
		{
			m_animator.SetTrigger(m_openAnimatorTrigger);
		}
		ActiveChallenges activeChallenges = DailyChallengeManager.GetActiveChallenges();
		if (activeChallenges != null)
		{
			// Opening the panel cancels the pending notification on the active challenges.
			activeChallenges.CancelShouldNotify();
		}
		DailyChallengeManager.PanelOpened(m_fromWhere);
	}

	public void Close()
	{
		Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowPreviousTopBar);
		if (m_inputBlocker != null)
		{
			m_inputBlocker.SetActive(value: false);
		}
		if (m_panel != null)
		{
			m_panel.SetActive(value: false);
		}
		if (ShouldAnimate())
		{
			m_animator.SetTrigger(m_closeAnimatorTrigger);
		}
		DailyChallengeManager.PanelClosed(m_fromWhere);
	}
}
