/*
 * Scrolls a UI Text headline leftward across the screen. Start builds the headline and measures
 * its width, which is never less than the screen width, then places the text off to the right.
 * Update moves it left by m_scrollSpeed units per second of the BRIBERO time source. Once it has
 * fully passed the left edge, Update places it one width to the right of m_newsText.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollText : MonoBehaviour {
    public float m_scrollSpeed = 10.0f;
    public string m_newsSubject = "Random Celebrity";


    private float m_newsStringSize;

    private float m_currentPosition;
    private float m_startPositionX;

    public GameObject m_newsText;
    public int m_textRepeat = 0;

    
	// Use this for initialization
	void Start () {
        GetComponent<Text>().text = "BREAKING NEWS/// " + m_newsSubject + " destroys the dreams of Jordan Blake in code slam shocker!   ";

        m_newsStringSize = gameObject.GetComponent<Text>().preferredWidth;
        // Using at least the screen width keeps a short headline from wrapping back into view
        // before it has cleared the screen.
        if (m_newsStringSize < Screen.width)
        {
            m_newsStringSize = Screen.width;
        }

        // Repeat value 1 starts one extra width further right. Any value other than 0 or 1 leaves
        // the start x at 0.
        if (m_textRepeat == 1)
        {
            m_startPositionX = Screen.width + m_newsStringSize;
        }

        if (m_textRepeat == 0)
        {
            
            m_startPositionX = Screen.width;
        }

        gameObject.transform.position = new Vector3(m_startPositionX, transform.position.y, transform.position.z);
    }
	
	// Update is called once per frame
	void Update () {
        m_currentPosition = gameObject.transform.position.x;

        if (m_currentPosition > -m_newsStringSize)
        {
            // Uses the BRIBERO time source rather than Unity's Time, so the ticker follows whatever
            // scaling that source applies.
            gameObject.transform.position = new Vector3(transform.position.x - (m_scrollSpeed * BRIBERO.Singleton<BRIBERO.Time>.Instance.DeltaTime), transform.position.y, transform.position.z);
        }
        else
        {
            // Placement is relative to m_newsText rather than this object's own start position, so
            // m_newsText must be assigned.
            gameObject.transform.position = new Vector3(m_newsText.transform.position.x + m_newsStringSize, transform.position.y, transform.position.z);
        }
	}
}
