/// <summary>
/// Values are implicit and positional (Tile1 = 4, Tile1Multiplier = 11); inserting a member
/// renumbers every later one.
/// </summary>
public enum CostumeBonusType
{
    //No Costume Effect
    None,

    //Off Castle Effects
    Moves, //One move given per step 
    Score, //Score added per step
    DanceMove, //One move given every [bonusFreq] steps

    //GacharTile Updaters
    Tile1,
    Tile2,
    Tile3,
    Tile4,
    Tile5,
    Tile6,

    FanBonusMultiplier,
    Tile1Multiplier,
    Tile2Multiplier,
    Tile3Multiplier,
    Tile4Multiplier,
    Tile5Multiplier,
    Tile6Multiplier,

    SpecialBombs,
    GerardMoves,

    CrossWardrobeFans, //Bonus fans = wardrobe.GetFollowers(number1,number2), where one from animal and one from fantasy
    CrossWardrobeFansTotal, //Bonus fans = wardrobe.GetFollowers(sum of linked), where one from animal and one from fantasy
}
