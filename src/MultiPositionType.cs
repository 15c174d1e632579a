/// <summary>
/// Three multi-position types with the explicit values zero, one and two.
/// </summary>
public enum MultiPositionType
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1, 
    MultiPositionType_MultiDirections = 2
};
