/*
 * Runs the match-3 board each frame: it reads touch input, moves the grid through its states,
 * settles threat tiles, finds hints and decides when a level ends. The grid is held in flat arrays
 * indexed x + y * m_gridWidth (m_tiles, m_tileScripts, m_tileColours, m_changes), and every method
 * here reads and writes them through that index. Update steps m_gridState through Idle, the
 * movement states, Checking, Removing and FallDelay. When Checking finds no matches, EndOfCascade
 * clears the change flags and fires threat effects. It then ends the level, runs out of moves or
 * shuffles. Threat effects can set m_gridState to Removing or Checking, and later frames of Update
 * process those states.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using Jurassic;
using Jurassic.Library;


public partial class Match3Script : MonoBehaviour {
   #region match3_DanceThreats
   /// <summary>
   /// Walks every cell and tests each effect of each threat tile against the threat's age,
   /// m_timeAlive. AtSpawn fires only at age 0 and only while the threat is unmarked. AfterKMoves
   /// fires once, when the age equals k. EveryKMoves fires at every positive multiple of k: with k
   /// = 3 it fires at ages 3, 6 and 9. EveryKMoves effects need a non-zero m_kValue, because the
   /// age is taken modulo it. EndOfCascade calls this after the board has settled, so effects fire
   /// between player moves.
   /// </summary>
   private void CheckThreatActivation() {
      // For all tiles in the grid
      for(int x = 0; x < m_gridWidth * m_gridHeight; ++x) {
         TileScript tileScript = m_tileScripts[x];

         if( tileScript.IsThreat() && tileScript.m_threat.m_threatEffects.Count > 0 ) {
            // Check if there are any effects to activate
            for(int i = 0; i < tileScript.m_threat.m_threatEffects.Count; ++i) {
               ThreatEffect effect = tileScript.m_threat.m_threatEffects[i];
               // If we are not interval based and activate when created
               if( tileScript.m_threat.m_threatEffects[i].m_frequency == ThreatFrequency.AtSpawn && tileScript.m_threat.m_timeAlive == 0 && !tileScript.m_threat.m_activatedThisTurn ) {
                  // Activate Threat
                  ActivateThreat( tileScript.m_threat, i, x );             
                  // Marking the threat activated stops the AtSpawn effect firing again before the
                  // next move ages it (UpdateThreatLifetime clears the mark), while the lifetime
                  // goes on counting for the AfterKMoves and EveryKMoves effects.
                  tileScript.m_threat.m_activatedThisTurn = true;
               }
               // If we are interval based and our interval is ready to active
               else if( tileScript.m_threat.m_threatEffects[i].m_frequency == ThreatFrequency.AfterKMoves && tileScript.m_threat.m_timeAlive == tileScript.m_threat.m_threatEffects[i].m_kValue ) {
                  ActivateThreat( tileScript.m_threat, i, x );             
               }
               // If our interval is repeating and we are ready to active
               else if( tileScript.m_threat.m_threatEffects[i].m_frequency == ThreatFrequency.EveryKMoves && tileScript.m_threat.m_timeAlive % tileScript.m_threat.m_threatEffects[i].m_kValue == 0 && tileScript.m_threat.m_timeAlive > 0 ) {
                  // The age > 0 test keeps a repeating effect from firing at spawn, since 0 % k is
                  // 0 for any k.
                  ActivateThreat( tileScript.m_threat, i, x );             
               }

               // Set Countdown graphic
               if( tileScript.IsThreat() && tileScript.m_threat.m_threatEffects != null ) {
                  // If threat has any interval based tha change graphics ( AfterKMoves, EveryKMoves )
                  if( tileScript.m_threat.m_threatEffects[i].m_frequency != ThreatFrequency.AtSpawn ) {                  
                     // If frequency determines a new sprite of the countdown or the number
                     if( tileScript.m_threat.m_threatEffects[i].m_frequencyDeterminesSprite || tileScript.m_threat.m_threatEffects[i].m_frequencyDeterminesNumber ) {
                        // moveValue is the number of moves left before the effect fires, and it
                        // picks the countdown sprite or number.
                        int moveValue = 0;
                        // Move to activation
                        if( tileScript.m_threat.m_threatEffects[i].m_frequency == ThreatFrequency.AfterKMoves ) {
                           // For AfterKMoves with k = 5 at age 2, moveValue is 3. Once the age
                           // passes k, the value turns negative.
                           moveValue = tileScript.m_threat.m_threatEffects[i].m_kValue - tileScript.m_threat.m_timeAlive;
                        }
                        // Countdown to repeating activation
                        else if( tileScript.m_threat.m_threatEffects[i].m_frequency == ThreatFrequency.EveryKMoves ) {
                           // For EveryKMoves with k = 4 at age 6, moveValue is 4 - 2 = 2. At age 8
                           // it is 4 - 0 = 4, so the count shows in full again on the turn the
                           // effect fires.
                           moveValue = tileScript.m_threat.m_threatEffects[i].m_kValue - tileScript.m_threat.m_timeAlive % tileScript.m_threat.m_threatEffects[i].m_kValue;
                        }

                        if( tileScript.m_threat.m_threatEffects[i].m_frequencyDeterminesSprite ) {
                           // In the sprite path, moveValue is passed on without a bounds check,
                           // including negative values.
                           UpdateThreatSprite(x, moveValue, i, false);
                        }
                        else {
                           // The bounds check keeps the index inside m_bombCountdown. For a
                           // negative value, or one at or past the array length, the current
                           // countdown sprite is left as it is.
                           if( moveValue >= 0 && moveValue < m_spriteReference.m_bombCountdown.Length ) {
                              tileScript.SetCountdownSprite(m_spriteReference.m_bombCountdown[moveValue]);
                           }
                        }
                     }
                  }
               }
               else {
                  // If the threat disappears (only via destructive object factors)
                  break;
               }

            }
         }
      }
   }

   /// <summary>
   /// Applies one effect of the threat at gridIndex, then applies its self-damage or
   /// self-destruction. The activate trigger goes to the Animator on every call, even when the
   /// once-per-turn gate then skips the effect.
   /// </summary>
   private void ActivateThreat(Threat threat, int effectIndex, int gridIndex)
   {
      TileScript originalThreatScript = m_tileScripts[gridIndex];
      Threat activatingThreat = originalThreatScript.m_threat;

      Animator animator = originalThreatScript.GetComponent<Animator>();
      if(animator != null)
         animator.SetTrigger("threatActivate");
      
      // Don't activate threats more than once per turn, otherwise one threat duping an entire row could stall the game
      if(!activatingThreat.m_activatedThisTurn) {
         // The mark is set before the effect runs. Effects that add or change threats during this
         // pass therefore cannot fire this threat again in the same turn.
         activatingThreat.m_activatedThisTurn = true;
         ThreatEffect effect = threat.m_threatEffects[effectIndex];                  

         // The effect is applied before self-damage, so it still takes place on the activation
         // that removes the threat.
         ActivateThreatEffect(effect, gridIndex);

         // Threat damages its self
         if( effect.m_damageAfterActivation) {
            activatingThreat.m_health--;
            if(threat.m_healthDeterminesSprite) {
               // The sprite index is health minus one. A threat left on 2 health shows index 1,
               // and one left on 0 passes -1.
               UpdateThreatSprite(gridIndex, activatingThreat.m_health-1, 0, true);
            }                                    
            // Convert threat to normal tile
            if( activatingThreat.m_health <= 0) {               
               if(activatingThreat.m_destroyTileAtZeroHealth) {
                  activatingThreat.m_destroyedBySelf = true;
                  // Marking the cell Removed and setting the grid to Removing hands the cell to
                  // ProcessRemovals on a later frame of Update.
                  m_changes[gridIndex] = TileFlag.Removed;
                  m_gridState = GridState.Removing;
               }
               else {
                  // Convert threat to normal tile.
                  ConvertThreatToNormalTile(gridIndex);
               }
            }
         }
         // Threat destroys its self
         else if( effect.m_destroyAfterActivation) {
            // The name is saved before the threat is reset and written back onto the tile's new
            // threat value. The cell keeps the threat's name while it waits for removal.
            string threatName = activatingThreat.m_name;
            ReduceThreat(activatingThreat);
            m_tileScripts[gridIndex].SetThreat(default(Threat));                        
            m_tileScripts[gridIndex].m_threat.m_name = threatName;
            activatingThreat.m_destroyedBySelf = true;
            m_changes[gridIndex] = TileFlag.Removed;
            m_gridState = GridState.Removing;
         }
      }
   }

   /// <summary>
   /// Calls UpdateThreatLifetime on each threat tile. That gives the per-threat age and turn mark
   /// that CheckThreatActivation compares against each effect's frequency.
   /// </summary>
   private void UpdateThreatLifetimes() {
      for(int i = 0; i < m_gridWidth * m_gridHeight; ++i) {
         if(m_tileScripts[i].IsThreat())
         {
            TileScript ts = m_tileScripts[i];
            ts.UpdateThreatLifetime();
         }
      }
   }

   /// <summary>
   /// Lets each threat tile refresh its animations. EndOfCascade calls it right after threat
   /// activation, so the animations reflect the effects fired that turn.
   /// </summary>
   private void CheckThreatAnimations () {
      for(int i = 0; i < m_gridWidth * m_gridHeight; ++i) {      
         if(m_tileScripts[i].IsThreat())
         {
            TileScript ts = m_tileScripts[i];
            ts.UpdateThreatAnimations();
         }         
      }
   }
   #endregion

   /// <summary>
   /// Turns the flat index back into grid coordinates. For example, with a width of 8, index 19
   /// gives x = 3 and y = 2. It then dispatches on the effect kind.
   /// </summary>
   private void ActivateThreatEffect(ThreatEffect effect, int gridIndex) {
      int x = gridIndex % m_gridWidth;
      int y = gridIndex / m_gridWidth;
      GameObject tile = m_tiles[gridIndex];
      switch(effect.m_effect) {
         case ThreatEffectEnum.None:
            break;
         case ThreatEffectEnum.RandomiseColour: {
               // A random mapping slot picks the new colour value. That value is stored in
               // m_tileColours and also indexes the threat's own sprite set.
               int newColourIndex = GetRandom(0, m_colourMappings.Length);
               int newColourGridValue = m_colourMappings[newColourIndex];
               m_tileColours[gridIndex] = newColourGridValue;
               Sprite newSprite = m_tileScripts[gridIndex].m_threat.m_sprites[newColourGridValue];
               m_tileScripts[gridIndex].SetSprite(newSprite, true);
               // Returning to Checking lets Update rescan, since the new colour may complete a
               // match.
               m_gridState = GridState.Checking;
            } break;
         case ThreatEffectEnum.RemoveDanceStepCharge: {
               // A coloured threat drains the objective of its own colour. A colourless one drains
               // the first colour whose match count is non-zero.
               if(m_tileScripts[gridIndex].m_threat.m_hasColour){
                  DelayRemoveCharge(gridIndex, GetColour(gridIndex), effect.m_quantity);
                  StepTilesObjective threatRemovesObjective = m_topPanelScript.m_stepTileObjectives[GetColour(gridIndex)];
                  threatRemovesObjective.DelayedThreatRemovesCharge(effect.m_quantity);
               }
               else {
                  // Locate first available colour for the threat.
                  int colorIndex = 0;
                  // The colour index is compared to the bound before the array is read. If no
                  // colour has a match count above zero, the last colour is used.
                  while(colorIndex < m_colourMappings.Length - 1 && m_coreLoopScoreData.m_tileMatchesByColour[colorIndex] == 0) {
                     // With match counts of 0, 0, 5 and so on, the loop stops at colour 2.
                     colorIndex++;
                  }
                  // The particle launch and the objective's delayed charge removal are two
                  // separate calls, and both receive the same colour and quantity.
                  DelayRemoveCharge(gridIndex, colorIndex, effect.m_quantity); 
                  StepTilesObjective threatRemovesObjective = m_topPanelScript.m_stepTileObjectives[colorIndex];
                  threatRemovesObjective.DelayedThreatRemovesCharge(effect.m_quantity);
               }
            } break;
         case ThreatEffectEnum.SpawnNewThreatRandomPosition: {
               // The retry loop below keeps picking cells until it finds one that is not a threat,
               // so it needs such a cell within the sampled range.
               int randomX = GetRandom(0, m_gridWidth-1);
               int randomY = GetRandom(0, m_gridHeight-1);

               while(m_tileScripts[randomX + randomY * m_gridWidth].IsThreat())
               {
                  randomX = GetRandom(0, m_gridWidth-1);
                  randomY = GetRandom(0, m_gridHeight-1);
               }
               int index = randomX + randomY * m_gridWidth;
               // The new threat is built from the catalogue entry whose name matches the
               // activating threat. It starts from the template values, not from the parent's
               // current age or health.
               for(int i = 0; i < m_match3Threats.m_threats.Count; ++i) {
                  Threat t = m_match3Threats.m_threats[i];
                  if(t.m_name.Equals(m_tileScripts[gridIndex].m_threat.m_name)) {
                     m_tileScripts[index].SetThreat(new Threat(m_match3Threats.m_threats[i]));
                     UpdateThreatSprite(index, 0, 0, false);
                  }
               }
            } break;
			
         // Both coordinates are re-rolled until they differ from the threat's own, so the spawn
         // lands on a diagonal neighbour. From (3, 4) the candidates are (2, 3), (4, 3), (2, 5)
         // and (4, 5). On the left edge, x = 0 clamps minX to 0, so randomX can only be 1.
         case ThreatEffectEnum.SpawnNewThreatAdjacent: {               
               int minX = Mathf.Clamp(x - 1, 0, m_gridWidth-1);
               int maxX = Mathf.Clamp(x + 1, 0, m_gridWidth-1);
               int minY = Mathf.Clamp(y - 1, 0, m_gridHeight-1);
               int maxY = Mathf.Clamp(y + 1, 0, m_gridHeight-1);
               int randomX = GetRandom(minX, maxX+1);
               int randomY = GetRandom(minY, maxY+1);
               while(randomX == x)
                  randomX = GetRandom(minX, maxX+1);
               while(randomY == y)
                  randomY = GetRandom(minY, maxY+1);
               int index = randomX + randomY * m_gridWidth;
               for(int i = 0; i < m_match3Threats.m_threats.Count; ++i) {
                  if(m_match3Threats.m_threats[i].m_name.Equals(m_tileScripts[gridIndex].m_threat.m_name)) {
                     m_tileScripts[index].SetThreat(new Threat(m_match3Threats.m_threats[i]));
                     UpdateThreatSprite(index, 0, 0, false);
                  }
               }
            } break;

         case ThreatEffectEnum.ReduceMoves: {
               // The same quantity is taken from the panel's remaining moves and added to
               // m_movesMade, so the two counters move together.
               m_topPanelScript.DecreaseMovesRemaining(effect.m_quantity);
               m_movesMade += effect.m_quantity;
            } break;

         case ThreatEffectEnum.DemoteNearbySpecials: {
               // The area is a square of m_radius cells on each side of the threat, clamped to the
               // grid. A radius of 1 at (0, 0) covers the four cells from (0, 0) to (1, 1).
               int minX = Mathf.Clamp(x - effect.m_radius, 0, m_gridWidth-1);
               int maxX = Mathf.Clamp(x + effect.m_radius, 0, m_gridWidth-1);
               int minY = Mathf.Clamp(y - effect.m_radius, 0, m_gridHeight-1);
               int maxY = Mathf.Clamp(y + effect.m_radius, 0, m_gridHeight-1);

               for(int i = minY; i <= maxY; ++i)
               {
                  for(int j = minX; j <= maxX; ++j)
                  {
                     // The threat's own cell is skipped, and the IsTileThreat test below skips
                     // every other threat too.
                     if(i == y && j == x)
                        continue;

                     int index = j + i * m_gridWidth;
                     if(!IsTileThreat(index))
                     {
                        // Each plain tile's value is replaced by the mapping of its GetColour
                        // result and given the normal sprite for that mapped value.
                        m_tileColours[index] = GetColour(index);
                        int newColourIndex = m_tileColours[index];
                        int newColourGridValue = m_colourMappings[newColourIndex];
                        tile = m_tiles[j + i * m_gridWidth];
                        m_tileColours[index] = newColourGridValue;
                        m_tileScripts[index].SetSprite(m_spriteReference.m_normal[newColourGridValue]);
                     }

                  }
               }
            } break;
      }

   }

   /// <summary>
   /// When a particle manager exists, this starts a score particle at the tile's screen position.
   /// The particle uses the tile's current renderer and sprite and the colour the manager maps to
   /// the tile's colour. Without a manager it does nothing.
   /// </summary>
   private void DelayRemoveCharge ( int tileIndex, int colorIndex, int removeQuantity ) {
      float particleDelay = 1.0f;
      if(m_particleEffectManager != null) {
         // Set up variables to rebuild the matched tile.
         SpriteRenderer tileRenderer = m_tiles[tileIndex].GetComponent<SpriteRenderer>();
         Sprite tileSprite = tileRenderer.sprite;
         // Set up values for move of particle effect.
         Vector3 particleStart = m_match3Camera.WorldToScreenPoint(m_tiles[tileIndex].transform.position);
         Color colour = m_particleEffectManager.GetTileColour(GetColour(tileIndex));
         // Set up values for arrival of particle effect.
         StepTilesObjective stepTilesObjective = m_topPanelScript.m_stepTileObjectives[colorIndex];
         ParticleEffectManager.MovingParticle movingParticle = m_particleEffectManager.ScoreParticle(particleStart, colour, GetColour(tileIndex), tileRenderer, tileSprite);
         if(movingParticle != null) {
            particleDelay = movingParticle.m_totalTime;
         }
      }
   }

   /// <summary>
   /// ReduceThreat runs while the cell still holds the threat. A coloured threat keeps its colour
   /// value and gets that colour's normal sprite. A colourless one has its colour assigned by
   /// TileColourAndTarget.
   /// </summary>
   private void ConvertThreatToNormalTile(int gridIndex)
   {
      ReduceThreat(m_tileScripts[gridIndex].m_threat);
      if(m_tileScripts[gridIndex].m_threat.m_hasColour) {
         int oldColor = m_tileColours[gridIndex];      
         GameObject oldTile = m_tiles[gridIndex];
         m_tileColours[gridIndex] = oldColor;
         m_tileScripts[gridIndex].SetThreat(default(Threat));
         Sprite newSprite = m_spriteReference.m_normal[oldColor];         
         m_tileScripts[gridIndex].SetSprite(newSprite);
      }
      else {
         m_tileScripts[gridIndex].SetThreat(default(Threat));
         TileColourAndTarget(gridIndex);
      }
   }

   /// <summary>
   /// Every cell is reset, not only threat cells, and TileColourAndTarget runs on each. Checking
   /// then makes Update rescan for matches the new colours form, and the threat dictionary is reset
   /// last.
   /// </summary>
   public void DestroyAllThreats() {
      for(int i = 0; i < m_gridWidth * m_gridHeight; ++i) {
         m_tileScripts[i].SetThreat(default(Threat));
         TileColourAndTarget(i);
      }
      m_gridState = GridState.Checking;
      ResetThreatDictionary();
   }

   /// <summary>
   /// Scans cells in index order (row 0 first), skips cells with no tile object, and returns the
   /// first threat's name. It returns "none" when no threat is found, and CheckForThreatFtueDisplay
   /// compares against that string.
   /// </summary>
   public string ThreatOnBoard() {
      for(int i = 0; i < m_gridWidth * m_gridHeight; i++) {
         if( m_tiles[i] != null ) {
            if(m_tileScripts[i].IsThreat())
            {
               return m_tileScripts[i].m_threat.m_name;
            }
         }
      }
      return "none";
   }

   #region match3_TileObjects
   private void HandleSceneTransitionInEvent() {
      // The ! test uses Unity's object truth check, which also counts a destroyed component as
      // missing. The lookup then needs a GameObject named TrainingScoreParameters in the scene.
      if( !m_trainingScoreParameters ) {
         m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();
      }
   }
   /// <summary>
   /// Takes a tile from the shared dormant pool, records it as active, enables it and puts its
   /// sorting order back to 0, since a previous use may have raised it.
   /// </summary>
   private GameObject WakeTile() {
      GameObject ret = TileScript.m_dormantTiles.Pop();
      TileScript.m_activeTiles.Add( ret );
      ret.SetActive( true );
      SpriteRenderer s_renderer1 = ret.GetComponent<SpriteRenderer>();
      s_renderer1.sortingOrder = 0;

      return ret;
   }

   private GameObject WakeTile(int x, int y) {
      GameObject ret = WakeTile();
      PlaceTile(ret, x, y);

      // With false, SetParent keeps the tile's local transform values instead of preserving its
      // world position.
      ret.transform.SetParent(m_gridContainer.transform, false);

      // For example, (2, 3) on a width of 8 stores the tile at index 26.
      int index = x + ( y * m_gridWidth );
      m_tiles[index] = ret;
      m_tileScripts[index] = ret.GetComponent<TileScript>();

      TileScript ts = m_tileScripts[index];
      ts.SetPosition( x, y, false );
      ts.SetMultiplier(1);
      ts.SetCountdownSprite(null);

      return ret;
   }

   private void PlaceTile(GameObject tile, int x, int y) {
      // The grid is centred on the origin. With a width of 8 and a spacing of 1, startX is -3.5,
      // so the columns sit at -3.5 through 3.5.
      float startX = -m_gridSpacing * (m_gridWidth-1) / 2.0f;
      float startY = -m_gridSpacing * (m_gridHeight-1) / 2.0f;

      tile.transform.position = new Vector3( startX + x * m_gridSpacing, startY + y * m_gridSpacing, 0.0f);
      tile.transform.localScale = new Vector3( m_tileScale, m_tileScale, m_tileScale );
   }

   // Add tile to the dormant tiles pool for future use
   private void SleepTile(TileScript tileScript) {
      // Already slept tile
      if( tileScript.gameObject.transform.parent == transform.root ) {
         return;
      }
      // Only tiles not already parented to the scene root are passed to TileScript.SleepTile, so a
      // tile is not slept twice.
      tileScript.SleepTile();
   }

   private void ShrinkTile(int tileIndex) {
      m_tileScripts[tileIndex].BeginShrink();
   }
   private void MergeTile(int tileIndex) {
      m_tileScripts[tileIndex].BeginMerge();
   }
   #endregion

   #region match3_Hints
   private void TriggerHint() {
      if (m_hintDisabled)
         return;

      // FindHint writes the hint coordinates only when it succeeds. A -1 left by EndOfCascade
      // therefore means no hint was found since the last cascade.
      FindHint(true);

      if( m_hintTile1X == -1 || m_hintTile2X == -1 || m_hintTile1Y == -1 || m_hintTile2Y == -1 ) {
         m_hintTimer = m_boardLifeParameters.m_hintDelay - 0.1f;
         return;
      }
      int index1 = m_hintTile1X + (m_gridWidth * m_hintTile1Y);
      int index2 = m_hintTile2X + (m_gridWidth * m_hintTile2Y);
      GameObject tile1 = m_tiles[index1];
      GameObject tile2 = m_tiles[index2];
      TileScript ts1 = m_tileScripts[index1];
      TileScript ts2 = m_tileScripts[index2];

      Vector3 tilePosition1 = new Vector3((float)m_hintTile1X, (float)m_hintTile1Y, 0.0f);
      Vector3 tilePosition2 = new Vector3((float)m_hintTile2X, (float)m_hintTile2Y, 0.0f);
      // Each tile gets its partner's grid coordinates first and its own second, so the two tiles
      // are handled as mirror images.
      ts1.BeginVibrate(m_boardLifeParameters.m_vibrateAmount, m_boardLifeParameters.m_vibrateHintTime, tilePosition2, tilePosition1, true);
      ts2.BeginVibrate(m_boardLifeParameters.m_vibrateAmount, m_boardLifeParameters.m_vibrateHintTime, tilePosition1, tilePosition2, true);

      // We have a particle effect manager, and we've not attached any effects to these tiles yet.
      if(m_particleEffectManager != null) {

         Color color1 = m_particleEffectManager.GetTileColour(GetColour(m_hintTile1X + (m_gridWidth * m_hintTile1Y)));
         Color color2 = m_particleEffectManager.GetTileColour(GetColour(m_hintTile2X + (m_gridWidth * m_hintTile2Y)));

         // The hint effect is attached only when HasEffect reports none, so repeated hints do not
         // stack effects on a tile.
         if(!ts1.HasEffect(ParticleEffectManager.EffectType.Hint, false)) {
            ts1.AttachEffect(ParticleEffectManager.EffectType.Hint);
         }

         if(!ts2.HasEffect(ParticleEffectManager.EffectType.Hint, false)) {
            ts2.AttachEffect(ParticleEffectManager.EffectType.Hint);
         }
      }
   }

   /// <summary>
   /// Tries every swap of each cell with its left, right, lower and upper neighbour by exchanging
   /// their values in m_tileColours. A swap counts if it forms a bomb combo or either moved colour
   /// makes a match. Every exit path puts both values back, so the array is unchanged when the
   /// method returns. On the first pass, a swap is accepted only if a match type reported by
   /// MoveMakesMatch equals an active step-tile objective's type. If no swap passes, the method
   /// runs once more and accepts any match.
   /// </summary>
   private void FindHint(bool firstPass) {
      int match1Type = -1;
      int match2Type = -1;
      int index1 = -1;
      int index2 = -1;
      for( int y = 0; y < m_gridHeight; ++y ) {
         for( int x = 0; x < m_gridWidth; ++x ) {
            bool objectiveMade = false;
            // Left
            if(x-1 >= 0) {
               index1 = (y * m_gridWidth) + x;
               index2 = (y * m_gridWidth) + x - 1;
               int colorGridValue1 = m_tileColours[index1];
               int colorGridValue2 = m_tileColours[index2];

               // The swap is written into the array because CheckForBombCombos and MoveMakesMatch
               // read the board from m_tileColours.
               m_tileColours[index1] = colorGridValue2;
               m_tileColours[index2] = colorGridValue1;

               if( CheckForBombCombos( index1, index2, false ) || MoveMakesMatch(x, y, colorGridValue2 & m_threatColourIndex, ref match1Type) || MoveMakesMatch(x-1, y, colorGridValue1 & m_threatColourIndex, ref match2Type)) {

                  // If we are checking hints on first pass, we need to check that the type of match has a current active objective apart of it, otherwise check again to find another hint
                  if(firstPass) {
                     for(int k = 0; k < m_topPanelScript.m_stepTileObjectives.Length; ++k) {
                        StepTilesObjective stepTilesObjective = m_topPanelScript.m_stepTileObjectives[k];
                        if(stepTilesObjective.GetObjective().m_active) {
                           if((int)stepTilesObjective.GetObjective().m_objectiveType == match1Type || (int)stepTilesObjective.GetObjective().m_objectiveType == match2Type) {
                              objectiveMade = true;
                              break;
                           }
                        }
                     }
                     if(objectiveMade == false) {
                        m_tileColours[index1] = colorGridValue1;
                        m_tileColours[index2] = colorGridValue2;
                        // This continue advances the x loop. A rejected candidate therefore moves
                        // the scan to the next cell, and that cell's other directions are not
                        // tried in this pass.
                        continue;
                     }
                  }

                  // The pair is stored as grid coordinates. TriggerHint turns them back into
                  // indices.
                  m_hintTile1X = x;
                  m_hintTile1Y = y;
                  m_hintTile2X = x-1;
                  m_hintTile2Y = y;
                  m_tileColours[index1] = colorGridValue1;
                  m_tileColours[index2] = colorGridValue2;
                  return;
               }
               m_tileColours[index1] = colorGridValue1;
               m_tileColours[index2] = colorGridValue2;
            }
            // Right
            if(x+1 < m_gridWidth) {
               index1 = (y * m_gridWidth) + x;
               index2 = (y * m_gridWidth) + x + 1;
               int colorGridValue1 = m_tileColours[index1];
               int colorGridValue2 = m_tileColours[index2];

               m_tileColours[index1] = colorGridValue2;
               m_tileColours[index2] = colorGridValue1;

               if( CheckForBombCombos( index1, index2, false ) || MoveMakesMatch(x, y, colorGridValue2 & m_threatColourIndex, ref match1Type) || MoveMakesMatch(x+1, y, colorGridValue1 & m_threatColourIndex, ref match2Type)) {

                  // If we are checking hints on first pass, we need to check that the type of match has a current active objective apart of it, otherwise check again to find another hint
                  if(firstPass) {
                     for(int k = 0; k < m_topPanelScript.m_stepTileObjectives.Length; ++k) {
                        StepTilesObjective stepTilesObjective = m_topPanelScript.m_stepTileObjectives[k];
                        if(stepTilesObjective.GetObjective().m_active) {
                           if((int)stepTilesObjective.GetObjective().m_objectiveType == match1Type || (int)stepTilesObjective.GetObjective().m_objectiveType == match2Type) {
                              objectiveMade = true;
                              break;
                           }
                        }
                     }
                     if(objectiveMade == false) {
                        m_tileColours[index1] = colorGridValue1;
                        m_tileColours[index2] = colorGridValue2;
                        continue;
                        }
                  }
                  m_hintTile1X = x;
                  m_hintTile1Y = y;
                  m_hintTile2X = x+1;
                  m_hintTile2Y = y;
                  m_tileColours[index1] = colorGridValue1;
                  m_tileColours[index2] = colorGridValue2;
                  return;
               }
               m_tileColours[index1] = colorGridValue1;
               m_tileColours[index2] = colorGridValue2;
            }

            // Down
            if(y-1 >= 0) {
               index1 = (y * m_gridWidth) + x;
               index2 = ((y-1) * m_gridWidth) + x;
               int colorGridValue1 = m_tileColours[index1];
               int colorGridValue2 = m_tileColours[index2];

               m_tileColours[index1] = colorGridValue2;
               m_tileColours[index2] = colorGridValue1;

               if( CheckForBombCombos( index1, index2, false ) || MoveMakesMatch(x, y, colorGridValue2 & m_threatColourIndex, ref match1Type) || MoveMakesMatch(x, y-1, colorGridValue1 & m_threatColourIndex, ref match2Type)) {

                  // If we are checking hints on first pass, we need to check that the type of match has a current active objective apart of it, otherwise check again to find another hint
                  if(firstPass) {
                     for(int k = 0; k < m_topPanelScript.m_stepTileObjectives.Length; ++k) {
                        StepTilesObjective stepTilesObjective = m_topPanelScript.m_stepTileObjectives[k];
                        if(stepTilesObjective.GetObjective().m_active) {
                           if((int)stepTilesObjective.GetObjective().m_objectiveType == match1Type || (int)stepTilesObjective.GetObjective().m_objectiveType == match2Type) {
                              objectiveMade = true;
                              break;
                           }
                        }
                     }
                     if(objectiveMade == false) {
                        m_tileColours[index1] = colorGridValue1;
                        m_tileColours[index2] = colorGridValue2;
                        continue;
                        }
                  }
                  m_hintTile1X = x;
                  m_hintTile1Y = y;
                  m_hintTile2X = x;
                  m_hintTile2Y = y-1;
                  m_tileColours[index1] = colorGridValue1;
                  m_tileColours[index2] = colorGridValue2;
                  return;
               }
               m_tileColours[index1] = colorGridValue1;
               m_tileColours[index2] = colorGridValue2;
            }

            // Up
            if(y+1 < m_gridHeight) {
               index1 = (y * m_gridWidth) + x;
               index2 = ((y+1) * m_gridWidth) + x;
               int colorGridValue1 = m_tileColours[index1];
               int colorGridValue2 = m_tileColours[index2];

               m_tileColours[index1] = colorGridValue2;
               m_tileColours[index2] = colorGridValue1;

               if( CheckForBombCombos( index1, index2, false ) || MoveMakesMatch(x, y, colorGridValue2 & m_threatColourIndex, ref match1Type) || MoveMakesMatch(x, y+1, colorGridValue1 & m_threatColourIndex, ref match2Type)) {

                  // If we are checking hints on first pass, we need to check that the type of match has a current active objective apart of it, otherwise check again to find another hint
                  if(firstPass) {
                     for(int k = 0; k < m_topPanelScript.m_stepTileObjectives.Length; ++k) {
                        StepTilesObjective stepTilesObjective = m_topPanelScript.m_stepTileObjectives[k];
                        if(stepTilesObjective.GetObjective().m_active) {
                           if((int)stepTilesObjective.GetObjective().m_objectiveType == match1Type || (int)stepTilesObjective.GetObjective().m_objectiveType == match2Type) {
                              objectiveMade = true;
                              break;
                           }
                        }
                     }
                     if(objectiveMade == false) {
                        m_tileColours[index1] = colorGridValue1;
                        m_tileColours[index2] = colorGridValue2;                        
                        continue;
                     }
                  }
                  m_hintTile1X = x;
                  m_hintTile1Y = y;
                  m_hintTile2X = x;
                  m_hintTile2Y = y+1;
                  m_tileColours[index1] = colorGridValue1;
                  m_tileColours[index2] = colorGridValue2;
                  return;
               }
               else {
                  m_tileColours[index1] = colorGridValue1;
                  m_tileColours[index2] = colorGridValue2;
               }
            }
         }
      }
      // If we found nothing after the first pass, try to find hints again (we could have found a match that doesn't exist in objectives)
      if(firstPass) {
         // The second pass runs with firstPass false, so the objective filter is off and recursion
         // stops after one level.
         FindHint(false);
      }
   }
   #endregion

   #region match3_Update
   /// <summary>
   /// Input is read only while enabled, while the game is not paused (timeScale &gt; 0) and before
   /// the end transition. The grid state machine still runs every frame.
   /// </summary>
   private void Update() {

      if(m_inputEnabled && Time.timeScale > 0 && !m_hasDoneTransition) {
         UpdateInput();
      }

      switch(m_gridState) {
         case GridState.Idle: {
               // The hint timer advances only while input is enabled, and every busy state sets it
               // back to zero. A hint therefore needs the stated delay of idle, playable time.
               if(m_inputEnabled)
                  m_hintTimer += Time.deltaTime;

               // During an FTUE, crossing either the normal delay or m_hintDelayFtue triggers the
               // hint.
               if(m_hintTimer > m_boardLifeParameters.m_hintDelay || (m_runningFtue && m_hintTimer > m_boardLifeParameters.m_hintDelayFtue)) {
                  TriggerHint();
                  m_hintTimer = 0.0f;
               }

               if(m_topPanelScript.GetMovesRemaining() == 0 && !m_hasDoneTransition)
                  m_gridState = GridState.Checking;
            } break;

         case GridState.Swapping:
         case GridState.Falling:
         case GridState.Shuffling: {
               // Swaps, falls and shuffles all wait for tile movement to stop, then rescan the
               // board.
               if(!GridMovementInProgress())
                  m_gridState = GridState.Checking;
               m_hintTimer = 0.0f;
            } break;

         case GridState.Checking: {
               m_hintTimer = 0.0f;
               if(!GridMovementInProgress()) {
                  bool matchesFound = ScanForMatches();
                  for(int i = 0, count = m_gridWidth * m_gridHeight; i < count; i++)
                     m_changes[i] &= ~TileFlag.Marked;
                  if(matchesFound) {
                     m_gridState = GridState.Removing;
                     // m_cascadeCounter counts consecutive matching passes in a cascade, and
                     // EndOfCascade sets it back to zero.
                     ++m_cascadeCounter;
                  }
                  else {
                     EndOfCascade();
                  }
               }
            } break;

         case GridState.Removing: {
               m_hintTimer = 0.0f;
               // A true result from ProcessRemovals ends the removal stage. A booster-driven fall
               // uses its own shorter delay setting, and the flag is cleared so the next fall uses
               // the normal delay.
               if(ProcessRemovals()) {
                  // Make tile fall faster if it's falling for the dance step booster.
                  if(m_fallIsFromDanceStepBooster) {
                     m_fallDelay = m_boardLifeParameters.m_fallDelayObjectiveButton;
                  }
                  else {
                     m_fallDelay = m_boardLifeParameters.m_fallDelay;
                  }
                  m_gridState = GridState.FallDelay;
                  m_fallIsFromDanceStepBooster = false;
               }
            } break;
         case GridState.FallDelay: {
               m_hintTimer = 0.0f;
               m_fallDelay -= Time.deltaTime;
               // The fall starts only after the delay runs out and GridMovementInProgressPreFall
               // reports that nothing is still moving.
               if(m_fallDelay <= 0.0f && !GridMovementInProgressPreFall()) {
                  FallGrid();
                  m_gridState = GridState.Falling;
               }
            } break;
      }
      if(DevOptions.Instance.GetBoolOption(DevOptions.DevBoolOption.SkipCoreLoop)) {
         // While this developer option is on, FinishGame is called every frame.
         FinishGame();
      }

      // This flag is cleared at the end of every frame.
      m_tileLandSndDone = false;
   }

   public void CheckForThreatFtueDisplay() {
      // The FTUE is shown at most once per board instance. It needs the current core loop's
      // objective list to define threats and a threat to be on the board.
      if(m_threatFtueHasBeenDisplayed == false) {
         Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
         if(objectiveList.m_threats != null && ThreatOnBoard() != "none") {
            m_threatFtueHasBeenDisplayed = true;
            StartCoroutine(DisplayThreatFtue());
         }
      }
   }

   private IEnumerator DisplayThreatFtue() {
      // WaitForSeconds uses scaled time. The loop after it then waits a frame at a time until
      // step-tile flips and boost animations finish.
      yield return new WaitForSeconds(2.0f);
      while(m_topPanelScript.AnyStepTileFlipAnimating() || Match3DressBoosts.BoostsAndAnimationsInProgress ) {
         yield return null;
      }
      if(m_FtueMatch3Checker != null) {
         // The FTUE is chosen by the name of the first threat found. Any name other than "Move
         // Bomb" gets the other FTUE.
         if(ThreatOnBoard() == "Move Bomb") {
            m_FtueMatch3Checker.ShowThreatMoveBombFtue();
         }
         else {
            m_FtueMatch3Checker.ShowThreatDeadDroperFtue();
         }
      }
   }

   // Check for end when moves reaches 0
   public void CheckForEnd() {
      // Nothing happens while the current move has a booster. Otherwise this uses the same end
      // branching as the goal-reached path in EndOfCascade.
      if(DanceMoveABTest.MoveHasBooster() == false) {
         switch(GameManager.Instance.CoreLoopType) {
            case GameManager.CoreLoopTypeEnum.FullDanceShow: {
                  if(!m_hasDoneTransition) {
                     OutOfMoves();
                  }
                  if(m_cakeTimeOverEvent != null) {
                     m_cakeTimeOverEvent.Invoke();
                  }
               } break;
            default: {
                  m_hasDoneTransition = true;
                  EnableInput(false);
                  m_match3EndGame.BeginMovesCountdown(m_runningFtue);
               } break;
         }
      }
   }

   /// <summary>
   /// The grid is set to Idle before threats activate. A threat effect that sets Removing or
   /// Checking therefore replaces Idle, and a shuffle at the end can replace it in turn. Hint
   /// coordinates go back to the -1 sentinel. The goal check runs after threat effects, so an
   /// effect that uses up moves is counted.
   /// </summary>
   private void EndOfCascade()
   {
      for(int i = 0, count = m_gridWidth * m_gridHeight; i < count; i++)
      {
         m_changes[i] = TileFlag.Clear;
         m_changeTimes[i] = 0.0f;
      }

      m_gridState = GridState.Idle;
      // Reset hint tiles
      m_hintTile1X = -1;
      m_hintTile1Y = -1;
      m_hintTile2X = -1;
      m_hintTile2Y = -1;
      // Check if threats have the ability to activate during the after turn
      CheckThreatActivation();
      CheckThreatAnimations();
      ResetThreatDictionary();
      CheckForThreatFtueDisplay();
      // Reset cascade count (for scoring multiplier)
      m_cascadeCounter = 0;
      m_cascadeTotalMatches = 0;
      // Continue
      bool goalACHIEVED = m_topPanelScript.AllObjectivesComplete(true);

      if(goalACHIEVED) {
         switch(GameManager.Instance.CoreLoopType) {
            case GameManager.CoreLoopTypeEnum.FullDanceShow: {
                  if(!m_hasDoneTransition) {
                     OutOfMoves();
                  }
                  if(m_cakeTimeOverEvent != null) {
                     m_cakeTimeOverEvent.Invoke();
                  }
               } break;
            default: {
                  m_hasDoneTransition = true;
                  EnableInput(false);
                  m_match3EndGame.BeginMovesCountdown(m_runningFtue);
               } break;
            }
         // NeverSleep keeps the device screen from dimming during the end sequence.
         Screen.sleepTimeout = SleepTimeout.NeverSleep;
      }
      else if(m_topPanelScript.GetMovesRemaining() <= 0) {
         if(!m_hasDoneTransition) {
            OutOfMoves();
         }
         if(m_cakeTimeOverEvent != null) {
            m_cakeTimeOverEvent.Invoke();
         }
      }
      // Check for no moves left and shuffle
      else if(!MoveAvailable()) {
         ShuffleBoard();
         // Shuffling makes Update wait for the shuffle movement and then rescan the board.
         m_gridState = GridState.Shuffling;
      }
   }


   private bool AnyBombsOnGrid()
   {
      for(int i = 0; i < m_gridWidth * m_gridHeight; i++)
      {
         // Any bit of m_BombMaskBits set in a cell's colour value counts as a bomb.
         if((m_tileColours[i] & m_BombMaskBits) != 0)
            return true;
      }
      return false;
   }

   /// <summary>
   /// Records the score reached before bonus time and disables input. It also copies the panel's
   /// per-level move count into the level data's starting moves. The failed-objectives swoosh is
   /// skipped in FullDanceShow and in either FTUE mode. isShowExtraMove is cleared so
   /// PracticeAnimationFinish can offer extra moves again.
   /// </summary>
   public void OutOfMoves() {
      isShowExtraMove = false;
      m_bBombsDontNeedMatches = true;
      animScript.PlaySuperCakeTimeAnim();
      if(m_outOfMovesEvent != null) {
         m_outOfMovesEvent.Invoke();
      }
      m_coreLoopScoreData.m_scoreBeforeBonusTime = m_totalScore;
      if(GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow && 
         !m_runningFtue && !m_runningRehearsalSecondFtue
         ) {
         m_topPanelScript.ShowSwoosh(TitleState.ObjectivesFailed);
      }
      m_hasDoneTransition = true;
      DisableInput();
      GameManager.Instance.m_levelData.startingMoves = m_topPanelScript.m_movesForLevel;
   }
   public void PracticeAnimationFinish () {
      // A reached goal sets the timeout flag, which sends this call and later ones to the finish
      // branch.
      if(HasGoalBeenAchieved(true)) {
         buyDanceMoveTimeoutTriggle = true;
      }
      // The buy-more-moves offer opens at most once while isShowExtraMove stays set. It is not
      // offered in FTUEs or while a swoosh is showing.
      if(!HasGoalBeenAchieved(true) && !m_runningFtue && !m_runningRehearsalSecondFtue && !SwooshScript.SwooshActive && !isShowExtraMove) {
         GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenBuyMoreDanceMove);
         isShowExtraMove = true;
      }
      else if(buyDanceMoveTimeoutTriggle || m_runningFtue || m_runningRehearsalSecondFtue) {
         //switch to music
         if(!isResultMusic) {
            // isResultMusic makes the results music and FinishGame run only once, however often
            // this method is called.
            isResultMusic = true;
            AkSoundEngine.PostEvent("Match3Results", WwiseAudioEvent.DefaultSoundObject);
            AkSoundEngine.PostEvent("Match3ShowTransition", WwiseAudioEvent.DefaultSoundObject);
            FinishGame();
         }
      }
   }

   public void BuyDanceMoveTimeout() {
      // With the offer already shown, the next PracticeAnimationFinish takes the finish branch.
      buyDanceMoveTimeoutTriggle = true;
   }
   #endregion

   #region match3_Input
   private void UpdateInput()
   {
      // Only the finger stored in m_touchFingerIndex delivers Moved and Ended events. When that
      // finger ends, the stored index is reset to m_InvalidFingerIndex. Any other touch is passed
      // on only when it begins.
      BRIBERO.TouchInfo[] touches = BRIBERO.Input.ComputeTouchInfo();

      for( int i = 0; i < touches.Length; i++ )
      {
         if( touches[i].Index == m_touchFingerIndex ) {
            if( touches[i].Phase == UnityEngine.TouchPhase.Ended ) {
               InputEnd( touches[i].Index, touches[i].Position );
               m_touchFingerIndex = m_InvalidFingerIndex;
            }
            else if( touches[i].Phase == UnityEngine.TouchPhase.Moved ) {
               // The BoardEdit developer option is read on every move event and passed to
               // InputMove.
               InputMove( touches[i].Index, touches[i].Position, DevOptions.Instance.GetBoolOption(DevOptions.DevBoolOption.BoardEdit) );
            }
         }
         else {
               if( touches[i].Phase == UnityEngine.TouchPhase.Began ) {
                  InputBegin( touches[i].Index, touches[i].Position );
               }
         }
      }
   }
   #endregion
}
