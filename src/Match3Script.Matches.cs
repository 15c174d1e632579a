/*
 * Finds runs of three or more same-coloured tiles, flags them in m_changes for removal or for
 * merging into a new bomb, then carries out those flagged changes over later frames.
 * ScanForMatches writes per-cell flags into m_changes and delays into m_changeTimes.
 * ProcessRemovals is then called repeatedly: it counts those delays down by the frame time and, as
 * each cell's delay runs out, fires particles, explodes bombs, removes or damages tiles and adds
 * score through AddPoints. The scan also sets m_isMultiMatch or m_isMatchMade, which
 * ProcessRemovals reads to play one match sound. Rows are scanned before columns, so the column
 * pass can override bomb flags left by the row pass where runs cross.
 */
using UnityEngine;
using BRIBERO;


public partial class Match3Script : MonoBehaviour
{
    /// <summary>
    /// Cells are indexed as x + width * y throughout. Returns true when the scan changed anything:
    /// a match, a bomb set off or triggered, a conversion while bombs need no match, or a damaged
    /// threat.
    /// </summary>
    bool ScanForMatches()
    {
        // Counts runs, not tiles: a row run and a column run sharing a tile count as two.
        int matches = 0;
        bool changedThreat = false;
        // Resets the touch and swap slots so the cache only reflects this scan.
        ClearPlayerMatchCache();

        // Check horizontal matches
        for (int y = 0; y < m_gridHeight; ++y)
        {
            // x advances inside the body, either by one past an unmatchable cell or by the inner
            // loop to the cell that ended the run, so each cell starts at most one run.
            for (int x = 0; x < m_gridWidth; )
            {
                int startX = x;
                int colour = GetColour(x, y);
                int offset = x + (m_gridWidth * y);

                if (!CanBePartOfMatch(x, y))
                {
                    ++x;
                    continue;
                }

                // Walks right until the colour changes or a cell can't match. Stepping past the
                // last column is stopped by CanBePartOfMatch's bounds check, leaving x one past
                // the run's end; for example colours A A A B from column 0 leave x at 3, length 3.
                while (x < m_gridWidth)
                {
                    ++x;

                    int nextColour = GetColour(x, y);
                    int nextOffset = x + (m_gridWidth * y);

                    if ((nextColour != colour) || !CanBePartOfMatch(x, y))
                    {
                        break;
                    }
                }

                int length = x - startX;

                // Shorter runs are skipped; x already sits on the cell that broke the run, so
                // scanning resumes from there.
                if (length >= 3)
                {
                    MatchMade(startX, y, colour, false, length);
                    matches++;

                    // Flag tiles making this match to be removed
                    for (int xx = startX; xx < x; ++xx)
                    {
                        m_changes[xx + (m_gridWidth * y)] |= TileFlag.Removed;
                        // Each removed tile may damage threats around it, and any such damage
                        // counts as a board change even without other matches.
                        changedThreat |= DamageSurroundingThreats(xx, y);

                        // A bomb caught inside a match is set to explode as well as be removed.
                        if (IsTileAnyBomb(xx + (m_gridWidth * y)))
                        {
                            m_changes[xx + (m_gridWidth * y)] |= TileFlag.BombToDetonate;
                        }
                    }

                    TileFlag spawnFlag = TileFlag.Clear;

                    // Spawn bombs
                    if (!m_runningFtue || m_ftueHasBombs)
                    {
                        // A row of four makes MakeVB and five or more MakeCB. Runs in the threat
                        // colour never make bombs, and while m_runningFtue is set bombs only
                        // appear if m_ftueHasBombs is set.
                        if ((length >= 4) && (CanMergeToBomb(colour)))
                        {
                            if (length >= 5)
                            {
                                spawnFlag = TileFlag.MakeCB;
                            }
                            else
                            {
                                spawnFlag = TileFlag.MakeVB;
                            }
                        }
                    }

                    if (spawnFlag != TileFlag.Clear)
                    {
                        int movingCount = 0;

                        for (int xx = startX; xx < x; ++xx)
                        {
                            int t = xx + (m_gridWidth * y);
                            if ((m_changes[t] & TileFlag.Moving) != 0)
                            {
                                movingCount++;
                            }
                        }

                        int mergeX = startX;

                        // The bomb spot prefers a tile flagged Moving; when the run has none, a
                        // random cell of the run is used.
                        if (movingCount == 0)
                        {
                            mergeX = GetRandom(startX, x);
                        }
                        else
                        {
                            // Picks the r-th Moving tile counting from zero: r drops on each
                            // Moving cell and the loop stops at -1. Example: Moving cells at xx 3
                            // and 5 with r 1 give 0 at xx 3 and -1 at xx 5, so mergeX is 5.
                            int r = GetRandom(0, movingCount);

                            for (int xx = startX; xx < x; ++xx)
                            {
                                int t = xx + (m_gridWidth * y);

                                if ((m_changes[t] & TileFlag.Moving) != 0)
                                {
                                    r--;

                                    if (r == -1)
                                    {
                                        mergeX = xx;
                                        break;
                                    }
                                }
                            }
                        }

                        TileScript target = m_tileScripts[mergeX + (m_gridWidth * y)];

                        // Every other tile of the run slides toward the surviving tile and gets
                        // Merging, which later makes ProcessRemovals call MergeTile instead of
                        // shrinking or sleeping it.
                        for (int xx = startX; xx < x; ++xx)
                        {
                            if (xx != mergeX)
                            {
                                int tileIndex = xx + (m_gridWidth * y);
                                m_tileScripts[tileIndex].BeginPendingMerge(mergeX, y, target);
                                m_changes[tileIndex] |= TileFlag.Merging;
                            }
                        }

                        int bombIndex = mergeX + (m_gridWidth * y);

                        // Clear moving flag on the surviving tile
                        m_changes[bombIndex] &= ~TileFlag.Moving;
                        // Set bomb spawning flag
                        m_changes[bombIndex] |= spawnFlag;
                        // The surviving tile's threat is reset to default so the new bomb carries
                        // none.
                        m_tileScripts[bombIndex].SetThreat(default(Threat));
                    }

                    // Only scans with m_cascadeCounter at zero feed the cache, so runs formed on
                    // later cascade steps are left out.
                    if (m_cascadeCounter == 0)
                    {
                            // A run is recorded when it lies in the touched tile's row and its
                            // span startX to x - 1 covers that tile; slot 0 holds the touched
                            // tile, slot 1 the swap tile.
                            if ((y == m_touchTileY) && (startX <= m_touchTileX) && (x > m_touchTileX))
                            {
                                AddToPlayerMatchCache(startX, y, colour, false, length, 0);
                            }

                            if ((y == m_swapTileY) && (startX <= m_swapTileX) && (x > m_swapTileX))
                            {
                                AddToPlayerMatchCache(startX, y, colour, false, length, 1);
                            }
                    }

                }
            }
        }

        // Check vertical matches
        for (int x = 0; x < m_gridWidth; ++x)
        {
            // The same scan runs down each column. A tile in both a row run and a column run is
            // flagged by both passes, and its threats are damaged by both.
            for (int y = 0; y < m_gridHeight; )
            {
                int startY = y;
                int colour = GetColour(x, y);

                if (!CanBePartOfMatch(x, y))
                {
                    ++y;
                    continue;
                }

                while (y < m_gridHeight)
                {
                    ++y;

                    int nextColour = GetColour(x, y);

                    if ((nextColour != colour) || !CanBePartOfMatch(x, y))
                    {
                        break;
                    }
                }

                int length = y - startY;

                if (length >= 3)
                {
                    MatchMade(x, startY, colour, true, length);
                    matches++;

                    // Flag tiles making this match to be removed
                    for (int yy = startY; yy < y; ++yy)
                    {
                        m_changes[x + (m_gridWidth * yy)] |= TileFlag.Removed;
                        changedThreat |= DamageSurroundingThreats(x, yy);

                        if (IsTileAnyBomb(x + (m_gridWidth * yy)))
                        {
                            m_changes[x + (m_gridWidth * yy)] |= TileFlag.BombToDetonate;
                        }
                    }

                    TileFlag spawnFlag = TileFlag.Clear;

                    // Spawn bombs
                    if (!m_runningFtue || m_ftueHasBombs)
                    {
                        // Columns of four make MakeHB instead of the row pass's MakeVB; five or
                        // more make MakeCB, with the same gating as rows.
                        if ((length >= 4) && (CanMergeToBomb(colour)))
                        {
                            if (length >= 5)
                            {
                                spawnFlag = TileFlag.MakeCB;
                            }
                            else
                            {
                                spawnFlag = TileFlag.MakeHB;
                            }
                        }
                    }

                    // Unless a colour bomb is already due, each tile of the column run is checked
                    // for a crossing row run, which turns the spawn into MakeXB.
                    if (spawnFlag != TileFlag.MakeCB)
                    {
                        if (!m_runningFtue || m_ftueHasBombs)
                        {
                            if (CanMergeToBomb(colour))
                            {
                                int blkY = -1;
                                int blkXs = -1;
                                int blkXe = -1;
                                bool overflow = false;

                                // xx here is a row index inside the column run, not an x
                                // coordinate.
                                for (int xx = startY; xx < y; ++xx)
                                {
                                    // Skip past this match
                                    int sx = x;

                                    // Steps left from the column until a cell breaks the colour or
                                    // can't match; ++sx then moves back onto the leftmost matching
                                    // cell, and ex ends one past the rightmost. Example: same
                                    // colour at columns 1 to 3 with the column at 2 gives sx 1, ex
                                    // 4, tlen 3.
                                    while (sx >= 0)
                                    {
                                        --sx;

                                        int prevColour = GetColour(sx, xx);

                                        if ((prevColour != colour) || !CanBePartOfMatch(sx, xx))
                                        {
                                            break;
                                        }
                                    }

                                    ++sx;

                                    int ex = x;

                                    while (ex < m_gridWidth)
                                    {
                                        ++ex;

                                        int nextColour = GetColour(ex, xx);

                                        if ((nextColour != colour) || !CanBePartOfMatch(ex, xx))
                                        {
                                            break;
                                        }
                                    }

                                    int tlen = ex - sx;
                                    // Any crossing row longer than four cancels the shape for the
                                    // whole column; otherwise the last row with a three- or
                                    // four-long crossing is the one kept.
                                    if (tlen > 4)
                                    {
                                        overflow = true;
                                        break;
                                    }
                                    else if (tlen >= 3)
                                    {
                                        blkY = xx;
                                        blkXs = sx;
                                        blkXe = ex;
                                    }
                                }

                                // The bomb forms where the column meets the chosen row, and every
                                // other tile of both runs merges into it.
                                if ((blkY >= 0) && !overflow)
                                {
                                    spawnFlag = TileFlag.MakeXB;
                                    TileScript target = m_tileScripts[x + (m_gridWidth * blkY)];

                                    // Block match
                                    for (int xx = startY; xx < y; ++xx)
                                    {
                                        if (xx != blkY)
                                        {
                                            int tileIndex = x + (m_gridWidth * xx);
                                            m_tileScripts[tileIndex].BeginPendingMerge(x, blkY, target);
                                            m_changes[tileIndex] |= TileFlag.Merging;

                                            if ((m_changes[x + (m_gridWidth * blkY)] & TileFlag.MakeAnyB) != 0)
                                            {
                                                m_changes[x + (m_gridWidth * blkY)] &= ~TileFlag.MakeAnyB;
                                                m_changes[x + (m_gridWidth * blkY)] |= TileFlag.Removed;
                                            }
                                        }
                                    }

                                    // Column match
                                    for (int xx = blkXs; xx < blkXe; ++xx)
                                    {
                                        if (xx != x)
                                        {
                                            int tileIndex = xx + (m_gridWidth * blkY);
                                            m_tileScripts[tileIndex].BeginPendingMerge(x, blkY, target);
                                            m_changes[tileIndex] |= TileFlag.Merging;

                                            // A crossing tile already picked by the row pass to
                                            // become a bomb gives that up and is removed instead,
                                            // so the shape yields one bomb.
                                            if ((m_changes[tileIndex] & TileFlag.MakeAnyB) != 0)
                                            {
                                                m_changes[tileIndex] &= ~TileFlag.MakeAnyB;
                                                m_changes[tileIndex] |= TileFlag.Removed;
                                            }
                                        }
                                    }

                                    int bombIndex = x + (m_gridWidth * blkY);

                                    // Clear moving flag on the surviving tile
                                    m_changes[bombIndex] &= ~TileFlag.Moving;
                                    // Clear possible bomb spawning flags
                                    m_changes[bombIndex] &= ~TileFlag.MakeAnyB;
                                    // Set XB spawning flag
                                    m_changes[bombIndex] |= spawnFlag;
                                    m_tileScripts[bombIndex].SetThreat(default(Threat));
                                }
                            }
                        }
                    }

                    // MakeXB has already placed its tiles above. MakeHB and MakeCB pick their spot
                    // like the row pass, preferring a Moving tile.
                    switch (spawnFlag)
                    {
                        case TileFlag.Clear:
                        case TileFlag.MakeXB:
                            // Do nothing
                            break;

                        default:
                            {
                                int movingCount = 0;

                                for (int yy = startY; yy < y; ++yy)
                                {
                                    int t = x + (m_gridWidth * yy);
                                    if ((m_changes[t] & TileFlag.Moving) != 0)
                                    {
                                        movingCount++;
                                    }
                                }

                                int mergeY = startY;

                                if (movingCount == 0)
                                {
                                    mergeY = GetRandom(startY, y);
                                }
                                else
                                {
                                    int r = GetRandom(0, movingCount);

                                    for (int yy = startY; yy < y; ++yy)
                                    {
                                        int t = x + (m_gridWidth * yy);

                                        if ((m_changes[t] & TileFlag.Moving) != 0)
                                        {
                                            r--;

                                            if (r == -1)
                                            {
                                                mergeY = yy;
                                                break;
                                            }
                                        }
                                    }
                                }

                                TileScript target = m_tileScripts[x + (m_gridWidth * mergeY)];

                                for (int yy = startY; yy < y; ++yy)
                                {
                                    if (yy != mergeY)
                                    {
                                        int tileIndex = x + (m_gridWidth * yy);
                                        m_tileScripts[tileIndex].BeginPendingMerge(x, mergeY, target);
                                        m_changes[tileIndex] |= TileFlag.Merging;
                                    }
                                }

                                m_changes[x + (m_gridWidth * mergeY)] &= ~TileFlag.Moving;
                                m_changes[x + (m_gridWidth * mergeY)] |= spawnFlag;
                                m_tileScripts[x + (m_gridWidth * mergeY)].SetThreat(default(Threat));
                            }
                            break;
                    }

                    if (m_cascadeCounter == 0)
                    {
                        if ((x == m_touchTileX) && (startY <= m_touchTileY) && (y > m_touchTileY))
                        {
                            AddToPlayerMatchCache(x, startY, colour, true, length, 0);
                        }

                        if ((x == m_swapTileX) && (startY <= m_swapTileY) && (y > m_swapTileY))
                        {
                            AddToPlayerMatchCache(x, startY, colour, true, length, 1);
                        }
                    }
                }
            }
        }

        // Clear moving flag on tiles that spawn a bomb
        int m_cellCount = m_gridWidth * m_gridHeight;

        // Clears Moving and Removed on every cell set to spawn a bomb, from either pass, so the
        // bomb stays on the board instead of being removed with the rest of its line.
        for (int index = 0; index < m_cellCount; ++index)
        {
            if ((m_changes[index] & TileFlag.MakeAnyB) != 0)
            {
                m_changes[index] &= ~(TileFlag.Moving | TileFlag.Removed);
            }
        }
        
        // Gives every changed cell, including cells about to become bombs, a 0.2 second delay
        // before ProcessRemovals acts on it.
        DiagonalChangeDelay();

        bool bombsCreated = false;

        // When bombs need no match, every bomb tile is set off at once, and its zero delay
        // overrides the one just set.
        if (m_bBombsDontNeedMatches)
        {
            // Trigger bombs that don't need a match
            for (int index = 0; index < m_cellCount; ++index)
            {
                if ((m_tileColours[index] & m_BombMaskBits) != 0)
                {
                    m_changes[index] |= TileFlag.BombToDetonate | TileFlag.Frozen;
                    m_changeTimes[index] = 0.0f;

                    // A colour bomb has the bits under mask 0xF000 replaced with
                    // m_CBTriggerColourBit before it detonates.
                    if (IsTileCB(index))
                    {
                        m_tileColours[index] &= ~0x0000F000;
                        m_tileColours[index] |= m_CBTriggerColourBit;
                    }

                    bombsCreated = true;
                }
            }
        }

        // Ensure bombs are off and convert mismatched bombs, then ensure they are off again
        bool tbombsCreated = SetBombsOff();

        // The conversion count only reaches the return value when bombs need no match.
        int convert = ConvertBombs(false);

        tbombsCreated |= SetBombsOff();

        if (matches > 0)
        {
            {
                int mCount = 0;
                int mColour = 0;

                // mColour ends as the colour of the last removed tile that isn't the threat
                // colour, or 0 if every removed tile was in the threat colour.
                for (int mIndex = 0; mIndex < m_cellCount; ++mIndex)
                {
                    if ((m_changes[mIndex] & TileFlag.Removed) != 0)
                    {
                        mCount++;

                        if (m_tileColours[mIndex] != m_threatColourIndex)
                        {
                            mColour = m_tileColours[mIndex];
                        }
                    }
                }

                // Before the transition, the training animation gets that colour masked with
                // m_threatColourIndex.
                if (!m_hasDoneTransition)
                {
                    animScript.TrainingMatch(mColour & m_threatColourIndex);
                }

                // These flags choose the sound in ProcessRemovals: the multi-match event for more
                // than one run, otherwise m_matchSFX, each posted once and then cleared.
                if (matches > 1)
                {

                    m_isMultiMatch = true;
                }
                else
                {
                    m_isMatchMade = true;
                }

                
            }
              m_noofMatches += matches;
        }
	// Added on every scan, including scans that found no match.
	m_cascadeTotalMatches += matches;
        CheckPlayerMatchCacheResults();

        // Uses non-short-circuit ORs, so every term is evaluated.
        return (matches > 0) | (bombsCreated) | tbombsCreated | (convert > 0 && m_bBombsDontNeedMatches) | changedThreat;
    }

    /// <summary>
    /// Off-board coordinates count as unmatchable, which is what ends the run scans at the grid
    /// edges.
    /// </summary>
    bool CanBePartOfMatch(int x, int y)
    {
        if (x < 0 || x >= m_gridWidth || y < 0 || y >= m_gridHeight)
        {
            return false;
        }

        return CanBePartOfMatch(x + (y * m_gridWidth));
    }
    
    /// <summary>
    /// Colour bombs never join a run. A colourless threat named "Dead Dropper" joins only while the
    /// current pro dancer has the StressTileMatching ability. Every other tile can match, and
    /// colour comparison is left to the caller.
    /// </summary>
    bool CanBePartOfMatch(int index)
    {
        if (IsTileCB(index))
        {
            return false;
        }

		if (IsTileThreat(index) && !m_tileScripts[index].m_threat.m_hasColour && (m_tileScripts[index].m_threat.m_name == "Dead Dropper"))	// stop dead droppers being eaten
		{			
            ProDancerAbility ability = ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.StressTileMatching, null);
            return ability != null;

        }

        return true;
    }

    /// <summary>
    /// Runs in the threat colour never merge into a bomb.
    /// </summary>
    bool CanMergeToBomb(int colour)
    {
        return !(colour == m_threatColourIndex);
    }

    void DiagonalChangeDelay()
    {
        int cellCount = m_gridWidth * m_gridHeight;

        for (int index = 0; index < cellCount; ++index)
        {
            if (m_changes[index] != 0)
            {
                m_changeTimes[index] = 0.2f;
            }
        }
    }

	
	// ------------------------------------- Tutorial Data ------------------------------------------
    void ClearPlayerMatchCache()
    {
        m_playerMatchCount[0] = 0;
        m_playerMatchCount[1] = 0;
        m_playerMatchColour[0] = -1;
        m_playerMatchColour[1] = -1;
    }

    /// <summary>
    /// Slot listIndex keeps the colour of the latest run through its tile and a combined tile
    /// count. The first run stores its length; each further run adds length - 1 because the shared
    /// tile is already counted. Example: a row of 3 and then a column of 4 through the touched tile
    /// give 3 + 3 = 6.
    /// </summary>
    void AddToPlayerMatchCache(int startX, int StartY, int colour, bool vertical, int length, int listIndex)
    {
        m_playerMatchColour[listIndex] = colour;
        if (m_playerMatchCount[listIndex] == 0)
        {
            m_playerMatchCount[listIndex] = length;
        }
        else
        {
            m_playerMatchCount[listIndex] += (length - 1);
        }
    }

    void CheckPlayerMatchCacheResults()
    {
    }
    
    void MatchMade(int startX, int startY, int colour, bool vertical, int length)
    {
    }
  //  ------------------------------------- End Tutorial Data ------------------------------------------

    bool ProcessRemovals()
    {
        // Returns true only when no cell's delay was still pending after this call's countdown.
        int cellCount = m_gridWidth * m_gridHeight;
        float dt = Singleton<BRIBERO.Time>.Instance.DeltaTime;
        bool allDone = true;

        {
            for (int index = 0; index < cellCount; ++index)
            {
                if (m_changeTimes[index] > 0.0f)
                {
                    m_changeTimes[index] -= dt;

                    // A delay that drops below zero is clamped and counts as finished; one still
                    // at or above zero keeps allDone false.
                    if (m_changeTimes[index] < 0.0f)
                    {
                        m_changeTimes[index] = 0.0f;
                    }
                    else
                    {
                        allDone = false;
                    }
                }

                // Read before the tile may be cleared below, so score still goes to the removed
                // tile's colour.
                int colour = GetColour(index);

                bool clearChange = true;

                // Only cells whose delay has run out and that carry a change are handled; other
                // cells keep their flags for a later call.
                if ((m_changeTimes[index] <= 0.0f) && (m_changes[index] != TileFlag.Clear))
                {
                    TileFlag change = m_changes[index];
                    TileScript tileScript = m_tileScripts[index];

                    // Particles fly for removals and bomb spawns, but not for threat-coloured
                    // tiles, colours outside m_colourMappings, bomb tiles, or threats that don't
                    // add to the player score.
                    bool addParticle = (change & (TileFlag.Removed | TileFlag.MakeHB | TileFlag.MakeVB | TileFlag.MakeCB | TileFlag.MakeXB)) != 0;
                    bool pp = false;

                    addParticle &= m_tileColours[index] != m_threatColourIndex;
                    addParticle &= (colour >= 0 && colour < m_colourMappings.Length);
                    addParticle &= (m_tileColours[index] & m_BombMaskBits) != m_BombColourBits;

                    // Such threats also get no points below, although their flags are still
                    // cleared.
                    if (tileScript.IsThreat() && !tileScript.m_threat.m_addToPlayerScore)
                    {
                        clearChange = false;
                    }
                    addParticle &= clearChange;

                    if (addParticle && m_particleEffectManager != null)
                        {
                            // get tile type
                            SpriteRenderer tileSpriteRenderer = m_tiles[index].GetComponent<SpriteRenderer>();
                            Sprite tileSprite = tileSpriteRenderer.sprite;

                            // Get location
                            Vector3 tilePosition = m_match3Camera.WorldToScreenPoint(m_tiles[index].transform.position);

                            // Get colour
                            Color tileColour = m_particleEffectManager.GetTileColour(GetColour(index));

                            // Get destination
                            StepTilesObjective so = m_topPanelScript.m_stepTileObjectives[colour];

                            // The particle heads to the step objective for the tile's colour only
                            // if that objective accepts it. pp records that a particle was
                            // created, which later lets an objective tile be slept instead of
                            // shrunk.
                            if (m_topPanelScript.m_stepTileObjectives[GetColour(index)].AcceptingScoreParticles())
                            {

                                ParticleEffectManager.MovingParticle temp = m_particleEffectManager.ScoreParticle(tilePosition, tileColour, GetColour(index), tileSpriteRenderer, tileSprite);

                                // Trigger particle
                                if (temp != null)
                                {
                                    pp = true;
                                }
                            }
                        }

                        if (tileScript.IsThreat() && tileScript.m_threat.m_name == "Dead Dropper")
                        {
                            ProDancerAbility ability = ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.StressTileMatching, null);
                            if (ability != null)
                            {
                                Vector3 tilePosition = m_match3Camera.WorldToScreenPoint(m_tiles[index].transform.position);
                                // Integer division binds as (index / m_gridWidth) * m_gridHeight /
                                // 5. Example: width 8, height 8, index 20 gives 2 * 8 = 16, then
                                // 3.
                                int bonus = (index / m_gridWidth * m_gridHeight) / 5;
                                // The fan count is the ability amount scaled by the dress fan
                                // multiplier, rounded down.
                                int fans = Mathf.FloorToInt(ability.m_amount * Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);
                                m_topPanelScript.BeginTriggerFanParticles(tilePosition, fans, bonus);
                            }
                        }  

                    // A cell due to become a bomb gets its conversion effects now.
                    if ((m_changes[index] & TileFlag.MakeAnyB) != 0)
                    {
                        ConvertBombEffects(index, false);
                    }

                    if (m_changeTimes[index] <= 0.0f)
                    {
                        // Any bomb-coloured tile, or any cell flagged BombToDetonate, explodes
                        // here, before the removal step below clears the tile.
                        if ((m_tileColours[index] & m_BombMaskBits) != 0 || ((m_changes[index] & TileFlag.BombToDetonate) != 0))
                        {
                            BombExplodes(index);
                        }
                    }

                    if ((m_changes[index] & TileFlag.Removed) != 0 && (m_changeTimes[index] <= 0.0f))
                    {
                        // The multi-match sound is posted once, and the flag is cleared so later
                        // removed cells don't repeat it.
                        if (m_isMultiMatch)
                        {
                            AkSoundEngine.PostEvent("ui_ECL_match3_match_multi", this.gameObject);
                            m_isMultiMatch = false;
                        }

                        // Ordinary tiles, and threats on their last health point that destroy
                        // their tile, leave the board. A threat on its last point that keeps its
                        // tile becomes a normal tile, and a tougher threat loses one health.
                        if (!tileScript.IsThreat() || (tileScript.m_threat.m_health <= 1 && tileScript.m_threat.m_destroyTileAtZeroHealth))
                        {
                            if (tileScript.IsThreat())
                            {
                                // Counts are reduced and the destroy effect spawned while the
                                // threat is still set, before it is reset to default.
                                ReduceThreat(tileScript.m_threat);

                                if (tileScript.m_threat.m_destroySound != null)
                                {
                                    AkSoundEngine.PostEvent(tileScript.m_threat.m_destroySound, WwiseAudioEvent.DefaultSoundObject);
                                }

                                SpawnDestroyEffect(index);

                                tileScript.SetThreat(default(Threat));
                            }
                            // Merging tiles slide into the new bomb. Tiles whose particle launched
                            // toward an objective colour are put to sleep and play the
                            // single-match sound once, and the rest shrink away.
                            if ((m_changes[index] & TileFlag.Merging) != 0)
                            {
                                MergeTile(index);
                            }
                            else if (pp && IsObjective(GetColour(index)))
                            {
                                SleepTile(m_tileScripts[index]);
                                if (m_isMatchMade)
                                {
                                    AkSoundEngine.PostEvent(m_matchSFX, gameObject);
                                    m_isMatchMade = false;
                                }
                            }
                            else
                            {
                                ShrinkTile(index);
                                tileScript.ScaleDownAnim();
                            }
                            // Clearing the slots marks the cell empty with colour -1, while the
                            // local tileScript stays usable for scoring below.
                            m_tiles[index] = null;
                            m_tileColours[index] = -1;
                            m_tileScripts[index] = null;
                            LogTileEvent("Removing tile " + index);
                        }
                        else if ((tileScript.m_threat.m_health <= 1) && (!tileScript.m_threat.m_destroyTileAtZeroHealth))
                        {
                            ConvertThreatToNormalTile(index);
                        }
                        else if (tileScript.m_threat.m_health > 1)
                        {
                            tileScript.m_threat.m_health--;

                            if (tileScript.m_threat.m_healthDeterminesSprite)
                            {
                                // The sprite index is the new health minus one; for example health
                                // 3 dropping to 2 shows sprite 1.
                                UpdateThreatSprite(index, m_tileScripts[index].m_threat.m_health - 1, 0, true);
                            }
                        }
                    }

                    // Flags reset for every handled cell whatever branch ran, so each change is
                    // acted on once.
                    m_changes[index] = TileFlag.Clear;

                    // Record matching score
                    if (colour != -1)
                    {
                        // Scores 1 when neither the tile nor the collect multiplier applies,
                        // otherwise their product; for example a tile multiplier of 2 and a
                        // collect multiplier of 3 give 6.
                        if (clearChange && (colour < m_tileBonusMultipliers.Length))
                        {
                            if (tileScript.Multiplier == 0 && m_tileCollectMultiplier <= 1)
                            {
                                AddPoints(colour, 1);
                            }
                            else
                            {
                                int add = tileScript.Multiplier * m_tileCollectMultiplier;
                                AddPoints(colour, add);
                            }
                        }
                    }
                }
            }
        }

        return allDone;
    }

    /// <summary>
    /// Points after m_hasDoneTransition go to the bonus-time tally and earlier ones to the normal
    /// tally; the colour's step objective is charged in both cases.
    /// </summary>
    private void AddPoints(int tileColour, int points)
    {
        if (m_hasDoneTransition)
        {
            m_coreLoopScoreData.m_tileMatchesByColourBonusTime[tileColour] += points;
        }
        else
        {
            m_coreLoopScoreData.m_tileMatchesByColour[tileColour] += points;
        }

        m_topPanelScript.m_stepTileObjectives[tileColour].DelayedAddCharge(points);
    }

    /// <summary>
    /// Only names already in m_numberOfThreats are counted down. Both that count and the board
    /// total are clamped at zero, so extra removals can't drive them negative.
    /// </summary>
    private void ReduceThreat(Threat tileThreat)
    {
        if (tileThreat.m_name != null)
        {
            if (m_numberOfThreats.ContainsKey(tileThreat.m_name))
            {
                m_numberOfThreats[tileThreat.m_name]--;
                m_totalThreatsOnBoard--;

                if (m_totalThreatsOnBoard < 0)
                {
                    m_totalThreatsOnBoard = 0;
                }

                // clamp this to 0 for final board/level report
                if (m_numberOfThreats[tileThreat.m_name] < 0)
                {
                    m_numberOfThreats[tileThreat.m_name] = 0;
                }
            }
        }
    }

    
    /// <summary>
    /// Picks the effect in priority order: threat settings, then bomb type, then merging (no
    /// effect), then removal by a bomb; any other case uses TileDestroy.
    /// </summary>
    private void SpawnDestroyEffect(int tileIndex)
    {
        ParticleEffectManager.EffectType particleEffect = ParticleEffectManager.EffectType.TileDestroy;
        if (IsTileThreat(tileIndex))
        {
            Threat tile = m_tileScripts[tileIndex].m_threat;
            // A threat's effect depends on whether it destroyed itself or the player destroyed it.
            if (tile.m_destroyedBySelf)
            {
                particleEffect = tile.m_selfDestroyEffect;
            }
            else
            {
                particleEffect = tile.m_playerDestroyEffect;
            }
        }
        else if ((m_tileColours[tileIndex] & m_BombMaskBits) != 0)
        {
            // Bomb mask values 0x100, 0x200 and 0x300 select the H, V and C bomb effects; any
            // other bomb bits keep TileDestroy.
            switch ((m_tileColours[tileIndex] & m_BombMaskBits))
            {
                case 0x00000100:
                    particleEffect = ParticleEffectManager.EffectType.HBombDestroy;
                    break;

                case 0x00000200:
                    particleEffect = ParticleEffectManager.EffectType.VBombDestroy;
                    break;

                case 0x00000300:
                    particleEffect = ParticleEffectManager.EffectType.CBombDestroy;
                    break;
            }
        }
        else if ((m_changes[tileIndex] & TileFlag.Merging) != 0)
        {
            particleEffect = ParticleEffectManager.EffectType.None;
        }
        else if ((m_changes[tileIndex] & TileFlag.RemovedByBomb) != 0)
        {
            particleEffect = ParticleEffectManager.EffectType.DestroyedByBomb;
        }

        // Merging tiles, set to EffectType.None above, spawn nothing.
        if (particleEffect != ParticleEffectManager.EffectType.None)
        {
            Vector3 tilePosition = m_tiles[tileIndex].transform.position;
            Color tileColour = m_particleEffectManager.GetTileColour(GetColour(tileIndex));
            m_particleEffectManager.TileEffect(particleEffect, tilePosition, tileColour, m_tiles[tileIndex]);
        }
    }
}
