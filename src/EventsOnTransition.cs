using UnityEngine;
using UnityEngine.Events;

//===================================================================================
/// <summary>
/// Triggers events depending on the stage the game object is in.
/// </summary>
public class EventsOnTransition : MonoBehaviour {
	/// <summary>
	/// Both hooks run only when something sends these method names by message; nothing in this
	/// class calls them itself.
	/// </summary>
	public UnityEvent m_onTransitionInEvent;
	public UnityEvent m_onTransitionOutEvent;

	/// <summary>
	/// The name must match the sent message exactly or the event never fires.
	/// </summary>
	void OnSceneTransitionIn () {
		if (m_onTransitionInEvent != null) m_onTransitionInEvent.Invoke();
	}

	void OnSceneTransitionOut () {
		if (m_onTransitionOutEvent != null) m_onTransitionOutEvent.Invoke();
	}
}
