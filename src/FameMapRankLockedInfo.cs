/*
 * Runs a popup that, once switched on through Toggle, closes itself after m_displayDuration
 * seconds. Update counts the timer down; at zero it fires the Close trigger. It then keeps the
 * object active until the animator has left any transition and finished the Close state, and only
 * then deactivates it. If the timer goes above zero during closing, the Open trigger fires
 * instead. Enabling resets the timer to full and disabling zeroes it.
 */
using UnityEngine;

public class FameMapRankLockedInfo : MonoBehaviour
{
    public static readonly string AnimatorCloseString = "Close";
    public static readonly string AnimatorOpenString = "Open";

    [SerializeField]
    private float m_displayDuration;

    private float m_displayTimer;
    private bool m_closing;

    private Animator m_anim;
    private readonly int m_animatorOpenHash = Animator.StringToHash(AnimatorOpenString);
    private readonly int m_animatorCloseHash = Animator.StringToHash(AnimatorCloseString);

    private void Awake()
    {
        m_anim = GetComponent<Animator>();
    }

    /// <summary>
    /// At or below zero means hidden or closing, so the call restarts the timer and activates the
    /// object; otherwise, zeroing the timer makes the next Update start closing.
    /// </summary>
    public void Toggle()
    {
        if (m_displayTimer <= 0.0f)
        {
            m_displayTimer = m_displayDuration;
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            m_displayTimer = 0.0f;
        }
    }

    private void Reopen()
    {
        m_closing = false;
        if (m_anim != null)
        {
            m_anim.SetTrigger(m_animatorOpenHash);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void StartClosing()
    {
        m_closing = true;
        if (m_anim != null)
        {
            m_anim.SetTrigger(m_animatorCloseHash);
        }
        else
        {
            // Without an Animator the object deactivates at once, skipping the closing phase.
            gameObject.SetActive(false);
        }
    }

    private void TryClose()
    {
        if (m_anim != null)
        {
            // Stay active while the animator moves into the Close state and while that state
            // plays, so the animation plays before the object is turned off.
            AnimatorStateInfo stateInfo = m_anim.GetCurrentAnimatorStateInfo(0);
            if (m_anim.IsInTransition(0) || (stateInfo.IsName(AnimatorCloseString) && stateInfo.normalizedTime < 1.0f))
                return;
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Each activation starts a fresh full-length display, whatever the timer held before.
        m_displayTimer = m_displayDuration;
        m_closing = false;
    }

    private void OnDisable()
    {
        m_displayTimer = 0.0f;
    }

    private void Update()
    {
        m_displayTimer -= Time.deltaTime;
        if (m_displayTimer <= 0.0f)
        {
            if (!m_closing)
                StartClosing();
            else
                TryClose();
        }
        else if (m_closing)
            Reopen();
    }
}
