/*
 * Serializable description of an offer trigger: its type, timing, offer ids and subsequent trigger
 * ids.
 */
using System.Collections.Generic;

[System.Serializable]
public class OfferTrigger
{
	public string TriggerId;
	public OfferTriggerType TriggerType;
	public int Delay;
	public int Duration;
	public string OfferId;
	public string OfferOriginalId;
	public List<string> SubsequentTriggers;
}
