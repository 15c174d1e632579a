/*
 * Runs the end-of-round sequence as a state machine driven from Update. After a Delay that waits
 * for the swoosh, it spends one remaining move per interval to launch a bomb at a tile picked by
 * Match3Script. Once no bombs are in flight it detonates them, then lights random full step tiles
 * one per interval until none are left and the board-edge particles have died out. SetState runs
 * each state's entry actions, such as hiding the configured objects and raising the end-game
 * event. BeginMovesCountdown starts the sequence only from Idle, and EndGameComplete returns to
 * Idle and hides the object.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class Match3EndGame : BaseBehavior
{
    public enum EndGameState
    {
        /// <summary>
        /// No countdown is happening, or it has finished.
        /// </summary>
        Idle,

        /// <summary>
        /// A brief countdown appears for 3 seconds before beginning
        /// </summary>
        Delay,

        /// <summary>
        /// Bombs are flying off the board one after another until all moves have been consumed.
        /// </summary>
        GeneratingBombs,

        /// <summary>
        /// All of the bombs on the board are detonating, and highlights are no longer enabled.
        /// </summary>
        DetonatingBombs,

        /// <summary>
        /// Board is no longer interactable, but dance steps will light up to illustrate the score we have just achieved
        /// </summary>
        NoBoardStepTiles,
    }

    /// <summary>
    /// Any of these three left unassigned in the inspector is found by type in Start.
    /// </summary>
    public Match3Script m_match3Script;
    public CoreTopPanelScript m_coreTopPanelScript;
    public DanceControl m_danceControl;

    /// <summary>
    /// Objects in these arrays are hidden on entering GeneratingBombs, DetonatingBombs and
    /// NoBoardStepTiles respectively; null arrays and null entries are skipped.
    /// </summary>
    [Space(10)]
    public GameObject[] m_objectsToDisable1_BombGeneration;
    public GameObject[] m_objectsToDisable2_BombDetonation;
    public GameObject[] m_objectsToDisable3_NoBoardStepTile;

    /// <summary>
    /// Seconds between spent moves while bombs are generated, and between step tile activations
    /// afterwards.
    /// </summary>
    [Space(10)]
    public float m_moveCounterInterval = 1.0f;

    public int m_tileCollectionMultiplier = 3;

    /// <summary>
    /// Number of particles placed along each board edge, so four times this many are spawned.
    /// </summary>
    public int m_particlesPerSide = 16;

    /// <summary>
    /// Starts as Idle, the enum's first value, so a fresh component accepts BeginMovesCountdown.
    /// </summary>
    private EndGameState m_endGameState;
    /// <summary>
    /// Not reset when GeneratingBombs hands over to NoBoardStepTiles, so it is already past the
    /// interval when step tiles begin and the first tile can light on the first frame the dance is
    /// idle.
    /// </summary>
    private float m_moveTimer;
    /// <summary>
    /// Replaced each time GeneratingBombs is entered and may hold fewer indices than there are
    /// remaining moves.
    /// </summary>
    private List<int> m_indicesForBombs;
    private int m_bombCounter;
    /// <summary>
    /// While this is true, Delay never advances to GeneratingBombs.
    /// </summary>
    private bool m_truncatedFtue;

    private List<ParticleSystem> m_boardEdgeParticles = new List<ParticleSystem>();

    private float m_timeInState;

    void Start()
    {
        if (m_match3Script == null)
        {
            m_match3Script = GameObject.FindObjectOfType<Match3Script>();
        }
        if (m_coreTopPanelScript == null)
        {
            m_coreTopPanelScript = GameObject.FindObjectOfType<CoreTopPanelScript>();
        }
        if (m_danceControl == null)
        {
            m_danceControl = GameObject.FindObjectOfType<DanceControl>();
        }
    }

    /// <summary>
    /// Calls made while a sequence is running are ignored because the state is no longer Idle.
    /// Activating the object is what lets Update drive the countdown.
    /// </summary>
    public void BeginMovesCountdown(bool truncatedFtue)
    {
        if (m_endGameState == EndGameState.Idle)
        {
            m_truncatedFtue = truncatedFtue;

            this.gameObject.SetActive(true);
            StepTilesObjective.EndGameControlled = true;

            SetState(EndGameState.Delay);

            AkSoundEngine.PostEvent("Match3DanceTime", WwiseAudioEvent.DefaultSoundObject);
        }
    }

    /// <summary>
    /// Entry actions run before the new state is stored, and the time in state restarts at zero;
    /// Idle and Delay have no entry actions.
    /// </summary>
    private void SetState(EndGameState newState)
    {
        switch (newState)
        {
            case EndGameState.GeneratingBombs:
                SpawnSurroundParticles();

                m_indicesForBombs = m_match3Script.DetermineEndgameBombPlacements();

                if (m_objectsToDisable1_BombGeneration != null)
                {
                    foreach (var obj in m_objectsToDisable1_BombGeneration)
                    {
                        if (obj != null)
                        {
                            obj.SetActive(false);
                        }
                    }
                }

                break;
            case EndGameState.DetonatingBombs:
                if (m_objectsToDisable2_BombDetonation != null)
                {
                    foreach (var obj in m_objectsToDisable2_BombDetonation)
                    {
                        if (obj != null)
                        {
                            obj.SetActive(false);
                        }
                    }
                }

                m_match3Script.DetonateEndGameBombs(m_tileCollectionMultiplier);
                break;
            case EndGameState.NoBoardStepTiles:
                BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.Match3EndGame);
            
                // Give the UI to a more persistent parent
                m_coreTopPanelScript.ReparentFansUI();

                AkSoundEngine.PostEvent("Match3Results", WwiseAudioEvent.DefaultSoundObject);
                AkSoundEngine.PostEvent("Match3ShowTransition", WwiseAudioEvent.DefaultSoundObject);

                if (m_objectsToDisable3_NoBoardStepTile != null)
                {
                    foreach (var obj in m_objectsToDisable3_NoBoardStepTile)
                    {
                        if (obj != null)
                        {
                            obj.SetActive(false);
                        }
                    }
                }

                StepTilesObjective.InEndGame = true;
                break;
            default:
                break;
        }

        m_endGameState = newState;
        m_timeInState = 0;
    }

    void Update()
    {
        m_timeInState += Time.deltaTime;

        switch (m_endGameState)
        {
            case EndGameState.Idle:
                break;
            case EndGameState.Delay:
                // Waits for any active swoosh to finish, and stays here for a truncated FTUE.
                if (!SwooshScript.SwooshActive && !m_truncatedFtue)
                {
                    SetState(EndGameState.GeneratingBombs);
                }
                break;
            case EndGameState.GeneratingBombs:
                UpdateGeneratingBombs();
                break;
            case EndGameState.DetonatingBombs:
                UpdateDetonatingBombs();
                break;
            case EndGameState.NoBoardStepTiles:
                UpdateNoMoveStepTiles();
                break;
        }
    }

    private void UpdateGeneratingBombs()
    {
        int moves = m_coreTopPanelScript.GetMovesRemaining();

        bool danceIsIdle = m_danceControl.IsInIdle();

        m_moveTimer += Time.deltaTime;
        // The timer resets only when a move is spent, so once moves reach zero it stays past the
        // interval and the flying-bomb check runs every frame.
        if (m_moveTimer >= m_moveCounterInterval)
        {
            if (moves > 0)
            {
                m_moveTimer = 0.0f;

                m_coreTopPanelScript.DecreaseMovesRemaining();

                if (m_bombCounter < m_indicesForBombs.Count)
                {
                    int tileIndex = m_indicesForBombs[m_bombCounter];
                    int combo = m_match3Script.BeginEndGameBomb(tileIndex);
                
                    // Clamps the combo to 0..5 before passing it to the dance, e.g. -1 becomes 0
                    // and 7 becomes 5.
                    if (combo < 0)
                    {
                        combo = 0;
                    }
                    if (combo >= 5)
                    {
                        combo = 5;
                    }

                    m_danceControl.TrainingMatch(combo);

                    m_bombCounter++;

                    // Called after the increment, so the first bomb plays sound 1.
                    PlayRemainingMoveSound(m_bombCounter);
                }
                else
                {
                    // Because unexpected things can happen, it is possible to have not put a bomb out for every move
                    // if that happens, allow the game to only wait for half intervals rather than the full intervals
                    m_moveTimer = m_moveCounterInterval * 0.5f;
                }
            }
            else
            {
                // Detonation waits until every flying bomb has landed.
                if (m_match3Script.FlyingBombsInFlight == 0)
                {
                    SetState(EndGameState.DetonatingBombs);
                }
            }
        }
    }

    private void UpdateDetonatingBombs()
    {
        // Step tiles begin only once the board is idle after the detonations.
        if (m_match3Script.IsBoardIdle())
        {
            SetState(EndGameState.NoBoardStepTiles);
        }
    }

    private void UpdateNoMoveStepTiles()
    {
        m_moveTimer += Time.deltaTime;

        // Called every frame in this state, so the particles start stopping as soon as step tiles
        // begin; its result only decides when the game may end.
        bool haltingParticles = HaltSurroundParticles();

        bool danceIsIdle = m_danceControl.IsInIdle();
        if (m_moveTimer >= m_moveCounterInterval)
        {
            if (danceIsIdle)
            {
                // A successful activation restarts the interval. When no full tile is left, the
                // game ends only once the particles have halted.
                if (ActivateMove())
                {
                    m_moveTimer = 0.0f;
                }
                else if (haltingParticles)
                {
                    // Only end the game once the particles have been halted
                    EndGameComplete();
                }
            }
        }
    }

    /// <summary>
    /// Picks a random full step tile and plays its special animation. The first pass counts full
    /// tiles up to the first greyed-out one. The second pass walks the whole array, counting full
    /// tiles until it reaches the chosen ordinal. For full, empty, full, greyed-out, two are
    /// available, and ordinal 1 selects index 2. Returns false when none are full.
    /// </summary>
    private bool ActivateMove()
    {
        // First determine how many steps are available
        int numActive = 0;
        int numAvailable = 0;
        for (; numActive < m_coreTopPanelScript.m_stepTileObjectives.Length; numActive++)
        {
            if (m_coreTopPanelScript.m_stepTileObjectives[numActive].IsGreyedOut())
            {
                // Found the last one
                break;
            }

            if (m_coreTopPanelScript.m_stepTileObjectives[numActive].IsFull())
            {
                numAvailable++;
            }
        }

        // Determine how many are lit up on this move
        if (numAvailable == 0)
        {
            return false;
        }

        // Integer Random.Range excludes its maximum, giving an ordinal from 0 to numAvailable - 1.
        int activateIndex = Random.Range(0, numAvailable);

        numAvailable = 0;
        for (numActive = 0; numActive < m_coreTopPanelScript.m_stepTileObjectives.Length; numActive++)
        {
            if (m_coreTopPanelScript.m_stepTileObjectives[numActive].IsFull())
            {
                if (numAvailable == activateIndex)
                {
                    m_danceControl.TrainingPlaySpecialAnimation(numActive, true);

                    var step = m_coreTopPanelScript.m_stepTileObjectives[numActive];
                    step.Activate(false, false, false);

                    return true;
                }

                numAvailable++;
            }
        }

        return false;
    }

    /// <summary>
    /// Lays particles on a lattice from 0 to m_particlesPerSide. With 16, the bottom edge gets x
    /// 0..15 at y 0, the right edge x 16 with y 0..15, the top edge y 16 with x 1..16, and the left
    /// edge x 0 with y 1..16. Each corner is placed exactly once, for 64 particles.
    /// </summary>
    private void SpawnSurroundParticles()
    {
        var effectManager = m_match3Script.m_particleEffectManager;

        for (int i = 0; i < m_particlesPerSide; i++)
        {
            SpawnSurroundParticle(effectManager, (i), 0);
            SpawnSurroundParticle(effectManager, m_particlesPerSide, (i));
            SpawnSurroundParticle(effectManager, (i + 1), m_particlesPerSide);
            SpawnSurroundParticle(effectManager, 0, (i+1));
        }
    }

    private void SpawnSurroundParticle(ParticleEffectManager effectManager, int x, int y)
    {
        // Scales a lattice coordinate to board units, e.g. x 8 of 16 on an 8-wide grid gives 4.
        float boardX = ((float)x / (float)m_particlesPerSide) * m_match3Script.m_gridWidth;
        float boardY = ((float)y / (float)m_particlesPerSide) * m_match3Script.m_gridHeight;

        // Board units become world space through the static tile spacing and origin. The match-3
        // camera then turns that into the screen position the particle manager receives.
        Vector3 tilePosition = new Vector3(boardX * TileScript.m_tileInterval.x + TileScript.m_tileOrigin.x, boardY * TileScript.m_tileInterval.y + TileScript.m_tileOrigin.y, 0.0f);
        Vector3 particlePosition = m_match3Script.m_match3Camera.WorldToScreenPoint(tilePosition);

        var newParticle = effectManager.OutsideBoardParticle(particlePosition, ParticleEffectManager.EffectType.BoardEdgeFront);

        m_boardEdgeParticles.Add(newParticle);
    }

    /// <summary>
    /// Returns true at once when the list is empty. Otherwise each call sets every particle to
    /// eight times speed and stops those still playing. Only when none is playing or alive are all
    /// of them destroyed and the list cleared, so it returns false at least on the frame it stops
    /// them. Null entries are skipped.
    /// </summary>
    private bool HaltSurroundParticles()
    {
        if (m_boardEdgeParticles.Count == 0)
        {
            return true;
        }

        bool allStopped = true;
        foreach (var edgePart in m_boardEdgeParticles)
        {
            if (edgePart != null)
            {
                edgePart.playbackSpeed = 8;

                if (edgePart.isPlaying)
                {
                    edgePart.Stop();
                    allStopped = false;
                }
                else if (edgePart.IsAlive())
                {
                    allStopped = false;
                }
            }
        }

        if (allStopped)
        {
            foreach (var edgePart in m_boardEdgeParticles)
            {
                if (edgePart != null)
                {
                    Destroy(edgePart.gameObject);
                }
            }
            m_boardEdgeParticles.Clear();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Counts up to eight each post their own numbered event, while higher counts reuse the eighth;
    /// e.g. bomb 3 posts the event ending in 3, and bomb 12 the one ending in 8.
    /// </summary>
    private void PlayRemainingMoveSound(int bombCount)
    {
        string bombCountStr = bombCount.ToString();
        const int NumRemainingMoveSounds = 8; //Sound shared between all animations after this point in the sequence

        if (bombCount <= NumRemainingMoveSounds)
        {
            AkSoundEngine.PostEvent("ui_ECL_remainingMoves_pop_" + bombCountStr, WwiseAudioEvent.DefaultSoundObject);
        }
        else
        {
            AkSoundEngine.PostEvent("ui_ECL_remainingMoves_pop_" + NumRemainingMoveSounds, WwiseAudioEvent.DefaultSoundObject);
        }
    }

    /// <summary>
    /// Sets Idle directly rather than through SetState, so no entry actions run. Deactivating the
    /// object stops Update until BeginMovesCountdown activates it again.
    /// </summary>
    private void EndGameComplete()
    {
        m_match3Script.OutOfMoves();

        m_endGameState = EndGameState.Idle;
        m_bombCounter = 0;
        m_moveTimer = 0.0f;

        this.gameObject.SetActive(false);
    }
}
