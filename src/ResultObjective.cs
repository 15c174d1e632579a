/*
 * Base component for a result-screen objective card. It holds the card's text, images, tick and
 * cross markers, particle objects and the injected inventory and objective services. The animation
 * methods fire hashed Animator triggers and post the matching Wwise sounds. The fill, fill-stop
 * and unlock methods use the Animator field directly, so it must be serialized or already found by
 * TriggerAnimation before they run. SetCompletedIcon picks the success or failure look, and
 * Populate runs at Start and again each frame while m_update is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;

public class ResultObjective : MonoBehaviour
{
	public Text m_countText;
	public Text m_danceName;

	public Image m_objectiveImage;
	public Image m_danceIcon;
	public Image m_backgroundImage;
	public Image m_outerCardGlowImage;

	public GameObject m_tick;
	public GameObject m_cross;
    [SerializeField]
    private GameObject m_sparkleOverlay;

	public bool m_update = false;
	public bool m_completed = false;

	[SerializeField]
	private GameObject m_topParticles = null;
	[SerializeField]
	private GameObject m_bottomParticles = null;

	public ObjectiveSceneScript m_sceneScript;

	public GameManager.CoreLoopObjectiveType m_objectiveType;
	public DanceScript.MoveType m_moveType;

	[Space(10)]
	public ObjectiveImages m_images;

	[SerializeField]
	private Animator m_triggerRewardRevealIn;
	[SerializeField]
	private GameObject m_rewardCardHide;

    [Inject]
    private PlayerInventory m_playerInventory;
    [Inject]
    private Match3Objectives m_match3Objectives;

    // Animator triggers
    private int m_triggerRewardRevealInHash = Animator.StringToHash("TriggerRewardRevealIn");
	private int m_triggerRewardCardFillStartHash = Animator.StringToHash("RewardCardFillStart");
	private int m_triggerRewardCardFillStopHash = Animator.StringToHash("RewardCardFillStop");
	private int m_triggerRewardCardUnlockHash = Animator.StringToHash("RewardCardUnlock");

    private void Start()
    {
        Populate ();
    }

	/// <summary>
	/// When no Animator is serialized, the one on the same GameObject is used. Passing true starts
	/// the reveal trigger; passing false only hides the reward-card cover object. The single yield
	/// means a caller that yields on this coroutine resumes one frame later.
	/// </summary>
	public IEnumerator TriggerAnimation(bool enabled)
	{
		if (m_triggerRewardRevealIn == null) {
			m_triggerRewardRevealIn = GetComponent<Animator> ();
		}

		if (enabled) {
			m_triggerRewardRevealIn.SetTrigger (m_triggerRewardRevealInHash);
		} else {
			m_rewardCardHide.SetActive (false);
		}

		yield return null;
	}

	// Called from trigger event
	public void TriggerCardFillAnimation()
	{
		m_triggerRewardRevealIn.SetTrigger (m_triggerRewardCardFillStartHash);

		AkSoundEngine.PostEvent ("ui_ECL_dance_card_in", WwiseAudioEvent.DefaultSoundObject);
	}

	public void TriggerCardFillStopAnimation()
	{
		m_triggerRewardRevealIn.SetTrigger (m_triggerRewardCardFillStopHash);

		AkSoundEngine.PostEvent ("ui_ECL_dance_card_out", WwiseAudioEvent.DefaultSoundObject);
		// The fill loop sound is stopped by its own Stop_ event, posted together with the card-out
		// sound.
		AkSoundEngine.PostEvent ("Stop_ui_ECL_dance_card_fill_lp", WwiseAudioEvent.DefaultSoundObject);
	}

	// Called from trigger event
	public void TriggerCardUnlockAnimation()
	{
		m_triggerRewardRevealIn.SetTrigger (m_triggerRewardCardUnlockHash);

		AkSoundEngine.PostEvent ("ui_ECL_dance_card_in", WwiseAudioEvent.DefaultSoundObject);
	}

    private void Update()
	{
		if (m_update)
		{
			Populate();
		}
	}

	public void SetCardBackground(Color colour, float multiplier)
	{
		// The multiplier scales every channel, alpha included. For example, (1, 0.5, 0, 1) times
		// 0.7 gives (0.7, 0.35, 0, 0.7), so a dimmed card is also partly see-through.
		m_backgroundImage.color = colour * multiplier;
	}

	public void SetOuterGlowBackground(Color colour, float multiplier)
	{
		m_outerCardGlowImage.color = colour * multiplier;
	}

	// Tab specific sorting functions
	public void SetCompletedIcon(bool completed, Color colour)
	{
		if (completed) {
			SetCardBackground (colour, 1f);
			SetOuterGlowBackground (colour, 1f);

			// Particles
			if (m_topParticles != null) {
				m_topParticles.SetActive (true);
			}
			if (m_bottomParticles != null) {
				m_bottomParticles.SetActive (true);
			}

			if (m_tick != null) {
				m_tick.gameObject.SetActive (true);
			}

			// Check if it found the sparkle overlay object
			if (m_sparkleOverlay != null) {
				m_sparkleOverlay.SetActive (true);
			}

            m_danceIcon.color = m_sceneScript.m_danceIconSuccessColour;
		} else {
			SetCardBackground (colour, 0.7f);
			SetOuterGlowBackground (colour, 0.7f);

			if (m_cross != null) {
				m_cross.gameObject.SetActive (true);
			}

			if (m_topParticles != null) {
				m_topParticles.SetActive (false);
			}
			if (m_bottomParticles != null) {
				m_bottomParticles.SetActive (false);
			}

			// Check if it found the sparkle overlay object
			if (m_sparkleOverlay != null) {
				m_sparkleOverlay.SetActive (false);
			}

            m_danceIcon.color = m_sceneScript.m_danceIconFailColour;
		}
    }

    private void Populate()
    {
    }
}
