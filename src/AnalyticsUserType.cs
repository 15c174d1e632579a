/// <summary>
/// Stored as an int in the profile's AnalyticsInfo.UserType.
/// </summary>
public enum AnalyticsUserType {

	New,
	Returning,
	Existing

}
