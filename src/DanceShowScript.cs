/*
 * Runs the results side of a full dance show. Result cards for chosen moves arrive from the
 * objectives panel, are laid out in a row, and scale up and down as the replay plays each move,
 * while the judge sliders on the top panel follow progress. Start records the live show start time
 * and, only in the FullDanceShow loop, subscribes the handlers here to DanceControl events. The
 * card list and the replay list in GameManager's Sunday show score data are kept in the same
 * order. OnShowComplete runs once: it clears that loop's objectives and waits for profile and
 * leaderboard work before firing m_danceCompleteEvent.
 */
using UnityEngine;
using Zenject;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class DanceShowScript : MonoBehaviour
{
    /// <summary>
    /// Static and in UTC; it is set on every Start, even when the loop type makes Start return
    /// early.
    /// </summary>
    public static DateTime liveShowStartTime;

    [Inject] private PlayerProfile m_playerProfile;
    [Inject] private PlayerInventory m_playerInventory;
    [Inject] private AnalyticsHelper m_analyticsHelper;
    [Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboard;
    [Inject] private Match3Objectives m_match3Objectives;

    public DanceControl m_animScript;
    public ResultCard m_referenceResultCard;
    public DanceMoveImages m_moveSolidImages;
    public ObjectiveImages m_gemImages;
    public ObjectiveColours m_objectiveColours;
    public RectTransform m_cardParent;
    public CoreTopPanelScript m_coreTopPanelScript;
    public UnityEvent m_danceCompleteEvent;
    /// <summary>
    /// Makes OnShowComplete do its work only once for this component.
    /// </summary>
    private bool m_completeDone;
    private List<DanceScript.MoveType> m_danceMoves;
    /// <summary>
    /// Stays null until the first card arrives, which is why every handler checks it.
    /// </summary>
    private List<ResultCard> m_resultCards;
    [SerializeField] Camera m_uiCamera;
    /// <summary>
    /// Resting scale of cards in the row; ScaleCardUp and ScaleCardDown move between this value and
    /// 1.
    /// </summary>
    float m_cardScale = 0.5f; //from prefab
    float m_cardSpacing = 20f; //from xib/prefab
    /// <summary>
    /// Local height a card rises to while its move is shown.
    /// </summary>
    float m_cardLift = 160f;


    // Use this for initialization
    void Start()
    {
        liveShowStartTime = DateTime.UtcNow;

        // Other loop types return before subscribing, so DanceControl events never reach these
        // handlers.
        if (GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            return;
        }

        // Unity's bool conversion treats an unassigned or destroyed reference as false, which
        // falls back to searching the scene.
        if (!m_animScript)
        {
            m_animScript = (DanceControl)FindObjectOfType(typeof(DanceControl));
        }

        if (!m_coreTopPanelScript)
        {
            m_coreTopPanelScript = (CoreTopPanelScript)FindObjectOfType(typeof(CoreTopPanelScript));
        }

        //hook up call back
        m_animScript.OnFlythroughOver += OnFlythroughOver;
        m_animScript.OnShowMoveBegin += OnShowMoveBegin;
        m_animScript.OnShowMoveEnd += OnShowMoveEnd;
        m_animScript.OnDanceComplete += OnDanceComplete;
        m_animScript.OnShowComplete += OnShowComplete;
        m_animScript.OnDanceDecided += OnDanceDecided;
    }

    public void OnDanceDecided(List<DanceScript.MoveType> movesList)
    {
        m_danceMoves = movesList;
        var cards = m_resultCards == null ? 0 : m_resultCards.Count;

        // Cards are hidden once the moves are decided and shown again in OnFlythroughOver.
        if (m_resultCards != null)
        {
            foreach (var card in m_resultCards)
            {
                card.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds a new card from the template for one move: its name, icon, objective tint and image.
    /// It then parents the card under the card parent, sets the pivot near the lower left, applies
    /// the resting scale and puts it at the screen centre.
    /// </summary>
    public ResultCard PopulateCard(DanceScript.MoveType moveType)
    {
        ResultCard newResultCard = Instantiate(m_referenceResultCard);
        string moveString = DanceScript.DanceMoveToDanceMoveName(moveType);
        int moveIndex = DanceScript.DanceMoveToDanceMoveIndex(moveType);

        // Card text
        newResultCard.m_danceName.text = moveString;

        // Icon for the dance
        if (m_moveSolidImages != null)
        {
            var danceIcon = m_moveSolidImages.SafeGetImage(moveType);
            newResultCard.m_danceIcon.overrideSprite = danceIcon;
        }

        // Objective Icon
        var objectiveType = DanceScript.GetObjectiveTypeForDanceMove(moveType);
        var colour = m_objectiveColours.FindColour(objectiveType);
        var objectiveImage = m_gemImages.m_objectiveImages[objectiveType];
        newResultCard.SetTintElementsColour(colour);
        newResultCard.m_objectiveImage.sprite = objectiveImage;

        var scoreData = GameManager.Instance.m_coreLoopScoreData;
        int movementIndex = (int)DanceScript.GetObjectiveTypeForDanceMove(moveType);

        //parrent it to the card parent canvas
        newResultCard.m_moveType = moveType;
        // Passing false keeps the template's local values under the new parent instead of its
        // world placement.
        newResultCard.transform.SetParent(m_cardParent, false);
        RectTransform newCard = newResultCard.GetComponent<RectTransform>();
        newCard.pivot = new Vector2(0.1f, 0f);
        newCard.localScale = new Vector3(m_cardScale, m_cardScale, m_cardScale);
        // Converts the screen centre, at depth 0.5, through the UI camera into a world position.
        newResultCard.transform.position = m_uiCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, .5f));
        return newResultCard;
    }

    public void OnFlythroughOver()
    {
        if (m_resultCards != null)
        {
            foreach (var card in m_resultCards)
            {
                card.gameObject.SetActive(true);
            }
        }

        if (m_coreTopPanelScript != null)
        {
            m_coreTopPanelScript.ShowReplayJudges();
        }

        // With no cards, OnShowMoveEnd will never report progress, so the sliders are set full at
        // once.
        if (m_resultCards == null || m_resultCards.Count == 0)
        {
            JudgeSliders(1f);
        }
    }

    public void OnShowMoveBegin(int moveIndex)
    {
        // Move indices beyond the card list are ignored, so moves with no card neither animate nor
        // move the sliders.
        if (m_resultCards != null && moveIndex < m_resultCards.Count)
        {
            var card = m_resultCards[moveIndex];
            StartCoroutine(ScaleCardUp(card));
        }
    }

    void OnShowMoveEnd(int moveIndex)
    {
        if (m_resultCards != null && moveIndex < m_resultCards.Count)
        {
            var card = m_resultCards[moveIndex];
            StartCoroutine(ScaleCardDown(card));
            // Progress counts completed cards; after move index 2 of 4 cards the fraction is 3/4 =
            // 0.75, and the last card gives 1.
            float fraction = (float)(moveIndex + 1) / (float)m_resultCards.Count;
            JudgeSliders(fraction);
        }
    }

    private void JudgeSliders(float fraction)
    {
        if (m_coreTopPanelScript != null)
        {
            m_coreTopPanelScript.SetReplayJudgeSliders(fraction);
        }
    }

    /// <summary>
    /// Takes a card from the objectives panel, keeps the row within the Sunday show maximum, flies
    /// the card into the next slot and records its move in the replay list.
    /// </summary>
    public void StartCardFromObjectivesPanel(ResultCard newResultCard)
    {
        if (m_resultCards == null)
        {
            m_resultCards = new List<ResultCard>();
        }

        // Passing true keeps the card's world position, so it animates from where it currently is.
        newResultCard.transform.SetParent(m_cardParent, true);
        var sundayShowParameters = GameObject.Find("SundayShowParameters").GetComponent<SundayShowParameters>();
        // Cards are added only in this method, one at a time, so when the row reaches the maximum,
        // one card is discarded before the new one is added.
        if (m_resultCards.Count == sundayShowParameters.m_maxMovesShownInReplay)
        {
            DiscardCard(newResultCard);
        }

        //animate the card
        Vector3 finalScale = new Vector3(m_cardScale, 0.5f, 0.5f);
        RectTransform finalCard = newResultCard.GetComponent<RectTransform>();
        Vector3 NewCardPosition = newResultCard.transform.position;
        // The card is briefly placed at its slot to read the slot's world position, then put back
        // so it can animate there; slot x is count times spacing, so the third card (count 2) sits
        // at 40. Because the count is taken after a discard, the freed slot is reused.
        newResultCard.transform.localPosition = new Vector3(m_resultCards.Count * m_cardSpacing, 0, 0);
        Vector3 origin = finalCard.position;
        newResultCard.transform.position = NewCardPosition;
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Translate, newResultCard.gameObject, newResultCard.transform.position, origin, 2f, false, m_uiCamera, m_uiCamera);
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, newResultCard.gameObject, newResultCard.transform.localScale, finalScale, 2f, false, m_uiCamera, m_uiCamera);

        //add it to the card parent, this will move it around
        m_resultCards.Add(newResultCard);

        // Appended in the same order as m_resultCards, which is what lets DiscardCard remove the
        // same index from both lists.
        var scoreData = GameManager.Instance.m_sundayShowScoreData;
        scoreData.m_danceReplay.Add(newResultCard.m_moveType);
    }

    /// <summary>
    /// Chooses which card leaves a full row: the first card with the same move as the incoming one;
    /// otherwise the first card whose move appears again later; otherwise the first card. For
    /// example, with Spin, Kick, Spin, Jump and an incoming Hop, the Spin at index 0 is removed.
    /// </summary>
    private void DiscardCard(ResultCard replacementCard)
    {
        // Looks for first matching card to replace, or finally, the first card
        int cardToDiscardIndex = -1;
        for (int i = 0; i < m_resultCards.Count; i++)
        {
            if (m_resultCards[i].m_moveType == replacementCard.m_moveType)
            {
                cardToDiscardIndex = i;
                break;
            }
        }

        if (cardToDiscardIndex == -1)
        {
            for (int i = 0; i < m_resultCards.Count; i++)
            {
                for (int j = i + 1; j < m_resultCards.Count; j++)
                {
                    if (m_resultCards[i].m_moveType == m_resultCards[j].m_moveType)
                    {
                        cardToDiscardIndex = i;
                        break;
                    }
                }

                if (cardToDiscardIndex != -1)
                {
                    break;
                }
            }
        }

        // if not found, use the first one
        if (cardToDiscardIndex == -1)
        {
            cardToDiscardIndex = 0;
        }

        ResultCard cardToDiscard = m_resultCards[cardToDiscardIndex];
        m_resultCards.Remove(cardToDiscard);

        var scoreData = GameManager.Instance.m_sundayShowScoreData;
        // Removing the same index keeps the replay list aligned with the remaining cards.
        scoreData.m_danceReplay.RemoveAt(cardToDiscardIndex);

        // animate the others up
        for (int i = cardToDiscardIndex; i < m_resultCards.Count; i++)
        {
            // Each card after the gap moves into slot i, found with the same place-read-restore
            // step used for new cards.
            var resultCard = m_resultCards[i];

            var currentPosition = resultCard.transform.position;
            resultCard.transform.localPosition = new Vector3(i * m_cardSpacing, 0, 0);
            var targetPosition = resultCard.transform.position;
            resultCard.transform.position = currentPosition;
            UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Translate, resultCard.gameObject, resultCard.transform.position, targetPosition, 2.0f, false, m_uiCamera, m_uiCamera);
        }

        // zoom the card out and destroy it
        var cardDestination = cardToDiscard.transform.position;
        // The discarded card slides down by 100 world units while the others close the gap.
        cardDestination.y -= 100;
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Translate, cardToDiscard.gameObject, cardToDiscard.transform.position, cardDestination, 2.0f, true, m_uiCamera, m_uiCamera);
    }

    /// <summary>
    /// Hides the row and tells the top panel that the replay has finished.
    /// </summary>
    void OnDanceComplete()
    {
        if (m_resultCards != null)
        {
            foreach (var card in m_resultCards)
            {
                card.gameObject.SetActive(false);
            }
        }

        if (m_coreTopPanelScript != null)
        {
            m_coreTopPanelScript.DanceReplayComplete();
        }
    }

    /// <summary>
    /// Over 0.25 seconds, grows the card from resting scale to 1 and lifts its local y from 0 to
    /// m_cardLift, keeping x. Lerp clamps its input, so an overshooting last frame still ends
    /// exactly at the target. Halfway through, with the defaults, the scale is 0.75 and y is 80.
    /// </summary>
    IEnumerator ScaleCardUp(ResultCard card)
    {
        float timer = 0.0f;
        float duration = 0.25f;
        RectTransform cardTransform = card.GetComponent<RectTransform>();
        Vector3 origin = cardTransform.localPosition;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            float scale = Mathf.Lerp(m_cardScale, 1.0f, timer / duration);
            card.transform.localScale = new Vector3(scale, scale, scale);
            Vector3 newPosition = origin;
            newPosition.y = Mathf.Lerp(0.0f, m_cardLift, timer / duration);
            cardTransform.localPosition = newPosition;
            yield return null;
        }
    }

    /// <summary>
    /// Reverse of ScaleCardUp: shrinks the card back to resting scale and lowers it from m_cardLift
    /// to 0 over the same 0.25 seconds.
    /// </summary>
    IEnumerator ScaleCardDown(ResultCard card)
    {
        float timer = 0.0f;
        float duration = 0.25f;
        RectTransform cardTransform = card.GetComponent<RectTransform>();
        Vector3 origin = cardTransform.localPosition;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            float scale = Mathf.Lerp(1.0f, m_cardScale, timer / duration);
            card.transform.localScale = new Vector3(scale, scale, scale);
            Vector3 newPosition = origin;
            newPosition.y = Mathf.Lerp(m_cardLift, 0.0f, timer / duration);
            cardTransform.localPosition = newPosition;
            yield return null;
        }
    }

    void OnShowComplete()
    {
        if (!m_completeDone)
        {
            m_completeDone = true;

            // Handle FTUE
            if (FtueStoreState.IsInFTUE())
                FtueStoreState.Instance.SuperStateIncrement();

            // Clear objectives
            m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] = null;

            // Check some rewards
            StartCoroutine(CompleteShow());
        }
    }

    /// <summary>
    /// Polls every frame until profile syncing and the leaderboard are both idle, then fires the
    /// completion event.
    /// </summary>
    IEnumerator CompleteShow()
    {
        // Wait until the changes get committed
        while (m_playerProfile.Syncing || m_galvodorApiLeaderboard.Busy)
        {
            yield return null;
        }

        m_danceCompleteEvent.Invoke();
    }
}
