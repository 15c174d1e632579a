/*
 * Each frame, while pointer 0 is over a UI element, lists the name of every object the scene's
 * EventSystem raycasters hit at the mouse position, one per line in the order RaycastAll returns
 * them; otherwise the text shows "(nothing)".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used
#pragma warning disable 0414 // private field assigned but not used.

public class UIDebugger : MonoBehaviour
{
    public Text m_text;

    void Update()
    {
        int id = 0;
        if( EventSystem.current.IsPointerOverGameObject( id ) )
        {
            StringBuilder str = new StringBuilder();
            EventSystem currentEventSystem = FindObjectOfType<EventSystem>();

            if( currentEventSystem != null )
            {
                PointerEventData cursor = new PointerEventData( currentEventSystem );
                cursor.position = Input.mousePosition;

                List<RaycastResult> objectsHit = new List<RaycastResult>();
                currentEventSystem.RaycastAll( cursor, objectsHit );
                if( objectsHit.Count > 0 )
                {
                    foreach( RaycastResult result in objectsHit )
                    {
                        str.Append( result.gameObject.name );
                        str.Append( "\n" );
                    }
                }
            }

            // If FindObjectOfType finds no EventSystem, the text becomes empty rather than
            // "(nothing)".
            m_text.text = str.ToString();
        }
        else
        {
            m_text.text = "(nothing)";
        }
    }
}
