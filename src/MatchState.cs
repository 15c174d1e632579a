/// <summary>
/// Internal flags; HasSymbolAndMatch is 3, the OR of 1 and 2.
/// </summary>
internal enum MatchState
{
    HasSymbol = 1 << 0,
    HasMatch = 1 << 1,
    HasSymbolAndMatch = HasSymbol | HasMatch
}
