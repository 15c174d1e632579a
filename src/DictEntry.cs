using System.Collections.Generic;

/// <summary>
/// An Entry in the Dictionary. 
/// Created for the Data Generation. To allow easier iteration through a Dictionary of Scriptable Objects.
/// </summary>
public interface DictEntry
{
    string Key();
    /// <summary>
    /// Data returns object, so callers must cast it to the entry's concrete type.
    /// </summary>
    object Data();
}
