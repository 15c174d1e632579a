/*
 * Drives one match-3 board tile as a per-frame state machine: board code calls a Begin* method to
 * enter a state, and Update advances that state's animation until it settles back to Static or
 * returns the tile to a shared pool. Positions are kept in grid units and turned into world space
 * only in SetTransformPosition, which also adds a decaying bomb-shockwave offset that runs
 * alongside every state. Tiles merging into a bomb register with the bomb tile through a pending
 * count that holds back its conversion. The tile also manages attached particle effects, a
 * multiplier sprite, a countdown sprite and threat animator flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileScript : MonoBehaviour
{
    /// <summary>
    /// Only the state held in m_state is animated by Update; PendingMerge has no update step and
    /// just waits for BeginMerge or another state change.
    /// </summary>
    private enum TileState
    {
        Spawning,
        Static,
        Vibrating,
        Moving,
        Falling,
        Bouncing,
        Shrinking,
        PendingMerge,
        Merging,
        BecomingBomb,
        DressBonusLands
    }

    /// <summary>
    /// One particle object attached to this tile, tagged with its effect type so it can be found,
    /// replaced or removed by type.
    /// </summary>
    private class AttachedEffect
    {
        public ParticleEffectManager.EffectType m_type;
        public GameObject m_gameObject;
    }

    /// <summary>
    /// Grid coordinates rather than world coordinates; SetTransformPosition converts them through
    /// GetTilePosition.
    /// </summary>
    public Vector3 m_position;
    private Vector3 m_moveSrc;
    private Vector3 m_moveDest;
    private Vector3 m_vibrateCentre;
    private float m_moveTimeTotal;
    private float m_timeInState;
    private float m_vibrateAmount;
    private float m_timeToVibrate;
    private float m_ySpeed;
    private Vector3 m_baseScale;

    /// <summary>
    /// Shockwave state: m_bombOffset is added to every transform update, m_bombStartOffset is the
    /// offset when the latest force arrived, and m_bombTime counts up to the reaction time.
    /// </summary>
    private Vector3 m_bombOffset;
    private Vector3 m_bombStartOffset;
    private Vector3 m_bombForce;
    private float m_bombTime;
    private bool m_bombing;

    private float m_columnFallSpeed;
    private bool m_touched;
    private Vector3 m_vibrateMidOffset;
    private bool m_vibrateIsHint;

    /// <summary>
    /// Shared by every tile, so all tiles use one board layout set through SetBoardCoordinates.
    /// </summary>
    public static Vector3 m_tileOrigin;
    public static Vector3 m_tileInterval;
    public Threat m_threat = new Threat();


    private Sprite m_bombSprite;
    private TileScript m_bombTarget;
    /// <summary>
    /// Number of tiles that have called BeginPendingMerge on this bomb tile and have not yet begun
    /// merging; while above zero, UpdateBecomingBomb keeps restarting its timer.
    /// </summary>
    private int m_pendingMergeCount;

    private ParticleEffectManager.EffectType m_bombEffectType;

    /// <summary>
    /// Pool shared by all tiles: SleepTile moves a tile's GameObject from the active list onto the
    /// dormant stack.
    /// </summary>
    public static List<GameObject> m_activeTiles;
    public static Stack<GameObject> m_dormantTiles;

    private TileState m_state;
    private SpriteRenderer m_renderer;

    [SerializeField]
    private SpriteRenderer m_text;
    [SerializeField]
    private SpriteRenderer m_bombText;

    private List<AttachedEffect> m_attachedEffects = new List<AttachedEffect>();
    /// <summary>
    /// Only the low 8 bits are passed to the particle manager when picking an effect colour.
    /// </summary>
    public int TileColour { get; set; }
    public int Multiplier { get; private set; }

    public static BoardLifeParameters m_boardLifeParameters { get; set; }

    public static Sprite[] MultiplierSprites { get; set; }

    public static ParticleEffectManager m_particleEffectManager { get; set; }

    public static void SetBoardCoordinates(Vector3 origin, Vector3 interval)
    {
        m_tileOrigin = origin;
        m_tileInterval = interval;
    }

    /// <summary>
    /// Returns the world centre of a grid cell, offset by half a cell; with origin (0,0) and
    /// interval (1,1), cell x=2 gives world x=2.5.
    /// </summary>
    public static Vector3 GetTilePosition(float x, float y)
    {
        return new Vector3(m_tileOrigin.x + (0.5f + x) * m_tileInterval.x, m_tileOrigin.y + (0.5f + y) * m_tileInterval.y, 0);
    }

    /// <summary>
    /// Inverse of GetTilePosition: world x=2.5 with origin 0 and interval 1 maps back to grid x=2.
    /// </summary>
    public static Vector3 GetTileGridPosition(float canvasX, float canvasY)
    {
        Vector3 pos = new Vector3((canvasX - m_tileOrigin.x) / m_tileInterval.x - 0.5f, (canvasY - m_tileOrigin.y) / m_tileInterval.y - 0.5f, 0);
        return pos;
    }

	public static Vector3 GetOrigin()
	{
		return m_tileOrigin;
	}
	
	public static Vector3 GetInterval()
	{
		return m_tileInterval;
	}

    private void Awake()
    {
        m_text.gameObject.SetActive(false);
        m_bombText.gameObject.SetActive(false);
        m_state = TileState.Static;

        m_renderer = gameObject.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// The bomb offset is advanced before the state step so this frame's transform write already
    /// includes the current shockwave displacement.
    /// </summary>
    private void Update()
    {
        m_timeInState += BRIBERO.Time.Instance.DeltaTime;
        UpdateBombForce();
        switch (m_state)
        {
            case TileState.Spawning:
            {
                UpdateSpawn();
                break;
            }
            case TileState.Static:
            {
                UpdateStatic();
                break;
            }
            case TileState.Moving:
            {
                UpdateMove();
                break;
            }
            case TileState.Falling:
            {
                UpdateFall();
                break;
            }
            case TileState.Vibrating:
            {
                UpdateVibrate();
                break;
            }
            case TileState.Bouncing:
            {
                UpdateBounce();
                break;
            }
            case TileState.Shrinking:
            {
                UpdateShrink();
                break;
            }
            case TileState.Merging:
            {
                UpdateMerge();
                break;
            }
            case TileState.BecomingBomb:
            {
                UpdateBecomingBomb();
                break;
            }
            case TileState.DressBonusLands:
            {
                UpdateDressBonusLands();
                break;
            }
        }
    }

    /// <summary>
    /// Cleanup for the state being left runs here, so each exit path gets it: leaving PendingMerge
    /// releases the bomb's pending count, and leaving Vibrating restores m_position to the
    /// vibration centre.
    /// </summary>
    private void SetState(TileState newState)
    {
        switch (m_state)
        {
            case TileState.PendingMerge:
            {
                EndPendingMerge();
                break;
            }
            case TileState.Vibrating:
            {
                EndVibrate();
                break;
            }
        }

        m_state = newState;
        m_timeInState = 0;
    }

    /// <summary>
    /// A zero duration snaps to the destination and goes Static, which also avoids dividing by zero
    /// in UpdateMove.
    /// </summary>
    public void BeginMove(Vector3 destination, float time)
    {
        if (time == 0)
        {
            SetPosition(destination, true);
            return;
        }

        SetState(TileState.Moving);
        // The start point is read back from the current transform, so any bomb offset or vibration
        // displacement present right now becomes part of the move's starting position.
        m_moveSrc = GetTileGridPosition(transform.position.x, transform.position.y);
        m_position = m_moveSrc;
        m_moveDest = destination;
        m_moveTimeTotal = time;
        m_ySpeed = m_boardLifeParameters.m_fallStartSpeed;
    }

    public SpriteRenderer GetTileSpriteRenderer()
    {
        return m_text;
    }

    public void SetPosition(float x, float y, bool transform)
    {
        SetState(TileState.Static);
        m_position.x = x;
        m_position.y = y;
        m_position.z = 0;
        if (transform)
            SetTransformPosition(m_position);
    }

    public void SetPosition(Vector3 position, bool transform)
    {
        SetState(TileState.Static);
        m_position = position;
        if (transform)
            SetTransformPosition(m_position);
    }

    /// <summary>
    /// The tile is placed at the spawn point but kept invisible; UpdateSpawn shows it after the
    /// spawn delay and then starts the fall to destination.
    /// </summary>
    public void BeginSpawn(Vector3 position, Vector3 destination)
    {
        SetPosition(position, true);
        SetState(TileState.Spawning);
        if (m_renderer == null)
            m_renderer = gameObject.GetComponent<SpriteRenderer>();

        m_renderer.enabled = false;
        m_moveSrc = position;
        m_moveDest = destination;
    }

    /// <summary>
    /// Registers with the bomb tile right away so the bomb's pending count rises before this tile
    /// starts moving; the merge later travels from the current position to cell (x, y).
    /// </summary>
    public void BeginPendingMerge(int x, int y, TileScript bombTarget)
    {
        SetState(TileState.PendingMerge);
        m_moveSrc = m_position;
        m_bombTarget = bombTarget;
        m_bombTarget.NotifyBombOfMergePending(this);
        m_moveDest.x = x;
        m_moveDest.y = y;
    }

    /// <summary>
    /// Undoes the registration made in BeginPendingMerge; m_bombTarget is cleared so the count is
    /// decremented at most once.
    /// </summary>
    private void EndPendingMerge()
    {
        if (m_bombTarget != null)
        {
            m_bombTarget.NotifyBombOfMergeBegin(this);
            m_bombTarget = null;
        }
    }

    /// <summary>
    /// Columns start falling at different speeds: start = fallStartSpeed - (x + 5.25) * variance,
    /// so with speed 6, variance 0.2 and x=0 the start is 4.95, and each column further right
    /// starts 0.2 slower.
    /// </summary>
    public void BeginFall(Vector3 destination)
    {
        SetState(TileState.Falling);
        m_moveSrc = m_position;
        m_moveDest = destination;
        m_columnFallSpeed = m_boardLifeParameters.m_fallStartSpeed - (m_position.x + 5.25f) * m_boardLifeParameters.m_fallStartSpeedColumnVariance;
        m_ySpeed = m_columnFallSpeed;
    }

    /// <summary>
    /// The offset from centre to midPosition is scaled by a curve in UpdateVibrate, so the tile
    /// swings toward midPosition and comes back to returnPosition.
    /// </summary>
    public void BeginVibrate(float amount, float time, Vector3 midPosition, Vector3 returnPosition, bool isHint)
    {
        SetState(TileState.Vibrating);
        m_vibrateAmount = amount;
        m_timeToVibrate = time;
        m_vibrateCentre = returnPosition;
        m_vibrateMidOffset = midPosition - m_vibrateCentre;
        m_vibrateIsHint = isHint;
    }

    public void BeginDressBonusLands()
    {
        m_baseScale = transform.localScale;
        SetState(TileState.DressBonusLands);
    }

    private void EndVibrate()
    {
        m_position = m_vibrateCentre;
    }

    public void BeginShrink()
    {
        SetState(TileState.Shrinking);
        m_baseScale = transform.localScale;
    }

    /// <summary>
    /// The bomb is notified and m_bombTarget cleared before SetState, so EndPendingMerge finds no
    /// target and the pending count is not decremented a second time.
    /// </summary>
    public void BeginMerge()
    {
        if (m_bombTarget != null)
        {
            m_bombTarget.NotifyBombOfMergeBegin(this);
        }
        m_bombTarget = null;
        SetState(TileState.Merging);
        m_baseScale = transform.localScale;
    }

    public void BeginBecomeBomb(Sprite destSprite, ParticleEffectManager.EffectType effectType)
    {
        SetState(TileState.BecomingBomb);
        m_bombSprite = destSprite;
        m_bombEffectType = effectType;
    }

    public void NotifyBombOfMergePending(TileScript merging)
    {
        ++m_pendingMergeCount;
    }

    public void NotifyBombOfMergeBegin(TileScript merging)
    {
        --m_pendingMergeCount;
    }

    /// <summary>
    /// Sets the position the touched tile rests on; UpdateStatic uses m_touched to pulse the scale
    /// instead of repositioning.
    /// </summary>
    public void BeginTouched(Vector3 returnPosition)
    {
        m_vibrateCentre = returnPosition;
        m_touched = true;
    }

    public void EndTouched()
    {
        m_touched = false;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// When a new force arrives during an active shockwave, the old force is weighted by the
    /// reaction curve at its elapsed fraction and added to the new one, and the relaxation restarts
    /// from the offset the tile has right now.
    /// </summary>
    public void ApplyBombForce(Vector3 bombForce)
    {
        if (m_bombing)
        {
            float prevWeight = m_bombTime / m_boardLifeParameters.m_bombReactionTime;
            float weight = m_boardLifeParameters.m_bombReactionCurve.Evaluate(prevWeight);
            m_bombForce = m_bombForce * weight + bombForce;
        }
        else
        {
            m_bombForce = bombForce;
        }

        m_bombStartOffset = m_bombOffset;
        m_bombTime = 0;
        m_bombing = true;
    }
    /// <summary>
    /// Offset = start offset eased linearly to zero over the reaction time, plus the force scaled
    /// by the curve; with reaction time 0.5 s and 0.25 s elapsed, the start offset is halved and
    /// the force is multiplied by curve(0.5). Past the reaction time the offset is reset to zero.
    /// </summary>
    private void UpdateBombForce()
    {
        if (m_bombing)
        {
            m_bombTime += BRIBERO.Time.Instance.DeltaTime;
            if (m_bombTime > m_boardLifeParameters.m_bombReactionTime)
            {
                m_bombing = false;
                m_bombOffset = Vector3.zero;
            }
            else
            {
                float currWeight = m_bombTime / m_boardLifeParameters.m_bombReactionTime;
                float weight = m_boardLifeParameters.m_bombReactionCurve.Evaluate(currWeight);
                Vector3 relaxForce = Vector3.LerpUnclamped(m_bombStartOffset, Vector3.zero, currWeight);
                Vector3 bombForce = m_bombForce * weight;
                m_bombOffset = relaxForce + bombForce;
            }
        }
    }

    /// <summary>
    /// Shrinking has no case here, so it reaches the final return and counts as moving.
    /// </summary>
    public bool IsMoving()
    {
        switch (m_state)
        {
            case TileState.Spawning:
            case TileState.Moving:
            case TileState.Falling:
            case TileState.PendingMerge:
            case TileState.BecomingBomb:
            case TileState.DressBonusLands:
            {
                return true;
            }
            case TileState.Static:
            case TileState.Vibrating:
            case TileState.Bouncing:
            case TileState.Merging:
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// When the text or sprite table is missing, the method returns before changing Multiplier.
    /// </summary>
    public void SetMultiplier(int multiplier)
    {
        if (m_text == null || MultiplierSprites == null)
            return;

        if (multiplier <= 1)
        {
            m_text.gameObject.SetActive(false);
            Multiplier = 1;
        }
        else
        {
            Multiplier = multiplier;

            if (multiplier < 0)
                multiplier = 0;
            // The displayed sprite index is capped at the table's last entry: a multiplier of 7
            // with 5 sprites shows sprite 4, while Multiplier still holds 7.
            if (multiplier >= MultiplierSprites.Length)
                multiplier = MultiplierSprites.Length - 1;

            m_text.sprite = MultiplierSprites[multiplier];
            m_text.gameObject.SetActive(true);
        }
    }

    public void SetMultiplierSprite(Sprite sprite)
    {
        m_text.sprite = sprite;
        m_text.gameObject.SetActive(sprite != null);
    }

    public void SetCountdownSprite(Sprite sprite)
    {
        m_bombText.sprite = sprite;
        m_bombText.gameObject.SetActive(sprite != null);
    }
    /// <summary>
    /// Touched tiles pulse their scale around a midpoint with a sine wave; otherwise the position
    /// is rewritten each frame so bomb offsets appear on resting tiles.
    /// </summary>
    private void UpdateStatic()
    {
        if (m_touched)
        {
            float scale = m_boardLifeParameters.m_touchedScaleMid + (Mathf.Sin(m_timeInState * m_boardLifeParameters.m_touchedScaleSpeed) * m_boardLifeParameters.m_touchedScaleMagnitude);
            transform.localScale = new Vector3(scale, scale, scale );
        }
        else
        {
            SetTransformPosition(m_position);
        }
    }
    private void UpdateMove()
    {
        bool finished = false;
        // The time is clamped so the last frame evaluates the curve at exactly 1 and lands on the
        // destination before switching to Static.
        if (m_timeInState >= m_moveTimeTotal)
        {
            m_timeInState = m_moveTimeTotal;
            finished = true;
        }

        float timePercent = m_timeInState / m_moveTimeTotal;
        timePercent = m_boardLifeParameters.m_swapTileCurve.Evaluate(timePercent);
        m_position = Vector3.Lerp(m_moveSrc, m_moveDest, timePercent);
        SetTransformPosition(m_position);
        if (finished)
        {
            SetState(TileState.Static);
        }

    }

    private void UpdateSpawn()
    {
        SetTransformPosition(m_moveSrc);
        if (m_timeInState >= m_boardLifeParameters.m_newSpawnDelay)
        {
            if (m_renderer == null)
                m_renderer = gameObject.GetComponent<SpriteRenderer>();

            m_renderer.enabled = true;
            BeginFall(m_moveDest);
        }
    }

    /// <summary>
    /// Speed grows linearly from the column start speed and is capped at fallMaxSpeed; on reaching
    /// the destination row the tile is snapped there and moves to Bouncing.
    /// </summary>
    private void UpdateFall()
    {
        m_ySpeed = m_columnFallSpeed + m_timeInState * m_boardLifeParameters.m_fallAccel;
        m_ySpeed = Mathf.Min(m_ySpeed, m_boardLifeParameters.m_fallMaxSpeed);
        m_position.y -= m_ySpeed * BRIBERO.Time.Instance.DeltaTime;
        if (m_position.y <= m_moveDest.y)
        {
            m_position.y = m_moveDest.y;
            SetTransformPosition(m_position);
            SetState(TileState.Bouncing);

            // Match3Script's shared static flag lets only the first tile that lands post the
            // landing sound until something else clears the flag.
            if (!Match3Script.m_tileLandSndDone )
                {
                AkSoundEngine.PostEvent("ui_ECL_match3_piece_land", gameObject);
                Match3Script.m_tileLandSndDone = true;
            }
        }
        else
        {
            SetTransformPosition(m_position);
            // Squash grows with speed: speed 4 with fallSquash 0.05 gives an x scale of 0.8 and a
            // y scale of 1.25, keeping the product at 1.
            float vertScale = 1.0f - m_ySpeed * m_boardLifeParameters.m_fallSquash;
            float horiScale = 1.0f / vertScale;
            transform.localScale = new Vector3(vertScale, horiScale, 1.0f);
        }
    }

    /// <summary>
    /// Bouncing starts exactly on the destination row with the state timer at zero, so a negative
    /// bounceStartSpeed lifts the tile first and a positive bounceAccel brings it back down; with a
    /// non-negative start speed the bounce ends on the first frame.
    /// </summary>
    private void UpdateBounce()
    {
        m_ySpeed = m_boardLifeParameters.m_bounceStartSpeed + m_timeInState * m_boardLifeParameters.m_bounceAccel;
        m_position.y -= m_ySpeed * BRIBERO.Time.Instance.DeltaTime;
        if (m_position.y <= m_moveDest.y)
        {
            m_position.y = m_moveDest.y;
            SetTransformPosition(m_position);
            SetState(TileState.Static);
            transform.localScale = Vector3.one;
        }
        else
        {
            SetTransformPosition(m_position);
            float vertScale = 1.0f - m_ySpeed * m_boardLifeParameters.m_fallSquash;
            float horiScale = 1.0f / vertScale;
            transform.localScale = new Vector3(vertScale, horiScale, 1.0f);
        }
    }

    /// <summary>
    /// The hint and failed-swap cases share this path and differ only in which curve shapes the
    /// offset over time.
    /// </summary>
    private void UpdateVibrate()
    {
        if (m_timeInState < m_timeToVibrate)
        {
            float percent = m_timeInState / m_timeToVibrate;
            float vibratePercent = 0.0f;
            if (m_vibrateIsHint)
            {
                vibratePercent = m_boardLifeParameters.m_tileSwapHintCurve.Evaluate(percent);
            }
            else
            {
                vibratePercent = m_boardLifeParameters.m_tileSwapFailCurve.Evaluate(percent);
            }
            Vector3 vibrateOffset = m_vibrateMidOffset * vibratePercent;
            SetTransformPosition(m_vibrateCentre + vibrateOffset);
        }
        else
        {
            SetTransformPosition(m_vibrateCentre);
            // Leaving Vibrating through SetState also sets m_position to the centre through
            // EndVibrate.
            SetState(TileState.Static);
        }
    }

    /// <summary>
    /// Shrinking only waits out shrinkTime and then pools the tile; this method changes no scale.
    /// </summary>
    private void UpdateShrink()
    {
        if (m_timeInState >= m_boardLifeParameters.m_shrinkTime)
        {
            SleepTile();
        }
    }

    private void UpdateDressBonusLands()
    {
        if (m_timeInState >= m_boardLifeParameters.m_bonusLandsTime)
        {
            SetState(TileState.Static);
        }
        else
        {
            float percent = m_timeInState / m_boardLifeParameters.m_bonusLandsTime;
            float curveVal = m_boardLifeParameters.m_dressBonusLandsCurve.Evaluate(percent);
            transform.localScale = m_baseScale * curveVal;
        }
    }

    /// <summary>
    /// LerpUnclamped lets merge-curve values outside 0..1 overshoot or pull back past the two end
    /// points.
    /// </summary>
    private void UpdateMerge()
    {
        if (m_timeInState >= m_boardLifeParameters.m_mergeTime)
        {
            SleepTile();
        }
        else
        {
            float percent = m_timeInState / m_boardLifeParameters.m_mergeTime;
            float posCurve = m_boardLifeParameters.m_mergeCurve.Evaluate(percent);
            m_position = Vector3.LerpUnclamped(m_moveSrc, m_moveDest, posCurve);
            SetTransformPosition(m_position);
        }
    }

    /// <summary>
    /// The timer is reset each frame while merging tiles are still pending, so conversion counts
    /// from the frame the last one begins merging; with mergeTime 0.4 the effect is attached at 0.2
    /// s and the sprite changes at 0.3 s.
    /// </summary>
    private void UpdateBecomingBomb()
    {
        if (m_pendingMergeCount > 0)
        {
            m_timeInState = 0;
        }

        if ( m_timeInState >= m_boardLifeParameters.m_mergeTime * 0.5f
            && m_bombEffectType != ParticleEffectManager.EffectType.None)
        {
            AttachEffect(m_bombEffectType);
            // Clearing the type stops the effect from being attached again on later frames.
            m_bombEffectType = ParticleEffectManager.EffectType.None;
        }

        if (m_timeInState >= m_boardLifeParameters.m_mergeTime * 0.75f)
        {
            SetSprite(m_bombSprite);
            SetState(TileState.Static);
        }
    }

    private void UpdateInputReacting()
    {
    }

    /// <summary>
    /// Returns the tile to the pool: effects are destroyed first, then the object is moved from the
    /// active list to the dormant stack, deactivated and reparented under the root.
    /// </summary>
    public void SleepTile()
    {
        CleanEffects();

        m_activeTiles.Remove(gameObject);
        gameObject.SetActive(false);
        m_dormantTiles.Push(gameObject);
        gameObject.transform.SetParent(transform.root, false);
    }

    private void SetTransformPosition(Vector3 position)
    {
        position += m_bombOffset;
        transform.position = GetTilePosition(position.x, position.y);
    }

    /// <summary>
    /// Reapplies the stored threat so animator flags are set again when a pooled tile is
    /// reactivated.
    /// </summary>
    private void OnEnable()
    {
        SetThreat(m_threat);
    }

    public bool IsThreat()
    {
        return !string.IsNullOrEmpty(m_threat.m_name);
    }

    public void ScaleDownAnim()
    {
        Animator animator = GetComponent<Animator>();
        animator.SetTrigger("scaleDown");
    }

    /// <summary>
    /// Animator flags are set only when the threat wants animation and an Animator exists; a threat
    /// with an empty name also hides the countdown sprite.
    /// </summary>
    public void SetThreat(Threat threat)
    {
        m_threat = threat;
        // Check for animator hence auto set idle on threats
        Animator animator = GetComponent<Animator>();
        if (m_threat.m_threatAnimation && animator != null)
        {
            animator.SetBool("lastIdle", false);
            animator.SetBool("isThreat", IsThreat());
        }
        if (string.IsNullOrEmpty(m_threat.m_name))
        {
            m_bombText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Meant to be called once per turn: ages the threat by one and clears its activated-this-turn
    /// flag.
    /// </summary>
    public void UpdateThreatLifetime()
    {
        m_threat.m_timeAlive++;
        m_threat.m_activatedThisTurn = false;
    }

    /// <summary>
    /// lastIdle is set when any effect will trigger on the next turn: AfterKMoves with k=3 triggers
    /// once timeAlive+1 reaches 3, and EveryKMoves with k=3 triggers when timeAlive is 2, 5, 8 and
    /// so on, never at timeAlive 0.
    /// </summary>
    public void UpdateThreatAnimations()
    {
        Animator animator = GetComponent<Animator>();
        if (m_threat.m_threatAnimation && animator != null)
        {
            animator.SetTrigger("threatTick");
            bool lastIdle = false;

            //check if our next turn is going to damage player or do something bad don't play idle anim
            for (int k = 0; k < m_threat.m_threatEffects.Count; k++)
            {
                if (m_threat.m_threatEffects[k].m_frequency == ThreatFrequency.AfterKMoves)
                {
                    if (m_threat.m_timeAlive + 1 >= m_threat.m_threatEffects[k].m_kValue)
                    {
                        lastIdle = true;
                        break;
                    }
                }
                else if (m_threat.m_threatEffects[k].m_frequency == ThreatFrequency.EveryKMoves)
                {
                    if ((m_threat.m_timeAlive + 1) % m_threat.m_threatEffects[k].m_kValue == 0 && m_threat.m_timeAlive > 0)
                    {
                        lastIdle = true;
                        break;
                    }
                }
            }
            animator.SetBool("lastIdle", lastIdle);
        }
    }

    /// <summary>
    /// A threat tile ignores ordinary sprite changes; setting a sprite as a threat on a non-threat
    /// tile replaces m_threat with a new Threat instance.
    /// </summary>
    public void SetSprite(Sprite sprite, bool asThreat = false)
    {
        if (IsThreat() && !asThreat)
            return;

        if (!IsThreat() && asThreat)
            m_threat = new Threat();

        SpriteRenderer r = gameObject.GetComponent<SpriteRenderer>();
        r.sprite = sprite;
    }

    /// <summary>
    /// With includeNull, entries whose particle object has since been destroyed still count as
    /// present.
    /// </summary>
    public bool HasEffect(ParticleEffectManager.EffectType effectType, bool includeNull)
    {
        foreach (AttachedEffect ae in m_attachedEffects)
        {
            if (ae.m_type == effectType)
            {
                if (includeNull || ae.m_gameObject != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Any existing effect of the same type is destroyed first, so each type has at most one entry;
    /// the entry is recorded only if the manager returned an object.
    /// </summary>
    public void AttachEffect(ParticleEffectManager.EffectType effectType)
    {
        if (HasEffect(effectType, true))
        {
            RemoveEffect(effectType);
        }
        Vector3 tilePos = transform.position;
        Color tileColour = m_particleEffectManager.GetTileColour(TileColour & 0xFF);
        GameObject go = m_particleEffectManager.TileEffect(effectType, tilePos, tileColour, gameObject);
        if (go != null)
        {
            AttachedEffect ae = new AttachedEffect();
            ae.m_gameObject = go;
            ae.m_type = effectType;
            m_attachedEffects.Add(ae);
        }

        // Each bomb-creation effect also attaches its matching idle effect; the idle types have no
        // case here, so the recursion stops after one level.
        switch (effectType)
        {
            case ParticleEffectManager.EffectType.CreateHBomb:
                AttachEffect(ParticleEffectManager.EffectType.HBombIdle);
                break;
            case ParticleEffectManager.EffectType.CreateVBomb:
                AttachEffect(ParticleEffectManager.EffectType.VBombIdle);
                break;
            case ParticleEffectManager.EffectType.CreateXBomb:
                AttachEffect(ParticleEffectManager.EffectType.XBombIdle);
                break;
            case ParticleEffectManager.EffectType.CreateCBomb:
                AttachEffect(ParticleEffectManager.EffectType.CBombIdle);
                break;            
        }
    }

    public void EnableEffects(bool enable)
    {
        for (int i = 0; i < m_attachedEffects.Count; i++)
        {
            if (m_attachedEffects[i].m_gameObject != null)
                m_attachedEffects[i].m_gameObject.SetActive(enable);
        }
    }

    public void RemoveEffect(ParticleEffectManager.EffectType effectType)
    {
        // Iterating backwards keeps RemoveAt from skipping the entry that shifts into the removed
        // slot.
        for (int i = m_attachedEffects.Count - 1; i >= 0; i--)
        {
            if (m_attachedEffects[i].m_type == effectType)
            {
                Destroy(m_attachedEffects[i].m_gameObject);
                m_attachedEffects.RemoveAt(i);
            }
        }
    }

    public void CleanEffects()
    {
        foreach (AttachedEffect ae in m_attachedEffects)
        {
            if(ae.m_gameObject != null)
                Destroy(ae.m_gameObject);
        }
        m_attachedEffects.Clear();

    }
}
