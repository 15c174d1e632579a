/*
 * Keeps a ScrollRect resting on evenly spaced stops, one per child of its content, and can move it
 * to a chosen stop over time. Each frame Update first optionally switches the movement type, then
 * starts a snap whenever no drag or snap is running and eases ScrollValue from m_source to
 * m_target. The drag callbacks clear m_homing, so letting go makes the next Update project the
 * release velocity and pick the nearest stop. WarpToIndex uses the same interpolation fields with
 * its own duration. The private properties read and write the horizontal axis when it is enabled
 * and the vertical axis otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectCustomisation : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
    public float m_snapTime = 0.5f;
    /// <summary>
    /// When set, Update re-evaluates every frame whether the content overflows the viewport and
    /// switches the movement type to match.
    /// </summary>
    public bool m_ElasticOnlyIfContentsDontFit;
    public AnimationCurve m_snapCurve;

    ////----------------------------private vars----------

    private ScrollRect m_scrollRect;
    /// <summary>
    /// m_dragging blocks new snaps while the user holds the content; m_homing is true while an
    /// interpolation toward m_target is running.
    /// </summary>
    private bool m_dragging;
    private bool m_homing;
    private float m_source;
    private float m_target;
    private float m_usingLerpTime;
    private float m_lerpElapsed;

    protected override void Start()
    {
        base.Start();

        // Update, WarpToIndex and the properties all go through m_scrollRect, so Start must have
        // run first and a ScrollRect must be on this same GameObject.
        m_scrollRect = gameObject.GetComponent<ScrollRect>();
    }

    private void Update()
    {
        if ( m_ElasticOnlyIfContentsDontFit )
        {
            MakeElasticOnlyIfContentsDontFit();
        }
        // A snap starts whenever no drag and no snap is active, including the frame after a snap
        // finishes, so the position is held on a stop rather than left to drift.
        if (!m_dragging && !m_homing)
        {
            m_homing = true;
            
            m_usingLerpTime = m_snapTime;
            m_lerpElapsed = 0;
            float scrollVal = this.ScrollValue;
            // Projects the release momentum ten decelerating steps ahead. For example, with
            // decelerationRate 0.5 the steps add up to about 0.999 times the scaled velocity,
            // which is subtracted from the current value.
            float verticalVelocity = this.Velocity / m_scrollRect.content.rect.width;
            for (int i = 0; i < 10; i++)
            {
                verticalVelocity *= m_scrollRect.decelerationRate;
                scrollVal -= verticalVelocity;
            }
            m_source = this.ScrollValue;
            m_target = GetTarget(scrollVal);
        }
        if ( m_homing )
        {
            // Zeroing the ScrollRect's own velocity each frame keeps its inertia from pulling
            // against the interpolation.
            m_scrollRect.velocity = Vector2.zero;
            m_lerpElapsed += Time.deltaTime;
            float lerpFactor = m_lerpElapsed / m_usingLerpTime;
            if (m_snapCurve != null)
            {
                // The curve remaps the linear elapsed fraction, so it should run from 0 at input 0
                // to 1 at input 1 to start at m_source and end at m_target.
                lerpFactor = m_snapCurve.Evaluate( lerpFactor );
            }
            this.ScrollValue = Mathf.Lerp(m_source, m_target, lerpFactor );
            // Completion is judged on elapsed time, and the value is set to the target on completion.
            if (m_lerpElapsed >= m_usingLerpTime)
            {
                this.ScrollValue = m_target;
                m_homing = false;
            }
        }
        
    }

    void MakeElasticOnlyIfContentsDontFit()
    {
        // Uses Clamped only when the content fits along every enabled axis, so a list that fits
        // cannot be pulled past its edges. Elastic is used as soon as one enabled axis overflows.
        RectTransform content = m_scrollRect.content;
        RectTransform viewport = m_scrollRect.viewport;
        bool fits = true;
        if (m_scrollRect.horizontal && content.rect.width > viewport.rect.width)
        {
            fits = false;
        }
        if (m_scrollRect.vertical && content.rect.height > viewport.rect.height)
        {
            fits = false;
        }

        if (fits)
        {
            if (m_scrollRect.movementType != ScrollRect.MovementType.Clamped)
            {
                m_scrollRect.movementType = ScrollRect.MovementType.Clamped;
            }
        }
        else
        {
            if (m_scrollRect.movementType != ScrollRect.MovementType.Elastic)
            {
                m_scrollRect.movementType = ScrollRect.MovementType.Elastic;
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_dragging = true;
        m_homing = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_dragging = false;
        m_homing = false;
    }

    public void OnDrag(PointerEventData eventData)
    {

    }
    
    /// <summary>
    /// Rounds a normalised position to the nearest child stop. With 5 children the spacing is 0.25,
    /// so a projected value of 0.6 gives 2.4, rounds to 2, and returns 0.5. With 0 or 1 child the
    /// spacing stays 1, so the result is 0 or 1.
    /// </summary>
    float GetTarget(float scroll)
    {
        int numChildren = m_scrollRect.content.childCount;
        float col = 1;

        if (numChildren > 1)
        {
            col = (float)1 / (numChildren - 1);
        }
        return Mathf.Clamp01(Mathf.RoundToInt(scroll / col) * col);
    }

    //*************************************** wrappers

    float ScrollValue
    {
        // When both axes are enabled, only the horizontal position is read and written.
        set
        {
            if (m_scrollRect.horizontal)
            {
                m_scrollRect.horizontalNormalizedPosition = value;
            }
            else
            {
                m_scrollRect.verticalNormalizedPosition = value;
            }
        }
        get
        {
            if (m_scrollRect.horizontal)
            {
                return m_scrollRect.horizontalNormalizedPosition;
            }
            else
            {
                return m_scrollRect.verticalNormalizedPosition;
            }
        }
    }

    float Velocity
    {
        get
        {
            if (m_scrollRect.horizontal)
            {
                return m_scrollRect.velocity.x;
            }
            else
            {
                return m_scrollRect.velocity.y;
            }
        }
    }


    /// <summary>
    /// Stops are spaced as in GetTarget, so index 3 of 5 children gives 0.75. Out-of-range indices
    /// are clamped to 0 or 1. A time of 0 jumps straight to the stop. Otherwise the homing fields
    /// are reused with this duration in place of m_snapTime.
    /// </summary>
    public void WarpToIndex(int index, float time)
    {
        int numChildren = m_scrollRect.content.childCount;

        if ( numChildren <= 1 )
        {
            m_homing = false;
            this.ScrollValue = 0;
            return;
        }

        float col = 1;

        if (numChildren > 1)
        {
            col = (float)1 / (numChildren - 1);
        }

        float destination = Mathf.Clamp01(index * col);


        if (time == 0)
        {
            m_homing = false;
            this.ScrollValue = destination;
            return;
        }
        
        m_usingLerpTime = time;
        m_homing = true;
        m_lerpElapsed = 0;
        m_source = this.ScrollValue;
        m_target = destination;
    }
}
