/// <summary>
/// Five RTPC value kinds; RTPCValue_Default is the zero value.
/// </summary>
public enum RTPCValue_type
{
    RTPCValue_Default,
    RTPCValue_Global,
    RTPCValue_GameObject,
    RTPCValue_PlayingID,
    RTPCValue_Unavailable
};
