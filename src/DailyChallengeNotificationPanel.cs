/*
 * Shows completed daily challenges one at a time in an animated panel. Any code can add entries
 * through AddToQueue, which is called from ActiveChallenges when a challenge completes. Check
 * shows the next entry only after the scene has transitioned in, while the panel is closed and
 * fully transparent, and while the fame map is hidden. Setup fills in the text, raises the blocker
 * and starts the fade. The animation's completion event resets the panel, then calls Check to show
 * the next entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyChallengeNotificationPanel : MonoBehaviour
{
	[SerializeField] private Text m_challengeText;
	[SerializeField] private Text m_rewardCount;
	[SerializeField] private GameObject m_TopBar;
	[SerializeField] private GameObject m_blockerObject;
    [SerializeField] private GameObject m_fameMap;

	/// <summary>
	/// The queue is static, so entries added while no panel exists wait until a panel is ready to
	/// show them.
	/// </summary>
	static List<ActiveChallenge>	m_notificationQueue = new List<ActiveChallenge>();

	CanvasGroup m_canvasGroup = null;
	bool m_open = false;
    bool m_transitionedIn = false;
    /// <summary>
    /// Records whether the top bar was visible when the notification opened, so the completion step
    /// can restore it.
    /// </summary>
    bool m_topbarActive = true;

	// Use this for initialization
	void Start () 
	{
		m_canvasGroup = GetComponent<CanvasGroup>();
        // Force to transparent
		AlphaZero();
	}

	void OnDisable()
	{
		AlphaZero();
	}

	// Update is called once per frame
	void Update () 
	{
		if( m_transitionedIn )
		{
			Check();
		}
	}

	void AlphaZero()
	{
        // Force to be transparent
		if( m_canvasGroup != null )
		{
			m_canvasGroup.alpha = 0.0f;
		}
		
		m_open = false;
	}
	
	public static void AddToQueue( ActiveChallenge activeChallenge )
	{
		m_notificationQueue.Add( activeChallenge );
	}

    void OnSceneTransitionIn()
    {
        m_transitionedIn = true;
        Check();
    }
	
	void Check()
	{
        if( m_fameMap != null && m_fameMap.activeInHierarchy )
        {
            return;
        }

		// m_open keeps to one notification at a time, and the alpha test waits for the previous
		// fade to finish; a missing CanvasGroup counts as transparent.
		if( m_transitionedIn && !m_open && m_notificationQueue.Count > 0) 
		{
			// Check if transparent
			if( !m_canvasGroup || (m_canvasGroup.alpha == 0.0f) ) 
			{
				ActiveChallenge toShow = m_notificationQueue[0];
				m_notificationQueue.RemoveAt(0);
				Setup( toShow );
			}
		}
	}
	
	void Setup( ActiveChallenge activeChallenge ) 
	{
        if (m_TopBar.activeInHierarchy)
        {
            m_topbarActive = true;
        }
        else
        {
            m_topbarActive = false;
        }

        m_blockerObject.SetActive(true);

        DailyChallengeEntries.Challenge challenge = activeChallenge.GetChallenge();
		
		DailyChallengeEntries entries = DailyChallengeEntries.GetInstance ();
        DailyChallengeEntries.DailyChallengeEntry entry = entries.FindDefinition( challenge );
		
		m_challengeText.text = DynamicLocalize.Translate( entry.m_description );
		m_rewardCount.text = entry.m_reward.ToString();
		Debug.Log("Challenge notification for: " + m_challengeText.text);
		
		BeginAnimation();
	}

    void BeginAnimation() 
	{
		// Start up the animator
		Animator animator = GetComponent<Animator>();
		if( animator != null )
		{
			animator.SetBool("BeginFade", true);
			// Without an Animator, m_open stays false, so the next Update can dequeue another
			// entry at once.
			m_open = true;
		}	
	}

    public void AnimEventComplete()
    {
        StartCoroutine(CompletionCoroutine());
    }

    IEnumerator CompletionCoroutine()
    {
        // Waits one frame before clearing BeginFade instead of changing the animator inside its
        // own event.
        yield return null;

        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetBool("BeginFade", false);
        }

        // Early in the FTUE, up to TrainingResult, the top bar is hidden whatever its earlier
        // state.
        if (FtueStoreState.IsInFTUE() && FtueStoreState.Instance.getSuperState() <= FtueStoreState.FTUEState.TrainingResult)
        {
            GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
        }
        else if (m_topbarActive)
        {
            GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowPreviousTopBar);
        }
        m_open = false;
        m_blockerObject.SetActive(false);

        // show the next queued notification
        Check();
    }
}
