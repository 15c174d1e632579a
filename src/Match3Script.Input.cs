/*
 * Handles touch input on the match-3 grid, along with the tile-state helpers that input relies on.
 * InputBegin maps a touch to a grid cell. InputMove turns a drag past a threshold into one swap
 * through InputDoMove, or into a debug edit. InputEnd clears the touch so that the next touch can
 * move again. InputDoMove swaps the packed values in m_tileColours on trial and keeps the swap
 * only if CheckForBombCombos or MoveMakesMatch accepts it; it then swaps the tile objects and
 * enters GridState.Swapping. Each packed value holds a colour index (read through
 * m_threatColourIndex), bomb-kind bits and trigger bits, which the IsTile* helpers test. The
 * dance-step booster methods share m_dressBoosterBombIndices and the previous placement position
 * between calls.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Match3Script : MonoBehaviour
{
    /// <summary>
    /// Records the touched cell and world point that InputMove later measures the drag against.
    /// Nothing is recorded while the grid is busy.
    /// </summary>
    void InputBegin(int fingerIndex, Vector3 position)
    {
        // The cell is reset before the busy check, so a touch rejected while tiles move leaves -1.
        // InputMove's bounds test then ignores the whole drag.
        m_touchTileX = -1;
        m_touchTileY = -1;

        if (m_gridState != GridState.Idle || GridMovementInProgress())
        {
            return;
        }

        m_touchScreenPosition = position;
        // ScreenToWorldPoint takes z as the distance from the camera. Negating the camera's z
        // projects onto the z = 0 plane; for example, a camera at z = -10 gives a distance of 10.
        m_touchScreenPosition.z = -m_match3Camera.gameObject.transform.position.z;
        m_touchWorldPosition = m_match3Camera.ScreenToWorldPoint(m_touchScreenPosition);
        m_touchFingerIndex = fingerIndex;

        Vector3 gridOffset = TileScript.GetOrigin();
        Vector3 tileInterval = TileScript.GetInterval();

        // Floor is needed rather than a plain cast: a point 0.3 tiles left of the origin floors to
        // -1 and is rejected, whereas truncation would give 0. For example, origin x 0, interval
        // 1.2 and world x 3.0 give floor(2.5) = 2.
        float touchX = Mathf.Floor((m_touchWorldPosition.x - gridOffset.x) / tileInterval.x);
        float touchY = Mathf.Floor((m_touchWorldPosition.y - gridOffset.y) / tileInterval.y);

        int touchIntX = (int)touchX;
        int touchIntY = (int)touchY;

        if (touchIntX >= 0 && touchIntY >= 0 && touchIntX < m_gridWidth && touchIntY < m_gridHeight)
        {
            m_touchTileX = touchIntX;
            m_touchTileY = touchIntY;

            // The grid arrays are row-major, so index = x + y * width. In a 7-wide grid, cell
            // (2,3) is index 23.
            int touchTileIndex = m_touchTileX + m_touchTileY * m_gridWidth;

            TileScript tileScript = m_tileScripts[touchTileIndex];
            // This is the cell position in grid units, not world units.
            Vector3 basePosition = new Vector3(m_touchTileX, m_touchTileY, 0);
            tileScript.BeginTouched(basePosition);
            m_lastTouchedTile = tileScript;
        }
    }

    /// <summary>
    /// Fires at most one swap or debug edit per touch, because m_moveMade stays set until InputEnd.
    /// </summary>
    void InputMove(int fingerIndex, Vector3 position, bool debugMove)
    {
        // With no moves left, drags are ignored entirely, but a touch still highlights its tile in
        // InputBegin.
        if (m_topPanelScript != null && m_topPanelScript.GetMovesRemaining() <= 0)
        {
            return;
        }

        // A touch that began off the grid or while it was busy has -1 coordinates and fails this
        // test.
        if (!m_moveMade && m_touchTileX >= 0 && m_touchTileY >= 0 && m_touchTileX < m_gridWidth && m_touchTileY < m_gridHeight)
        {
            Vector3 tileInterval = TileScript.GetInterval();

            Vector3 worldPos = position;
            worldPos.z = -m_match3Camera.gameObject.transform.position.z;
            Vector3 screenPos = m_match3Camera.ScreenToWorldPoint(worldPos);

            Vector3 delta = screenPos - m_touchWorldPosition;

            // Horizontal tests come first, so a diagonal drag favours x. With interval 1 and
            // trigger distance 0.5, a delta of (0.6, 0.8) swaps right.
            if (delta.x > tileInterval.x * m_moveTriggerDistance)
            {
                if (debugMove)
                {
                    DebugTileColourChange();
                }
                else
                {
                    InputDoMove(+1, +0);
                }
            }
            else if (delta.x < -tileInterval.x * m_moveTriggerDistance)
            {
                if (debugMove)
                {
                    DebugTileSpecialChange();
                }
                else
                {
                    InputDoMove(-1, +0);
                }
            }
            else if (delta.y > tileInterval.y * m_moveTriggerDistance)
            {
                if (debugMove)
                {
                    DebugTileThreatChange();
                }
                else
                {
                    InputDoMove(+0, +1);
                }
            }
            else if (delta.y < -tileInterval.y * m_moveTriggerDistance)
            {
                // In debug mode a downward drag does nothing and leaves m_moveMade clear.
                if (!debugMove)
                {
                    InputDoMove(+0, -1);
                }
            }
        }
    }

    /// <summary>
    /// Ends the touch; clearing m_moveMade allows the next touch to trigger a move.
    /// </summary>
    void InputEnd(int fingerIndex, Vector3 position)
    {
        if(m_lastTouchedTile != null)
        {
            m_lastTouchedTile.EndTouched();
        }
        m_touchTileX = -1;
        m_touchTileY = -1;
        m_touchFingerIndex = m_InvalidFingerIndex;

        m_moveMade = false;
    }

    /// <summary>
    /// Repaints every non-threat tile in a fixed colour pattern, then hands the grid to the
    /// checking state.
    /// </summary>
    void NoMovesTest()
    {
        int pattern = 0;
        // Colour is (row offset + x) % 5, and the offset grows by 1 per row. Row 0 reads
        // 0,1,2,3,4,0 and row 1 reads 1,2,3,4,0,1, so neighbouring cells in a row or column always
        // differ.
        for (int y = 0; y < m_gridHeight; ++y)
        {
            for (int x = 0; x < m_gridWidth; ++x)
            {
                int index = x + m_gridWidth * y;

                // Cells whose stored value equals m_threatColourIndex are skipped, but the row
                // offset still advances for them.
                if (m_tileColours[index] == m_threatColourIndex)
                {
                    continue;
                }

                GameObject tile = m_tiles[index];

                int newColour = (pattern + x) % 5;

                m_tileColours[index] = newColour;
                // Each repainted tile loses any threat, and the stored value becomes a plain
                // colour, which drops its bomb bits.
                m_tileScripts[index].SetThreat(new Threat());
                m_tileScripts[index].SetSprite(m_spriteReference.m_normal[newColour], false);
            }

            pattern = (pattern + 1) % 5;
        }

        m_gridState = GridState.Checking;
    }

    /// <summary>
    /// Debug edit that advances the touched tile's colour index by one and keeps its bomb bits.
    /// Tiles holding a threat are left untouched.
    /// </summary>
    void DebugTileColourChange()
    {
        int touchTileIndex = m_touchTileX + m_touchTileY * m_gridWidth;

        if (IsTileThreat(touchTileIndex))
        {
            return;
        }

        GameObject tileObject = m_tiles[touchTileIndex];

        int colour = m_tileColours[touchTileIndex];

        // Only the colour field changes: it wraps modulo the number of normal sprites. With four
        // normal sprites, index 3 becomes 0, and any bomb bits are kept.
        colour = (colour & ~m_threatColourIndex) | ((colour & m_threatColourIndex) + 1) % m_spriteReference.m_normal.Length;

        m_tileColours[touchTileIndex] = colour;

        int colourIndex = colour & m_threatColourIndex;

        // The sprite set is picked by the bomb kind so the tile keeps looking like the same bomb
        // in its new colour.
        switch (colour & m_BombMaskBits)
        {
            case 0:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_normal[colourIndex], false);
                    break;
                }
            case m_BombHorizontalBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_horizontalBomb[colourIndex], false);
                    break;
                }
            case m_BombVerticalBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_verticalBomb[colourIndex], false);
                    break;
                }
            case m_BombCornerBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_cornerBomb[colourIndex], false);
                    break;
                }
            case m_BombColourBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_colourBomb[colourIndex], false);
                    break;
                }
        }

        // Colour bombs are excluded here; every other kind gets its bonus multiplier recomputed
        // for the new colour.
        if((colour & m_BombMaskBits) != m_BombColourBits)
        {
            SetTileBonusMultiplier(touchTileIndex);
        }

        // Marks the drag as spent, so one drag makes one edit.
        m_moveMade = true;
    }

    /// <summary>
    /// Debug edit that cycles the touched tile's bomb kind and keeps its colour index. Threat tiles
    /// are skipped.
    /// </summary>
    void DebugTileSpecialChange()
    {
        int touchTileIndex = m_touchTileX + m_touchTileY * m_gridWidth;

        if (IsTileThreat(touchTileIndex))
        {
            return;
        }

        GameObject tileObject = m_tiles[touchTileIndex];

        int colour = m_tileColours[touchTileIndex];

        // Steps the bomb field by m_BombHorizontalBits and wraps to 0 (no bomb) on reaching
        // m_BombTopBits. The tile therefore walks through the bomb kinds in step order and back to
        // plain.
        int bombIndex = (colour & m_BombMaskBits) + m_BombHorizontalBits;
        if (bombIndex >= m_BombTopBits)
        {
            bombIndex = 0;
        }

        colour = (colour & ~m_BombMaskBits) | bombIndex;

        m_tileColours[touchTileIndex] = colour;

        int colourIndex = colour & m_threatColourIndex;

        switch (colour & m_BombMaskBits)
        {
            case 0:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_normal[colourIndex], false);
                    break;
                }
            case m_BombHorizontalBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_horizontalBomb[colourIndex], false);
                    break;
                }
            case m_BombVerticalBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_verticalBomb[colourIndex], false);
                    break;
                }
            case m_BombCornerBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_cornerBomb[colourIndex], false);
                    break;
                }
            case m_BombColourBits:
                {
                    m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_colourBomb[colourIndex], false);
                    break;
                }
        }

        // Colour bombs get a fixed multiplier of 1; other kinds get theirs recomputed from the
        // tile.
        bool isColourBomb = (colour & m_BombMaskBits) == m_BombColourBits;

        if (isColourBomb)
        {
            TileScript tileScript = tileObject.GetComponent<TileScript>();
            tileScript.SetMultiplier(1);
        }
        else
        {
            SetTileBonusMultiplier(touchTileIndex);
        }

        m_moveMade = true;
    }

    /// <summary>
    /// Debug edit that cycles the touched tile through m_match3Threats in list order: none, first,
    /// second, up to last, then none again.
    /// </summary>
    void DebugTileThreatChange()
    {
        int touchTileIndex = m_touchTileX + m_touchTileY * m_gridWidth;

        GameObject tileObject = m_tiles[touchTileIndex];
        TileScript tileScript = m_tileScripts[touchTileIndex];

        bool useNextThreat = false;

        // For a threat tile, the colour saved in TileColour is restored first, so that both the
        // next threat and the cleared tile start from it.
        if (tileScript.IsThreat())
        {
            m_tileColours[touchTileIndex] = tileScript.TileColour;
            m_tileScripts[touchTileIndex].SetCountdownSprite(null);

            for (int i = 0; i < m_match3Threats.m_threats.Count; ++i)
            {
                var threat = m_match3Threats.m_threats[i];
                // Threats are matched by m_name, so the first entry with that name decides the
                // position in the list.
                if (threat.m_name == tileScript.m_threat.m_name)
                {
                    // The last threat in the list has no successor, so the tile goes back to
                    // plain.
                    if (i == m_match3Threats.m_threats.Count - 1)
                    {
                        useNextThreat = false;
                    }
                    else
                    {
                        useNextThreat = true;
                        m_threat = m_match3Threats.m_threats[i + 1];
                    }
                    break;
                }
            }
        }
        else
        {
            // Before the first threat is applied, the tile's plain colour index is saved in
            // TileColour so it can be restored later.
            tileScript.TileColour = m_tileColours[touchTileIndex] & m_threatColourIndex;
            m_threat = m_match3Threats.m_threats[0];
            useNextThreat = true;
        }

        if (useNextThreat)
        {
            SetupThreat(touchTileIndex, true);
        }
        else
        {
            tileScript.SetThreat(new Threat());
            // The restored colour is masked to the colour index, so the cleared tile shows a
            // normal sprite with no bomb bits.
            m_tileColours[touchTileIndex] = tileScript.TileColour & m_threatColourIndex;
            m_tileScripts[touchTileIndex].SetSprite(m_spriteReference.m_normal[m_tileColours[touchTileIndex]], false);
        }

        // Makes sure the objective list for the current core loop type has a threats list,
        // creating an empty one if it is null.
        var threatList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];
        if (threatList.m_threats == null)
        {
            threatList.m_threats = new List<ThreatLevelSettings>();
        }

        // Resets the flag so the threat's first-time display can run again after the edit.
        m_threatFtueHasBeenDisplayed = false;

        m_moveMade = true;
    }

    /// <summary>
    /// Places one bomb per booster and, unless atStart is set, also converts each placed tile into
    /// its bomb straight away.
    /// </summary>
    public void UseDanceStepBoosters(List<Booster> boosterList, bool increaseMovesMade, bool atStart)
    {
        // The index and type lists are rebuilt per call. Each PlaceDanceStepBooster call adds
        // exactly one entry, so entry i lines up with boosterList[i] for ActivateDanceStepBooster.
        m_dressBoosterBombIndices.Clear();
        m_dressBoosterBombTypes.Clear();
        for (int i = 0; i < boosterList.Count; ++i)
        {
            // Slot order is above, right, below, left; PlaceDanceStepBooster reads it in that
            // order.
            bool[] directionality = new bool[4];
            directionality[0] = boosterList[i].m_spawnAbovePrevious;
            directionality[1] = boosterList[i].m_spawnRightPrevious;
            directionality[2] = boosterList[i].m_spawnBelowPrevious;
            directionality[3] = boosterList[i].m_spawnLeftPrevious;
            PlaceDanceStepBooster(boosterList[i], directionality, boosterList[i].m_autoDetonate, increaseMovesMade);
            // At the start, positions are only reserved and no tile is changed here.
            if (!atStart)
            {
                ActivateDanceStepBooster(i, boosterList[i], directionality, boosterList[i].m_autoDetonate,
                    increaseMovesMade);
            }
        }
    }

    /// <summary>
    /// Chooses a cell next to the previous placement in the booster's direction, falls back to
    /// random cells, and records the pick. m_previousTileX/Y carry over between calls, including
    /// between separate UseDanceStepBoosters calls.
    /// </summary>
    public void PlaceDanceStepBooster( Booster boosterType, bool[] directionality,
        bool detonate, bool increaseMovesMade)
    {
        int setTileX = -1;
        int setTileY = -1;

        // Above and below win over right and left, and above wins if both are set. A right or left
        // flag only adds a diagonal step; for example, previous (3,4) with above and right gives
        // (4,5).
        if (directionality[0])
        {
            if(!directionality[1] &&
             !directionality[3])
            {
                setTileX = m_previousTileX;
                setTileY = m_previousTileY+1;
            }
            else if(directionality[1])
            {
                setTileX = m_previousTileX + 1;
                setTileY = m_previousTileY + 1;
            }
            else if (directionality[3])
            {
                setTileX = m_previousTileX - 1;
                setTileY = m_previousTileY + 1;
            }
        }
        else if(directionality[2])
        {
            if (!directionality[1] &&
           !directionality[3])
            {
                setTileX = m_previousTileX;
                setTileY = m_previousTileY - 1;
            }
            else if (directionality[1])
            {
                setTileX = m_previousTileX + 1;
                setTileY = m_previousTileY - 1;
            }
            else if (directionality[3])
            {
                setTileX = m_previousTileX - 1;
                setTileY = m_previousTileY - 1;
            }
        }
        else if (directionality[1])
        {
            
               setTileX = m_previousTileX + 1;
                setTileY = m_previousTileY;
            
        }
        else if (directionality[3])
        {

            setTileX = m_previousTileX - 1;
            setTileY = m_previousTileY;

        }
        else
        {
            // With no direction flags set, the cell is random.
            setTileX = GetRandom(0, m_gridWidth);
            setTileY = GetRandom(0, m_gridHeight);
        }

        // A step off the grid is replaced by a random cell anywhere on the grid.
        if(setTileX < 0 ||
          setTileY < 0 ||
          setTileX >= m_gridWidth ||
          setTileY >= m_gridHeight)
        {
            setTileX = GetRandom(0, m_gridWidth);
            setTileY = GetRandom(0, m_gridHeight);
        }

        // Redraws random cells until one passes every test, trying at most 100 times; after that
        // the last pick is recorded without a further check.
        int loopCount = 0;
        int tileIndex = 0;
        do
        {
            tileIndex = setTileX + setTileY * m_gridWidth;
            bool valid = true;

            valid = valid && !IsTileCB(tileIndex);

            // Threat cells are allowed only when that threat is marked replaceable by boosters.
            valid = valid && (!IsTileThreat(tileIndex)
                               || m_tileScripts[tileIndex].m_threat.m_replaceableByBoosters);

            // Prevents two boosters in the same call from landing on one cell.
            valid = valid && !m_dressBoosterBombIndices.Contains(tileIndex);

            if (!valid)
            {
                setTileX = GetRandom(0, m_gridWidth);
                setTileY = GetRandom(0, m_gridHeight);
                tileIndex = setTileX + setTileY * m_gridWidth;
            }
            else
            {
                break;
            }
            ++loopCount;
        } while (loopCount < 100);

       

        // Both the cell and the booster type are stored, keeping both lists the same length.
        m_previousTileX = setTileX;
        m_previousTileY = setTileY;
        m_dressBoosterBombIndices.Add(tileIndex);
        m_dressBoosterBombTypes.Add(boosterType.m_booster);       
    }

    /// <summary>
    /// Turns the tile reserved at position bombIndex of m_dressBoosterBombIndices into the
    /// booster's bomb kind. With detonate set, the tile is flagged to explode and the grid is sent
    /// to checking.
    /// </summary>
    public void ActivateDanceStepBooster( int bombIndex, Booster boosterType, bool[] directionality,
        bool detonate, bool increaseMovesMade)
    {
        // An index outside the reserved list does nothing, including when the list is empty.
        if(bombIndex < 0 || bombIndex >= m_dressBoosterBombIndices.Count)
        {
            return;
        }
        int tileIndex = m_dressBoosterBombIndices[bombIndex];

        if(detonate)
        {
            m_fallIsFromDanceStepBooster = true;
        }
        GameObject tileObject = m_tiles[tileIndex];
        var effectType = ParticleEffectManager.EffectType.None;

        if (detonate)
        {
            // The tile is flagged both as a bomb to detonate and as removed, for the checking pass
            // to act on.
            m_changes[tileIndex] |= Match3Script.TileFlag.BombToDetonate;
            m_changes[tileIndex] |= Match3Script.TileFlag.Removed;
        }

        // Set tile colour

        int colour = m_tileColours[tileIndex] & m_threatColourIndex;

        // Boosters on tiles that have threats waste the threat, and use the base colour.
        if (IsTileThreat(tileIndex))
        {
            // The stored value becomes 0, so the bomb bits OR'd in below sit on colour 0 with no
            // other flags.
            colour = 0;
            m_tileColours[tileIndex] = colour;
            m_tileScripts[tileIndex].SetThreat(new Threat());
        }

        // Make the tile look like the booster
        m_tileScripts[tileIndex].SetSprite(GetBoosterSprite(colour, boosterType.m_booster), false);

        // Setup the tileColours to have correct flags

        switch (boosterType.m_booster)
        {
            case Booster.BoosterType.HorizontalBomb:
                {
                    // Only the bomb field is replaced, so the colour index and any other bits
                    // already in the value are kept.
                    m_tileColours[tileIndex] = (m_tileColours[tileIndex] & ~m_BombMaskBits) | m_BombHorizontalBits;
                    effectType = ParticleEffectManager.EffectType.CreateHBomb;
                    break;
                }
            case Booster.BoosterType.VerticalBomb:
                {
                    effectType = ParticleEffectManager.EffectType.CreateVBomb;
                    m_tileColours[tileIndex] = (m_tileColours[tileIndex] & ~m_BombMaskBits) | m_BombVerticalBits;
                    break;
                }
            case Booster.BoosterType.CornerBomb:
                {
                    effectType = ParticleEffectManager.EffectType.CreateXBomb;
                    m_tileColours[tileIndex] = (m_tileColours[tileIndex] & ~m_BombMaskBits) | m_BombCornerBits;
                    break;
                }
            case Booster.BoosterType.ColourBomb:
                {
                    effectType = ParticleEffectManager.EffectType.CreateCBomb;
                    m_tileColours[tileIndex] = (m_tileColours[tileIndex] & ~m_BombMaskBits) | m_BombColourBits;
                    // As in the debug edit, colour bombs always take multiplier 1.
                    TileScript tileScript = tileObject.GetComponent<TileScript>();
                    tileScript.SetMultiplier(1);

                    if (detonate)
                    {
                        // Picks a random partner tile, the way a swap would give one. It keeps
                        // drawing until the tile is not this one, holds no bomb, and holds no
                        // threat that boosters cannot replace.
                        int toDetonateIndex = GetRandom(1, m_gridWidth * m_gridHeight);

                        while (toDetonateIndex == tileIndex
                                || IsTileAnyBomb(toDetonateIndex)
                                || (IsTileThreat(toDetonateIndex)
                                   && !m_tileScripts[toDetonateIndex].m_threat.m_replaceableByBoosters))
                        {
                            toDetonateIndex = GetRandom(0, m_gridWidth * m_gridHeight);
                        }

                        // The pairing reuses the swap logic: the colour bomb takes on the
                        // partner's colour and trigger type.
                        SetupCBTriggerFlagsForSwap(tileIndex, toDetonateIndex);
                    }
                    break;
                }
        }

        if (effectType != ParticleEffectManager.EffectType.None)
        {
            m_tileScripts[tileIndex].AttachEffect(effectType);
        }

        // The grid enters checking only for detonations; a placed but undetonated bomb waits for
        // normal play.
        if (detonate)
        {
            m_gridState = GridState.Checking;
        }

        // Counts this as a move only when the caller asks for it; the moves-remaining panel is not
        // touched here.
        if (increaseMovesMade)
        {
            m_movesMade++;
        }
    }

    /// <summary>
    /// Returns the sprite for a booster bomb of the given colour index, or null for any other
    /// booster type.
    /// </summary>
    public Sprite GetBoosterSprite(int spriteIndex, Booster.BoosterType boosterType)
    {
        switch (boosterType)
        {
            case Booster.BoosterType.HorizontalBomb:
                {
                    return m_spriteReference.m_horizontalBomb[spriteIndex];
                }
            case Booster.BoosterType.VerticalBomb:
                {
                    return m_spriteReference.m_verticalBomb[spriteIndex];
                }
            case Booster.BoosterType.CornerBomb:
                {
                    return m_spriteReference.m_cornerBomb[spriteIndex];
                }
            case Booster.BoosterType.ColourBomb:
                {
                    // Colour bombs ignore spriteIndex and always use the first sprite.
                    return m_spriteReference.m_colourBomb[0];
                }
        }

        return null;
    }

    /// <summary>
    /// Coordinates outside the grid count as not a colour bomb, so neighbour probes need no bounds
    /// check of their own.
    /// </summary>
    bool IsTileCB(int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_gridWidth || y >= m_gridHeight)
        {
            return false;
        }

        int index = x + y * m_gridWidth;

        return IsTileCB(index);
    }

    /// <summary>
    /// Colour bomb means the bomb field equals m_BombColourBits. This overload, like the other
    /// IsTile* checks below, expects a valid index.
    /// </summary>
    bool IsTileCB(int index)
    {
        return (m_tileColours[index] & m_BombMaskBits) == m_BombColourBits;
    }

    /// <summary>
    /// The only index-based check that range-tests its index. An out-of-range index returns false
    /// rather than throwing.
    /// </summary>
    bool IsTileThreat(int index)
    {
        return index < m_tiles.Length && index >= 0
                && m_tileScripts[index].IsThreat();
    }

    bool IsTileVB(int index)
    {
        return (m_tileColours[index] & m_BombMaskBits) == m_BombVerticalBits;
    }

    bool IsTileHB(int index)
    {
        return (m_tileColours[index] & m_BombMaskBits) == m_BombHorizontalBits;
    }

    bool IsTileHBorVB(int index)
    {
        int bombBits = m_tileColours[index] & m_BombMaskBits;
        return bombBits == m_BombHorizontalBits || bombBits == m_BombVerticalBits;
    }

    bool IsTileXB(int index)
    {
        return (m_tileColours[index] & m_BombMaskBits) == m_BombCornerBits;
    }

    /// <summary>
    /// Any non-zero bomb field counts, whatever the kind.
    /// </summary>
    bool IsTileAnyBomb(int index)
    {
        return (m_tileColours[index] & m_BombMaskBits) != 0;
    }

    /// <summary>
    /// Writes, on a colour bomb, the trigger saying what it was paired with. Two colour bombs both
    /// get the destroy-all trigger.
    /// </summary>
    void SetupCBTriggerFlagsForSwap(int CBIndex, int otherIndex)
    {
        // Clears the bits under the 0xF000 mask, so an earlier trigger cannot combine with the one
        // OR'd in next.
        m_tileColours[CBIndex] &= ~0xF000;
        if (IsTileCB(otherIndex))
        {
            m_tileColours[CBIndex] |= m_CBTriggerDestroyAllBit;
            m_tileColours[otherIndex] &= ~0xF000;
            m_tileColours[otherIndex] |= m_CBTriggerDestroyAllBit;
        }
        else
        {
            // The whole value is replaced by the partner's colour index and colour-bomb bits, plus
            // one trigger bit chosen from the partner's bomb kind. A plain partner gives the
            // colour trigger. For example, pairing with a vertical bomb of colour 2 yields colour
            // 2, colour-bomb bits and the vertical-bomb trigger.
            m_tileColours[CBIndex] = GetColour(otherIndex);
            m_tileColours[CBIndex] |= m_BombColourBits;
            if (IsTileVB(otherIndex))
            {
                m_tileColours[CBIndex] |= m_CBTriggerVBombBit;
            }
            else if (IsTileHB(otherIndex))
            {
                m_tileColours[CBIndex] |= m_CBTriggerHBombBit;
            }
            else if (IsTileXB(otherIndex))
            {
                m_tileColours[CBIndex] |= m_CBTriggerXBombBit;
            }
            else
            {
                m_tileColours[CBIndex] |= m_CBTriggerColourBit;
            }
        }
    }

    /// <summary>
    /// Reports whether the two tiles form a bomb combination. Only when actuallyMakingMove is set
    /// does it write the trigger bits; otherwise it is a pure test.
    /// </summary>
    bool CheckForBombCombos(int touchTileIndex, int swapTileIndex, bool actuallyMakingMove)
    {

        // Colour bombs are checked first, on the touched cell before the swap cell, so they take
        // precedence over the line and corner combinations below.
        if (IsTileCB(touchTileIndex))
        {
            // A colour bomb under a threat counts only if that threat has m_hasColour set.
            if (!m_tileScripts[touchTileIndex].IsThreat()
                || m_tileScripts[touchTileIndex].m_threat.m_hasColour)
            {
                if (actuallyMakingMove)
                {
                    SetupCBTriggerFlagsForSwap(touchTileIndex, swapTileIndex);
                }
                return true;
            }
        }
        else if (IsTileCB(swapTileIndex))
        {
            if (!m_tileScripts[swapTileIndex].IsThreat()
                || m_tileScripts[swapTileIndex].m_threat.m_hasColour)
            {
                if (actuallyMakingMove)
                {
                    SetupCBTriggerFlagsForSwap(swapTileIndex, touchTileIndex);
                }
                return true;
            }
        }

        // Two line bombs make a cross. The swap cell carries the trigger, and the touched cell
        // loses its bomb bits so it does not also fire.
        if (IsTileHBorVB(touchTileIndex) && IsTileHBorVB(swapTileIndex))
        {
            if (actuallyMakingMove)
            {
                m_tileColours[swapTileIndex] &= ~0xF000;
                m_tileColours[swapTileIndex] |= m_LBTriggerCrossBit;
                m_tileColours[touchTileIndex] &= ~m_BombMaskBits;
            }
            return true;
        }
        // Two corner bombs get the big trigger, with the same split between the cells.
        if (IsTileXB(touchTileIndex) && IsTileXB(swapTileIndex))
        {
            if (actuallyMakingMove)
            {
                m_tileColours[swapTileIndex] &= ~0xF000;
                m_tileColours[swapTileIndex] |= m_XBTriggerBigBit;
                m_tileColours[touchTileIndex] &= ~m_BombMaskBits;
            }
            return true;
        }
        // A line bomb with a corner bomb in either order gets the big-cross trigger.
        if ((IsTileHBorVB(touchTileIndex) && IsTileXB(swapTileIndex))
            || (IsTileXB(touchTileIndex) && IsTileHBorVB(swapTileIndex)))
        {
            if (actuallyMakingMove)
            {
                m_tileColours[swapTileIndex] &= ~0xF000;
                m_tileColours[swapTileIndex] |= m_LBXBTriggerBigCrossBit;
                m_tileColours[touchTileIndex] &= ~m_BombMaskBits;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Removes the hint effect from every tile that has one.
    /// </summary>
    private void RemoveHintGlitter()
    {
        for (int y = 0; y < m_gridHeight; ++y)
        {
            for (int x = 0; x < m_gridWidth; ++x)
            {
                if (m_tileScripts[(x + (y * m_gridWidth))].HasEffect(ParticleEffectManager.EffectType.Hint, true))
                {
                    m_tileScripts[x + (y * m_gridWidth)].RemoveEffect(ParticleEffectManager.EffectType.Hint);
                }
            }
        }
    }

    /// <summary>
    /// Tries swapping the touched tile with its neighbour at (dx, dy). It keeps the swap only if it
    /// makes a match or a bomb combination; otherwise it restores the values and shakes both tiles.
    /// </summary>
    void InputDoMove(int dx, int dy)
    {
        // Set before any test, so a rejected or off-grid swap still spends the drag until
        // InputEnd.
        m_moveMade = true;
        m_hintTimer = 0;

        m_swapTileX = m_touchTileX + dx;
        m_swapTileY = m_touchTileY + dy;

        if (m_swapTileX >= 0 && m_swapTileY >= 0 && m_swapTileX < m_gridWidth && m_swapTileY < m_gridHeight)
        {
            int touchTileIndex = m_touchTileX + m_touchTileY * m_gridWidth;
            int swapTileIndex = m_swapTileX + m_swapTileY * m_gridWidth;

            GameObject sourceTileObject = m_tiles[touchTileIndex];
            GameObject destTileObject = m_tiles[swapTileIndex];
            TileScript sourceTileScript = m_tileScripts[touchTileIndex];
            TileScript destTileScript = m_tileScripts[swapTileIndex];

            Vector3 basePosition = new Vector3(m_touchTileX, m_touchTileY, 0);
            Vector3 swapDestination = new Vector3(m_swapTileX, m_swapTileY, 0);

            // Either tile holding a threat not movable by the player blocks the swap silently.
            if (sourceTileScript != null && destTileScript != null
                && (!(sourceTileScript.IsThreat() && !sourceTileScript.m_threat.m_moveableByPlayer))
                && (!(destTileScript.IsThreat() && !destTileScript.m_threat.m_moveableByPlayer)))
            {
                int touchTileColour = m_tileColours[touchTileIndex];
                int swapTileColour = m_tileColours[swapTileIndex];

                // A stored -1 marks a cell with no colour, which cannot be swapped.
                if (touchTileColour >= 0 && swapTileColour >= 0)
                {
                    // When a limited-input set exists, both cells must be in it.
                    if (m_limitedInput != null)
                    {
                        var validMove = true;

                        if (validMove && !m_limitedInput.Contains(new Vector2(m_touchTileX, m_touchTileY)))
                        {
                            validMove = false;
                        }

                        if (validMove && !m_limitedInput.Contains(new Vector2(m_swapTileX, m_swapTileY)))
                        {
                            validMove = false;
                        }
                        
                        if(!validMove)
                        {
                            return;
                        }
                    }

                    // The values are swapped before testing, so every check below sees the grid as
                    // it would be after the move.
                    m_tileColours[touchTileIndex] = swapTileColour;
                    m_tileColours[swapTileIndex] = touchTileColour;

                    int matchColour = 0;

                    // Each cell is tested with the colour it receives. Short-circuiting means
                    // bomb-combo triggers are written even when a plain match also exists.
                    // matchColour stays 0 when only a combo applies.
                    if (CheckForBombCombos(touchTileIndex, swapTileIndex, true)
                        || MoveMakesMatch(m_touchTileX, m_touchTileY, swapTileColour & m_threatColourIndex, ref matchColour)
                        || MoveMakesMatch(m_swapTileX, m_swapTileY, touchTileColour & m_threatColourIndex, ref matchColour))
                    {
                        // Colour values at or beyond the number of colour mappings are not
                        // reported to the animation.
                        if (matchColour < m_colourMappings.Length)
                        {
                            animScript.TrainingMatch(matchColour);
                        }
                        // Each tile animates to the other's cell over m_swapTime.
                        sourceTileScript.BeginMove(swapDestination, m_boardLifeParameters.m_swapTime);
                        destTileScript.BeginMove(basePosition, m_boardLifeParameters.m_swapTime);

                        // remove hint particle effect
                        RemoveHintGlitter();

                        // The object and script arrays are swapped to match the new positions,
                        // keeping them aligned with m_tileColours.
                        m_tiles[touchTileIndex] = destTileObject;
                        m_tileScripts[touchTileIndex] = destTileScript;
                        m_tiles[swapTileIndex] = sourceTileObject;
                        m_tileScripts[swapTileIndex] = sourceTileScript;

                        // The Moving flags mark both cells for the swapping state.
                        m_changes[touchTileIndex] |= Match3Script.TileFlag.Moving;
                        m_changes[swapTileIndex] |= Match3Script.TileFlag.Moving;

                        m_gridState = GridState.Swapping;
                        // During the first-time tutorial, moves are counted and threats aged only
                        // if that tutorial has a moves limit.
                        bool doSwapping = !m_runningFtue
                                        || m_ftueHasMovesLimit;
                        if (doSwapping)
                        {
                            m_topPanelScript.DecreaseMovesRemaining();
                            m_movesMade++;
                            UpdateThreatLifetimes();
                            ApplyDressBonuses(false);
                        }
                        AkSoundEngine.PostEvent( "ui_ECL_match3_valid", gameObject);
                    }
                    else
                    {
                        // A failed swap restores both values exactly, including bomb and trigger
                        // bits.
                        m_tileColours[touchTileIndex] = touchTileColour;
                        m_tileColours[swapTileIndex] = swapTileColour;
                        AkSoundEngine.PostEvent("ui_ECL_match3_invalid", gameObject);
                        // Each tile shakes toward the other's cell and back, showing the swap was
                        // refused.
                        sourceTileScript.BeginVibrate(m_boardLifeParameters.m_vibrateAmount, m_boardLifeParameters.m_vibrateTime, swapDestination, basePosition, false);
                        destTileScript.BeginVibrate(m_boardLifeParameters.m_vibrateAmount, m_boardLifeParameters.m_vibrateTime, basePosition, swapDestination, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The grid counts as busy if any cell has no tile object or any tile script reports moving.
    /// </summary>
    bool GridMovementInProgress()
    {
        for (int i = 0; i < m_gridWidth * m_gridHeight; ++i)
        {
            // An empty cell counts as busy, so input waits until every cell is filled again.
            if (m_tiles[i] == null)
            {
                return true;
            }

            else
            {
                TileScript tileScript = m_tileScripts[i];
                if (tileScript.IsMoving())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Like GridMovementInProgress, but empty cells are skipped, so only moving tiles count as
    /// busy.
    /// </summary>
    bool GridMovementInProgressPreFall()
    {
        for (int i = 0; i < m_gridWidth * m_gridHeight; ++i)
        {
            TileScript tileScript = m_tileScripts[i];
            if (tileScript != null)
            {
                if (tileScript.IsMoving())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// An off-grid cell has colour -1, so it never matches a non-negative colour.
    /// </summary>
    bool TileMatchesColour(int x, int y, int colour)
    {
        return GetColour(x, y) == colour && CanBePartOfMatch(x, y);
    }
    
    /// <summary>
    /// Tests the six windows of three in a line through the changed cell: three per axis, with the
    /// cell at either end or in the middle. The first hit stores the colour. For example, a tile
    /// moved to (2,3) with colour 1 matches if (0,3) and (1,3) both read 1.
    /// </summary>
    bool MoveMakesMatch(int changeX, int changeY, int changeColour, ref int matchColour)
    {
        // Left
        if (TileMatchesColour(changeX - 1, changeY, changeColour)
            && TileMatchesColour(changeX - 2, changeY, changeColour))
        {
            matchColour = changeColour;
            return true;
        }
        // Middle
        if (TileMatchesColour(changeX - 1, changeY, changeColour)
            && TileMatchesColour(changeX + 1, changeY, changeColour))
        {
            matchColour = changeColour;
            return true;
        }
        // Right
        if (TileMatchesColour(changeX + 1, changeY, changeColour)
            && TileMatchesColour(changeX + 2, changeY, changeColour))
        {
            matchColour = changeColour;
            return true;
        }
        // Bottom
        if (TileMatchesColour(changeX, changeY - 1, changeColour)
            && TileMatchesColour(changeX, changeY - 2, changeColour))
        {
            matchColour = changeColour;
            return true;
        }
        // Middle
        if (TileMatchesColour(changeX, changeY - 1, changeColour)
            && TileMatchesColour(changeX, changeY + 1, changeColour))
        {
            matchColour = changeColour;
            return true;
        }

        // Top
        if (TileMatchesColour(changeX, changeY + 1, changeColour)
            && TileMatchesColour(changeX, changeY + 2, changeColour))
        {
            matchColour = changeColour;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns -1 for cells outside the grid, and the masked colour index otherwise.
    /// </summary>
    int GetColour(int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_gridWidth || y >= m_gridHeight)
        {
            return -1;
        }

        int index = x + y * m_gridWidth;

        return GetColour(index);
    }

    /// <summary>
    /// -1 in storage means no colour, and it is returned as-is.
    /// </summary>
    int GetColour(int gridIndex)
    {
        int colour = m_tileColours[gridIndex];
        if (colour == -1)
        {
            return -1;
        }
        // Masking drops the bomb and trigger bits, so a horizontal bomb of colour 2 still matches
        // plain colour 2 tiles.
        return colour & m_threatColourIndex;
    }
}
