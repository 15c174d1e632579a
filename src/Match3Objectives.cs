/*
 * Builds and caches the objective set for a match-3 dance round for each core loop type: the
 * dance, its move types, the expanded move sequence, star goals per dance section, tile goals per
 * move, grid size, move budget and threats. ChooseObjectives drives the flow. It reads tile limits
 * for the player's fan rank and takes a seed and threshold from the player's saved objective data,
 * which the live show ignores. It then runs dance type, dance order, move choice, pattern
 * alternation, dance expansion, star goals and tile goals in that order, each reading fields
 * filled by earlier steps. After seeding, every draw comes from one System.Random, so a stored
 * seed repeats the same choices while the player's owned moves and config stay unchanged. The
 * nested save classes keep one seed and one dance/threshold string per core loop type, and
 * PlayerPrefs holds the last dance picked per type so the next random pick can avoid it.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;
using System;

public class Match3Objectives : MonoBehaviour
{
	/// <summary>
	/// Kept per core loop type in the player profile. coreLoopType holds the enum name. maxMoveType
	/// holds "&lt;dance abbreviation&gt;,&lt;threshold name&gt;", or a lone move type name in older
	/// saves; both properties below accept either form.
	/// </summary>
	[System.Serializable]
	public class ObjectiveTypeSaveData
	{
		public string coreLoopType;
		public string maxMoveType;
		public int seed;

		public ObjectiveTypeSaveData()
		{

		}

		/// <summary>
		/// Packs dance and threshold into one comma-joined string so a single field carries both.
		/// </summary>
		public ObjectiveTypeSaveData(GameManager.CoreLoopTypeEnum newCoreLoopType, DanceScript.DanceType danceType, DanceDifficulty.StepThreshold stepThreshold, int newSeed)
		{
			coreLoopType = newCoreLoopType.ToString();
			
			maxMoveType = DanceScript.DanceToDanceNameAbbreviation( danceType ) + "," + stepThreshold.ToString();

			seed = newSeed;
		}

		public DanceScript.DanceType DanceType
		{
			get
			{
				// A string with no comma is an old save holding a move type name, so the dance is
				// derived from that move; otherwise the part before the comma is read as a dance
				// abbreviation.
				string[] dataSplit = maxMoveType.Split(',');

				if(dataSplit.Length == 1) //Old Save
				{
					DanceScript.MoveType moveType = BRIBERO.Utilities.ParseEnum<DanceScript.MoveType>( maxMoveType.ToString() );
					return DanceScript.DanceMoveToDanceType( moveType );
				}
				else
				{
					return DanceScript.DanceNameAbbreviationToDanceType(dataSplit[0]);
				}
			}
		}

		public DanceDifficulty.StepThreshold StepThreshold
		{
			get
			{
				string[] dataSplit = maxMoveType.Split(',');

				if(dataSplit.Length == 1) //Old Save
				{
					// Old saves map the move's index in its dance's pool to a threshold: index 0
					// gives A1, 2 gives C1 and 4 gives E1. Only indices 0 to 4 have an entry.
					DanceDifficulty.StepThreshold [] indices = new DanceDifficulty.StepThreshold[]{ DanceDifficulty.StepThreshold.A1, DanceDifficulty.StepThreshold.B1, DanceDifficulty.StepThreshold.C1, DanceDifficulty.StepThreshold.D1, DanceDifficulty.StepThreshold.E1 };

					DanceScript.MoveType moveType = BRIBERO.Utilities.ParseEnum<DanceScript.MoveType>( maxMoveType.ToString() );
					int moveIndex = DanceScript.DanceMoveToDanceMoveIndex(moveType);

					return indices[moveIndex];
				}
				else
				{
					return BRIBERO.Utilities.ParseEnum<DanceDifficulty.StepThreshold>(dataSplit[1]);
				}
			}
		}
	}

	[System.Serializable]
	public class ObjectivesSaveData
	{
		public List<ObjectiveTypeSaveData> objectivesData = new List<ObjectiveTypeSaveData>();

		public ObjectivesSaveData()
		{

		}

		/// <summary>
		/// Linear search by enum name. It returns the first matching entry, or null when nothing
		/// was ever generated for the type.
		/// </summary>
		public ObjectiveTypeSaveData GetObjectiveDataForType( GameManager.CoreLoopTypeEnum coreLoopType )
		{
			string typeText = coreLoopType.ToString();
			foreach(ObjectiveTypeSaveData objectiveTypeData in objectivesData)
			{
				if(objectiveTypeData.coreLoopType == typeText)
				{
					return objectiveTypeData;
				}
			}

			return null;
		}

		public void GenerateNewObjective( Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType)
		{
			// This seed only drives the dance pick below. The seed that gets saved is drawn
			// separately in the constructor call, and ChooseObjectives later reseeds from that
			// stored value.
			int seed = UnityEngine.Random.Range( 0, int.MaxValue );
			System.Random randomiser = new System.Random(seed);

			TilePopulationLimits limits = objectives.GetLimits( coreLoopType );
			// No save data is passed, so forced, new-dance and FTUE choices still win, and the
			// pick is recorded as the last dance for the type.
			DanceScript.DanceType danceType = objectives.ChooseDanceType( coreLoopType, randomiser, null, limits);
			// The stored threshold is the dance's own maximum as given by
			// GetStepThresholdForDance.
			DanceDifficulty.StepThreshold stepThreshold = DanceScript.GetStepThresholdForDance( danceType );

			ObjectiveTypeSaveData newData = new ObjectiveTypeSaveData(coreLoopType, danceType, stepThreshold, UnityEngine.Random.Range( 0, int.MaxValue ));

			string typeText = coreLoopType.ToString ();
			// Replaces an existing entry for the type in place and appends only when none exists,
			// so this method never adds a second entry for a type.
			for( int i=0; i<objectivesData.Count; ++i )
			{
				if(objectivesData[i].coreLoopType == typeText)
				{
					objectivesData[i] = newData;
					return;
				}
			}

			objectivesData.Add( newData );
		}

		/// <summary>
		/// Only the two training types get saved objectives. The non-short-circuit `|=` runs both
		/// checks, and the result is true if either added an entry, telling the caller the data
		/// changed.
		/// </summary>
		public bool GenerateObjectivesIfNeeded( PlayerInventoryInterface inventory, Match3Objectives objectives  )
		{
			bool itChanged = false;

			itChanged |= GenerateObjectiveIfNeeded( inventory, objectives, GameManager.CoreLoopTypeEnum.SingleMoveTraining );
			itChanged |= GenerateObjectiveIfNeeded( inventory, objectives, GameManager.CoreLoopTypeEnum.FullDanceTraining );

			return itChanged;
		}

		bool GenerateObjectiveIfNeeded( PlayerInventoryInterface inventory, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType )
		{
			// An existing entry is left as is, so a saved objective persists until
			// GenerateNewObjective is called for that type directly.
			if(!objectivesData.Exists(x => x.coreLoopType == coreLoopType.ToString()))
			{
				GenerateNewObjective( objectives, coreLoopType );	
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// One goal per move in the dance's full move pool. m_index is the move's position in that
	/// pool, and m_active comes from whether the player owns the move.
	/// </summary>
	[System.Serializable]
	public class TileObjective
	{
		public int m_index;
		public GameManager.CoreLoopObjectiveType m_objectiveType;
		public DanceScript.MoveType m_moveType;
		public int m_count;
		public int m_increment;
		public bool m_active;
	}

	[System.Serializable]
	public class StepObjective
	{
		public GameManager.CoreLoopObjectiveType m_objectiveType;
		public DanceScript.MoveType m_moveType;
		public int m_targetCount;
	}

	/// <summary>
	/// A run of moves between '-' separators. m_danceStartIndex is the offset of its first move in
	/// ObjectiveList.m_dance.
	/// </summary>
	[System.Serializable]
	public class StarObjective
	{
		public int m_danceStartIndex;
		public int m_noofStars;
		public List<StepObjective> m_steps;
	}
		
	/// <summary>
	/// The result of one ChooseObjectives or ChooseFtueObjectives run, filled step by step; later
	/// steps read fields set by earlier ones.
	/// </summary>
	[System.Serializable]
	public class ObjectiveList
	{
		public GameManager.CoreLoopTypeEnum m_coreLoopType;
		public DanceScript.DanceType m_danceType;

		public DanceOrderList m_orderList;

		public DanceLevelProperties m_levelProperties;
		public string m_dancePattern;
		public DanceDifficulty.StepThreshold m_threshold;
		public int m_movesToComplete;
		public int m_gridWidth;
		public int m_gridHeight;
		public List<ThreatLevelSettings> m_threats;

		/// <summary>
		/// The expanded sequence, one entry per pattern letter, built from m_moves by ChooseDance.
		/// </summary>
		public List<DanceScript.MoveType> m_dance = new List<DanceScript.MoveType>();
		
		/// <summary>
		/// The distinct move types picked for the round. Pattern letter A maps to index 0, B to
		/// index 1, and so on.
		/// </summary>
		public List<DanceScript.MoveType> m_moves = new List<DanceScript.MoveType>();
		public List<TileObjective> m_tileObjectives;
		public List<StarObjective> m_starObjectives;
	}

	/// <summary>
	/// Supplies Fans for the rank lookup and the saved objective data.
	/// </summary>
	[Inject]
	PlayerProfile m_playerProfile;
	[Inject]
	PlayerInventory m_playerInventory;

	public DanceScript.DanceType ShowDanceType { get; set; } 

	/// <summary>
	/// Entries may hold null after ClearCachedObjectiveLists, and EnsureObjective treats null as
	/// missing.
	/// </summary>
	public Dictionary<GameManager.CoreLoopTypeEnum, ObjectiveList> m_objectiveLists = new Dictionary<GameManager.CoreLoopTypeEnum, ObjectiveList>();
	
	/// <summary>
	/// When set, ChooseDanceType returns m_forcedDance for every loop type and ChooseTileObjectives
	/// marks every tile goal active.
	/// </summary>
	public bool m_forceDance;
	public DanceScript.DanceType m_forcedDance;

	/// <summary>
	/// Lets single-move training use m_newDance ahead of save data and random choice.
	/// </summary>
	public bool m_useNewDance;
	public DanceScript.DanceType m_newDance;

	/// <summary>
	/// Looked up by scene object name on first use and then cached.
	/// </summary>
	TrainingScoreParameters m_trainingScoreParameters;

	/// <summary>
	/// Builds the first-time-user objectives: Quickstep, a fixed seed of 0 so the draws repeat each
	/// run, and no save data or pattern alternation. The first rehearsal uses Ftue1 with one move
	/// type; the second uses Ftue2 with two.
	/// </summary>
	public void ChooseFtueObjectives( GameManager.CoreLoopTypeEnum coreLoopType, bool secondRehearsal )
	{
		if (!m_trainingScoreParameters)
		{
			m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();
		}

		ObjectiveList newObjective = new ObjectiveList();
		m_objectiveLists[coreLoopType] = newObjective;

		newObjective.m_coreLoopType = coreLoopType;

		newObjective.m_danceType = DanceScript.DanceType.Quickstep;
		
		System.Random ftueSeed = new System.Random(0);

		TilePopulationLimits limits = GetLimits(newObjective.m_coreLoopType);

		if(!secondRehearsal)
		{
			ChooseDanceOrder(newObjective, coreLoopType, DanceDifficulty.StepThreshold.Ftue1, ftueSeed);
			// ChooseMoves must run after ChooseDanceOrder because it reads
			// m_levelProperties.m_shuffle, which is set there.
			ChooseMoves(newObjective, 1, ftueSeed, null );
		}
		else
		{
            ChooseDanceOrder(newObjective, coreLoopType, DanceDifficulty.StepThreshold.Ftue2, ftueSeed);
            ChooseMoves(newObjective, 2, ftueSeed, null );
		}

		// Both calls take the same pattern, which keeps the star sections in line with the
		// expanded dance.
		ChooseDance(newObjective, newObjective.m_levelProperties.m_dancePattern , ftueSeed);
		ChooseStarObjectivesFromOrder(newObjective, newObjective.m_levelProperties.m_dancePattern);
		ChooseTileObjectives(newObjective, ftueSeed, limits );
	}

	/// <summary>
	/// Builds only on demand and reuses an existing non-null list unchanged.
	/// </summary>
	public void EnsureObjective( GameManager.CoreLoopTypeEnum coreLoopType )
	{
		if (!m_objectiveLists.ContainsKey(coreLoopType) || (m_objectiveLists[coreLoopType] == null))
		{
			ChooseObjectives(coreLoopType);
		}
	}

	/// <summary>
	/// Sets cached entries to null rather than removing them, and touches only keys already
	/// present.
	/// </summary>
	public void ClearCachedObjectiveLists()
	{
		if (m_objectiveLists != null)
		{
			GameManager.CoreLoopTypeEnum[] types = { GameManager.CoreLoopTypeEnum.SingleMoveTraining, GameManager.CoreLoopTypeEnum.FullDanceTraining, GameManager.CoreLoopTypeEnum.FullDanceShow };

			foreach (GameManager.CoreLoopTypeEnum type in types)
			{
				if (m_objectiveLists.ContainsKey(type))
				{
					m_objectiveLists[type] = null;
				}
			}
		}
	}

	public void ForceDance( bool force, DanceScript.DanceType dance)
	{
		m_forceDance = force;
		m_forcedDance = dance;
	}

	public void NewDance( DanceScript.DanceType dance )
	{
		m_useNewDance = true;
		m_newDance = dance;
	}

	/// <summary>
	/// Picks the tile-limit row for the player's fan rank and fame step, using row 0, 0 when there
	/// is no FansManager. FullDanceTraining reads the rehearsal table; every other type, the live
	/// show included, reads the training table.
	/// </summary>
	private TilePopulationLimits GetLimits( GameManager.CoreLoopTypeEnum coreLoopType )
	{
		if (!m_trainingScoreParameters)
		{
			m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();
		}

		TileLimitBehaviour tileLimitsOverTime = null;
		TilePopulationLimits limits = null;

		long fans = m_playerProfile.Fans;

		int rankIndex = 0;
		int fameStepIndex = 0;

		if (FansManager.Instance != null)
		{
			FansManager.Rank rank = FansManager.Instance.GetRankForFans(fans);
			rankIndex = rank.m_index;

			fameStepIndex = FansManager.Instance.FindFameStepIndex(rank, fans);
		}

		if (coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
		{
			tileLimitsOverTime = m_trainingScoreParameters.m_rehearsalTileLimits;
		}
		else
		{
			tileLimitsOverTime = m_trainingScoreParameters.m_trainingTileLimits;
		}

		limits = tileLimitsOverTime.GetRow(rankIndex, fameStepIndex);

		return limits;
	}

	/// <summary>
	/// Builds a fresh list and replaces any cached one. After seeding, draws come from one
	/// randomiser in a fixed order: dance type, level properties and threats, move shuffle, then
	/// pattern alternation.
	/// </summary>
	public void ChooseObjectives( GameManager.CoreLoopTypeEnum coreLoopType )
	{
		Log("==== Choosing Objectives for " + coreLoopType + " ====");
		
		if (!m_trainingScoreParameters)
		{
			m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();
		}

		ObjectiveList newObjective = new ObjectiveList();
		m_objectiveLists[coreLoopType] = newObjective;
		
		newObjective.m_coreLoopType = coreLoopType;

		TilePopulationLimits limits = GetLimits(newObjective.m_coreLoopType);

		ObjectiveTypeSaveData saveData = m_playerProfile.Objectives.GetObjectiveDataForType(coreLoopType);
		// The live show ignores saved data, so it always gets a new random seed and the default
		// threshold below.
		if(coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
			saveData = null;

		int seed = 0;
		// Default used when nothing is saved; it is clamped below in the same way as a saved
		// value.
		DanceDifficulty.StepThreshold maxDanceMove = DanceDifficulty.StepThreshold.E10;

		if(saveData != null)
		{
			seed = saveData.seed;
			maxDanceMove = saveData.StepThreshold;
		}
		else
		{
			seed = UnityEngine.Random.Range( 0, int.MaxValue );
		}

		System.Random seededRandomiser = new System.Random(seed);

		newObjective.m_danceType = ChooseDanceType( newObjective.m_coreLoopType, seededRandomiser, saveData, limits);
		DanceDifficulty.StepThreshold danceMaxStepThreshold = DanceScript.GetStepThresholdForDance( newObjective.m_danceType );

		// A threshold above the dance's maximum is lowered to that maximum, but values above 19
		// skip the clamp and are kept as they are.
		if(maxDanceMove > danceMaxStepThreshold && maxDanceMove <= (DanceDifficulty.StepThreshold) 19) // max threshold
		{
			newObjective.m_threshold = danceMaxStepThreshold;
		}
		else
		{
			newObjective.m_threshold = maxDanceMove;
		}

		// Must follow ChooseDanceType, because dance overrides are looked up by m_danceType.
		ChooseDanceOrder(newObjective, coreLoopType, newObjective.m_threshold, seededRandomiser);
		ChooseMoves(newObjective, 5, seededRandomiser, saveData );

		switch(coreLoopType)
		{
			case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
			{
				 // The pattern, possibly swapped for its alternative, is written back so the dance
				 // and the star goals expand the same string.
				 newObjective.m_dancePattern = OfferAlternative(newObjective.m_dancePattern, seededRandomiser);
				ChooseDance(newObjective, newObjective.m_dancePattern , seededRandomiser);
				ChooseStarObjectivesFromOrder(newObjective, newObjective.m_dancePattern);
			}
			break;
			case GameManager.CoreLoopTypeEnum.FullDanceTraining:
			{
				 newObjective.m_dancePattern = OfferAlternative(newObjective.m_dancePattern, seededRandomiser);
				ChooseDance(newObjective, newObjective.m_dancePattern, seededRandomiser );
				ChooseStarObjectivesFromOrder(newObjective, newObjective.m_dancePattern);
			}
			break;
			case GameManager.CoreLoopTypeEnum.FullDanceShow:
			{
				// The live show ignores the level's pattern and derives one from how many move
				// types were picked.
				string danceShowPattern = GetDanceShowPattern(newObjective);
				newObjective.m_dancePattern = OfferAlternative(danceShowPattern, seededRandomiser);
				ChooseDance(newObjective, newObjective.m_dancePattern , seededRandomiser );
				ChooseStarObjectivesFromOrder( newObjective, newObjective.m_dancePattern );	
			}
			break;
		}

		ChooseTileObjectives( newObjective, seededRandomiser, limits );
	}

	/// <summary>
	/// Returns the configured alternative about half the time, decided by the low bit of the next
	/// draw. With no alternative for this pattern it returns the input without drawing.
	/// </summary>
	string OfferAlternative(string dancePattern, System.Random randomiser)
	{
		DanceDifficulties DD = UnityEngine.Object.FindObjectOfType(typeof(DanceDifficulties)) as DanceDifficulties;
		AlternativePatterns AP = DD.m_alternativePatterns;

		if((AP == null) || (AP.m_alternativePatterns == null) || (AP.m_alternativePatterns.Count == 0) || (!AP.m_alternativePatterns.ContainsKey(dancePattern)))
		{
			return dancePattern;
		}

		if((randomiser.Next() & 0x1) == 0)
		{
			return dancePattern;
		}
		else
		{
			return AP.m_alternativePatterns[dancePattern];
		}
	}

	public void LogObjectiveList( ObjectiveList objectiveList )
	{
		foreach( DanceScript.MoveType move in objectiveList.m_moves )
		{
		}
		
		foreach( DanceScript.MoveType move in objectiveList.m_dance )
		{
			
		}
		
		foreach( TileObjective tileObjective in objectiveList.m_tileObjectives )
		{
		
		}
		
		foreach( StarObjective starObjective in objectiveList.m_starObjectives )
		{
			foreach( StepObjective stepObjective in starObjective.m_steps )
			{
				
			}
		}
	}

	/// <summary>
	/// Training types resolve in this order: forced dance, then the new dance (single-move training
	/// only), then Quickstep during FTUE, then the saved dance, then a random owned dance. The live
	/// show uses the forced dance or ShowDanceType. The winner is always stored as the last dance
	/// for the type.
	/// </summary>
	public DanceScript.DanceType ChooseDanceType( GameManager.CoreLoopTypeEnum coreLoopType, System.Random randomiser, ObjectiveTypeSaveData saveData, TilePopulationLimits limits)
	{
		DanceScript.DanceType danceType = DanceScript.DanceType.Quickstep;
		
		if (coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
		{
			if( m_forceDance )
			{
				danceType = m_forcedDance;
			}
			else
			{
				danceType = ShowDanceType;
			}
		}
		else
		{
			if( m_forceDance )
			{
				danceType = m_forcedDance;
			}
			else if( (m_useNewDance) && (coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining) )//Only check on the first training train
			{
				danceType = m_newDance;
			}
            else if( FtueStoreState.IsInFTUE() )
            {
                danceType = DanceScript.DanceType.Quickstep;
            }
			else if( saveData != null )
			{
				danceType = saveData.DanceType;
			}
			else
			{
				// The minimum colour count from the tile limits is passed to GetGotDances as its
				// level constraint.
				int levelConstraint = (int)limits.m_minColours;
				List<DanceScript.DanceType> possibleDances = DanceScript.GetGotDances(levelConstraint);

				// With two or more candidates, the type's last dance is removed so it does not
				// repeat. For example, Quickstep plus one other dance with Quickstep last leaves
				// only the other dance.
				if(possibleDances.Count > 1)
				{
					DanceScript.DanceType overrideDance = GetSavedLastDance(coreLoopType);
					
					if(possibleDances.Contains(overrideDance))
					{
						possibleDances.Remove(overrideDance);
					}
				}

				// The upper bound of Next is exclusive, so every list index can be drawn.
				int danceIndex = randomiser.Next(0, possibleDances.Count );
				danceType = possibleDances[danceIndex];
			}
		}

		SaveLastDance(coreLoopType, danceType);

		return danceType;	
	}

	public DanceScript.DanceType GetSavedLastDance( GameManager.CoreLoopTypeEnum coreLoopType )
	{
		string prefID = GetLastDancePrefID( coreLoopType );
		string dataString = PlayerPrefs.GetString( prefID, "QS" ); //Default to quickstep
		DanceScript.DanceType dance = DanceScript.DanceNameAbbreviationToDanceType( dataString );

		return dance;
	}

	public void SaveLastDance( GameManager.CoreLoopTypeEnum coreLoopType, DanceScript.DanceType danceType )
	{
		//Don't save if the same value as the save already.
		DanceScript.DanceType currentDance = GetSavedLastDance( coreLoopType );
		if( currentDance != danceType ) 
		{
			string prefID = GetLastDancePrefID( coreLoopType );
			string danceText = DanceScript.DanceToDanceNameAbbreviation( danceType );
			PlayerPrefs.SetString( prefID, danceText );

			// Writes the change to disk at once instead of waiting for the application to quit.
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// One PlayerPrefs key per core loop type: a fixed prefix plus the enum name.
	/// </summary>
	string GetLastDancePrefID( GameManager.CoreLoopTypeEnum coreLoopType )
	{
		string prefID = "RECENTDANCE" + coreLoopType.ToString();
	
		return prefID;
	}

	/// <summary>
	/// Returns the owned moves in pool order. With save data, only pool indices up to the
	/// threshold's maximum move index count; a maximum of 2 limits the result to owned moves among
	/// the first three. With atLeastOne and an empty result, the first pool move is added even if
	/// unowned.
	/// </summary>
	public List<DanceScript.MoveType> GetObtainedMovesPoolForDance( DanceScript.DanceType danceType, ObjectiveTypeSaveData saveData, bool atLeastOne )
	{
		List<DanceScript.MoveType> movesPool = DanceScript.GetMovesPoolForDance( danceType );

		List<DanceScript.MoveType> playerMovesPool = new List<DanceScript.MoveType>();

		bool isOldSave = false;
		int maxMoveIndex = 0;
		if(saveData != null)
		{
			DanceDifficulty.StepThreshold stepThreshold = saveData.StepThreshold;

			maxMoveIndex = DanceScript.GetMaxMoveIndexForStepThreshold( stepThreshold );

			Log( " Saved Threshold:" + stepThreshold.ToString() + " -> MaxMoveIndex:" + maxMoveIndex);
			isOldSave = true;
		}

		for(int i=0;i<movesPool.Count;++i)
		{
			DanceScript.MoveType currentMove = movesPool[i];

			int amountOwned = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity( currentMove );

			if(amountOwned > 0)
			{
				if( ! isOldSave || i <= maxMoveIndex )
				{
					playerMovesPool.Add( currentMove );
				}
			}
		}

		if(atLeastOne)
		{
			if(playerMovesPool.Count == 0)
			{
				playerMovesPool.Add ( movesPool[0] );
			}
		}

		return playerMovesPool;
	}

	/// <summary>
	/// Picks the DanceOrderList for the loop type and threshold, then fills level properties,
	/// pattern, grid size, move budget and threats from it. Lookup order is the per-dance override
	/// entry for the threshold, then the loop type's base entry, else the base's first level.
	/// </summary>
	void ChooseDanceOrder( ObjectiveList objectiveList, GameManager.CoreLoopTypeEnum coreLoopType, DanceDifficulty.StepThreshold stepThreshold, System.Random randomiser )
	{
		//Get Difficulty
		DanceDifficulties DD = UnityEngine.Object.FindObjectOfType(typeof(DanceDifficulties)) as DanceDifficulties;
		
		DanceDifficulty diff = DD.m_training;
		KeyValuePair<DanceScript.DanceType, DanceDifficulty>[] danceOverrides = null;
		DanceDifficulty difficulty = null;

		switch (objectiveList.m_coreLoopType)
		{ 
			case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
			   danceOverrides =  DD.m_trainingDanceOverrides;
			   diff = DD.m_training;			   
			   break;

			case GameManager.CoreLoopTypeEnum.FullDanceTraining:
			   danceOverrides =  DD.m_rehearsalDanceOverrides;
			   diff = DD.m_rehearsal;
			   break;

			case GameManager.CoreLoopTypeEnum.FullDanceShow:
			   danceOverrides =  DD.m_liveShowDanceOverrides;
			   diff = DD.m_liveshow;
			   break;
		}

		// Choose danceOverride and difficulty 
		if (danceOverrides != null)
		{
		
			foreach( KeyValuePair<DanceScript.DanceType, DanceDifficulty > d in danceOverrides)
				{
					if ( d.Key == objectiveList.m_danceType)
					{
						difficulty = d.Value;
						break;
					}
				}

		}
				
		objectiveList.m_orderList = diff.m_difficultyLevels[0].Value;

		{
			bool foundoverride = false;
			//override check
			if( difficulty != null)
			{
				foreach( KeyValuePair<DanceDifficulty.StepThreshold, DanceOrderList> s in difficulty.m_difficultyLevels)
				{	
					//Override
					if ( s.Key == stepThreshold)
					{
						objectiveList.m_orderList = s.Value;
						foundoverride = true;
						break;
					}
				}
			}
			//if override is not found, check normal difficulty 
			if (!foundoverride)
			{
				foreach( KeyValuePair<DanceDifficulty.StepThreshold, DanceOrderList> s in diff.m_difficultyLevels)
			{	
				//Normal Difficulty
				if ( s.Key == stepThreshold)
				{
						objectiveList.m_orderList = s.Value;
						foundoverride = true;
						break;
				}
			}
			}

		}
		
	
		// The flag is true for every type except single-move training.
		objectiveList.m_levelProperties = objectiveList.m_orderList.ChooseProperties(randomiser, objectiveList.m_coreLoopType != GameManager.CoreLoopTypeEnum.SingleMoveTraining);
		objectiveList.m_dancePattern = objectiveList.m_levelProperties.m_dancePattern;
		objectiveList.m_gridWidth = objectiveList.m_levelProperties.m_gridWidth;
		objectiveList.m_gridHeight = objectiveList.m_levelProperties.m_gridHeight;

		// Cleared first, so a type without threats, or a draw that matches no entry, ends with
		// null.
		objectiveList.m_threats = null;

		switch (objectiveList.m_coreLoopType)
		{
		case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
			// An A/B offset below the cutoff keeps the level's move count; otherwise the count is
			// scaled and rounded up, so 10 moves with offset 1.25 gives ceil(12.5) = 13. Training
			// cuts off at 0.15; the other types cut off at 0.2 and use their own counts.
			objectiveList.m_movesToComplete = ( DanceMoveABTest.GetMovesOffset() < .15f ? objectiveList.m_levelProperties.m_moves : Mathf.CeilToInt(objectiveList.m_levelProperties.m_moves * DanceMoveABTest.GetMovesOffset()) );

			if(objectiveList.m_levelProperties.m_threatsInTraining)
			{
			
				GrabThreats(objectiveList, randomiser);

			}else
			{
				
				objectiveList.m_threats = null;

			}


			break;
		
		case GameManager.CoreLoopTypeEnum.FullDanceTraining:
			objectiveList.m_movesToComplete = (DanceMoveABTest.GetMovesOffsetDR() < .2f ? objectiveList.m_levelProperties.m_movesDR : Mathf.CeilToInt(objectiveList.m_levelProperties.m_movesDR * DanceMoveABTest.GetMovesOffsetDR()));
			GrabThreats(objectiveList, randomiser);
			break;

		case GameManager.CoreLoopTypeEnum.FullDanceShow:
			objectiveList.m_movesToComplete = (DanceMoveABTest.GetMovesOffsetLS() < .2f ? objectiveList.m_levelProperties.m_movesLS : Mathf.CeilToInt(objectiveList.m_levelProperties.m_movesLS * DanceMoveABTest.GetMovesOffsetLS()));
			GrabThreats(objectiveList, randomiser);
			break;
		
		}
	}
	
	/// <summary>
	/// Grab a random threat level to display
	/// </summary>
	/// <param name="objectiveList">Objective list to use</param>
	/// <param name="randomiser">Rand</param>
	public void GrabThreats( ObjectiveList objectiveList, System.Random randomiser)
	{
		// With no threat table, m_threats is left as it was.
		if ( objectiveList.m_orderList.m_threats == null 
		     || objectiveList.m_orderList.m_threats.m_threats == null 
		     || objectiveList.m_orderList.m_threats.m_threats.Count == 0)
			return;
		
		// Roulette pick: probabilities are summed in order, and the first entry whose running
		// total exceeds the draw wins. With 0.5, 0.3 and 0.2 and a draw of 0.6, the second entry
		// is chosen; if the total never exceeds the draw, nothing is assigned.
		float rand = (float) randomiser.NextDouble();
		float sum = 0.0f;
		
		foreach( DanceLevelThreat threat in objectiveList.m_orderList.m_threats.m_threats)
		{
				sum += threat.m_probability;
				if ( rand < sum )
				{
					objectiveList.m_threats = threat.m_threats;
					
					return;
				}
		}
	}

	//Randomly Choose Moves
	public void ChooseMoves( ObjectiveList objectiveList, int noofMoveTypes, System.Random randomiser, ObjectiveTypeSaveData saveData )
	{
		// Shuffled levels draw moves without replacement; other levels take them in pool order.
		// Either way the pool size caps the count, so asking for 5 from 3 owned moves yields 3.
		objectiveList.m_moves = new List<DanceScript.MoveType>();
		
		List<DanceScript.MoveType> filteredMovesPool = GetObtainedMovesPoolForDance( objectiveList.m_danceType, saveData, true );

		if(objectiveList.m_levelProperties.m_shuffle)
		{
			for(int i=0; i < noofMoveTypes && filteredMovesPool.Count > 0; ++i )
			{
				int newIndex = randomiser.Next(0, filteredMovesPool.Count );
				
				DanceScript.MoveType newMoveType = filteredMovesPool[newIndex];
				objectiveList.m_moves.Add( newMoveType );
				
				filteredMovesPool.Remove(newMoveType);
			}
		}
		else
		{
			for(int i=0; i < noofMoveTypes && i < filteredMovesPool.Count; ++i )
			{
				DanceScript.MoveType newMoveType = filteredMovesPool[i];
				objectiveList.m_moves.Add( newMoveType );
			}
		}
	}
	
	/// <summary>
	/// The live show pattern is chosen by how many move types were picked, always in four sections
	/// and using only letters for picked moves. Counts outside 1 to 5 fall back to the one-move
	/// pattern.
	/// </summary>
	string GetDanceShowPattern( ObjectiveList objectiveList )
	{
		switch( objectiveList.m_moves.Count )
		{
			case 1:
				return "A-A-A-A";
			case 2:
				return "AB-BA-AB-BA";
			case 3:
				return "ABC-BCA-CAB-ABC";
			case 4:
				return "ABC-BCD-CDA-DAB";
			case 5:
				return "ABC-BCD-CDE-DEA";
		}

		return "A-A-A-A";
	}
	
	/// <summary>
	/// Maps each letter to m_moves by its offset from 'A' and skips '-'. "AB-BA" with moves X and Y
	/// gives X, Y, Y, X; letters outside the picked range use the first move.
	/// </summary>
	void ChooseDance( ObjectiveList objectiveList, string dancePattern, System.Random randomiser )
	{
		objectiveList.m_dance = new List<DanceScript.MoveType>(); //Actual dance array.
		
		//Create actual dance using the pattern
		for(int i=0; i < dancePattern.Length; ++i)
		{
			string currentDanceLetter = dancePattern[i].ToString();
			
			if(currentDanceLetter == "-") //End of dance.
			{
				continue;
			}
			
			int movesIndex = (dancePattern[i] - 'A');
			
			if( movesIndex < 0 || movesIndex >= objectiveList.m_moves.Count )
			{
				movesIndex = 0;
			}
			
			DanceScript.MoveType moveType = objectiveList.m_moves[ movesIndex ];
			objectiveList.m_dance.Add( moveType );
		}
	}
	
	//Randomly Choose Tile Objective Move Types.
	void ChooseTileObjectives( ObjectiveList objectiveList, System.Random randomiser, TilePopulationLimits limits )
	{
		// Creates a goal for every move in the dance's full pool, not just the picked ones. All
		// goals share the dance's bucket scaling as their count and the limits' increment.
		objectiveList.m_tileObjectives = new List<TileObjective>();

		GemBucketScaling gemBucketScaling = GameObject.Find("FanLevelParameters").GetComponent<GemBucketScaling>();

		List<DanceScript.MoveType> allMovesPool = DanceScript.GetMovesPoolForDance( objectiveList.m_danceType );
		
		//Populate the objectives with all possible moves for use in updating the UI.
		int movesPoolCount = allMovesPool.Count;
		int noofMoveTypesUsed = objectiveList.m_moves.Count;
		int maxStepCount = 0;
		int totalStepCount = 0;

		bool someOptionsActive = false;

		int availableBucketScaling = gemBucketScaling.GetScalingInfoForMove( objectiveList.m_danceType ); 

		for(int i=0;i<movesPoolCount;++i)
		{
			int danceIndex = i;
			TileObjective newTileObjective = new TileObjective();
			newTileObjective.m_index = i;
			newTileObjective.m_moveType = allMovesPool[ danceIndex ];
			int moveTypeOwned = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(newTileObjective.m_moveType);

			newTileObjective.m_objectiveType = DanceScript.GetObjectiveTypeForDanceMove(newTileObjective.m_moveType);
			newTileObjective.m_count = availableBucketScaling;
			newTileObjective.m_increment = (int) limits.m_objInc;
			newTileObjective.m_active = (moveTypeOwned > 0 );

			if(m_forceDance) //Force dance for screenshots etc.
			{
				newTileObjective.m_active = true;
			}

			someOptionsActive |= newTileObjective.m_active;
			
			totalStepCount += newTileObjective.m_count;

			if(newTileObjective.m_count > maxStepCount)
			{
				maxStepCount = newTileObjective.m_count;
			}

			objectiveList.m_tileObjectives.Add( newTileObjective );
		}

		// Keeps at least one goal active by turning on the first when the player owns no move.
		if(! someOptionsActive)
		{
			objectiveList.m_tileObjectives[0].m_active = true;
		}
	}

	/// <summary>
	/// Each '-'-separated section becomes a star goal with one step per letter, and steps take
	/// moves from m_dance in order, so m_dance must already hold the same pattern expanded.
	/// "ABC-BCA-CAB-ABC" gives four sections starting at moves 0, 3, 6 and 9.
	/// </summary>
	void ChooseStarObjectivesFromOrder( ObjectiveList objectiveList, string dancePattern )
	{
		objectiveList.m_starObjectives = new List<StarObjective>();

		StarObjective starObjective = null;
		int moveIndex = 0;

		//Create actual dance using the pattern
		for(int letterIndex=0; letterIndex < dancePattern.Length; ++letterIndex)
		{
			string currentDanceLetter = dancePattern[letterIndex].ToString();
			
			if(currentDanceLetter == "-") //End of dance.
			{
				// Resetting here means leading or repeated dashes create no empty sections.
				starObjective = null;
				continue;
			}

			if(starObjective == null)
			{
				starObjective = new StarObjective();
				starObjective.m_danceStartIndex = moveIndex;
				starObjective.m_steps = new List<StepObjective>();
				starObjective.m_noofStars = 1;
				objectiveList.m_starObjectives.Add( starObjective );
			}

			StepObjective stepObjective = new StepObjective();
			stepObjective.m_targetCount = 1;
			stepObjective.m_moveType = objectiveList.m_dance[moveIndex];
			stepObjective.m_objectiveType = DanceScript.GetObjectiveTypeForDanceMove(stepObjective.m_moveType);

			starObjective.m_steps.Add( stepObjective );
			++moveIndex;
		}

		// One section earns 3 stars; two sections earn 2 and 1; three or more keep 1 each.
		switch(objectiveList.m_starObjectives.Count)
		{
			case 1: //Only one section to the dance
				objectiveList.m_starObjectives[0].m_noofStars = 3;
				break;

			case 2: //Only two sections to the dance
				objectiveList.m_starObjectives[0].m_noofStars = 2;
				objectiveList.m_starObjectives[1].m_noofStars = 1;
				break;
		}
	}

	/// <summary>
	/// Rerolls the dance if we need a level that needs a dance you don't own, I.E: Ball Room Blitz.
	/// </summary>
	/// <param name="match3Objectives">Match3 objectives.</param>
	public static void RerollDance(Match3Objectives match3Objectives)
	{
		// Rebuilds all three types, each also updating its saved last dance, then sets the
		// animation scene for the dance of the current core loop type.
		match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
		match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.FullDanceTraining);
		match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.FullDanceShow);

		DanceScript.DanceType DanceType = match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_danceType;

		string danceName = DanceScript.DanceToAnimSceneName( DanceType );
		BRIBERO.Singleton<ScenePackageManager>.Instance.SetVariableScene( "<DANCE_ANIMS_SCENE>", danceName );
	}

	void Log( string toLog)
	{
	}



}
