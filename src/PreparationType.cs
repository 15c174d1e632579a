/// <summary>
/// Three preparation modes with explicit values from zero to two.
/// </summary>
public enum PreparationType
{
    Preparation_Load      = 0,
    Preparation_Unload    = 1,
    Preparation_LoadAndDecode = 2
}
