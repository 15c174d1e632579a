/// <summary>
/// Record of one running offer trigger, its start time and duration.
/// </summary>
public class ActiveTriggers
{
	public string TriggerId;
	public string OfferId;
	public int TriggerTime;
	public int Duration;
}
