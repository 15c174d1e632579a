/*
 * Runs the board's bomb logic on three per-tile arrays indexed as x + width * y. m_tileColours
 * packs a tile's colour with its bomb and trigger bits, m_changes holds pending TileFlag bits, and
 * m_changeTimes holds when each change takes effect. SetBombsOff keeps firing the earliest pending
 * bomb, and handlers such as CBomb flag more tiles with times, so chains resolve in time order.
 * ConvertBomb turns Make flags into bomb bits, either for the whole board through ConvertBombs or
 * for one tile when a flying bomb lands. Booster and end-of-game bombs fly as particles, counted
 * in FlyingBombsInFlight, and coroutines convert their tiles once the flight time has passed.
 */
using AkUtilities;
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BRIBERO;


public partial class Match3Script : MonoBehaviour
{

    /// <summary>
    /// Computed once, when the class initializes, by hashing the name "Train" into the numeric ID
    /// form that the sound engine's ID-based calls accept.
    /// </summary>
    public static uint AUDIOSTATE_TRAINING = AkUtilities.ShortIDGenerator.Compute("Train");

    /// <summary>
    /// Static, so every Match3Script instance shares this one flag instead of each board having its
    /// own.
    /// </summary>
    public static bool m_tileLandSndDone = false;

    /// <summary>
    /// Phases the board moves through; DetonateEndGameBombs forces Checking, and both idle queries
    /// test for Idle.
    /// </summary>
    public enum GridState
    {
        Idle,
        Swapping,
        Checking,
        Removing,
        FallDelay,
        Falling,
        Shuffling
    }

    /// <summary>
    /// Per-tile bit flags stored in m_changes. Each value is a distinct power of two, so several
    /// can sit on one tile, and MakeAnyB is the union of the four Make flags, so one mask test
    /// detects any pending bomb conversion.
    /// </summary>
    enum TileFlag
    {
        Clear = 0x0,
        Moving = 0x1,
        Removed = 0x2,
        MakeHB = 0x4,
        MakeVB = 0x8,
        MakeCB = 0x10,
        BombProcessed = 0x20,
        BombHVSwap = 0x40,
        BombToDetonate = 0x80,
        RemovedByBomb = 0x100,
        Merging = 0x200,
        MakeXB = 0x400,
        HBEffect = 0x800,
        VBEffect = 0x1000,
        XBEffect = 0x2000,
        Marked = 0x4000,
        Frozen = 0x8000,
        AnyCBEffect = 0x10000,
        StillCounts = 0x20000,
        MakeAnyB = MakeCB | MakeXB | MakeHB | MakeVB,
    }

    /// <summary>
    /// Fires the bomb at (bombX, bombY) according to the trigger bits on its own tile. The
    /// destroy-all trigger removes every tile that does not carry that trigger itself. The H and V
    /// triggers turn each same-colour plain tile into a random H or V bomb set to go off, and the X
    /// trigger does the same with X bombs. The colour trigger removes each same-colour tile, and
    /// existing bombs of that colour are queued to detonate instead of replaced.
    /// </summary>
    private void CBomb(int bombX, int bombY, float startDelay)
    {
        int bombColour = this.GetColour(bombX, bombY);
        // Targets act after the bomb tile: with startDelay 0.2 and a board delay of 0.3, the bomb
        // tile is removed at 0.2 and its targets at 0.5.
        float bombStartTime = startDelay + m_boardLifeParameters.m_colourBombDestructionDelay;

        int tileIndex = bombX + (m_gridWidth * bombY);

        for (int tileY = 0; tileY < m_gridHeight; tileY++)
        {
            for (int tileX = 0; tileX < m_gridWidth; tileX++)
            {
                int colTileIndex = tileX + (m_gridWidth * tileY);

                // Read from the bomb's tile, not the scanned one, so it is the same on every pass;
                // when it is zero no branch runs and only the bomb tile itself is removed below.
                int colourBombColourType = m_tileColours[tileIndex] & m_TriggerBombBitMask;

                if (colourBombColourType != 0)
                {
                    // The bomb's own tile is skipped here and handled after the scan.
                    if (tileX != bombX || tileY != bombY)
                    {
                        if (colourBombColourType == m_CBTriggerDestroyAllBit)
                        {
                            int destroyBombType = m_tileColours[colTileIndex] & m_TriggerBombBitMask;
                            // Tiles that carry the destroy-all trigger themselves are spared.
                            if (destroyBombType != m_CBTriggerDestroyAllBit)
                            {
                                this.DestroyTileByCB(tileX, tileY, bombStartTime);
                            }

                        }
                        else if (this.GetColour(tileX, tileY) == bombColour)
                        {
                            // Every same-colour branch below leaves tiles for which IsTileCB is
                            // true untouched.
                            if (colourBombColourType == m_CBTriggerHBombBit || colourBombColourType == m_CBTriggerVBombBit)
                            {
                                if (this.IsTileCB(colTileIndex) == false)
                                {
                                    if (this.IsTileAnyBomb(colTileIndex))
                                    {
                                        // An existing bomb keeps its type and its other flags,
                                        // since these are OR-ed in; it is only queued to detonate
                                        // and be removed.
                                        m_changes[colTileIndex] |= (TileFlag.BombToDetonate | TileFlag.Removed);
                                    }
                                    else
                                    {
                                        // Even split between the two axes: a draw of 0.31 gives
                                        // MakeHB, and 0.5 or above gives MakeVB.
                                        float found = this.GetRandom(0.0f, 1.0f);
                                        TileFlag bombType;

                                        if (found < 0.5f)
                                        {
                                            bombType = (TileFlag.MakeHB | TileFlag.Removed | TileFlag.BombToDetonate);
                                        }
                                        else
                                        {
                                            bombType = (TileFlag.MakeVB | TileFlag.Removed | TileFlag.BombToDetonate);
                                        }

                                        // Cleared first so no earlier flag survives; a leftover
                                        // MakeCB would otherwise win, because ConvertBomb checks
                                        // MakeCB before MakeHB.
                                        m_changes[colTileIndex] = TileFlag.Clear;
                                        m_changes[colTileIndex] |= bombType;
                                    }
                                    // SetBombsOff compares this delayed time to pick which bomb
                                    // fires next.
                                    m_changeTimes[colTileIndex] = bombStartTime;
                                }
                            }
                            else if (colourBombColourType == m_CBTriggerXBombBit)
                            {
                                if (this.IsTileCB(colTileIndex) == false)
                                {
                                    if (this.IsTileAnyBomb(colTileIndex))
                                    {
                                        m_changes[colTileIndex] |= (TileFlag.BombToDetonate | TileFlag.Removed);
                                    }
                                    else
                                    {
                                        m_changes[colTileIndex] = TileFlag.Clear;
                                        m_changes[colTileIndex] |= (TileFlag.MakeXB | TileFlag.Removed | TileFlag.BombToDetonate);
                                        m_changeTimes[colTileIndex] = bombStartTime;
                                    }
                                }
                            }
                            else if (colourBombColourType == m_CBTriggerColourBit)
                            {
                                if (this.IsTileCB(colTileIndex) == false)
                                {
                                    this.DestroyTileByCB(tileX, tileY, bombStartTime);
                                }
                            }
                        }
                    }
                }
            }
        }

        int triggerBombType = m_tileColours[tileIndex] & m_TriggerBombBitMask;

        // For the H, V and X triggers, the tile's trigger bits are swapped for the colour trigger
        // bit before removal. The colour trigger, the destroy-all trigger and no trigger all fall
        // to the default and keep their bits.
        switch (triggerBombType)
        {
            case m_CBTriggerHBombBit:
            case m_CBTriggerVBombBit:
            case m_CBTriggerXBombBit:
                m_tileColours[tileIndex] &= ~m_TriggerBombBitMask;
                m_tileColours[tileIndex] |= m_CBTriggerColourBit;
                m_changes[tileIndex] |= TileFlag.Removed;
                m_changeTimes[tileIndex] = startDelay;
                break;

            default:
                m_changes[tileIndex] |= TileFlag.Removed;
                m_changeTimes[tileIndex] = startDelay;
                break;
        }
    }

    /// <summary>
    /// Schedules a tile's removal from CBomb and keeps the earliest time. A tile already removed at
    /// 0.8 that is hit at 0.5 moves to 0.5 and gains RemovedByBomb, while one already removed at
    /// 0.3 keeps 0.3 and gains nothing. A tile not yet removed takes both flags and the given time.
    /// Any bomb tile that is hit is also queued to detonate, so SetBombsOff continues the chain
    /// from it.
    /// </summary>
    private void DestroyTileByCB(int x, int y, float destroyTargetTime)
    {
        int tileIndex = x + (m_gridWidth * y);

        if ((m_changes[tileIndex] & TileFlag.Removed) != 0)
        {
            if (m_changeTimes[tileIndex] > destroyTargetTime)
            {
                m_changeTimes[tileIndex] = destroyTargetTime;
                m_changes[tileIndex] |= TileFlag.RemovedByBomb;
                // Undoes any axis swap so that, when this line bomb fires, SetBombsOff uses its
                // own axis.
                this.SetBombSwap(x, y, false);
            }
        }
        else
        {
            m_changes[tileIndex] |= TileFlag.Removed;
            m_changes[tileIndex] |= TileFlag.RemovedByBomb;
            m_changeTimes[tileIndex] = destroyTargetTime;
        }

        if ((this.IsTileAnyBomb(tileIndex)))
        {
            m_changes[tileIndex] |= TileFlag.BombToDetonate;
        }
    }

    /// <summary>
    /// Sets or clears the axis swap on a tile. BombHVSwap makes SetBombsOff fire a horizontal bomb
    /// vertically and the reverse, and the sprite is switched to match the axis it will fire along.
    /// Asking for the state the tile already has does nothing, including no sprite call. For tiles
    /// whose bomb bits are neither horizontal nor vertical, only the flag changes.
    /// </summary>
    private void SetBombSwap(int x, int y, bool swap)
    {
        int tileIndex = x + (m_gridWidth * y);
        bool currentValue = ((m_changes[tileIndex] & TileFlag.BombHVSwap) != 0);

        if (swap == currentValue)
        {
            return;
        }

        int colour = (this.GetColour(x, y));
        GameObject clicked = m_tiles[tileIndex];

        if (swap == true)
        {
            m_changes[tileIndex] |= TileFlag.BombHVSwap;
            switch (m_tileColours[tileIndex] & m_BombMaskBits)
            {
                case m_BombHorizontalBits:
                    m_tileScripts[tileIndex].SetSprite(m_spriteReference.m_verticalBomb[colour], false);
                    break;
                case m_BombVerticalBits:
                    m_tileScripts[tileIndex].SetSprite(m_spriteReference.m_horizontalBomb[colour], false);
                    break;
                default:
                    //use default case to avoid compilation warning.
                    break;
            }
        }
        else
        {
            m_changes[tileIndex] &= ~TileFlag.BombHVSwap ;
            switch (m_tileColours[tileIndex] & m_BombMaskBits)
            {
                case m_BombHorizontalBits:
                    m_tileScripts[tileIndex].SetSprite(m_spriteReference.m_horizontalBomb[colour], false);
                    break;
                case m_BombVerticalBits:
                    m_tileScripts[tileIndex].SetSprite(m_spriteReference.m_verticalBomb[colour], false);
                    break;
                default:
                    //use default case to avoid compilation warning.
                    break;
            }
        }

    }

    /// <summary>
    /// Resolves pending bombs one at a time in time order. Each pass looks for tiles that are
    /// flagged BombToDetonate or carry trigger bits, also have bomb bits, and are not yet
    /// BombProcessed, then fires the one with the smallest change time. Firing can flag more tiles,
    /// so passes repeat until one finds nothing; bombs at 0.4 and 0.1 fire as 0.1, then 0.4, then
    /// anything they queued. Returns true when at least one bomb fired.
    /// </summary>
    private bool SetBombsOff()
    {
        bool bombsActivated = true;
        bool hasActivated = false;
        bool hasColBomb = false;
        bool hasLineBomb = false;
        bool hasDeepLineBomb = false;

        while (bombsActivated)
        {
            bombsActivated = false;

            float closestBombTime = float.MaxValue;
            int closestBombIndexX = 0;
            int closestBombIndexY = 0;

            for (int y = 0; y < m_gridHeight; y++)
            {
                for (int x = 0; x < m_gridWidth; x++)
                {
                    int index = x + (m_gridWidth * y);

                    if ((m_changes[index] & TileFlag.BombToDetonate) != 0 || (m_tileColours[index] & m_TriggerBombBitMask) != 0)
                    {
                        if ((m_changes[index] & TileFlag.BombProcessed) == 0)
                        {
                            if ((m_tileColours[index] & m_BombMaskBits) != 0)
                            {
                                // Strict comparison: on equal times, the first tile in row-major
                                // order from y = 0 wins.
                                if (m_changeTimes[index] < closestBombTime)
                                {
                                    closestBombTime = m_changeTimes[index];
                                    closestBombIndexX = x;
                                    closestBombIndexY = y;
                                    bombsActivated = true;
                                    hasActivated = true;
                                }
                            }
                        }
                    }
                }
            }

            if (bombsActivated)
            {
                int bombIndex = closestBombIndexX + (m_gridWidth * closestBombIndexY);
                // Marked before the handler runs, so later passes skip this tile even though
                // handlers such as CBomb write to its flags.
                m_changes[bombIndex] |= TileFlag.BombProcessed;
                switch (m_tileColours[bombIndex] & m_BombMaskBits)
                {
                    case m_BombHorizontalBits:
                        // A swapped horizontal bomb fires as a vertical one, matching the sprite
                        // that SetBombSwap shows.
                        if ((m_changes[bombIndex] & TileFlag.BombHVSwap) == 0)
                        {
                            this.HBomb(closestBombIndexX, closestBombIndexY, closestBombTime);
                        }
                        else
                        {
                            this.VBomb(closestBombIndexX, closestBombIndexY, closestBombTime);
                        }

                        hasLineBomb = true;
                        break;

                    case m_BombVerticalBits:
                        if ((m_changes[bombIndex] & TileFlag.BombHVSwap) == 0)
                        {
                            this.VBomb(closestBombIndexX, closestBombIndexY, closestBombTime);
                        }
                        else
                        {
                            this.HBomb(closestBombIndexX, closestBombIndexY, closestBombTime);
                        }

                        hasLineBomb = true;
                        break;

                    case m_BombCornerBits:
                        this.XBomb(closestBombIndexX, closestBombIndexY, closestBombTime, 1);
                        hasDeepLineBomb = true;
                        break;

                    case m_BombColourBits :
                        this.CBomb(closestBombIndexX, closestBombIndexY, closestBombTime);
                        hasColBomb = true;
                        break;

                    default :
                        break;
                }

            }
        }

        // Sounds are posted once per call, after the whole chain, however many bombs fired; the
        // corner-bomb case is the one that posts the line powerup event.
        if(hasColBomb)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_powerup_colour", gameObject);
        }

        if (hasDeepLineBomb)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_powerup_line", gameObject);
        }

        return hasActivated;
    }

    /// <summary>
    /// Turns a pending Make flag into bomb bits in m_tileColours, keeping only the colour bits
    /// selected by m_threatColourIndex, so any trigger bits are dropped. The order of precedence is
    /// MakeCB, MakeHB, MakeXB, then vertical, which only MakeVB can reach since MakeAnyB was set.
    /// The Make flags stay in m_changes, and visuals run here only when createdBySuperCakeTime is
    /// true. Returns whether the tile was converted.
    /// </summary>
    bool ConvertBomb(int tileIndex, bool createdBySuperCakeTime)
    {
        if ((m_changes[tileIndex] & TileFlag.MakeAnyB) != 0)
        {
            int colourType = m_tileColours[tileIndex] & m_threatColourIndex;

            if ((m_changes[tileIndex] & TileFlag.MakeCB) != 0)
            {
                m_tileColours[tileIndex] = colourType | m_BombColourBits;
            }
            else if ((m_changes[tileIndex] & TileFlag.MakeHB) != 0)
            {
                m_tileColours[tileIndex] = colourType | m_BombHorizontalBits;
            }
            else if ((m_changes[tileIndex] & TileFlag.MakeXB) != 0)
            {
                m_tileColours[tileIndex] = colourType | m_BombCornerBits;
            }
            else
            {
                m_tileColours[tileIndex] = colourType | m_BombVerticalBits;
            }

            if (createdBySuperCakeTime)
            {
                ConvertBombEffects(tileIndex, createdBySuperCakeTime);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the look of a new bomb, using the same flag precedence as ConvertBomb, after
    /// clearing the tile's countdown sprite and threat. With createdBySuperCakeTime the sprite is
    /// swapped at once and a particle effect plays at the tile. Otherwise the tile takes its new
    /// colour bits and runs its become-bomb animation.
    /// </summary>
    void ConvertBombEffects(int tileIndex, bool createdBySuperCakeTime)
    {
        ParticleEffectManager.EffectType bombEffect = ParticleEffectManager.EffectType.None;
        GameObject tileObject = m_tiles[tileIndex];
        int colourType = m_tileColours[tileIndex] & m_threatColourIndex;
        Sprite bombSprite = null;
        Sprite normalSprite = m_spriteReference.m_normal[colourType];

        if ((m_changes[tileIndex] & TileFlag.MakeCB) != 0)
        {
            bombSprite = m_spriteReference.m_colourBomb[colourType];
            bombEffect = ParticleEffectManager.EffectType.CreateCBomb;
            
            // set the multiplier to 1
            TileScript tileMatScript = tileObject.GetComponent<TileScript>();
            // The MakeCB case also resets the tile's multiplier to 1.
            tileMatScript.SetMultiplier(1);
        }
        else if ((m_changes[tileIndex] & TileFlag.MakeHB) != 0)
        {
            bombSprite = m_spriteReference.m_horizontalBomb[colourType];
            bombEffect = ParticleEffectManager.EffectType.CreateHBomb;
        }
        else if ((m_changes[tileIndex] & TileFlag.MakeXB) != 0)
        {
            bombSprite = m_spriteReference.m_cornerBomb[colourType];
            bombEffect = ParticleEffectManager.EffectType.CreateXBomb;
        }
        else
        {
            bombSprite = m_spriteReference.m_verticalBomb[colourType];
            bombEffect = ParticleEffectManager.EffectType.CreateVBomb;
        }

        m_tileScripts[tileIndex].SetCountdownSprite(null);
        // Clears the tile's threat by assigning a Threat with every field at its default.
        m_tileScripts[tileIndex].SetThreat(default(Threat));

        if (bombSprite != null)
        {
            if (createdBySuperCakeTime)
            {
                m_tileScripts[tileIndex].SetSprite(bombSprite, false);
            }
            else
            {
                m_tileScripts[tileIndex].TileColour = m_tileColours[tileIndex];
                m_tileScripts[tileIndex].BeginBecomeBomb(bombSprite, bombEffect);
            }
        }

        // Plays the creation sound once per batch; ConvertBombs and FlyingBombCoroutine reset the
        // flag afterwards.
        if (m_hasAudioBombCreated==false)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_powerup_created", gameObject);
            m_hasAudioBombCreated = true;
        }

        if (createdBySuperCakeTime && bombEffect != ParticleEffectManager.EffectType.None)
        {
            Vector3 position = m_tiles[tileIndex].transform.position;
            Color colour = m_particleEffectManager.GetTileColour(GetColour(tileIndex));
            m_particleEffectManager.TileEffect(bombEffect, position, colour, m_tiles[tileIndex]);
        }
    }

    /// <summary>
    /// Converts every tile with a pending Make flag and returns how many were converted, which is 0
    /// when there are none. Resetting the audio flag afterwards lets the next batch play its
    /// creation sound again.
    /// </summary>
    int ConvertBombs(bool createdBySuperCakeTime)
    {
        int counter = 0;

        for (int tileIndex = 0; tileIndex < (m_gridHeight * m_gridWidth); tileIndex++)
        {
            if ( this.ConvertBomb(tileIndex, createdBySuperCakeTime))
            {
                 counter++;
            }
        }
        m_hasAudioBombCreated = false;

        return counter;
    }

    /// <summary>
    /// Picks random distinct tiles for end-of-game bombs, one per remaining move, from tiles with
    /// no bomb bits that are not threats. With 3 moves and 10 candidates it returns 3 indices; with
    /// 5 moves and 2 candidates it returns 2; with 0 moves it returns an empty list.
    /// </summary>
    public List<int> DetermineEndgameBombPlacements()
    {
        List<int> validIndices = new List<int>();
        List<int> outputList = new List<int>();

        for (int tileY = 0; tileY < m_gridHeight; tileY++)
        {
            for (int tileX = 0; tileX < m_gridWidth; tileX++)
            {
                int tileIndex = tileX + (m_gridWidth * tileY);
                int tileColour = m_tileColours[tileIndex];

                if ((tileColour & m_BombMaskBits) == 0)
                {
                    if (!IsTileThreat(tileIndex))
                    {
                        validIndices.Add(tileIndex);
                    }
                }
            }
        }

        int movesRemaining = m_topPanelScript.GetMovesRemaining();

        while (movesRemaining > 0 && validIndices.Count > 0)
        {
            // On the UnityEngine path the int overload excludes max, so the pick lies in
            // 0..Count-1.
            int indexIntoValidIndices = this.GetRandom(0, validIndices.Count);
            int tileIndex = validIndices[indexIntoValidIndices];
            outputList.Add(tileIndex);
            movesRemaining--;
            // Removing the pick is what keeps a tile from being chosen twice.
            validIndices.RemoveAt(indexIntoValidIndices);
        }

        return outputList;
    }

    /// <summary>
    /// Launches a booster from sourceObject to a tile and counts it in FlyingBombsInFlight. A
    /// particle flies toward the tile's screen position, and a coroutine converts the tile once the
    /// particle's total time has passed. The colour is clamped only for the sprite and the return
    /// value; the particle tint uses the raw colour.
    /// </summary>
    public int BeginDressBomb(GameObject sourceObject, int gridIndex, Booster.BoosterType boosterType)
	{
        FlyingBombsInFlight += 1;

		int colourType = GetColour(gridIndex);
		// With 6 mappings, colour 7 becomes 5.
		if(colourType >= this.m_colourMappings.Length)
			colourType = this.m_colourMappings.Length - 1;

		SpriteRenderer tileSprite = this.m_tiles[gridIndex].GetComponent<SpriteRenderer>();
        Sprite finalBoosterSprite = this.GetBoosterSprite(colourType, boosterType);
        Vector3 mainMenuStartWorldPosition = this.m_match3Camera.WorldToScreenPoint(this.m_tiles[gridIndex].transform.position);
        Color colour = this.m_particleEffectManager.GetTileColour(GetColour(gridIndex));
        ParticleEffectManager.MovingParticle mp = m_particleEffectManager.DressBombParticle(sourceObject, mainMenuStartWorldPosition, colour, GetColour(gridIndex), tileSprite, finalBoosterSprite);

        // Hosted on OffNodeCoroutine.Instance rather than this component, so the landing and the
        // counter decrement depend on that object staying active.
        OffNodeCoroutine.Instance.StartCoroutine(this.FlyingBombCoroutine(gridIndex, boosterType, mp.m_totalTime));
        return colourType;
	}

    /// <summary>
    /// Flies a multiplier to a tile the way BeginDressBomb does, ending on the normal sprite for
    /// colourIndex with no clamping, and lands through FlyingMultiplierCoroutine.
    /// </summary>
    public void BeginFlyingMultiplier(GameObject sourceObject, int gridIndex, int colourIndex)
    {
        FlyingBombsInFlight += 1;

        SpriteRenderer tileSprite = m_tiles[gridIndex].GetComponent<SpriteRenderer>();
        Sprite finalBoosterSprite = m_spriteReference.m_normal[colourIndex];
        Vector3 mainMenuStartWorldPosition = m_match3Camera.WorldToScreenPoint(m_tiles[gridIndex].transform.position);
        Color colour = m_particleEffectManager.GetTileColour(GetColour(gridIndex));
        ParticleEffectManager.MovingParticle mp = m_particleEffectManager.DressBombParticle(sourceObject, mainMenuStartWorldPosition, colour, GetColour(gridIndex), tileSprite, finalBoosterSprite);

        OffNodeCoroutine.Instance.StartCoroutine(FlyingMultiplierCoroutine(gridIndex, mp.m_totalTime));
    }

    /// <summary>
    /// Flies an end-of-game line bomb to a tile through EndBombParticle, with no source object but
    /// the same clamp, flight and landing as BeginDressBomb.
    /// </summary>
    public int BeginEndGameBomb(int gridIndex)
    {
        FlyingBombsInFlight += 1;

        int colourType = GetColour(gridIndex);
        if (colourType >= this.m_colourMappings.Length)
        {
            colourType = this.m_colourMappings.Length - 1;
        }

        //Choosing a random Line clear bomb
        Booster.BoosterType bT = Booster.BoosterType.HorizontalBomb;
        // A draw above 0.5 gives a vertical bomb; exactly 0.5 or below stays horizontal.
        if (GetRandom(0.0f, 1.0f) > 0.5f)
        {
            bT = Booster.BoosterType.VerticalBomb;
        }

        SpriteRenderer tileSprite = m_tiles[gridIndex].GetComponent<SpriteRenderer>();
        Sprite finalBoosterSprite = GetBoosterSprite(colourType, bT);
        Vector3 mainMenuStartWorldPosition = m_match3Camera.WorldToScreenPoint(m_tiles[gridIndex].transform.position);
        Color colour = m_particleEffectManager.GetTileColour(GetColour(gridIndex));
        ParticleEffectManager.MovingParticle mp = m_particleEffectManager.EndBombParticle(mainMenuStartWorldPosition, colour, GetColour(gridIndex), tileSprite, finalBoosterSprite);

        OffNodeCoroutine.Instance.StartCoroutine(FlyingBombCoroutine(gridIndex, bT, mp.m_totalTime));
        return colourType;
    }

    /// <summary>
    /// Uses m_ftueRng while m_runningFtue is set and that generator exists, and Unity's global
    /// generator otherwise; the float overload below follows the same rule.
    /// </summary>
    private int GetRandom(int min, int max)
    {
        int found = 0;
        if (m_runningFtue && m_ftueRng != null)
        {
            found = m_ftueRng.Next(min, max);
        }
        else
        {
            found = UnityEngine.Random.Range(min, max);
        }
        return found;
    }

    private float GetRandom(float min, float max)
    {
        float found = 0.0f;
        if (m_runningFtue && m_ftueRng != null)
        {
            double range = max - min;
            double multiplierUnit = m_ftueRng.NextDouble();
            // Scales the unit draw into the range: 0.25 with min 2 and max 6 gives 0.25 * 4 + 2 =
            // 3.
            double multiplierScaled = multiplierUnit * range + min;
            found = (float)multiplierScaled;
         }
        else
        {
            found = UnityEngine.Random.Range(min, max);
        }
        return found;
    }

    /// <summary>
    /// Waits out the flight, then replaces the tile's flags with the Make flag for the booster
    /// type. It converts the tile with createdBySuperCakeTime true, so the sprite swaps at once and
    /// a particle plays. Any other booster type leaves m_changes untouched, and conversion then
    /// happens only if a Make flag was already there.
    /// </summary>
    IEnumerator FlyingBombCoroutine(int gridIndex, Booster.BoosterType boosterType, float bombFlightTime)
    {
        yield return new WaitForSeconds(bombFlightTime);

        switch (boosterType)
        {
            case Booster.BoosterType.HorizontalBomb:
                // Plain assignment drops every other flag the tile held.
                m_changes[gridIndex] = TileFlag.MakeHB; 
                break;

            case Booster.BoosterType.VerticalBomb:
                m_changes[gridIndex] = TileFlag.MakeVB;
                break;

            case Booster.BoosterType.CornerBomb:
                m_changes[gridIndex] = TileFlag.MakeXB;
                break;

            case Booster.BoosterType.ColourBomb:
                m_changes[gridIndex] = TileFlag.MakeCB;
                break;
        }


        ConvertBomb(gridIndex, true);
        m_hasAudioBombCreated = false;

        // ConvertBomb leaves Make flags set, so clearing them here stops a later ConvertBombs pass
        // from converting this tile again.
        m_changes[gridIndex] &= ~TileFlag.MakeAnyB;

        FlyingBombsInFlight -= 1;


        // ambient FX on tile
        TileScript tileScript = m_tiles[gridIndex].GetComponent<TileScript>();
        tileScript.BeginDressBonusLands();

        yield break;
    }

    /// <summary>
    /// After the flight, sets the tile's multiplier from m_tileBonusMultipliers using the tile's
    /// colour at landing time, then plays the landing effect and sound and lowers the in-flight
    /// count.
    /// </summary>
    IEnumerator FlyingMultiplierCoroutine(int gridIndex, float flightTime)
    {
        yield return new WaitForSeconds(flightTime);
        TileScript tileScript = m_tiles[gridIndex].GetComponent<TileScript>();
        int colourIndex = GetColour(gridIndex);
        tileScript.SetMultiplier(m_tileBonusMultipliers[colourIndex]);

        tileScript.BeginDressBonusLands();

        AkSoundEngine.PostEvent("ui_ECL_match3_booster_multiply", WwiseAudioEvent.DefaultSoundObject);

        FlyingBombsInFlight -= 1;

        yield break;
    }

    /// <summary>
    /// Queues every bomb on the board to detonate and be removed, leaving their change times as
    /// they were, then stores the collect multiplier and moves the board to Checking. Tiles whose
    /// bomb bits are the colour bits have their trigger bits replaced by the colour trigger, so
    /// when CBomb fires them it removes each same-colour tile.
    /// </summary>
    public void DetonateEndGameBombs(int collectMultiplier)
    {

        int normal = this.m_gridWidth * this.m_gridHeight;

        for (int tileIndex = 0; tileIndex < normal; tileIndex++)
        {
            if (IsTileAnyBomb(tileIndex))
            {
                m_changes[tileIndex] |= (TileFlag.BombToDetonate | TileFlag.Removed);

                if ((m_tileColours[tileIndex] & m_BombMaskBits) == m_BombColourBits)
                {
                    m_tileColours[tileIndex] &= ~m_TriggerBombBitMask;
                    m_tileColours[tileIndex] |= m_CBTriggerColourBit;
                }
            }
        }
        m_tileCollectMultiplier = collectMultiplier;
        m_gridState = GridState.Checking;
    }

    public bool IsBoardIdle()
    {
        return (m_gridState == GridState.Idle);
    }

    /// <summary>
    /// True only when the board is idle and m_bBombsDontNeedMatches is set; AddMoveAndReplay clears
    /// that flag.
    /// </summary>
    public bool IsBoardIdleAfterBombDetonationInSCT()
    {
        return ( m_bBombsDontNeedMatches == true && m_gridState == GridState.Idle);
    }

    /// <summary>
    /// Resumes a finished game with extra moves. It grants the moves, clears the end-of-game flags,
    /// re-enables input and scene objects, restarts the dance animation, marks a replay and raises
    /// m_maxMove by the same amount.
    /// </summary>
    public void AddMoveAndReplay(int moveAdded)
    {
        m_topPanelScript.SetMovesForLevel(moveAdded, moveAdded);
        this.m_topPanelScript.MovesBoostArrives();
        this.m_finishGame = false;
        this.m_bBombsDontNeedMatches = false;
        this.m_hasDoneTransition = false;
        this.EnableInput(true);
        this.m_sceneSwapScript.EnableObjects();
        this.animScript.RestartDanceAnimationWithExtraMoves();
        this.isReplay = true;
        this.m_coreLoopScoreData.m_maxMove += moveAdded;
    }

    /// <summary>
    /// Keeps the caller's list reference, so later edits to that list show up here.
    /// </summary>
    public void LimitMatch3Input(List<Vector2> limitedInput)
    {
        m_limitedInput = limitedInput;
    }

    /// <summary>
    /// Null tiles and tiles without a TileScript are skipped.
    /// </summary>
    public void EnableTileSparkling(bool enable)
    {
        for (int i = 0; i < this.m_tiles.Length; i++)
        {
            if (this.m_tiles[i] != null)
            {
                TileScript tileScript = this.m_tiles[i].GetComponent<TileScript>();
                if (tileScript != null)
                    tileScript.EnableEffects(enable);
            }
        }
    }
}
