/*
 * Raises the open-options-menu event on the game manager's event manager, with this component as
 * the source.
 */
using UnityEngine;
using BRIBERO;

public class OpenOptionsWindow : MonoBehaviour
{
	public void OpenOptionsWindowAction()
	{
		GameManager.Instance.m_eventManager.RaiseEvent( this, EventManager.EventType.OpenOptionsMenu);
	}
}
