/// <summary>
/// Four deletion states; NotRequested is zero, so it is the default.
/// </summary>
public enum GDPRDeletionStateType
{
	NotRequested,
	Pending,
	InProgress,
	Complete
}
