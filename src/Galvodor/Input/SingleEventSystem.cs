/*
 * Keeps one persistent EventSystem holder across scene loads. The first instance to wake registers
 * itself, survives scene changes and caches its EventSystem component, while any later copy
 * destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// one EventSystem to rule them all, this is a singleton
namespace Galvodor.Input
{
	public class SingleEventSystem : MonoBehaviour {
		private static SingleEventSystem m_instance;
		public static SingleEventSystem Get { get { return m_instance; } }
		
		private EventSystem m_eventSystem;
		public EventSystem EventSystem { get { return m_eventSystem; } }

		private void Awake () {
			if ( m_instance == null ) {
				m_instance = this;
				DontDestroyOnLoad( gameObject );
				m_eventSystem = GetComponent<EventSystem>();
			} else {
				Destroy( gameObject );
			}
		}
	}
}
