/*
 * Because it runs in edit mode, copies the UI manager's colour onto this object's Image at start,
 * both in the editor and at runtime, and does nothing when either is missing.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Set_UI_Colour : MonoBehaviour
{
    public UIManager m_UIManager;

    private Color UIColor;

	// Use this for initialization
	void Start ()
    {
        UpdateColour();
	}
	
	// Update is called once per frame
	void Update ()
    {
        
	}

    void UpdateColour()
    {
        if (GetComponent<Image>() == null)
        {
            return;
        }

        if (m_UIManager == null)
        {
            return;
        }

        GetComponent<Image>().color = m_UIManager.m_UIColour;
    }
}
