/*
 * Runs the board phases between player moves on the match-3 grid. Bomb tiles push neighbouring
 * tiles and launch particle effects. Gaps are closed by dropping tiles down each column and
 * refilling from above. A board with no match and no move is reshuffled until it has a move. It
 * also applies dress and pro-dancer bonuses (extra moves, fan multiplier, bombs, per-colour
 * multiplier tiles), picks spawn colours with per-column repeat limits, and wraps up the game for
 * each core loop type. All of it works on the parallel arrays m_tiles, m_tileScripts,
 * m_tileColours and m_changes, indexed by row * m_gridWidth + column, which every move or swap
 * must keep in step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Match3Script : MonoBehaviour
{
    /// <summary>
    /// Applies the visual and physical side of a bomb at tileIndex. Each of the three effect flags
    /// in m_changes is read and cleared before use, so a second call for the same tile does nothing
    /// unless a flag is set again. The colour-bomb bits are read from m_tileColours through
    /// m_BombMaskBits. Pushes go to TileScript.ApplyBombForce and are scaled by a falloff: a scaled
    /// distance at or below 1 gives full force, and beyond that the factor is 1 / (1 + (mag - 1) /
    /// spread).
    /// </summary>
    private void BombExplodes(int tileIndex)
    {
        // Splits the flat index into grid coordinates; with m_gridWidth 8, index 19 gives tileY 2
        // and tileX 3.
        int tileY = tileIndex / m_gridWidth;
        int tileX = tileIndex - (tileY * m_gridWidth);
        // One vector is reused by all three branches, and each branch zeroes or overwrites the
        // components it needs before calling ApplyBombForce.
        Vector3 direction = new Vector3();
        int bombValue = m_tileColours[tileIndex] & m_BombMaskBits;
        bool hBombEffect = (m_changes[tileIndex] & TileFlag.HBEffect) != 0;
        bool vBombEffect = (m_changes[tileIndex] & TileFlag.VBEffect) != 0;
        bool xBombEffect = (m_changes[tileIndex] & TileFlag.XBEffect) != 0;
        m_changes[tileIndex] &= ~((TileFlag.HBEffect) | (TileFlag.VBEffect) | (TileFlag.XBEffect));
        if (hBombEffect)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_powerup_line", this.gameObject);
            int destinationTileIndex;
            float yDist;
            float xDist;
            float mag;
            float adjustedMag;
            direction.x = 0.0f;
            direction.z = 0.0f;
			for (int row = 0; row < m_gridHeight; ++row)
			{
				yDist = (row - tileY);
				// The bomb's own row is skipped. Every other row is pushed vertically away from
				// that row, since Mathf.Sign(yDist) is -1 for lower rows and +1 for higher ones.
				if (row != tileY)
				{
					for (int col = 0; col < m_gridWidth; ++col)
					{
						xDist = (col - tileX);
						// Distance is divided by m_bombAlignedStretch before the falloff. Example:
						// with stretch 2 and spread 1, a tile 3 rows and 1 column away gives mag
						// 2, so adjustedMag is 1 / (1 + 1) = 0.5 of m_bombForce.
						mag = (Mathf.Abs(yDist) + Mathf.Abs(xDist)) / m_boardLifeParameters.m_bombAlignedStretch;
						adjustedMag = (mag <= 1.0f ? 1f : 1.0f / (1.0f + (mag - 1.0f) / m_boardLifeParameters.m_bombSpread));

                        direction.y = adjustedMag * Mathf.Sign(yDist) * m_boardLifeParameters.m_bombForce;

                        destinationTileIndex = row * m_gridWidth + col;
                        GameObject tile = m_tiles[tileIndex];
                        GameObject destinationTile = m_tiles[destinationTileIndex];
                        // In this branch both the bomb's own tile object and the destination tile
                        // object must still exist for the push to be applied.
                        if (tile != null && destinationTile != null)
                        {
                            TileScript destinationTileScript = m_tileScripts[destinationTileIndex];
                            if (destinationTileScript != null)
                            {
                                destinationTileScript.ApplyBombForce(direction);
                            }
                        }
					}
				}
			}

            // Two trails run from the bomb cell out to m_bombShockwaveEffectLength columns on each
            // side. Both last m_bombShockwaveEffectLife and are tinted with the bomb's colour.
            Vector3 startPosition = TileScript.GetTilePosition(tileX, tileY);
            Vector3 targetPosition = TileScript.GetTilePosition(tileX - m_boardLifeParameters.m_bombShockwaveEffectLength, tileY);
            Vector3 targetPosition2 = TileScript.GetTilePosition(tileX + m_boardLifeParameters.m_bombShockwaveEffectLength, tileY);

            float life = m_boardLifeParameters.m_bombShockwaveEffectLife;
            Color tileColour = m_particleEffectManager.GetTileColour(GetColour(tileIndex));
            m_particleEffectManager.MovingTileEffect(ParticleEffectManager.EffectType.HBombTrail, startPosition, targetPosition, life, tileColour);
            m_particleEffectManager.MovingTileEffect(ParticleEffectManager.EffectType.HBombTrail, startPosition, targetPosition2, life, tileColour);
        }
        if (vBombEffect)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_powerup_line", this.gameObject);
            int destinationTileIndex;
            float yDist;
            float xDist;
            float mag;
            float adjustedMag;
            direction.y = 0.0f;
            direction.z = 0.0f;
			for (int col = 0; col < m_gridWidth; ++col)
			{
				xDist = (col - tileX);
				// Mirrors the horizontal case: the bomb's own column is skipped and other columns
				// are pushed sideways away from it. Only the destination tile object is checked
				// here.
				if (col != tileX)
				{
					for (int row = 0; row < m_gridHeight; ++row)
					{
						yDist = (row - tileY);
						mag = (Mathf.Abs(xDist) + Mathf.Abs(yDist)) / m_boardLifeParameters.m_bombAlignedStretch;
						adjustedMag = (mag <= 1.0f ? 1f : 1.0f / (1.0f + (mag - 1.0f) / m_boardLifeParameters.m_bombSpread));

                        direction.x = adjustedMag * Mathf.Sign(xDist) * m_boardLifeParameters.m_bombForce;

                        destinationTileIndex = row * m_gridWidth + col;
                        GameObject tile = m_tiles[destinationTileIndex];
                        if (tile != null)
                        {
                            TileScript destinationTileScript = m_tileScripts[destinationTileIndex];
                            if (destinationTileScript != null)
                            {
                                destinationTileScript.ApplyBombForce(direction);
                            }
                            
                        }
					}
				}
			}

            Vector3 startPosition = TileScript.GetTilePosition(tileX, tileY);
            Vector3 targetPosition = TileScript.GetTilePosition(tileX, tileY - m_boardLifeParameters.m_bombShockwaveEffectLength);
            Vector3 targetPosition2 = TileScript.GetTilePosition(tileX, tileY + m_boardLifeParameters.m_bombShockwaveEffectLength);

            float life = m_boardLifeParameters.m_bombShockwaveEffectLife;
            Color tileColour = m_particleEffectManager.GetTileColour(GetColour(tileIndex));
            m_particleEffectManager.MovingTileEffect(ParticleEffectManager.EffectType.VBombTrail, startPosition, targetPosition, life, tileColour);
            m_particleEffectManager.MovingTileEffect(ParticleEffectManager.EffectType.VBombTrail, startPosition, targetPosition2, life, tileColour);
		}
        if (xBombEffect)
        {
        	// no sound - already full move duration effect from effect manager
			int colourIndex = GetColour(tileIndex);
			Color tileColour = m_particleEffectManager.GetTileColour(colourIndex);
			Vector3 tilePosition = TileScript.GetTilePosition(tileX, tileY);
            // The X bomb plays its own destroy effect at the bomb cell, attached to the bomb's
            // tile object.
            m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.XBombDestroy, tilePosition, tileColour, m_tiles[tileIndex]);
            int destinationTileIndex;
            float yDist;
            float xDist;
            float mag;
			for (int row = 0; row < m_gridHeight; ++row)
			{
				yDist = (row - tileY);
				if (row != tileY)
				{
					for (int col = 0; col < m_gridWidth; ++col)
					{
						xDist = (col - tileX);

						// Unlike the line bombs, distance is not divided by the stretch factor,
						// and the corner spread and force settings are used. With spread 2, a tile
						// 5 cells away gets 1 / (1 + 4 / 2) = 1/3 of m_cornerBombForce.
						mag = Mathf.Abs(yDist) + Mathf.Abs(xDist);
						float adjustedTotalMag = (mag <= 1.0f ? 1f : 1.0f / (1.0f + (mag - 1.0f) / m_boardLifeParameters.m_cornerBombSpread)); 

						// Both axes are pushed away from the bomb, giving a diagonal push.
						// Mathf.Sign returns 1 for zero, so tiles in the bomb's own column still
						// get a positive x push. The bomb's row is skipped as in the horizontal
						// case.
						direction.x = adjustedTotalMag * Mathf.Sign(xDist) * m_boardLifeParameters.m_cornerBombForce;
						direction.y = adjustedTotalMag * Mathf.Sign(yDist) * m_boardLifeParameters.m_cornerBombForce; 

                        destinationTileIndex = row * m_gridWidth + col;
                        GameObject destinationTile = m_tiles[destinationTileIndex];
                        if (destinationTile != null)
                        {
                            TileScript destinationTileScript = m_tileScripts[destinationTileIndex];

                            if (destinationTileScript != null)
                            {
                                destinationTileScript.ApplyBombForce(direction);
                            }
                        }
					}
				}
			}
        }

        // Do any applicable colour bomb effects
		switch (bombValue)
		{
		// The three single-bit values have no effect here; only the combined value 3 << 8 starts a
		// colour-bomb effect.
		case (1 << 8):
		{
			break;
		}
		case (1 << 9):
		{
			break;
		}
		case (1 << 10):
		{
			break;
		}
		case (3 << 8):
		{
            // The trigger bits decide the colour bomb's reach. The destroy-all value plays one
            // full-board effect, any other non-zero value sends a particle to each same-coloured
            // tile, and zero plays nothing.
            int triggerBombValue = m_tileColours[tileIndex] & m_TriggerBombBitMask;
            int colourIndex = GetColour(tileIndex);
            Color tileColour = m_particleEffectManager.GetTileColour(colourIndex);
            Vector3 tilePosition = TileScript.GetTilePosition(tileX, tileY);

            if (triggerBombValue == m_CBTriggerDestroyAllBit)
            {
                m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.FullBoardRemove, tilePosition, tileColour, m_tiles[tileIndex]);
            }
            else if (triggerBombValue != 0)
            {
                for (int col = 0; col < m_gridWidth; ++col)
                {
                    for (int row = 0; row < m_gridHeight; ++row)
                    {
                        // Skips the bomb's own cell.
                        if (col == tileX && row == tileY)
                        {
                            continue;
                        }
                       
                        // Other colour bombs of the same colour get no particle.
                        if (GetColour(col, row) == colourIndex && !IsTileCB(col, row))
                        {
                            Vector3 targetPosition = TileScript.GetTilePosition(col, row);

                            // Each particle takes m_colourBombDestructionDelay to reach its
                            // target.
                            ParticleEffectManager.MovingParticle movingParticle = m_particleEffectManager.MovingTileEffect(ParticleEffectManager.EffectType.CBombNuke, tilePosition, targetPosition, m_boardLifeParameters.m_colourBombDestructionDelay, tileColour);
                            // Give some visual nudging, to the current position, towards the target position
                            float curveMag = Vector3.Distance(tilePosition, targetPosition);

                            // The curve's mid point is lifted in proportion to distance, so far
                            // targets arc higher; a target 4 units away with curve height 0.5 gets
                            // a 2-unit upward offset.
                            Vector3 midOffset = Vector3.up * curveMag * m_boardLifeParameters.m_colourBombCurveHeight;

                            m_particleEffectManager.SetMidOffset(movingParticle, midOffset);
                        }
                    }
                }
            }
            break;
		}
		}
	}

    /// <summary>
    /// Closes gaps column by column. Row indices grow upward: tiles above a gap fall to lower rows,
    /// and the empty rows left at the top are filled with new tiles that start above the board. In
    /// each column, startPointRowId looks for the next tile to move and spawnRowId is the lowest
    /// row still to be filled. While no gap has been seen, the two move together.
    /// </summary>
    void FallGrid()
    {
        int foundEmpties = 0;
        StepTilesObjective.m_initSound = true;
        for (int falli = 0; falli < (m_gridHeight * m_gridWidth); ++falli)
        {
            if (GetColour(falli) == -1)
            {
                ++foundEmpties;
            }
        }

        int spawns = 0;
        for (int colId = 0; colId < m_gridWidth; ++colId)
        {
            // Example for one column of height 5 holding A, empty, B, empty, empty from row 0. Row
            // 0 advances both cursors. At row 1 the search finds B at row 2 and moves it to row 1.
            // The search from row 2 then reaches the top, so rows 2 to 4 spawn with distToFall 3.
            int startPointRowId = 0;
            int spawnRowId = startPointRowId;
            while (startPointRowId < m_gridHeight)
            {
                // The gap's found, search upwards to find the next thing to fall.
                if (GetColour(colId, startPointRowId) == -1)
                {
                    // Searches upward from the gap for the next occupied cell; leaving this loop
                    // with startPointRowId equal to m_gridHeight means the rest of the column is
                    // empty.
                    while (++startPointRowId < m_gridHeight)
                    {
                        if (GetColour(colId, startPointRowId) != -1)
                        {
                            break;
                        }
                    }

                    // Is there nothing left to fall? Fill from the bottom with brand spankin'
                    // tiles...
                    if (startPointRowId == m_gridHeight)
                    {
                        LogTileEvent("Fall from the top to " + spawnRowId);
                        // New tiles start distToFall rows above their final row, so they drop in
                        // as one stack. Example: with height 9 and spawnRowId 6, distToFall is 3,
                        // and rows 6, 7 and 8 spawn at 9, 10 and 11.
                        float distToFall = startPointRowId - spawnRowId;

                        // Counts threats placed back to back in this column's refill. Each normal
                        // tile resets it, so at most two threats spawn in a row.
                        int threatsThisRefresh = 0;
                        while (spawnRowId < m_gridHeight)
                        {
                            int tileIndex = colId + (spawnRowId * m_gridWidth);

                            GameObject tile = WakeTile(colId, spawnRowId);

                            // Check to spawn a threat
                            if (threatsThisRefresh < 2 && SpawnThreat(m_gridWidth * m_gridHeight - m_totalThreatsOnBoard))
                            {
                                // SetupThreat prepares this cell as a threat; SpawnThreat, just
                                // above, was given the board area minus m_totalThreatsOnBoard.
                                SetupThreat(tileIndex);
                                threatsThisRefresh++;
                            }
                            else
                            {
                                // Normal tiles get a spawn colour, a sprite and possibly a
                                // multiplier through TileColourAndTarget.
                                TileColourAndTarget(tileIndex);
                                threatsThisRefresh = 0;
                            }

                            m_changes[tileIndex] |= TileFlag.Moving;

                            Vector3 startPosition = new Vector3(((float)colId),
                                                                ((float)spawnRowId),
                                                                0.0f);

                            Vector3 targetPosition = new Vector3(((float)colId),
                                                                 ((float)spawnRowId + distToFall),
                                                                 0.0f);

                            LogTileEvent("   Falling from " + (spawnRowId + distToFall) + " to " + spawnRowId);

                            TileScript tileScript = m_tileScripts[tileIndex];
                            // The first argument is the above-board row and the second the final
                            // row, so the tile animates downward into place.
                            tileScript.BeginSpawn(targetPosition, startPosition);
                            
                            ++spawnRowId;
                            ++spawns;
                        }
                    }
                    else
                    {
                        // A tile exists above the gap and is moved down to spawnRowId.
                        LogTileEvent(" Single fall from " + startPointRowId + " to " + spawnRowId);

                        // Same one fall normally if this is solo:
                        int startTileIndex = (colId + (startPointRowId * m_gridWidth));
                        int destinationTileIndex = (colId + (spawnRowId * m_gridWidth));

                        // Tile changeover:
                        GameObject startTile = m_tiles[startTileIndex];

                        TileScript startTileScript = m_tileScripts[startTileIndex];

                        // Object, script and colour move together so the parallel arrays stay
                        // aligned.
                        m_tiles[destinationTileIndex] = startTile;
                        m_tileScripts[destinationTileIndex] = startTileScript;
                        
                        // Clearing the source leaves a gap there. startPointRowId is not advanced,
                        // so the next pass of the outer loop starts its upward search from this
                        // now-empty cell.
                        m_tiles[startTileIndex] = null;
                        m_tileScripts[startTileIndex] = null;

                        // Colour changeover:
                        m_tileColours[destinationTileIndex] = m_tileColours[startTileIndex];
                        m_tileColours[startTileIndex] = -1;

                        // Animation changeover:
                        Vector3 targetPosition = new Vector3(((float)colId), 
                                                             ((float)spawnRowId), 
                                                             0.0f);

                        startTileScript.BeginFall(targetPosition);

                        m_changes[destinationTileIndex] |= TileFlag.Moving;

                        // Next spawn position
                        ++spawnRowId;
                    }
                }
                else
                {
                    // No gap yet in this column, so both cursors step up together.
                    ++startPointRowId;
                    ++spawnRowId;
                }
            }
        }

        LogTileEvent("Fall Done"); 
    }

    /// <summary>
    /// Adds the current pro dancer's bonus moves to the objective's base move count and shows the
    /// boost; 20 moves plus 5 gives a 25-move maximum, with 5 shown as the bonus. A pro with the
    /// TrainingFirstStep ability also has the first-step objective completed at once.
    /// </summary>
    public void TrainingApplyBoosters()
    {
        GameManager.CoreLoopTypeEnum currentCoreLoop = GameManager.Instance.CoreLoopType;

        Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[currentCoreLoop];

        int bonusMoves = ProDancers.Instance.BonusMoves(GameManager.Instance.CoreLoopType);

        // Apply bonus moves from pro dancer
        if (bonusMoves > 0)
        {
            int newMoveTotal = objectives.m_movesToComplete;
            newMoveTotal += bonusMoves;

            m_coreLoopScoreData.m_maxMove = newMoveTotal;
            m_topPanelScript.SetMovesForLevel(newMoveTotal, bonusMoves);
            m_coreLoopScoreData.m_maxMove = newMoveTotal;

            if (bonusMoves > 0)
            {
                m_topPanelScript.m_movesScript.DressBoostArrives(bonusMoves);
            }

        }

        // Complete the first step objective if the pro abilities allow it.
        if (ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.TrainingFirstStep) != null)
        {
            m_topPanelScript.CompleteFirstStepObjective();
        }
    }


    /// <summary>
    /// Applies the worn dress's bonuses for its current level tier: extra moves, fan multiplier,
    /// special bombs, per-colour points and per-colour multiplier tiles. With atStart, the pro
    /// dancer and designer bonuses are folded in, and outside the FTUE the dress is logged as worn
    /// for this dance. Points are only added when atStart is false. Nothing happens for the default
    /// core loop type or when the worn clothing id is not found in the clothing data.
    /// </summary>
    public void ApplyDressBonuses(bool atStart)
    {
        GameManager.CoreLoopTypeEnum currentCoreLoop = GameManager.Instance.CoreLoopType;

        // The objective list is looked up before the default-type check, so the current loop type
        // must index it even when the method returns early.
        Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[currentCoreLoop];

        if (currentCoreLoop == default(GameManager.CoreLoopTypeEnum))
        {
            return;
        }

        ClothingRecipe dress = null;

        DanceScript.DanceType danceType = objectives.m_danceType;

        // When apply dress bonuses at start we're mimicking what will respectively happen when the dancer actually
        // puts the outfits on and dances.
        if (atStart && !FtueStoreState.IsInFTUE())
        {
            m_dressForDanceLog.LogRecentDress(m_dressForDanceLog.LastWornList, danceType, m_playerProfile.FemaleCharacter.clothingId);
        }

        m_clothingData = m_characterData.m_clothes;
        if (m_clothingData.TryGetItem(m_playerProfile.FemaleCharacter.clothingId, out dress))
        {
            DressLevelManager.DressLevel dressLevel = DressLevelManager.Instance.GetLevel(m_playerInventory, m_playerProfile.FemaleCharacter.clothingId, dress.m_rarity);
            // Dress levels start at 1 while tiers start at 0: level 3 gives tier 2, and level 0 or
            // 1 gives tier 0.
            int currentLevelTier = dressLevel.m_level <= 0 ? 0 : dressLevel.m_level - 1;

            // Check whether the dress has any remaining moves.
            int bonusMoves = dress.GetBonusAmount(currentLevelTier, CostumeBonusType.Moves, m_movesMade);
            // dressMoves holds only the pro dancer's share, which is what the boost animation
            // shows. The designer bonus is added to the total but not animated.
            int dressMoves = 0;
            if (atStart)
            {
                bonusMoves += m_playerProfile.DesignerRecommendsBonus;

                dressMoves = ProDancers.Instance.BonusMoves(GameManager.Instance.CoreLoopType);
                bonusMoves += dressMoves;
            }
            
            // Apply bonus moves
            if (bonusMoves > 0)
            {
                // The bonus is added to the objective's base move count, not to the current
                // maximum, so each call sets the maximum afresh.
                int newMoveTotal = objectives.m_movesToComplete;
                newMoveTotal += bonusMoves;

                m_coreLoopScoreData.m_maxMove = newMoveTotal;
                m_topPanelScript.SetMovesForLevel(newMoveTotal, bonusMoves);
                m_coreLoopScoreData.m_maxMove = newMoveTotal;

                if (dressMoves > 0)
                {
                    m_topPanelScript.m_movesScript.DressBoostArrives(dressMoves);
                }

            }


            // Apply multiplier
            int sharePercent = dress.GetBonusAmount(currentLevelTier, CostumeBonusType.FanBonusMultiplier, m_movesMade);
            // At start, the dress, wardrobe and pro percentages are merged around a base of 100.
            // Example: dress 120, wardrobe 110 and pro 105 give 120 + 110 + 105 - 100 = 235, a
            // 2.35 multiplier. With no dress bonus, the result is just wardrobe + pro.
            if (atStart)
            {
                int wardrobeFanMultiplier = DressLevelManager.Instance.GetWardrobeFanMultiplier(m_playerInventory, dress.m_dance, m_clothingData);
                int proMultipler = ProDancers.Instance.FanBoost(GameManager.Instance.CoreLoopType, objectives.m_danceType);

                if (sharePercent == 0)
                {
                    sharePercent = wardrobeFanMultiplier + proMultipler;
                }
                else
                {
                    sharePercent = sharePercent + wardrobeFanMultiplier + proMultipler - 100; // the base value of 100;
                }
            }
           
            // A zero or negative percent leaves the existing fan multiplier untouched.
            if (sharePercent > 0)
            {
                m_coreLoopScoreData.m_dressFanMultiplier = (float)sharePercent / 100.0f;
            }

            // Apply bombs
            List<Booster> bombList = dress.GetBoosterList(currentLevelTier, CostumeBonusType.SpecialBombs, m_movesMade);
            // Bomb boosters from the dress are passed on together with the start flag.
            if (bombList.Count > 0)
            {
                UseDanceStepBoosters(bombList, false, atStart);
            }

            // Add points for each colour.
            for (int i = 0; i < 6 && (i < m_coreLoopScoreData.m_tileMatchesByColour.Length); ++i)
            {
                // Per-colour point bonuses are six consecutive bonus types from enum value 4, one
                // per colour index, limited by the length of m_tileMatchesByColour.
                CostumeBonusType whichTileBonus = (CostumeBonusType)4 + i;
                int pointBonus = dress.GetBonusAmount(currentLevelTier, whichTileBonus, m_movesMade);

                // Do it immediately if match3Script isn't fully setup (trainingScript).
                if (!atStart)
                {
                    AddPoints(i, pointBonus);
                }
            }

            // Add the multiplier tile tags
            m_dressBoosterTileMultiplierIndices.Clear();
            // Both cached lists are cleared once before the loop, so UpdateMultiplierPositions
            // appends every colour's picks into the same pair of lists. Entries at the same
            // position belong together.
            m_dressBoosterTileMultiplierColours.Clear();
            for (int i = 0; i < 6 && (i < m_coreLoopScoreData.m_tileMatchesByColour.Length); ++i)
            {
                CostumeBonusType whichTileMultiplierBonus = (CostumeBonusType)((int)CostumeBonusType.Tile1Multiplier + i);
                CostumeBonus tileMultiplierBonus = dress.GetBonus(currentLevelTier, whichTileMultiplierBonus, m_movesMade);
                if (tileMultiplierBonus != null)
                {
                    int multiplier = tileMultiplierBonus.m_bonusAmount;
                    float density = tileMultiplierBonus.m_bonusFloat;
                    m_tileBonusMultipliers[i] = multiplier;
                    // A density of 0 in the bonus falls back to the training default.
                    m_tileBonusMultiplierDensities[i] = (density != 0) ? density : m_trainingScoreParameters.m_defaultTileMultiplierDensity;

                    UpdateMultiplierPositions(i);
                }
            }
        }
    }

    /// <summary>
    /// Picks which existing tiles of one colour become multiplier tiles. The number is density
    /// times the count of that colour, truncated, then kept between 1 and the count. Density 0.15
    /// with 20 tiles gives 3; density 0.02 with 20 tiles gives 0, raised to 1. Picked indices are
    /// appended to the cached lists.
    /// </summary>
    void UpdateMultiplierPositions(int colourIndex)
    {
        float density = m_tileBonusMultiplierDensities[colourIndex];

        int numNTilesFound = 0;
        List<int> indicesOfCorrectColour = new List<int>(m_gridWidth * m_gridHeight);


        for (int i = 0; i < m_gridWidth*m_gridHeight; i++)
        {
            if (GetColour(i) == colourIndex)
            {
                indicesOfCorrectColour.Add(i);
                numNTilesFound++;
            }
        }

        // isn't possible to move on, nothing to be done
        if (numNTilesFound == 0)
        {
            // With no tiles of the colour, nothing is added.
            return;
        }

        // decide how many out of the ones of the correct colour to set to be super tiles
        int numSpecialTiles = (int)(density * numNTilesFound);

        if (numSpecialTiles <= 0)
        {
            // if the result was small, this can mean no special tiles of the colour
            // workaround for known problems with low multiplier densities, 
            // guarantees at least one of the correct colour
            numSpecialTiles = 1;
        }

        if (numSpecialTiles > numNTilesFound)
        {
            numSpecialTiles = numNTilesFound;
        }


        // randomly select that number to be boosters
        for (int i = 0; i < numSpecialTiles; ++i)
        {
            // Each pick is removed from the candidates, so no tile is chosen twice.
            int idTotally = GetRandom(0,indicesOfCorrectColour.Count);

            int tileId = indicesOfCorrectColour[idTotally];
            indicesOfCorrectColour.RemoveAt(idTotally);

            // Cache for later processing
            m_dressBoosterTileMultiplierIndices.Add(tileId);
            m_dressBoosterTileMultiplierColours.Add(colourIndex);
        }
    }

    /// <summary>
    /// Delegates to the top panel and passes immediately through unchanged.
    /// </summary>
    public bool HasGoalBeenAchieved(bool immediately = false)
    {
        // Only check the achieved state for the tile objectives, internally;
        // Get rid of dils and moves.
        return m_topPanelScript.AllObjectivesComplete(immediately);
    }

    /// <summary>
    /// Returns true when any active tile objective's type, cast to int, equals the colour index. It
    /// searches the objective list for the current core loop type linearly.
    /// </summary>
    bool IsObjective(int colourIndex)
    {
        Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];

        for (int i = 0; i < objectives.m_tileObjectives.Count; i++)
        {
            if ((int)objectives.m_tileObjectives[i].m_objectiveType == colourIndex && objectives.m_tileObjectives[i].m_active)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reports whether some single swap could create a line of three. It looks at pairs and split
    /// pairs of the same colour, and at the cells a third matching tile could be swapped in from.
    /// It returns at the first hit, and returns false only after every start cell is checked.
    /// </summary>
    bool MoveAvailable()
    {
        // Start cells run up to m_gridHeight - 2 and m_gridWidth - 2, so the top row and right
        // column are only reached as neighbours. Neighbour coordinates such as j - 2 or i + 3 can
        // fall off the board and are passed to GetColour(x, y) as they are.
        for (int i = 0; i < m_gridHeight - 1; ++i)
        {
            for (int j = 0; j < m_gridWidth - 1; ++j)
            {
                int tileColour = m_tileColours[j + (i * m_gridWidth)];

                // A pair to the right is completed by a same-coloured tile on a diagonal next to
                // either end, or two cells beyond either end; a pair above is checked the same way
                // vertically. A split pair at j + 2 or i + 2 is completed by a matching tile
                // beside the middle cell. Example: colour C at (3,2), (4,2) and (5,3) counts,
                // since (5,3) can move down into (5,2).
                int tileColourValue = GetColour(j, i);
                // Tile's empty, don't count it
                if (tileColourValue == -1)
                {
                    continue;
                }

                // Threats cannot stop a move available
                if (tileColour == m_threatColourIndex)
                {
                    // This compares the raw m_tileColours entry, not GetColour's value, against
                    // m_threatColourIndex.
                    continue;
                }

                // Look right first
                if (tileColourValue == GetColour(j + 1, i))
                {
                    // Look left, bottom, top and also possible spawn positions
                    if (tileColourValue == GetColour(j - 1, i - 1) || // Bottom Left corner
                        tileColourValue == GetColour(j - 1, i + 1) || // Top Left Corner
                        tileColourValue == GetColour(j + 2, i - 1) || // Bottom Right Corner
                        tileColourValue == GetColour(j + 2, i + 1) || // Top Right Corner
                        tileColourValue == GetColour(j - 2, i) ||     // Middle Left
                        tileColourValue == GetColour(j + 3, i))       // Middle Right
                    {
                        // Moveable found
                        return true;
                    }
                }

                // Look up
                if (tileColourValue == GetColour(j, i + 1))
                {
                    // Nothing above, or possible spawn point; look left, down and right
                    if (tileColourValue == GetColour(j - 1, i - 1) || // Bottom Left corner
                        tileColourValue == GetColour(j + 1, i - 1) || // Bottom Right Corner
                        tileColourValue == GetColour(j - 1, i + 2) || // Top Left Corner
                        tileColourValue == GetColour(j + 1, i + 2) || // Top Right Corner
                        tileColourValue == GetColour(j, i - 2) ||     // Middle Bottom
                        tileColourValue == GetColour(j, i + 3))       // Middle Top
                    {
                        // Moveable found
                        return true;
                    }
                }
                // Look right past 1
                if (tileColourValue == GetColour(j + 2, i))
                {
                    // Do the 3-for-1
                    if (tileColourValue == GetColour(j + 1, i - 1) || // nearest bottom
                        tileColourValue == GetColour(j + 1, i + 1))   // nearest top
                    {
                        // Moveable found
                        return true;
                    }
                }
                // Look up past 1
                if (tileColourValue == GetColour(j, i + 2))
                {
                    // Do the 3-for-1
                    if (tileColourValue == GetColour(j - 1, i + 1) || // nearest left
                        tileColourValue == GetColour(j + 1, i + 1))   // nearest right
                    {
                        // Moveable found
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reports whether any horizontal or vertical run of three or more same-coloured cells exists.
    /// Each row, then each column, is scanned once with a cursor that jumps to the end of the
    /// current run. Example: in row A A A B, the run starting at 0 stops at index 3 with count 3,
    /// so it returns true.
    /// </summary>
    bool MatchExists()
    {
        // Shift from the bottom left, only check right or up
        for (int i = 0; i < m_gridHeight; ++i)
        {
            for (int j = 0; j < m_gridWidth;)
            {
                int foundCount = j;
                int colour = GetColour(j, i);
                int tileColour = m_tileColours[j + (i * m_gridWidth)];

                // Tile is a legacy bomb
                if (!CanBePartOfMatch(j, i))
                {
                    // A cell that cannot be part of a match counts as a run of one, and the cursor
                    // steps past it.
                    ++j;
                }
                else
                {
                    // Scroll along - is the next the same colour?
                    while (j < m_gridWidth)
                    {
                        // The cursor is advanced before reading, so the run ends on the first
                        // differing colour or at m_gridWidth. At that point GetColour is called
                        // with a column one past the edge.
                        ++j;
                        int nextColour = GetColour(j, i);
                        if (nextColour != colour)
                        {
                            break;
                        }
                    }
                }

                // count is the length of the run that began at foundCount.
                int count = j - foundCount;
                if (count >= 3)
                {
                    return true;
                }
            }
        }

        for (int j = 0; j < m_gridWidth; ++j)
        {
            // Runs the same scan for each column, moving up the rows; GetColour is read at row
            // m_gridHeight when a run reaches the top.
            for (int i = 0; i < m_gridHeight;)
            {
                int foundCount = i;
                int colour = GetColour(j, i);
                int tileColour = m_tileColours[j + (i * m_gridWidth)];

                // Tile is a legacy bomb
                if (!CanBePartOfMatch(j, i))
                {
                    ++i;
                }
                else
                {
                    // Scroll up - is the next the same colour?
                    while (i < m_gridHeight)
                    {
                        ++i;
                        int nextColour = GetColour(j, i);
                        if (nextColour != colour)
                        {
                            break;
                        }
                    }
                }

                int count = i - foundCount;
                if (count >= 3)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Randomly permutes all cells until the board has no ready match and at least one available
    /// move, then animates every tile to its new cell. The swap pass repeats from the current
    /// arrangement whenever a result fails, and the loop only ends once both checks pass. Every
    /// cell's script gets BeginMove without a null check, so the board is expected to be full here.
    /// </summary>
    void ShuffleBoard()
    {
        int boardArea = (m_gridHeight * m_gridWidth);

        m_topPanelScript.ShowSwoosh(TitleState.Shuffle);

        bool doneShuffle = false;
        
        while (!doneShuffle)
        {
            for (int i = 0; i < boardArea; ++i)
            {
                // Each cell swaps with a random cell, possibly itself. Object, colour and script
                // swap together to keep the parallel arrays aligned.
                int swapTarget = GetRandom(0, boardArea);

                // Aim for the swap effect
                GameObject tempTile = m_tiles[i];

                m_tiles[i] = m_tiles[swapTarget];
                m_tiles[swapTarget] = tempTile;

                int tempColourIndex = m_tileColours[i];

                m_tileColours[i] = m_tileColours[swapTarget];
                m_tileColours[swapTarget] = tempColourIndex;

                TileScript tempScript = m_tileScripts[i];
                m_tileScripts[i] = m_tileScripts[swapTarget];
                m_tileScripts[swapTarget] = tempScript;
            }

            doneShuffle = !MatchExists();

            // Only check matches exist if they all currently do. Match first
            if (doneShuffle)
            {
                // The move check only runs when no match is present; any other result triggers
                // another full pass.
                doneShuffle = MoveAvailable();
            }
        }

        for (int j = 0; j < m_gridHeight; ++j)
        {
            for (int i = 0; i < m_gridWidth; ++i)
            {
                // Targets are plain grid coordinates (column, row), matching the positions
                // FallGrid uses.
                Vector3 target = new Vector3(((float)i),
                                             ((float)j),
                                             0.0f);
                GameObject tile = m_tiles[i + (j * m_gridWidth)];
                TileScript tileScript = m_tileScripts[i + (j * m_gridWidth)];
                // Every tile moves over the same m_boardLifeParameters.m_shuffleMoveTime.
                tileScript.BeginMove(target, m_boardLifeParameters.m_shuffleMoveTime);
            }
        }
    }

    /// <summary>
    /// Chooses a spawn colour for tileIndex's column. The column's last two spawns are kept in
    /// m_previousSpawns and m_penultimateSpawns. When they are equal, that value is passed to the
    /// choosing branch as disallowedForSpawn. Whatever is chosen is pushed into the column history
    /// before returning.
    /// </summary>
    int GetRandomColourValue(int tileIndex)
    {
        int whichColumn = tileIndex % m_gridWidth;

        int disallowedForSpawn = -1;
        int newColour = -1;
        if (m_penultimateSpawns[whichColumn] == m_previousSpawns[whichColumn])
        {
            disallowedForSpawn = m_previousSpawns[whichColumn];
        }

        GameManager gm = BRIBERO.Singleton<GameManager>.Instance;
        Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[gm.CoreLoopType];

        // Threat cells set to spawn only unlocked colours draw uniformly from the mapped colours
        // whose tile objective is active and that are not excluded. If none qualify, newColour
        // stays -1 and the fail-safe below picks one.
        if (IsTileThreat(tileIndex) && m_tileScripts[tileIndex].m_threat.m_onlySpawnUnlockedColours)
        {
            // Find active colours!
            int validCount = 0;
            for (int i = 0; i < m_colourMappings.Length; ++i)
            {
                if (objectives.m_tileObjectives[m_colourMappings[i]].m_active &&
                    m_colourMappings[i] != disallowedForSpawn)
                {
                    m_validSpawnColours[validCount] = m_colourMappings[i];
                    ++validCount;
                }
            }

            // Random active colours expected:
            if (validCount > 0)
            {
                newColour = m_validSpawnColours[GetRandom(0, validCount)];
            }
        }
        else if (objectives.m_orderList.m_tileProbabilities != null && objectives.m_orderList.m_tileProbabilities.Length > 0)
        {
            // When the order list has per-colour weights, a running total of the weights of
            // non-excluded colours is built in m_cumulativeSpawnProbabilities, with their mapped
            // colours in m_validSpawnColours.
            int validCount = 0;
            // Working from the first, ignore the disallowed spawns:
            for (int i = 0; i < objectives.m_orderList.m_tileProbabilities.Length; ++i)
            {
                if (m_colourMappings[i] != disallowedForSpawn)
                {
                    // First entry of the probabilities list; ignore the count var

                    if (validCount == 0)
                    {
                        m_cumulativeSpawnProbabilities[validCount] = objectives.m_orderList.m_tileProbabilities[i];
                    }
                    else
                    {
                        m_cumulativeSpawnProbabilities[validCount] = m_cumulativeSpawnProbabilities[validCount - 1] + objectives.m_orderList.m_tileProbabilities[i];
                    }

                    m_validSpawnColours[validCount] = m_colourMappings[i];
                    ++validCount;
                }
            }

            // Sample the probability for each one:
            float randomProbability = GetRandom(0.0f, m_cumulativeSpawnProbabilities[validCount - 1]);
            // Set to the first value, shouldn't hit this:
            newColour = m_validSpawnColours[0];
            // A uniform sample from 0 to the total picks the first colour whose running total
            // reaches it. Example: weights 2, 1, 1 with the second excluded give totals 2 and 3. A
            // sample of 2.5 picks the third colour, and a sample of 1.2 picks the first.
            for (int i = 0; i < validCount; ++i)
            {
                if (randomProbability <= m_cumulativeSpawnProbabilities[i])
                {
                    newColour = m_validSpawnColours[i];
                    break;
                }
            }
        }
        // No previoisness defined:
        else if (disallowedForSpawn == -1)
        {
            // With no weights and no exclusion, each of the m_colourMappings.Length values is
            // equally likely.
            newColour = GetRandom(0, m_colourMappings.Length);
        }
        else
        {
            // Drawing from one value fewer and shifting values at or above the excluded one up by
            // one skips it evenly. Example: with 5 colours and 2 excluded, draws 0, 1, 2 and 3
            // become 0, 1, 3 and 4.
            newColour = GetRandom(0, m_colourMappings.Length - 1);
            if (newColour >= disallowedForSpawn)
            {
                ++newColour;
            }
        }

        // Fail safe - fix if some explodes due to weird probabilities
        if (newColour == -1)
        {
            newColour = GetRandom(0, m_colourMappings.Length);
        }

        // The history shifts by one per spawn in this column, whichever branch chose the colour.
        m_penultimateSpawns[whichColumn] = m_previousSpawns[whichColumn];
        m_previousSpawns[whichColumn] = newColour;
        return newColour;
    }

    /// <summary>
    /// Gives a freshly spawned tile its colour. The returned value is looked up in
    /// m_colourMappings, stored in m_tileColours and shown with the normal sprite for that colour.
    /// Once the multiplier boost has arrived, colours with a multiplier may also tag the tile.
    /// </summary>
    void TileColourAndTarget(int tileIndex)
    {
        int colourIndex = GetRandomColourValue(tileIndex);
        int colourValue = m_colourMappings[colourIndex];
        GameObject tile = m_tiles[tileIndex];
        m_tileColours[tileIndex] = colourValue;
        m_tileScripts[tileIndex].SetSprite(m_spriteReference.m_normal[colourValue], false);

        if (m_tileMultiplierBoostArrived && m_tileBonusMultipliers[colourValue] > 0)
        {
            SetTileBonusMultiplier(tileIndex);
        }
    }

    /// <summary>
    /// Tags a tile with its colour's bonus multiplier with probability equal to that colour's
    /// density; density 0.25 tags about one in four tiles passed in. Tiles without a script, or of
    /// colours without a multiplier, are left alone.
    /// </summary>
    void SetTileBonusMultiplier(int tileIndex)
    {
        int colourIndex = GetColour(tileIndex);
        TileScript tileScript = m_tileScripts[tileIndex];
        if (tileScript != null && (m_tileBonusMultipliers[colourIndex] > 0))
        {
            float density = m_tileBonusMultiplierDensities[colourIndex];

            if (GetRandom(0.0f, 1.0f) <= density)
            {
                tileScript.SetMultiplier(m_tileBonusMultipliers[colourIndex]);
            }
        }
    }

    public void DisableInput()
    {
        m_inputEnabled = false;
    }

    /// <summary>
    /// Requests to enable are ignored once m_hasDoneTransition is set; disabling always goes
    /// through.
    /// </summary>
    public void EnableInput(bool enabled)
    {
        if (enabled && m_hasDoneTransition)
        { return; }

        m_inputEnabled = enabled;
    }

    public void EnableHint(bool enable)
    {
        // Stored inverted, as m_hintDisabled.
        m_hintDisabled = !enable;
    }

    /// <summary>
    /// Prepares an FTUE board. It clears both per-column spawn histories to -1 so no colour is
    /// excluded for the first spawns, picks the FTUE objectives, builds their panel entries and
    /// then fills the board. Each history array is reset only if it exists.
    /// </summary>
    public void SetupBoardForFtue(bool ftue)
    {
        m_runningFtue = ftue;

        if (m_penultimateSpawns != null)
        {
            for (int i = 0; i < m_penultimateSpawns.Length; ++i)
            {
                m_penultimateSpawns[i] = -1;
            }
        }

        if (m_previousSpawns != null)
        {
            for (int i = 0; i < m_previousSpawns.Length; ++i)
            {
                m_previousSpawns[i] = -1;
            }
        }

        m_match3Objectives.ChooseFtueObjectives(GameManager.Instance.CoreLoopType, false);
        m_topPanelScript.CreateObjectives();

        PopulateBoard();
    }

    public void SetupPredefinedBoardForFtue(bool ftue)
    {
        // Seeds m_ftueRng with a fixed value, so its random sequence is the same on every run,
        // then does the normal FTUE setup.
        m_ftueRng = new System.Random(0x075BCD15);
        SetupBoardForFtue(ftue);
    }

    /// <summary>
    /// Sets up the second rehearsal FTUE, setting the two FTUE flags opposite to each other. Unlike
    /// SetupBoardForFtue, the per-column spawn histories are not reset here, and
    /// ChooseFtueObjectives is called with true.
    /// </summary>
    public void SetupBoardForSecondRehearsalFtue(bool ftue)
    {
        m_runningRehearsalSecondFtue = ftue;
        m_runningFtue = !ftue;

        m_match3Objectives.ChooseFtueObjectives(GameManager.Instance.CoreLoopType, true);
        m_topPanelScript.CreateObjectives();

        PopulateBoard();
    }

    /// <summary>
    /// Ends the game once, with m_finishGame guarding against repeat calls. Common setup keeps the
    /// screen awake and clears the objective decision flag and m_useNewDance. Both training types
    /// then turn the board off, record score and moves left and run end analytics; rehearsals also
    /// progress daily challenges. A live show fires m_finishGameEvent and starts the scene swap.
    /// Other loop types get only the common setup.
    /// </summary>
    void FinishGame()
    {
        if (!m_finishGame)
        {
            m_finishGame = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            BRIBERO.Singleton<GameManager>.Instance.GameDecisionCoreLoopObjectiveMade = false;

            // A second-rehearsal FTUE that finished with no rehearsal fan score is given 1000.
            if (m_runningRehearsalSecondFtue && BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore == 0)
            {
                BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore += 1000;
            }

            m_match3Objectives.m_useNewDance = false;
            Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];

            switch (GameManager.Instance.CoreLoopType)
            {
                case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                    {
                        TurnBoardOff();

                        DancersPostGameEmote();

                        GameManager.Instance.RedRoomReturnToProDancer = true;

                        m_coreLoopScoreData.m_score = m_totalScore;
						// Only the single-move training path writes this analytics element.
						m_analyticsHelper.SetElementData("Core Loop Data", m_coreLoopScoreData.ToAnalyticsValue());

                        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_moveLeft = BRIBERO.Singleton<GameManager>.Instance.m_levelData.movesLeft;

                        TimeSpan diff = DateTime.UtcNow.Subtract(m_startTime);
                        int elapsedSeconds = (int)diff.TotalSeconds;

                        // Post-ftue analytics. No submission if the FTUE's running
                        if (!FtueStoreState.IsInFTUE())
                        {
                            // The play counter is stored in PlayerPrefs and incremented before it
                            // is read. The first finished training reads 1 and fires the first
                            // event; the second reads 2 and fires the second event.
                            PlayerPrefs.SetInt("NumOfTrainingPlayed", PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) + 1);

                            if(PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) == 1)
                            {
                                FtueStoreState.BeginPostFtueAnalyticEvent("6600_IndepTrain1End");
                            }
                            else if(PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) == 2)
                            {
                                // play 'Quickstep' offer
                                FtueStoreState.BeginPostFtueAnalyticEvent("6800_IndepTrain2End");

                                ShopManager instance = ShopManager.GetInstance();
                                // The dance offer is triggered and offers refreshed only when a
                                // ShopManager instance exists.
                                if (instance != null)
                                {
                                    OfferTriggerManager.Instance.TriggerDanceOffer("Quickstep");
                                    instance.RefreshOffers();
                                }
                            }
                        }

                        TrainingEndAnalytics();
                    }
                    break;
                case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                    {
                        TurnBoardOff();

                        DancersPostGameEmote();

                        GameManager.Instance.RedRoomReturnToProDancer = true;

                        m_coreLoopScoreData.m_score = m_totalScore;
                        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_moveLeft = BRIBERO.Singleton<GameManager>.Instance.m_levelData.movesLeft;

                        // Post-ftue analytics. No submission if the FTUE's running
                        if (!FtueStoreState.IsInFTUE())
                        {
                            // The counter works as in training; only the first rehearsal fires an
                            // event.
                            PlayerPrefs.SetInt("NumOfRehearsalPlayed", PlayerPrefs.GetInt("NumOfRehearsalPlayed", 0) + 1);

                            if(PlayerPrefs.GetInt("NumOfRehearsalPlayed", 0) == 1)
                            {
                                FtueStoreState.BeginPostFtueAnalyticEvent("7000_IndepDREnd");
                            }
                        }

						RehearsalEndAnalytics();

                        String dress = m_playerProfile.FemaleCharacter.clothingId;
                        // A true result from SetPreviousDress progresses the different-dresses
                        // challenge; the plain rehearsal challenge below progresses every time.
                        if (DailyChallengeManager.SetPreviousDress(dress))
                        {
                            // Has been worn in 2 different dances for the rehearsal challenge
                            // Note: doesn't also do the sets - pairs segment which will be the two different dances for a set!
                            DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.CompleteDressRehearsalsInDifferentDresses, 1);
                        }

                        // We have finished a rehearsal for the rehearsal challenges.
                        DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.CompleteDressRehearsals, 1);
                    }
                    break;
                case GameManager.CoreLoopTypeEnum.FullDanceShow:
                    {
                        m_finishGameEvent.Invoke();

                        // The scene swap starts with no delay.
                        m_sceneSwapScript.StartSwap(0.0f);

                        // We have finished a full live show so got a step closer towards completing that challenge
                        DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.CompleteLiveShow, 1);
                    }
                    break;
            }
        }
    }
}
