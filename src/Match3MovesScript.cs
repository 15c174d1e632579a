/*
 * Drives the match-3 moves counter, splitting the display into base moves and bonus moves. It
 * fires events when a dress boost arrives and when that boost's extra moves are used up.
 * UpdateText caches its last arguments so that DressBoostArrives can redraw with them, and during
 * that redraw only the extra moves that have arrived so far are counted. UpdateWarning hides the
 * warning and clears the low-moves animator flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class Match3MovesScript : MonoBehaviour
{
    [SerializeField] private GameObject m_movesUI;
    [SerializeField] private GameObject m_extraMovesUI;
    [SerializeField] private Text m_movesText;
    [SerializeField] private Text m_extraMovesText;
    [SerializeField] private GameObject m_extraMovesTextContainer;
    [SerializeField] private GameObject m_movesRemainingWarning;
    [SerializeField] private Animator m_movesAnim;

    [SerializeField] private UnityEngine.Events.UnityEvent m_boostArrivesEvent;
    [SerializeField] private UnityEngine.Events.UnityEvent m_boostUsedUpEvent;

    private bool m_hasDressBoost = false;
    private bool m_endOfDressBoostDone = false;

    private int m_movesForLevel = 0;
    private int m_movesRemaining = 0;
    private int m_extraMoves = 0;

    private int m_extraMovesArrived;
    private bool m_onlyShowArrivedExtraMoves;
    
    /// <summary>
    /// Hashed once so that the animator flag is set by id instead of by string on each call.
    /// </summary>
    private int m_movesAnimHash = Animator.StringToHash("LowMoves");

    public void ShowUI(bool show)
    {
        m_movesUI.SetActive(show);
    }

    public GameObject GetMovesUI()
    {
        return m_movesUI;
    }

    public void DressBoostArrives(int movesCount)
    {
        
        if(m_boostArrivesEvent != null)
        {
            m_boostArrivesEvent.Invoke();
        }
        m_hasDressBoost = true;
        m_endOfDressBoostDone = false;

        // Arrivals accumulate across calls. The flag is raised only for the redraw below and
        // cleared right after it, so ordinary UpdateText calls use the full extra count.
        m_extraMovesArrived += movesCount;
        m_onlyShowArrivedExtraMoves = true;

        UpdateText(m_movesForLevel, m_movesRemaining, m_extraMoves, true);
        m_onlyShowArrivedExtraMoves = false;
    }


    public void UpdateText(int movesForLevel, int movesRemaining, int extraMoves, bool showExtraMoves)
    {
        m_movesForLevel = movesForLevel;
        m_movesRemaining = movesRemaining;
        m_extraMoves = extraMoves;

        // Only moves arrived
        if (m_onlyShowArrivedExtraMoves)
        {
            // The cached fields above keep the unadjusted values. This step subtracts the extra
            // moves that have not yet arrived from all three locals: with 5 extra and 3 arrived it
            // subtracts 2, leaving 3 extra.
            movesForLevel -= extraMoves - m_extraMovesArrived;
            movesRemaining -= extraMoves - m_extraMovesArrived;
            extraMoves -= extraMoves - m_extraMovesArrived;
        }

        // Fire event if dress boost is used up
        if(m_hasDressBoost && !m_endOfDressBoostDone && movesRemaining - movesForLevel + extraMoves == 0)
        {
            // The outer condition checks movesRemaining - (movesForLevel - extraMoves), the count
            // of extra moves not yet spent. When it reaches 0 the event fires once per boost,
            // until DressBoostArrives clears the done flag.
            if (m_boostUsedUpEvent != null)
            {
                m_boostUsedUpEvent.Invoke();
            }
            m_endOfDressBoostDone = true;
        }

        if( extraMoves > 0)
        {
            // movesForLevel - movesRemaining is the number of moves spent. For example, with 20
            // for the level, 5 extra and 18 remaining, 2 moves are spent, which is fewer than 5,
            // so the base shows 15 and the extra shows "+3".
            if (movesForLevel - movesRemaining < extraMoves)
            {
                m_extraMovesUI.gameObject.SetActive(showExtraMoves);
                // When the level has no base moves of its own, the "+n" goes into the main text
                // and the separate extra UI stays hidden.
                if (movesForLevel - extraMoves == 0)
                {
                    m_extraMovesUI.gameObject.SetActive(false);
                    m_movesText.text = "+" + (movesRemaining - movesForLevel + extraMoves).ToString();
                }
                else
                {
                    m_extraMovesText.text = "+" + (movesRemaining - movesForLevel + extraMoves).ToString();
                    m_movesText.text = (movesForLevel - extraMoves).ToString();
                }
            }
            else
            {
                // Once the bonus moves are spent, every extra-move element is hidden and only the
                // plain remaining count is shown.
                m_extraMovesText.gameObject.SetActive(false);
                m_extraMovesTextContainer.gameObject.SetActive(false);
                m_extraMovesUI.gameObject.SetActive(false);
                m_movesText.text = movesRemaining.ToString();
                m_extraMovesText.text = string.Empty;
            }
        }
        else
        {
            m_extraMovesUI.gameObject.SetActive(false);
            m_movesText.text = movesRemaining.ToString();
            m_extraMovesText.text = string.Empty;
        }        
    }

    public void UpdateWarning(int movesRemaining)
    {        
        m_movesRemainingWarning.gameObject.SetActive(false);
        m_movesAnim.SetBool(m_movesAnimHash, false);      
    }
}
