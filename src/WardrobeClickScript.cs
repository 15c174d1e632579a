/*
 * Handles a click on one clothing thumbnail in a row of sibling buttons. It re-enables every
 * sibling button whose thumbnail is selectable and then disables this button so it shows as the
 * current choice. During the DressSelect tutorial state it advances the tutorial sub-state, and
 * inside the designer popup it zeroes the dress analytics counters.
 */
using UnityEngine;

using UnityEngine.UI;

public class WardrobeClickScript : MonoBehaviour {

	private string m_choosenID;
	public string m_mostRecentID;
	public string m_optimalID;
	public string m_optimalID2;

	public bool m_inDesignerPopup;

	public AnalyticsHelper m_analyticsHelper { get; set; }
	public PlayerProfile m_playerProfile { get; set; }

	public void Click()
	{
		// The loop also visits this object's own button, so the disable at the end must come after
		// it or this button would be left interactable.
		foreach(Transform eachClothing in transform.parent)
		{
			Button theButton = eachClothing.gameObject.transform.GetComponent<Button>();
			if (theButton != null) 
			{
				ThumbnailItem ThumbnailItem = theButton.gameObject.GetComponent<ThumbnailItem> ();
				
				if (ThumbnailItem != null) 
				{
					m_choosenID = ThumbnailItem.m_itemId;
				}

				// Buttons without a ThumbnailItem are always re-enabled, while thumbnails showing
				// their unselectable image keep their current state.
				if(ThumbnailItem == null || ThumbnailItem.IsUnselectableImageActive() == false)
				{
					theButton.interactable = true;
				}
			}
		}
		
		// make sure youre clicked on will now be active
		Button thisButton = this.GetComponent<Button> ();
		if( thisButton != null )
		{
			thisButton.interactable = false;
		}
		
		if( FtueStoreState.Instance.IsFtueInState( FtueStoreState.FTUEState.DressSelect ) == true )
		{
			BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent( this, EventManager.EventType.IncrementSubState );
		}
		
		if (m_inDesignerPopup)
		{
			m_playerProfile.AnalyticsInfo.dressDecisionTime = 0;
			m_playerProfile.AnalyticsInfo.numWardrobeVisits = 0;
		}
	}

}
