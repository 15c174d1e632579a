/*
 * Runs the end of a match-3 game and the explosions of line and area bombs. The end-of-game
 * methods report analytics and pick the dancers' post-game emote. They also fire the finish event
 * and, for training modes, reopen the objectives screen. The bomb methods share three board arrays
 * indexed by x + m_gridWidth * y: m_tileColours holds packed tile bits, m_changes collects
 * TileFlag marks and m_changeTimes holds each tile's removal delay. HBomb, VBomb and XBomb mark
 * tiles for removal, damage threats and flag bombs they reach for detonation. A tile with trigger
 * bits diverts any of them into TriggerBombCombo, which clears those bits and then calls back into
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using BRIBERO;
using UnityEngine.Events;
using Zenject;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;


/*
 * This script controls the Match 3 puzzle gameplay.
 * Match3Script works with an array of individual TileScript scripts to position
 * tiles on the board according to a colour array.
 * Tile colours and changes to the board setup due to tile matching etc. are done
 * with axis aligned grid co-ordinates.
 * TileScript uses the set colour to render and position the tile.
 * TileScript also records its own screen position and tells Match3Script of the
 * position, that is used when detecting what tile is under the pointer when a
 * tile is clicked.
 */
public partial class Match3Script : MonoBehaviour
{
	/// <summary>
	/// Stamps the profile's last Match 3 play time with the current Unix time, then sends one
	/// "finishBasicTraining" analytics event.
	/// </summary>
	void TrainingEndAnalytics()
	{
		int currentTime = GameManager.GetCurrentTime().GetUnixTimestamp();
		m_playerProfile.AnalyticsInfo.lastTimePlayedMatch3 = currentTime;

		Match3Objectives.ObjectiveList theList = m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType];

		// Objective, step and collection values are taken by index from m_analyticsHelper: three
		// objectives (0 to 2) and five steps (0 to 4), each split into player and end-game bonus
		// counts. stars_balance is the profile's stars plus this game's award, so 10 held and 2
		// awarded sends 12. FindObjectOfType needs an FtueStoreState in the scene for ftue_super.
		Dictionary<string, object> optional = new Dictionary<string, object>
		{
			{ "dance_type", theList.m_danceType.ToString() },
			{ "steps_unlk", m_analyticsHelper.MovesUnlocked()},
			{ "obj_one", m_analyticsHelper.StarMoves(0) },
			{ "obj_two", m_analyticsHelper.StarMoves(1) },
			{ "obj_three", m_analyticsHelper.StarMoves(2) },
			{ "max_moves", m_coreLoopScoreData.m_maxMove },
			{ "obj_one_results", m_analyticsHelper.StarAwarded(0) },
			{ "obj_two_results", m_analyticsHelper.StarAwarded(1) },
			{ "obj_three_results", m_analyticsHelper.StarAwarded(2) },

			{ "step_one_acts", m_analyticsHelper.StepsPerformedByPlayer(0) },
			{ "step_two_acts", m_analyticsHelper.StepsPerformedByPlayer(1) },
			{ "step_three_acts", m_analyticsHelper.StepsPerformedByPlayer(2) },
			{ "step_four_acts", m_analyticsHelper.StepsPerformedByPlayer(3) },
			{ "step_five_acts", m_analyticsHelper.StepsPerformedByPlayer(4) },

			{ "step_one_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(0) },
			{ "step_two_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(1) },
			{ "step_three_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(2) },
			{ "step_four_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(3) },
			{ "step_five_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(4) },

			{ "step_one_coll", m_analyticsHelper.TilesCollectedByPlayer(0) },
			{ "step_two_coll", m_analyticsHelper.TilesCollectedByPlayer(1) },
			{ "step_three_coll", m_analyticsHelper.TilesCollectedByPlayer(2) },
			{ "step_four_coll", m_analyticsHelper.TilesCollectedByPlayer(3) },
			{ "step_five_coll", m_analyticsHelper.TilesCollectedByPlayer(4) },

			{ "step_one_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(0) },
			{ "step_two_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(1) },
			{ "step_three_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(2) },
			{ "step_four_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(3) },
			{ "step_five_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(4) },

			{ "moves_used", m_coreLoopScoreData.m_movesUsed},
			{ "moves_bought", isReplay },
			{ "stars", m_coreLoopScoreData.m_totalStarsAwarded },
			{ "stars_balance", m_playerProfile.Stars + m_coreLoopScoreData.m_totalStarsAwarded },
			{ "ftue_super", FindObjectOfType<FtueStoreState>().getSuperState().ToString()},
			{ "num_training", PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) },
			{ "num_rehearsal", PlayerPrefs.GetInt("NumOfRehearsalPlayed", 0) },
			{ "gender", ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer) ? "FEMALE" : "MALE" }
		};
	
		// ProInfo returns the dictionary that is sent, so its result replaces the local one before
		// sending.
		optional = AnalyticsManager.Instance.ProInfo(optional);
		AnalyticsManager.Instance.SendAnalytics("finishBasicTraining", optional);
	}

	/// <summary>
	/// Same timestamp and payload as TrainingEndAnalytics, but with the rehearsal fan values in
	/// place of the star values, and sent as "finishDressRehearsal". fans_balance is the profile's
	/// fans plus the fans added from this rehearsal.
	/// </summary>
	void RehearsalEndAnalytics()
	{
		Match3Objectives.ObjectiveList theList = m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType];
		int currentTime = GameManager.GetCurrentTime().GetUnixTimestamp();
		m_playerProfile.AnalyticsInfo.lastTimePlayedMatch3 = currentTime;

		Dictionary<string, object> optional = new Dictionary<string, object>
		{
			{ "dance_type", theList.m_danceType.ToString() },
			{ "steps_unlk", m_analyticsHelper.MovesUnlocked()},
			{ "obj_one", m_analyticsHelper.StarMoves(0) },
			{ "obj_two", m_analyticsHelper.StarMoves(1) },
			{ "obj_three", m_analyticsHelper.StarMoves(2) },
			{ "max_moves", m_coreLoopScoreData.m_maxMove },
			{ "obj_one_results", m_analyticsHelper.StarAwarded(0) },
			{ "obj_two_results", m_analyticsHelper.StarAwarded(1) },
			{ "obj_three_results", m_analyticsHelper.StarAwarded(2) },

			{ "step_one_acts", m_analyticsHelper.StepsPerformedByPlayer(0) },
			{ "step_two_acts", m_analyticsHelper.StepsPerformedByPlayer(1) },
			{ "step_three_acts", m_analyticsHelper.StepsPerformedByPlayer(2) },
			{ "step_four_acts", m_analyticsHelper.StepsPerformedByPlayer(3) },
			{ "step_five_acts", m_analyticsHelper.StepsPerformedByPlayer(4) },

			{ "step_one_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(0) },
			{ "step_two_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(1) },
			{ "step_three_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(2) },
			{ "step_four_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(3) },
			{ "step_five_acts_bonus", m_analyticsHelper.StepsPerformedByEndGame(4) },

			{ "step_one_coll", m_analyticsHelper.TilesCollectedByPlayer(0) },
			{ "step_two_coll", m_analyticsHelper.TilesCollectedByPlayer(1) },
			{ "step_three_coll", m_analyticsHelper.TilesCollectedByPlayer(2) },
			{ "step_four_coll", m_analyticsHelper.TilesCollectedByPlayer(3) },
			{ "step_five_coll", m_analyticsHelper.TilesCollectedByPlayer(4) },

			{ "step_one_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(0) },
			{ "step_two_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(1) },
			{ "step_three_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(2) },
			{ "step_four_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(3) },
			{ "step_five_coll_bonus", m_analyticsHelper.TilesCollectedByEndGame(4) },

			{ "moves_used", m_coreLoopScoreData.m_movesUsed },
			{ "moves_bought", isReplay },
			{ "fans_score", Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore },
			{ "fans_mult", Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanMultiplier },
			{ "dress_mult", Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier },
			{ "fans_in", Singleton<GameManager>.Instance.m_coreLoopScoreData.m_fanAddedFromDressRehearsal },
			{ "fans_balance", m_playerProfile.Fans + Singleton<GameManager>.Instance.m_coreLoopScoreData.m_fanAddedFromDressRehearsal },
			{ "ftue_super", FindObjectOfType<FtueStoreState>().getSuperState().ToString() },
			{ "num_training", PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) },
			{ "num_rehearsal", PlayerPrefs.GetInt("NumOfRehearsalPlayed", 0) },
			{ "gender", ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer) ? "FEMALE" : "MALE" },
		};

		// Add player name
		if (!FtueStoreState.IsInFTUE() && m_playerProfile.PlayerName != null)
			optional.Add("name", m_playerProfile.PlayerName);

		optional = AnalyticsManager.Instance.ProInfo(optional);
		AnalyticsManager.Instance.SendAnalytics("finishDressRehearsal", optional);
	}

	/// <summary>
	/// Raises Match3PostGameEmote and then picks the emote level. During the FTUE it is always 3,
	/// whatever was scored.
	/// </summary>
	void DancersPostGameEmote()
	{
		Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.Match3PostGameEmote);
		if (m_runningFtue)
		{
			animScript.TrainingGoToPostGameEmote(3);
		}
		else
		{
			// Stars 0 to 3 map to the same emote level. Any other value, including a negative one,
			// falls to level 3.
			switch (m_coreLoopScoreData.m_totalStarsAwarded)
			{
				case 0: animScript.TrainingGoToPostGameEmote(0); break;
				case 1: animScript.TrainingGoToPostGameEmote(1); break;
				case 2: animScript.TrainingGoToPostGameEmote(2); break;
				case 3: animScript.TrainingGoToPostGameEmote(3); break;

				default: animScript.TrainingGoToPostGameEmote(3); break;
			}
		}
	}

	/// <summary>
	/// Invokes the finish event only if one is set. Only the two training loop types then raise
	/// OpenMatch3Objectives and disable the scene objects. A show, or any loop type not listed,
	/// does nothing more.
	/// </summary>
	void TurnBoardOff()
	{
		if (m_finishGameEvent != null)
		{
			m_finishGameEvent.Invoke();
		}

		switch (Singleton<GameManager>.Instance.CoreLoopType)
		{
			case GameManager.CoreLoopTypeEnum.FullDanceTraining:
			case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
				Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
				m_sceneSwapScript.DisableObjects();
				break;
			case GameManager.CoreLoopTypeEnum.FullDanceShow:
				break;
		}
	}

	/// <summary>
	/// Flips the flag, so two calls restore the starting value.
	/// </summary>
	public void ToggleBlockFinish()
	{
		m_blockFinish = !m_blockFinish;
	}

	void LogTileEvent(string text)
	{
	}

	/// <summary>
	/// Acts on the trigger bits of the bomb tile. It always clears them, which is what lets the
	/// HBomb, VBomb and XBomb calls below sweep instead of re-entering this method.
	/// </summary>
	void TriggerBombCombo(int bombX, int bombY, float startDelay)
	{
		// Row-major index, e.g. (3, 2) on a 7-wide grid is 3 + 7 * 2 = 17.
		int index = bombX + m_gridWidth * bombY;
		int combo = m_tileColours[index] & m_TriggerBombBitMask;
		switch (combo)
		{
		case 0x6000: // CB Trigger.
			// Remove the triggering from this tile.
			m_tileColours[index] &= ~m_TriggerBombBitMask;
			m_changes[index] |= TileFlag.Removed;

			// Fires both the tile's row and its column with the same start delay.
			HBomb(bombX, bombY, startDelay);
			VBomb(bombX, bombY, startDelay);
			break;
		case 0x8000:
			m_tileColours[index] &= ~m_TriggerBombBitMask;
			// Clears the trigger and sweeps the centre row and column, then does the same for the
			// neighbouring lines below.
			HBomb(bombX, bombY, startDelay);
			VBomb(bombX, bombY, startDelay);
			m_changes[index] |= TileFlag.Removed;

			// Also fire the neighbouring rows and columns.
			if (bombX > 0)
			{
				// Each neighbouring column or row that exists fires later by m_XBLBSideDelay, and
				// its tile next to the centre is marked Removed. On an edge the missing side is
				// skipped, so a corner bomb fires only one extra column and one extra row.
				VBomb(bombX - 1, bombY, startDelay + m_boardLifeParameters.m_XBLBSideDelay);
				m_changes[index - 1] |= TileFlag.Removed;
			}

			if (bombX < (m_gridWidth - 1))
			{
				VBomb(bombX + 1, bombY, startDelay + m_boardLifeParameters.m_XBLBSideDelay);
				m_changes[index + 1] |= TileFlag.Removed;
			}

			if (bombY > 0)
			{
				HBomb(bombX, bombY - 1, startDelay + m_boardLifeParameters.m_XBLBSideDelay);
				m_changes[index - m_gridWidth] |= TileFlag.Removed;
			}

			if (bombY < (m_gridHeight - 1))
			{
				HBomb(bombX, bombY + 1, startDelay + m_boardLifeParameters.m_XBLBSideDelay);
				m_changes[index + m_gridWidth] |= TileFlag.Removed;
			}

			break;
		case 0x7000:
			m_tileColours[index] &= ~m_TriggerBombBitMask;
			m_changes[index] |= TileFlag.Removed;

			// An area blast of radius 2 around the tile, i.e. up to a 5 by 5 square clipped to the
			// board.
			XBomb(bombX, bombY, startDelay, 2);

			break;
		default:	// Not a combo. Just clear the trigger.
			// Trigger bits that are no combo are cleared and nothing explodes.
			m_tileColours[index] &= ~m_TriggerBombBitMask;
			break;
		}
	}

	/// <summary>
	/// Sweeps the bomb's row outward in both directions one step at a time. Each step adds one
	/// m_lineBombDestructionInterval to the delay, so tiles further out are removed later.
	/// </summary>
	void HBomb(int bombX, int bombY, float startDelay)
	{
		// See if there are HB/VB/XB/CB triggers here.
		int index = bombX + m_gridWidth * bombY;
		if ((m_tileColours[index] & m_TriggerBombBitMask) != 0)
		{
			TriggerBombCombo(bombX, bombY, startDelay);
			return;
		}

		// The centre tile gets only the effect mark. The loop starts at distance 1, so the centre
		// itself is not removed here.
		m_changes[index] |= TileFlag.HBEffect;

		int i;

		float currentDelay = startDelay;

		bool leftBlocked = false;
		bool rightBlocked = false;
		for (i = 1; i < m_gridWidth; ++i)
		{
			// Both sides at the same distance share one delay: with startDelay 0 and an interval
			// of 0.1, the tiles 1 left and 1 right get 0.1, and tiles 3 away get 0.3.
			currentDelay += m_boardLifeParameters.m_lineBombDestructionInterval;

			for (int side = -1; side <= 1; side += 2)
			{
				int xSideIndex = bombX + i * side;
				if (xSideIndex < 0 || xSideIndex >= m_gridWidth)
					continue;
				
				int sideIndex = xSideIndex + m_gridWidth * bombY;

				// Once a side is blocked, every tile beyond it on that side is skipped, while the
				// other side keeps sweeping.
				if (side == -1 && leftBlocked != false)
					continue;

				if (side == 1 && rightBlocked != false)
					continue;

				// The blocker is marked before its own tile is handled, so the blocking tile is
				// still hit. Only the tiles past it are spared.
				if (m_tileScripts[sideIndex].m_threat.m_blocksSpecials)
				{
					if (side == -1)
					{
						leftBlocked = true;
					}
					else
					{
						rightBlocked = true;
					}
				}

				// The tile is already marked Removed. For a destroyable tile only its timing and
				// bomb flags may change here, and a living threat still loses one health.
				if ((m_changes[sideIndex] & TileFlag.Removed) != 0)
				{
					// The tile is being destroyed by something else.
					if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_health <= 1)
					{
						// Not a threat or the threat is at 0, 1 health.
						if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_destroyTileAtZeroHealth == true)
						{
							// The bomb takes over the tile's removal only if it arrives sooner
							// than the recorded time, or if the tile holds bomb bits not yet
							// processed. So the earliest removal time wins.
							if (m_changeTimes[sideIndex] > currentDelay
								|| ((m_tileColours[sideIndex] & m_BombMaskBits) != 0
									&& (m_changes[sideIndex] & TileFlag.BombProcessed) == 0))
							{
								m_changes[sideIndex] |= TileFlag.RemovedByBomb;
								m_changeTimes[sideIndex] = currentDelay;

								TileFlag halfPanicFlags;
								// The single-bit bomb values are handled in the reverse roles from
								// VBomb: here 0x100 gets the panic flags and 0x200 is swapped.
								switch (m_tileColours[sideIndex] & m_BombMaskBits)
								{
								case 0:
									break;

								case 0x100:
									halfPanicFlags = TileFlag.AnyCBEffect | TileFlag.StillCounts;
									m_changes[sideIndex] |= halfPanicFlags;
									break;
								case 0x200:
									// sideIndex % m_gridWidth recovers the tile's x. This branch
									// passes false to SetBombSwap, while the not-yet-removed
									// branch below passes true.
									SetBombSwap(sideIndex % m_gridWidth, bombY, false);
									m_changes[sideIndex] |= TileFlag.BombToDetonate;
									break;
								default:
									// Part of an XBomb.
									m_changes[sideIndex] |= TileFlag.BombToDetonate; 
									break;
								}
							}
						}
						else
						{
							// A threat at 1 or less health that does not destroy its tile at zero
							// is converted to a normal tile instead of being removed.
							ConvertThreatToNormalTile(sideIndex);
						}
					}
					else // Threat alive still.
					{
						m_tileScripts[sideIndex].m_threat.m_health--;

						if (m_tileScripts[sideIndex].m_threat.m_healthDeterminesSprite)
						{
							// The sprite index is taken after the decrement and one lower still:
							// health 3 drops to 2, and 1 is passed.
							UpdateThreatSprite(sideIndex, m_tileScripts[sideIndex].m_threat.m_health - 1, 0, true);
						}
					}
				}
				else if (false == m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_health <= 1)
				{
					// Not a threat or the threat is at 0, 1 health.
					if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_destroyTileAtZeroHealth == true)
					{
						// A tile already marked to become a bomb keeps its Removed state
						// unchanged, but the bomb-bit switch below still runs for it.
						if ((m_changes[sideIndex] & TileFlag.MakeAnyB) == 0)
						{
							// Only apply this bomb removal if the tile was not replaced with a bomb.
							m_changes[sideIndex] |= TileFlag.Removed;
							m_changes[sideIndex] |= TileFlag.RemovedByBomb;
							m_changeTimes[sideIndex] = currentDelay;
						}

						// Any bomb bits on the hit tile are queued with BombToDetonate so that it
						// explodes in turn.
						switch (m_tileColours[sideIndex] & m_BombMaskBits)
						{
						case 0:
							break;
						case 0x100:
							SetBombSwap(sideIndex % m_gridWidth, bombY, true);
							m_changes[sideIndex] |= TileFlag.BombToDetonate;
							break;
						case 0x300:
							{
								// Make this bomb trigger next (left to right).
								if ((m_tileColours[sideIndex] & m_TriggerBombBitMask) == 0)
								{
									// The trigger bit is set only when the tile has no trigger
									// bits yet, so an existing combo trigger is not overwritten.
									m_tileColours[sideIndex] &= ~m_TriggerBombBitMask;
									m_tileColours[sideIndex] |= m_CBTriggerColourBit;
									m_changes[sideIndex] |= TileFlag.BombToDetonate;
								}

								break;
							}
						default:
							m_changes[sideIndex] |= TileFlag.BombToDetonate;
							break;
						}
					}
					else
					{
						// Same conversion rule as in the already-removed branch.
						ConvertThreatToNormalTile(sideIndex);
					}
				}
				else
				{
					// Threat gets destroyed.
					m_tileScripts[sideIndex].m_threat.m_health--;

					// Make sprite look damaged.
					if (m_tileScripts[sideIndex].m_threat.m_healthDeterminesSprite)
					{
						// Same sprite rule as above: a threat at 2 health drops to 1, and 0 is
						// passed.
						UpdateThreatSprite(sideIndex, m_tileScripts[sideIndex].m_threat.m_health - 1, 0, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Column counterpart of HBomb with the same blocking, timing, threat-damage and bomb-queueing
	/// rules, stepping in y instead of x.
	/// </summary>
	void VBomb(int bombX, int bombY, float startDelay)
	{
		int index = bombX + m_gridWidth * bombY;
		if ((m_tileColours[index] & m_TriggerBombBitMask) != 0)
		{
			TriggerBombCombo(bombX, bombY, startDelay);
			return;
		}

		m_changes[index] |= TileFlag.VBEffect;

		int i;

		float currentDelay = startDelay;
		bool upBlocked = false;
		bool downBlocked = false;
		for (i = 1; i < m_gridHeight; ++i)
		{
			currentDelay += m_boardLifeParameters.m_lineBombDestructionInterval;

			for (int side = -1; side <= 1; side += 2)
			{
				int ySideIndex = bombY + i * side;
				if (ySideIndex < 0 || ySideIndex >= m_gridHeight)
					continue;

				// Moves one whole row per step, so the index changes by m_gridWidth.
				int sideIndex = bombX + m_gridWidth * ySideIndex;
								
				if (side == -1 && upBlocked != false)
					continue;

				if (side == 1 && downBlocked != false)
					continue;

				if (m_tileScripts[sideIndex].m_threat.m_blocksSpecials)
				{
					if (side == -1)
					{
						upBlocked = true;
					}
					else
					{
						downBlocked = true;
					}
				}

				if ((m_changes[sideIndex] & TileFlag.Removed) != 0)
				{
					// The tile is being destroyed by something else.
					if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_health <= 1)
					{
						// Not a threat or the threat is at 0, 1 health.
						if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_destroyTileAtZeroHealth == true)
						{
							// Earliest-arrival rule as in HBomb: the recorded time is replaced
							// only by an earlier one, or when unprocessed bomb bits are present.
							if (m_changeTimes[sideIndex] > currentDelay
								|| ((m_tileColours[sideIndex] & m_BombMaskBits) != 0
								&& (m_changes[sideIndex] & TileFlag.BombProcessed) == 0))
							{
								m_changeTimes[sideIndex] = currentDelay;

								m_changes[sideIndex] |= TileFlag.RemovedByBomb;
								TileFlag halfPanicFlags;
								switch (m_tileColours[sideIndex] & m_BombMaskBits)
								{
								case 0:
									break;
								case 0x200:
									halfPanicFlags = TileFlag.AnyCBEffect | TileFlag.StillCounts;
									m_changes[sideIndex] |= halfPanicFlags;
									break;
								case 0x100:
									{
										// sideIndex / m_gridWidth recovers the tile's y, while x
										// stays bombX.
										SetBombSwap(bombX, sideIndex / m_gridWidth, false);
										m_changes[sideIndex] |= TileFlag.BombToDetonate;
										break;
									}
								default:
									// Part of an XBomb.
									m_changes[sideIndex] |= TileFlag.BombToDetonate;
									break;
								}
							}
						}
						else
						{
							ConvertThreatToNormalTile(sideIndex);
						}
					}
					else // Threat alive still.
					{
						m_tileScripts[sideIndex].m_threat.m_health--;

						if (m_tileScripts[sideIndex].m_threat.m_healthDeterminesSprite)
						{
							UpdateThreatSprite(sideIndex, m_tileScripts[sideIndex].m_threat.m_health - 1, 0, true);
						}
					}
				}
				else if (false == m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_health <= 1)
				{
					// Not a threat or the threat is at 0, 1 health.
					if (!m_tileScripts[sideIndex].IsThreat() || m_tileScripts[sideIndex].m_threat.m_destroyTileAtZeroHealth == true)
					{
						if ((m_changes[sideIndex] & TileFlag.MakeAnyB) == 0)
						{
							// Only apply this bomb removal if the tile was not replaced with a bomb.
							m_changes[sideIndex] |= TileFlag.Removed;
							m_changes[sideIndex] |= TileFlag.RemovedByBomb;
							m_changeTimes[sideIndex] = currentDelay;
						}

						switch (m_tileColours[sideIndex] & m_BombMaskBits)
						{
						case 0:
							break;
						case 0x200:
							// Passes true here, as HBomb does in its matching branch.
							SetBombSwap(bombX, sideIndex / m_gridWidth, true);
							m_changes[sideIndex] |= TileFlag.BombToDetonate;
							break;
						case 0x300:
							// Make this bomb trigger next.
							if ((m_tileColours[sideIndex] & m_TriggerBombBitMask) == 0)
							{
								m_tileColours[sideIndex] &= ~m_TriggerBombBitMask;
								m_tileColours[sideIndex] |= m_CBTriggerColourBit;
								m_changes[sideIndex] |= TileFlag.BombToDetonate;
							}
							break;
						default:
							m_changes[sideIndex] |= TileFlag.BombToDetonate;
							break;
						}
					}
					else
					{
						ConvertThreatToNormalTile(sideIndex);
					}
				}
				else
				{
					// Threat gets destroyed.
					m_tileScripts[sideIndex].m_threat.m_health--;

					// Make sprite look damaged.
					if (m_tileScripts[sideIndex].m_threat.m_healthDeterminesSprite)
					{
						UpdateThreatSprite(sideIndex, m_tileScripts[sideIndex].m_threat.m_health - 1, 0, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Hits every tile in a square of the given radius around the bomb, clipped to the board.
	/// Trigger bits on the centre divert the call into TriggerBombCombo, just as the line bombs do.
	/// </summary>
	void XBomb(int bombX, int bombY, float startDelay, int radius)
	{
		int index = bombX + m_gridWidth * bombY;
		if ((m_tileColours[index] & m_TriggerBombBitMask) != 0)
		{
			TriggerBombCombo(bombX, bombY, startDelay);
			return;
		}

		m_changes[index] |= TileFlag.XBEffect;

		// The end bounds are exclusive. E.g. radius 2 at (1, 0) on a grid 8 wide and 8 high clips
		// to x 0 to 3 and y 0 to 2: 12 cells, of which 11 are hit once the centre is skipped.
		int startx = bombX - radius;
		int endx = bombX + radius + 1;

		int starty = bombY - radius;
		int endy = bombY + radius + 1;

		if (startx < 0)
			startx = 0;

		if (starty < 0)
			starty = 0;

		if (endx > m_gridWidth)
			endx = m_gridWidth;

		if (endy > m_gridHeight)
			endy = m_gridHeight;

		int x, y;
		float currentDelay = startDelay;

		// For the row and column bomb explosion delay being just the initial one
		currentDelay += m_boardLifeParameters.m_lineBombDestructionInterval;

		// Every tile in the square gets the same single interval of delay, not one that grows with
		// distance as in the line bombs.
		for (y = starty; y < endy; ++y)
		{
			for (x = startx; x < endx; ++x)
			{
				// The centre keeps only its XBEffect mark and is not removed here.
				if (x == bombX && y == bombY)
					continue;

				int xIndex = x + m_gridWidth * y;

				if ((m_changes[xIndex] & TileFlag.Removed) != 0)
				{
					// The tile is being destroyed by something else.
					if (!m_tileScripts[xIndex].IsThreat() || m_tileScripts[xIndex].m_threat.m_health <= 1)
					{
						// Not a threat or the threat is at 0, 1 health.
						if (!m_tileScripts[xIndex].IsThreat() || m_tileScripts[xIndex].m_threat.m_destroyTileAtZeroHealth == true)
						{
							// Earliest-arrival rule as in HBomb and VBomb.
							if (m_changeTimes[xIndex] > currentDelay
								|| ((m_tileColours[xIndex] & m_BombMaskBits) != 0
								&& (m_changes[xIndex] & TileFlag.BombProcessed) == 0))
							{
								m_changeTimes[xIndex] = currentDelay;

								m_changes[xIndex] |= TileFlag.RemovedByBomb;
								// Any bomb bits make the tile detonate. Here no value gets special
								// swap or panic handling.
								int bombId = m_tileColours[xIndex] & m_BombMaskBits;
								if (false == (bombId != 0))
								{ /* Do nothing, bombId == 0*/ }
								else
								{
									m_changes[xIndex] |= TileFlag.BombToDetonate;
								}
							}
						}
						else
						{
							ConvertThreatToNormalTile(xIndex);
						}
					}
					else // Threat alive still.
					{
						m_tileScripts[xIndex].m_threat.m_health--;

						if (m_tileScripts[xIndex].m_threat.m_healthDeterminesSprite)
						{
							UpdateThreatSprite(xIndex, m_tileScripts[xIndex].m_threat.m_health - 1, 0, true);
						}
					}
				}
				else if (false == m_tileScripts[xIndex].IsThreat() || m_tileScripts[xIndex].m_threat.m_health <= 1)
				{
					// Not a threat or the threat is at 0, 1 health.
					if (!m_tileScripts[xIndex].IsThreat() || m_tileScripts[xIndex].m_threat.m_destroyTileAtZeroHealth == true)
					{
						if ((m_changes[xIndex] & TileFlag.MakeAnyB) == 0)
						{
							// Only apply this bomb removal if the tile was not replaced with a bomb.
							m_changes[xIndex] |= TileFlag.Removed;
							m_changes[xIndex] |= TileFlag.RemovedByBomb;
							m_changeTimes[xIndex] = currentDelay;
						}

						switch (m_tileColours[xIndex] & m_BombMaskBits)
						{
						case 0:
							break;
						// Only this bomb value is given the trigger bit, and only when it has no
						// trigger bits yet. Every other nonzero value just detonates.
						case 0x300:
							// Make this bomb trigger next (left to right).
							if ((m_tileColours[xIndex] & m_TriggerBombBitMask) == 0)
							{
								m_tileColours[xIndex] &= ~m_TriggerBombBitMask;
								m_tileColours[xIndex] |= m_CBTriggerColourBit;
								m_changes[xIndex] |= TileFlag.BombToDetonate;
							}
							break;
						default:
							// Part of an XBomb.
							m_changes[xIndex] |= TileFlag.BombToDetonate;
							break;
						}
					}
					else
					{
						ConvertThreatToNormalTile(xIndex);
					}
				}
				else
				{
					// Threat gets destroyed.
					m_tileScripts[xIndex].m_threat.m_health--;

					// Make sprite look damaged.
					if (m_tileScripts[xIndex].m_threat.m_healthDeterminesSprite)
					{
						UpdateThreatSprite(xIndex, m_tileScripts[xIndex].m_threat.m_health - 1, 0, true);
					}
				}
			}
		}
	}
}
