/// <summary>
/// Two dynamic sequence modes: sample-accurate is zero and normal transition is one.
/// </summary>
public enum DynamicSequenceType
{
    DynamicSequenceType_SampleAccurate,
    DynamicSequenceType_NormalTransition,
};
