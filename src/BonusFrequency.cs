public enum BonusFrequency
{
    Start, 
    /// <summary>
    /// With K = 3, the DropBonus is added on moves 3, 6, 9 and so on.
    /// </summary>
    EveryKMoves, //Set Frequency Parameter. Will add DropBonus on moves of multiples of this. 0 means never. 1 means every move. 
    Throughout, //Rather than being added once after each K moves, repitions can be added. If this is false, then the lowest valued DropBonus will be added. 
}
