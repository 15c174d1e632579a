/// <summary>
/// Countdown that asks OfferTriggerManager every frame for the remaining time of the trigger set
/// through SetTriggerId.
/// </summary>
public class DailyOfferCountdown : TimerI2Renderer
{
	protected string m_triggerd;
	protected void Update()
	{
		m_deltaTime = OfferTriggerManager.Instance.GetRemainingTime(m_triggerd);
		UpdateTime();
	}

	public void SetTriggerId(string triggerId)
	{
		m_triggerd = triggerId;
		m_deltaTime = OfferTriggerManager.Instance.GetRemainingTime(m_triggerd);
	}
}
