/// <summary>
/// Three account link kinds; GameKit is the zero value.
/// </summary>
public enum LinkType
{
    GameKit,
    Google,
    Facebook
}
