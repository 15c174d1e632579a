/*
 * Shows a dance move's fan count and an optional "+N" addition on a results card. Populate stores
 * both counts, then either refreshes now or activates the object so that OnEnable refreshes it.
 * OnEnable turns the object off again while the starting count is zero. UpdatePopulate shows the
 * total and, when fans were added, plays the new-fans trigger and sound. Five seconds later it
 * hides the addition and retranslates. The two I2 methods supply count values to localized
 * strings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class ResultsDanceMoveFans : MonoBehaviour
{
	[SerializeField]
	private Text m_justFansText;     // fans: xxx
	[SerializeField]
	private Text m_justFansAdditionText;  // +xxx

	[SerializeField]
	private Animator m_newCardFansAnim;

	public UnityEvent m_openEvent;

	public UnityEvent m_newFansEvent;

	private int m_startingFans; // current fans before addition
	private int m_fansToAdd;    // fans to be added
	private int m_newCardFansAnimHash = Animator.StringToHash("NewFansTrigger");

	private Text m_text;
	private DynamicLocalize m_localize;
	private bool m_fansAddSound = false;

	public int StartingFans
	{
		get
		{
			return m_startingFans;
		}
	}

	private void Awake()
	{
		m_text = GetComponent<Text>();
		if (m_localize == null)
		{
			m_localize = GetComponent<DynamicLocalize>();
		}
	}

	public void OnEnable()
	{
		// Until Populate stores a non-zero count, including on the first enable, the object
		// switches itself off. This means a zero starting count is never displayed.
		if (m_startingFans == 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			UpdatePopulate();
		}
	}

	public void Populate(int danceFanRewardlNow, int addedFans = 0)
	{
		m_startingFans = danceFanRewardlNow;
		m_fansToAdd = addedFans;

		// An inactive object is only activated here, because its OnEnable then calls
		// UpdatePopulate, so the refresh runs once.
		if (gameObject.activeInHierarchy)
		{
			UpdatePopulate();
		}
		else
		{
			gameObject.SetActive(true);
		}
	}

	private void UpdatePopulate()
	{
		if (m_openEvent != null)
		{
			m_openEvent.Invoke();
		}

		if (m_justFansText != null)
		{
			if (m_startingFans <= 0)
			{
				m_justFansText.gameObject.SetActive(false);
			}
			else
			{
				m_justFansText.gameObject.SetActive(true);
				// The text shows the total, not the starting count. A start of 120 with 30 added
				// displays "150".
				m_justFansText.text = (m_startingFans + m_fansToAdd).ToString();
			}
		}

		if (m_justFansAdditionText != null)
		{
			// If we aren't increasing fans, then dont display this text
			if (m_fansToAdd <= 0)
			{
				m_justFansAdditionText.gameObject.SetActive(false);
				m_fansAddSound = false;
			}
			else
			{
				// Turn those ink layers on!
				if (m_newFansEvent != null)
				{
					m_newFansEvent.Invoke();
				}

				m_newCardFansAnim.SetTrigger(m_newCardFansAnimHash);

				m_justFansAdditionText.gameObject.SetActive(true);
				m_justFansAdditionText.text = string.Format("+{0}", m_fansToAdd);

				// The flag lets the sound play once and rearms it only after a refresh with no
				// added fans.
				if (!m_fansAddSound && m_justFansAdditionText.gameObject.activeSelf)
				{
					AkSoundEngine.PostEvent("ui_ECL_dance_card_up", WwiseAudioEvent.DefaultSoundObject);
					m_fansAddSound = true;
				}
			}
		}

		StartCoroutine(UpdateFansValue());
	}

	/// <summary>
	/// Despite its name, this appends the total (start plus added). I2FansReward below appends only
	/// the starting count.
	/// </summary>
	public void I2StartingFansReward(string variable, System.Text.StringBuilder builder)
	{
		int totalFans = m_startingFans + m_fansToAdd;
		builder.Append(totalFans.ToString());
	}

	public void I2FansReward(string variable, System.Text.StringBuilder builder)
	{
		builder.Append(m_startingFans.ToString());
	}

	private IEnumerator PulseScale(GameObject toscale, float time)
	{
		Vector3 start = toscale.transform.localScale;
		Vector3 end = new Vector3(2, 2, 2);
		StartCoroutine(DoScale(toscale, start, end, time));

		yield return new WaitForSeconds(2.0f);
	}

	private IEnumerator UpdateFansValue()
	{
		// After five seconds the "+N" label is hidden and DoTranslation re-renders the localized
		// text from the I2 values.
		yield return new WaitForSeconds(5.0f);
		m_justFansAdditionText.gameObject.SetActive(false);
		m_localize.DoTranslation();
	}

	/// <summary>
	/// Each frame the scale is lerped by elapsed time divided by duration, with the start scale
	/// applied on the first frame. The loop then snaps to the end value. At 60 fps, a duration of
	/// 0.5 takes about 30 frames.
	/// </summary>
	private IEnumerator DoScale(GameObject go, Vector3 start, Vector3 end, float time)
	{
		float progress = 0.0f;
		do
		{
			go.transform.localScale = Vector3.Lerp(start, end, progress / time);

			yield return null;
			progress += Time.deltaTime;
		} while (progress < time);

		go.transform.localScale = end;
		yield break;
	}
}
