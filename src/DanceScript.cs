/*
 * Static tables tie each dance style to its five-move pool, two-letter code, localisation terms
 * and animation scene, and helper methods read the player's move counts from FanLevelManager. A
 * move's index from DanceMoveToDanceMoveIndex matches its position in its dance's pool array, and
 * that shared index drives card IDs, move-name terms, costume bonus tiles, objective tiles and
 * step thresholds. A card ID is built from the prefix, the dance code and the one-based index. It
 * is parsed back by reading the code and looking the index up in that dance's pool. Any, Foxtrot
 * and Jazz have no pool or code and fall back to defaults in most lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DanceScript
{
  /// <summary>
  /// Fixed leading text of every move-card ID; its length is where TryGetDanceMoveFromUniqueID
  /// starts reading the two-letter dance code.
  /// </summary>
  public static readonly string ID_PREFIX = "MOVECARD";

  /// <summary>
  /// Only nine of these dances have move pools, codes and scenes; Foxtrot shares the Quickstep
  /// scene, and Any has a name term but no pool.
  /// </summary>
  public enum DanceType
  {
    Quickstep,
    ArgentineTango,
    Jive,
    Waltz,
    Samba,
    Jazz,
    Foxtrot,
    Salsa,
    Charleston,
    Any,
    PasoDoble,
    ChaCha,
    Rumba
  }

  /// <summary>
  /// Holds the same nine dances as m_dancesForPublic in the same order; neither array includes Any,
  /// Foxtrot or Jazz.
  /// </summary>
  public static DanceType[] m_dancesForDebug = 
  {
      DanceType.Quickstep,
        DanceType.Jive,
        DanceType.ArgentineTango,
        DanceType.Salsa,
        DanceType.Waltz,
        DanceType.Charleston,
        DanceType.PasoDoble,
        DanceType.ChaCha,
        DanceType.Rumba
  };

  /// <summary>
  /// GetGotDances iterates this array, so a dance left out here is never offered however many moves
  /// the player owns. It is public and not readonly, so any caller can replace it or change its
  /// entries.
  /// </summary>
  public static DanceType[] m_dancesForPublic = 
  {
        DanceType.Quickstep,
        DanceType.Jive,
        DanceType.ArgentineTango,
        DanceType.Salsa,
        DanceType.Waltz,
        DanceType.Charleston, 
        DanceType.PasoDoble,
        DanceType.ChaCha,
        DanceType.Rumba
  };

  /// <summary>
  /// Lift and Spin belong to Quickstep in m_dancesForMoves and take indices 0 and 1, but they are
  /// not in the Quickstep pool, so they share IDs and name terms with QuickstepHopScotch and
  /// QuickstepSpin.
  /// </summary>
  public enum MoveType
  {
    Lift,
    Spin,
    QuickstepLean,
    QuickstepHighKick,
    QuickstepPairedKick,
    QuickstepSpin,
    QuickstepHopScotch,
    ATangoStep1,
    ATangoStep2,
    ATangoStep3,
    ATangoStep4,
    ATangoStep5,
    JiveStep1,
    JiveStep2,
    JiveStep3,
    JiveStep4,
    JiveStep5,
    SalsaStep1,
    SalsaStep2,
    SalsaStep3,
    SalsaStep4,
    SalsaStep5,
    CharlestonStep1,
    CharlestonStep2,
    CharlestonStep3,
    CharlestonStep4,
    CharlestonStep5,
    VWaltzStep1,
    VWaltzStep2,
    VWaltzStep3,
    VWaltzStep4,
    VWaltzStep5,
    PasoDobleStep1,
    PasoDobleStep2,
    PasoDobleStep3,
    PasoDobleStep4,
    PasoDobleStep5,
    ChaChaStep1,
    ChaChaStep2,
    ChaChaStep3,
    ChaChaStep4,
    ChaChaStep5,
    RumbaStep1,
    RumbaStep2,
    RumbaStep3,
    RumbaStep4,
    RumbaStep5
  }

  /// <summary>
  /// Pool order defines each move's index, here HopScotch 0 through Lean 4, matching
  /// DanceMoveToDanceMoveIndex; reordering this or any pool below shifts IDs, name terms and bonus
  /// tiles unless that switch is changed to match.
  /// </summary>
  static private MoveType[] m_quickstepMoves =
  {
    MoveType.QuickstepHopScotch,
    MoveType.QuickstepSpin,
    MoveType.QuickstepPairedKick,
    MoveType.QuickstepHighKick,
    MoveType.QuickstepLean
  };

  static private MoveType[] m_ATangoMoves =
  {
    MoveType.ATangoStep1,
    MoveType.ATangoStep2,
    MoveType.ATangoStep3,
    MoveType.ATangoStep4,
    MoveType.ATangoStep5
  };

  static private MoveType[] m_jiveMoves =
  {
    MoveType.JiveStep1,
    MoveType.JiveStep2,
    MoveType.JiveStep3,
    MoveType.JiveStep4,
    MoveType.JiveStep5,
  };

  static private MoveType[] m_salsaMoves =
  {
    MoveType.SalsaStep1,
    MoveType.SalsaStep2,
    MoveType.SalsaStep3,
    MoveType.SalsaStep4,
    MoveType.SalsaStep5
  };

  static private MoveType[] m_charlestonMoves = 
  {
    MoveType.CharlestonStep1,
    MoveType.CharlestonStep2,
    MoveType.CharlestonStep3,
    MoveType.CharlestonStep4,
    MoveType.CharlestonStep5
  };

  static private MoveType[] m_vWaltzMoves =
  {
    MoveType.VWaltzStep1,
    MoveType.VWaltzStep2,
    MoveType.VWaltzStep3,
    MoveType.VWaltzStep4,
    MoveType.VWaltzStep5
  };

  static private MoveType[] m_pasoDobleMoves = 
  {
    MoveType.PasoDobleStep1,
    MoveType.PasoDobleStep2,
    MoveType.PasoDobleStep3,
    MoveType.PasoDobleStep4,
    MoveType.PasoDobleStep5
  };

  static private MoveType[] m_chaChaMoves =
  {
    MoveType.ChaChaStep1,
    MoveType.ChaChaStep2,
    MoveType.ChaChaStep3,
    MoveType.ChaChaStep4,
    MoveType.ChaChaStep5
  };

  static private MoveType[] m_rumbaMoves = 
  {
    MoveType.RumbaStep1,
    MoveType.RumbaStep2,
    MoveType.RumbaStep3,
    MoveType.RumbaStep4,
    MoveType.RumbaStep5
  };

  /// <summary>
  /// Copies the array into a new list sized to fit, so callers that add to or remove from a
  /// returned pool never alter the static arrays.
  /// </summary>
  static private List<MoveType> MoveListFromArray(MoveType[] moves)
  {
    var moveList = new List<MoveType>(moves.Length);
    foreach (var move in moves)
      moveList.Add(move);

    return moveList;
  }
  
  /// <summary>
  /// Returns a fresh copy of the dance's pool in index order; Any, Foxtrot and Jazz get an empty
  /// list, which callers that index into the result must allow for.
  /// </summary>
  static public List<MoveType> GetMovesPoolForDance(DanceType dance)
  {
    switch (dance)
    {
      case DanceType.Quickstep:
        return MoveListFromArray(m_quickstepMoves);
      case DanceType.ArgentineTango:
        return MoveListFromArray(m_ATangoMoves);
      case DanceType.Jive:
        return MoveListFromArray(m_jiveMoves);
      case DanceType.Salsa:
        return MoveListFromArray(m_salsaMoves);
      case DanceType.Charleston:
        return MoveListFromArray(m_charlestonMoves);
      case DanceType.Waltz:
        return MoveListFromArray(m_vWaltzMoves);
      case DanceType.PasoDoble:
        return MoveListFromArray(m_pasoDobleMoves);
      case DanceType.ChaCha:
        return MoveListFromArray(m_chaChaMoves);
      case DanceType.Rumba:
        return MoveListFromArray(m_rumbaMoves);
    }
    return new List<MoveType>();
  }

  /// <summary>
  /// Codes embedded in move-card IDs; this table must stay the exact inverse of
  /// m_danceNameAbbreviations, and every code must be two characters because parsing reads a fixed
  /// two-character slice.
  /// </summary>
  static private Dictionary<DanceType, string> m_abbreviatedDanceNames = new Dictionary<DanceType, string>()
  {
    {DanceType.Quickstep,"QS"},
    {DanceType.ArgentineTango,"AT"},
    {DanceType.Jive,"JV"},
    {DanceType.Salsa,"SL"},
    {DanceType.Charleston,"CH"},
    {DanceType.Waltz,"VW"},
    {DanceType.PasoDoble,"PD"},
    {DanceType.ChaCha,"CC"},
    {DanceType.Rumba,"RU"}
  };

  /// <summary>
  /// Supplies the dance segment of the move-name term built in DanceMoveToDanceMoveName; it has no
  /// entry for Any, Foxtrot or Jazz.
  /// </summary>
  static private Dictionary<DanceType, string> m_danceNameForMoveTerms = new Dictionary<DanceType, string>()
  {
    {DanceType.Quickstep,"QUICKSTEP"},
    {DanceType.ArgentineTango,"A_TANGO"},
    {DanceType.Jive,"JIVE"},
    {DanceType.Salsa,"SALSA"},
    {DanceType.Charleston,"CHARLESTON"},
    {DanceType.Waltz,"VWALTZ"},
    {DanceType.PasoDoble,"PASODOBLE"},
    {DanceType.ChaCha,"CHACHA"},
    {DanceType.Rumba,"RUMBA"}
  };

  static private Dictionary<string, DanceType> m_danceNameAbbreviations = new Dictionary<string, DanceType>()
  {
    {"QS", DanceType.Quickstep},
    {"AT", DanceType.ArgentineTango},
    {"JV", DanceType.Jive},
    {"SL", DanceType.Salsa},
    {"CH", DanceType.Charleston},
    {"VW", DanceType.Waltz},
    {"PD", DanceType.PasoDoble},
    {"CC", DanceType.ChaCha},
    {"RU", DanceType.Rumba}
  };

  /// <summary>
  /// Localisation terms for dance names; this is the only table with an entry for Any.
  /// </summary>
  static private Dictionary<DanceType, string> m_termsForDanceNames = new Dictionary<DanceType, string>()
  {
    {DanceType.Quickstep,"DANCE_QUICKSTEP"},
    {DanceType.ArgentineTango,"DANCE_ARGENTINE_TANGO"},
    {DanceType.Jive,"DANCE_JIVE"},
    {DanceType.Salsa,"DANCE_SALSA"},
    {DanceType.Charleston,"DANCE_CHARLESTON"},
    {DanceType.Waltz,"DANCE_VWALTZ"},
    {DanceType.PasoDoble,"DANCE_PASODOBLE"},
    {DanceType.ChaCha,"DANCE_CHACHA"},
    {DanceType.Rumba,"DANCE_RUMBA"},
    {DanceType.Any,"DANCE_ANY"}
  };

  /// <summary>
  /// Gives the owning dance for every MoveType member. DanceMoveToDanceType indexes it directly, so
  /// a new move without an entry makes that lookup throw KeyNotFoundException.
  /// </summary>
  static private Dictionary<MoveType, DanceType> m_dancesForMoves = new Dictionary<MoveType, DanceType>()
  {
    {MoveType.Lift           , DanceType.Quickstep },
    {MoveType.Spin           , DanceType.Quickstep },
    {MoveType.QuickstepLean      , DanceType.Quickstep },
    {MoveType.QuickstepHighKick     , DanceType.Quickstep },
    {MoveType.QuickstepPairedKick   , DanceType.Quickstep }, 
    {MoveType.QuickstepSpin      , DanceType.Quickstep },
    {MoveType.QuickstepHopScotch    , DanceType.Quickstep },
    {MoveType.ATangoStep1  , DanceType.ArgentineTango },
    {MoveType.ATangoStep2  , DanceType.ArgentineTango },
    {MoveType.ATangoStep3  , DanceType.ArgentineTango },
    {MoveType.ATangoStep4  , DanceType.ArgentineTango },
    {MoveType.ATangoStep5  , DanceType.ArgentineTango },
    {MoveType.JiveStep1    , DanceType.Jive },
    {MoveType.JiveStep2    , DanceType.Jive },
    {MoveType.JiveStep3    , DanceType.Jive },
    {MoveType.JiveStep4    , DanceType.Jive },
    {MoveType.JiveStep5    , DanceType.Jive },
    {MoveType.SalsaStep1   , DanceType.Salsa },
    {MoveType.SalsaStep2   , DanceType.Salsa },
    {MoveType.SalsaStep3   , DanceType.Salsa }, 
    {MoveType.SalsaStep4   , DanceType.Salsa },
    {MoveType.SalsaStep5   , DanceType.Salsa },
    {MoveType.CharlestonStep1 , DanceType.Charleston },
    {MoveType.CharlestonStep2 , DanceType.Charleston },
    {MoveType.CharlestonStep3 , DanceType.Charleston },
    {MoveType.CharlestonStep4 , DanceType.Charleston },
    {MoveType.CharlestonStep5 , DanceType.Charleston },
    {MoveType.VWaltzStep1     , DanceType.Waltz },
    {MoveType.VWaltzStep2     , DanceType.Waltz },
    {MoveType.VWaltzStep3     , DanceType.Waltz },
    {MoveType.VWaltzStep4     , DanceType.Waltz },
    {MoveType.VWaltzStep5     , DanceType.Waltz },
    {MoveType.PasoDobleStep1  , DanceType.PasoDoble },
    {MoveType.PasoDobleStep2  , DanceType.PasoDoble },
    {MoveType.PasoDobleStep3  , DanceType.PasoDoble },
    {MoveType.PasoDobleStep4  , DanceType.PasoDoble },
    {MoveType.PasoDobleStep5  , DanceType.PasoDoble },
    {MoveType.ChaChaStep1     , DanceType.ChaCha },
    {MoveType.ChaChaStep2     , DanceType.ChaCha },
    {MoveType.ChaChaStep3     , DanceType.ChaCha },
    {MoveType.ChaChaStep4     , DanceType.ChaCha },
    {MoveType.ChaChaStep5     , DanceType.ChaCha },
    {MoveType.RumbaStep1      , DanceType.Rumba },
    {MoveType.RumbaStep2      , DanceType.Rumba },
    {MoveType.RumbaStep3      , DanceType.Rumba },
    {MoveType.RumbaStep4      , DanceType.Rumba },
    {MoveType.RumbaStep5      , DanceType.Rumba }
  };

  /// <summary>
  /// Builds the ID as prefix, then dance code, then one-based index. Example: QuickstepPairedKick
  /// is a Quickstep move with code QS and index 2, giving MOVECARDQS3.
  /// </summary>
  public static string GenerateUniqueID(MoveType moveType)
  {
    var danceType = DanceMoveToDanceType(moveType);

    var primaryString = ID_PREFIX;

    var secondaryString = DanceToDanceNameAbbreviation(danceType);

    var lastString = (DanceMoveToDanceMoveIndex(moveType) + 1).ToString();

    var uniqueID = primaryString + secondaryString + lastString;
    return uniqueID;
  }

  /// <summary>
  /// Reverses GenerateUniqueID by reading the code and the number after the prefix; move is left as
  /// Lift whenever false is returned.
  /// </summary>
  public static bool TryGetDanceMoveFromUniqueID(string id, out MoveType move)
  {
    move = MoveType.Lift;
    // Rejects null, empty, and any ID that is only the prefix or shorter, since it has no dance
    // code to read.
    if (string.IsNullOrEmpty(id) || id.Length <= ID_PREFIX.Length)
    {
      return false;
    }

    var danceAbbreviation = id.Substring(ID_PREFIX.Length, 2);

    // Requires at least one character after the code, so MOVECARDQS on its own is rejected.
    if (id.Length <= ID_PREFIX.Length + danceAbbreviation.Length)
    {
      return false;
    }

    try
    {
      // Turns the one-based number back into a zero-based index. A non-number or an overflowing
      // number makes int.Parse throw, and the catch below turns that into a false result. Example:
      // MOVECARDJV4 reads JV and index 3, giving JiveStep4.
      var moveIndex = int.Parse(id.Substring(ID_PREFIX.Length + danceAbbreviation.Length)) - 1;

      // An unknown code maps to Quickstep rather than failing, so such an ID resolves against the
      // Quickstep pool; IsDanceNameAbbreviation can tell the two cases apart.
      var danceType = DanceNameAbbreviationToDanceType(danceAbbreviation);
      var possibleMoves = GetMovesPoolForDance(danceType);
      // Only the upper bound is checked here. A number of 0 or below gives a negative index, so
      // the list indexer throws and the catch returns false.
      if (moveIndex < possibleMoves.Count)
      {
        move = possibleMoves[moveIndex];
        return true;
      }
    }
    catch {}

    return false;
  }

	/// <summary>
	/// Keeps, in pool order, the moves whose owned quantity in FanLevelManager is above zero; the
	/// result is empty for dances with no pool.
	/// </summary>
	static public List<MoveType> GetObtainedMovesPoolForDance(DanceType dance)
	{
		List<MoveType> movesPool = GetMovesPoolForDance(dance);
		List<MoveType> obtainedMoves = new List<MoveType>();

		for (int i = 0; i < movesPool.Count; ++i)
		{
			MoveType move = movesPool[i];
			int moveQty = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(move);

			if (moveQty > 0)
			{
				obtainedMoves.Add(move);
			}
		}

		return obtainedMoves;
	}

	/// <summary>
	/// Applies the same test as GetObtainedMovesPoolForDance but only counts the matches, without
	/// building a list.
	/// </summary>
	static public int GetNoofObtainedMovesForDance(DanceType dance)
	{
		List<MoveType> movesPool = GetMovesPoolForDance(dance);
		int obtainedMoves = 0;

		for (int i = 0; i < movesPool.Count; ++i)
		{
			MoveType move = movesPool[i];
			int moveQty = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(move);

			if (moveQty > 0)
			{
				obtainedMoves++;
			}
		}

		return obtainedMoves;
	}

	/// <summary>
	/// Scans the pool backwards to find the highest-index owned move, then casts a base value plus
	/// a dance-level offset to StepThreshold. The bases 1, 3, 6 and 10 for indices 1 to 4 are the
	/// band edges GetMaxMoveIndexForStepThreshold uses. Returns A1 when nothing is owned or the
	/// pool is empty.
	/// </summary>
	static public DanceDifficulty.StepThreshold GetStepThresholdForDance(DanceType dance)
	{
		List<MoveType> movesPool = GetMovesPoolForDance(dance);
		int dancelvl = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceLevel(dance);

		for(int i = movesPool.Count - 1; i >= 0; --i)
		{
			MoveType move = movesPool[i];
			int count = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(move);

			if(count > 0) 
			{ 
				// Integer division makes the level offset rise in steps. For example, index 3 at
				// dance level 7 gives 6 + (7/3 - 1) = 7, and index 1 at level 1 gives 1 + (0 - 1)
				// = 0.
				switch(i)
				{
				case 0:
					return DanceDifficulty.StepThreshold.A1;
				case 1:
					return (DanceDifficulty.StepThreshold)(1 + (dancelvl/2 - 1));
				case 2:
					return (DanceDifficulty.StepThreshold)(3 + (dancelvl/2 - 1));
				case 3:
					return (DanceDifficulty.StepThreshold)(6 + (dancelvl/3 - 1));
				case 4:
					return (DanceDifficulty.StepThreshold)(10 + (dancelvl/5 - 1));
				}

				// Reached only for an index above 4, which the five-move pools never produce.
				return DanceDifficulty.StepThreshold.E10;
			}
		}

		return DanceDifficulty.StepThreshold.A1;
	}

	/// <summary>
	/// Maps a threshold back to the highest pool index it allows, using the same bands as above.
	/// Example: value 7 is at least 6 but below 10, so it gives 3.
	/// </summary>
	static public int GetMaxMoveIndexForStepThreshold(DanceDifficulty.StepThreshold threshold)
	{
		switch(threshold)
		{
		// Ftue1 and Ftue2 are matched by name before the numeric bands are checked, so their
		// underlying values do not affect the result.
		case DanceDifficulty.StepThreshold.Ftue1:
			return 0;
		case DanceDifficulty.StepThreshold.Ftue2:
			return 1;
		}

		if ( (int)threshold < 1 )
		{
			return 0;
		}
		
		if ( (int)threshold < 3 )
		{
			return 1;
		}
		
		if ( (int)threshold < 6 )
		{
			return 2;
		}
		
		if ( (int)threshold < 10 )
		{
			return 3;
		}

		return 4;
	}

  /// <summary>
  /// Returns the move's position in its dance's pool, 0 to 4, with Lift giving 0 and Spin giving 1.
  /// This must agree with the pool arrays, because ID parsing and CostumeBonusTypeToMoveType index
  /// the pools with it.
  /// </summary>
  static public int DanceMoveToDanceMoveIndex( MoveType move )
  {
    switch ( move )
    {
      case MoveType.Lift:
      case MoveType.QuickstepHopScotch:
      case MoveType.ATangoStep1:
      case MoveType.JiveStep1:
      case MoveType.SalsaStep1:
      case MoveType.CharlestonStep1:
      case MoveType.VWaltzStep1:
      case MoveType.PasoDobleStep1:
      case MoveType.ChaChaStep1:
      case MoveType.RumbaStep1:
        return 0; 
      
      case MoveType.Spin:
      case MoveType.QuickstepSpin:
      case MoveType.ATangoStep2:
      case MoveType.JiveStep2:
      case MoveType.SalsaStep2:
      case MoveType.CharlestonStep2:
      case MoveType.VWaltzStep2:
      case MoveType.PasoDobleStep2:
      case MoveType.ChaChaStep2:
      case MoveType.RumbaStep2:
        return 1; 
            
      case MoveType.QuickstepLean: 
      case MoveType.ATangoStep5:
      case MoveType.JiveStep5:
      case MoveType.SalsaStep5:
      case MoveType.CharlestonStep5:
      case MoveType.VWaltzStep5:
      case MoveType.PasoDobleStep5:
      case MoveType.ChaChaStep5:
      case MoveType.RumbaStep5:
        return 4; 

      case MoveType.QuickstepHighKick:
      case MoveType.ATangoStep4:
      case MoveType.JiveStep4:
      case MoveType.SalsaStep4:
      case MoveType.CharlestonStep4:
      case MoveType.VWaltzStep4:
      case MoveType.PasoDobleStep4:
      case MoveType.ChaChaStep4:
      case MoveType.RumbaStep4:
        return 3; 
      
      case MoveType.QuickstepPairedKick:
      case MoveType.ATangoStep3:
      case MoveType.JiveStep3:
      case MoveType.SalsaStep3:      
      case MoveType.CharlestonStep3:
      case MoveType.VWaltzStep3:
      case MoveType.PasoDobleStep3:
      case MoveType.ChaChaStep3:
      case MoveType.RumbaStep3:
        return 2;         
    }

    // Reached only for a value outside the declared MoveType members, since every member has a
    // case above.
    return 0;
  }

  /// <summary>
  /// A dance missing from the table uses the literal Unknown Dance as its term, and the result is
  /// whatever DynamicLocalize.Translate returns for that term.
  /// </summary>
  static public string DanceToDanceName( DanceType dance )
  {
      string danceName;
      if (!m_termsForDanceNames.ContainsKey(dance))
          danceName = "Unknown Dance";
      else
          danceName = m_termsForDanceNames[dance];

      string translated = DynamicLocalize.Translate(danceName);
      return translated;
  }

  /// <summary>
  /// Fallback for dances with no code; GenerateUniqueID never reaches it, because every move maps
  /// to one of the nine coded dances.
  /// </summary>
  static public string DanceToDanceNameAbbreviation( DanceType dance )
  {
    if ( !m_abbreviatedDanceNames.ContainsKey( dance ) )
      return "UNKNOWN DANCE";

    return m_abbreviatedDanceNames[dance];
  }

  /// <summary>
  /// Unknown codes return Quickstep, so this method alone cannot tell a bad code from QS. A null
  /// argument makes Dictionary.ContainsKey throw ArgumentNullException.
  /// </summary>
  static public DanceType DanceNameAbbreviationToDanceType( string abbreviation )
  {
    if ( !m_danceNameAbbreviations.ContainsKey( abbreviation ) )
      return DanceType.Quickstep;

    return m_danceNameAbbreviations[abbreviation];
  }

  static public bool IsDanceNameAbbreviation( string abbreviation )
  {
    return m_danceNameAbbreviations.ContainsKey( abbreviation );
  }

  /// <summary>
  /// Each coded dance has its own scene; Foxtrot, and through the fallback Any and Jazz, get the
  /// Quickstep scene.
  /// </summary>
  static public string DanceToAnimSceneName( DanceType dance )
  {
    int quality = QualitySettings.GetQualityLevel();
    bool isKindle = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android;

    switch( dance )
    {
      case DanceType.Quickstep:
      case DanceType.Foxtrot:
        return "DanceScene_QS";

      case DanceType.ArgentineTango:
        return "DanceScene_AT";

      case DanceType.Jive:
        return "DanceScene_JV";

      case DanceType.Salsa:
        return "DanceScene_SL";

      case DanceType.Charleston:
        return "DanceScene_CH";

      case DanceType.Waltz:
        return "DanceScene_VW";

      case DanceType.PasoDoble:
        return "DanceScene_PD";

      case DanceType.ChaCha:
        return "DanceScene_CC";

      case DanceType.Rumba:
        return "DanceScene_RU";
    }

    return "DanceScene_QS";
  }

  /// <summary>
  /// Uses the indexer with no fallback, so it throws KeyNotFoundException for a value missing from
  /// m_dancesForMoves.
  /// </summary>
  static public DanceType DanceMoveToDanceType( MoveType moveType )
  {
    return m_dancesForMoves[ moveType ];
  }

  /// <summary>
  /// Builds a term such as DANCE_MOVE_JIVE_03 for JiveStep3, which has index 2; the zero is literal
  /// text. Returns the raw term when the translation comes back empty.
  /// </summary>
  static public string DanceMoveToDanceMoveName( MoveType move )
  {
    int index = DanceMoveToDanceMoveIndex( move );
    DanceType danceType = DanceMoveToDanceType( move );

    string danceName = m_danceNameForMoveTerms[danceType];
    string term = "DANCE_MOVE_" + danceName + "_0" + ( index + 1 );
    string moveName = DynamicLocalize.Translate( term );

    return (moveName.Length > 0) ? moveName : term;
  }

  /// <summary>
  /// Picks the bonus tile for the move's index; since indices run 0 to 4, only the first five of
  /// the six entries are reachable.
  /// </summary>
  static public CostumeBonusType DanceMoveToCostumeBonusType( MoveType move )
  {
    CostumeBonusType[] CostumeBonusTypeArray = new CostumeBonusType[]{ CostumeBonusType.Tile1,
                                                                       CostumeBonusType.Tile2,
                                                                       CostumeBonusType.Tile3,
                                                                       CostumeBonusType.Tile4,
                                                                       CostumeBonusType.Tile5,
                                                                       CostumeBonusType.Tile6 };

    int index = DanceMoveToDanceMoveIndex( move );

    return CostumeBonusTypeArray[index];
  }

  /// <summary>
  /// Uses the same index mapping as DanceMoveToCostumeBonusType, but picks from the multiplier
  /// tiles.
  /// </summary>
  static public CostumeBonusType DanceMoveToCostumeBonusMultiplierType( MoveType move )
  {
    CostumeBonusType[] CostumeBonusTypeArray = new CostumeBonusType[]{ CostumeBonusType.Tile1Multiplier,
                                                                       CostumeBonusType.Tile2Multiplier,
                                                                       CostumeBonusType.Tile3Multiplier,
                                                                       CostumeBonusType.Tile4Multiplier,
                                                                       CostumeBonusType.Tile5Multiplier,
                                                                       CostumeBonusType.Tile6Multiplier };

    int index = DanceMoveToDanceMoveIndex( move );
    
    return CostumeBonusTypeArray[index];
  }
  
  /// <summary>
  /// Turns a tile bonus back into a move of the given dance by subtracting a fixed offset from the
  /// enum's underlying value. Bonus types outside the two groups leave index at 0, which gives the
  /// pool's first move. The index must fall within the pool, so Any, Foxtrot and Jazz, whose pools
  /// are empty, make the indexer throw.
  /// </summary>
  static public MoveType CostumeBonusTypeToMoveType( CostumeBonusType costumeBonusType, DanceType danceType )
  {
    int index = 0;
    switch( costumeBonusType ) 
    {
      case CostumeBonusType.Tile1:
      case CostumeBonusType.Tile2:
      case CostumeBonusType.Tile3:
      case CostumeBonusType.Tile4:
      case CostumeBonusType.Tile5:
      case CostumeBonusType.Tile6:
       index = (int)costumeBonusType - 4;
        break;

      case CostumeBonusType.Tile1Multiplier:
      case CostumeBonusType.Tile2Multiplier:
      case CostumeBonusType.Tile3Multiplier:
      case CostumeBonusType.Tile4Multiplier:
      case CostumeBonusType.Tile5Multiplier:
      case CostumeBonusType.Tile6Multiplier:
        index = (int)costumeBonusType - 11;
        break;
    }

    List<MoveType> moves = GetMovesPoolForDance( danceType );
    return moves[ index ];
  }

  /// <summary>
  /// Maps the move's pool index, 0 to 4, onto the five tile objectives in order.
  /// </summary>
  static public GameManager.CoreLoopObjectiveType GetObjectiveTypeForDanceMove( MoveType moveType )
  {
    GameManager.CoreLoopObjectiveType[] objectPerTile = new[] {GameManager.CoreLoopObjectiveType.Tile1,
                                                               GameManager.CoreLoopObjectiveType.Tile2,
                                                               GameManager.CoreLoopObjectiveType.Tile3,
                                                               GameManager.CoreLoopObjectiveType.Tile4,
                                                               GameManager.CoreLoopObjectiveType.Tile5};

    int moveTileIndex = DanceMoveToDanceMoveIndex(moveType);
    GameManager.CoreLoopObjectiveType tileIndex = objectPerTile[moveTileIndex];

    return tileIndex;
  }

  /// <summary>
  /// Returns, in m_dancesForPublic order, each dance with at least requiredMoves owned moves; a
  /// requiredMoves of 0 or less returns all nine dances.
  /// </summary>
  static public List<DanceType> GetGotDances(int requiredMoves)
  {
    var gotDances = new List<DanceScript.DanceType>();
    
    foreach ( var dance in m_dancesForPublic )
    {
      var movesObtained = GetObtainedMovesPoolForDance(dance);
      if (movesObtained.Count >= requiredMoves)
      {
        gotDances.Add(dance);
      }
    }

    // The result is never empty: when no dance qualifies, Quickstep is returned on its own.
    if ( gotDances.Count == 0 )
    {
      gotDances.Add( DanceType.Quickstep );
    }

    return gotDances;
  }

  /// <summary>
  /// Pairs a dance level with the hard-currency reward for reaching it.
  /// </summary>
  public struct DanceLevelChallenge
  {
    public int danceLevel;
    public int hardCurrencyReward;
  }

  static public int HardCurrencyPerLevelUp = 10;
  static public int DanceLevelsCount = 50;

  /// <summary>
  /// Starts as an empty array, so it holds no challenges until something assigns a new array.
  /// </summary>
  static public DanceLevelChallenge[] DanceLevelChallenges = 
  {
  };

}
