/// <summary>
/// Three threat timings; EveryKMoves and AfterKMoves work with ThreatEffect's k value.
/// </summary>
public enum ThreatFrequency
{
    AtSpawn,
    EveryKMoves,
    AfterKMoves,
}
