/// <summary>
/// Bit flags; ErrorLevel_All equals 3, combining Message (1) and Error (2).
/// </summary>
public enum ErrorLevel
{
    ErrorLevel_Message = 1 << 0,
    ErrorLevel_Error = 1 << 1,
    ErrorLevel_All = 1 << 0 | 1 << 1
}
