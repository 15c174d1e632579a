/*
 * A result-screen card built on ResultObjective. On Start it applies the default glow colour,
 * posts the card-get sound through Wwise and finds the FanLevelParameters object by name.
 * SetStackId puts the card into a vertical stack below the scene script's stack point. SetAsLocked
 * and SetAsUnlocked switch the lock icon and the icon and name colours.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

[System.Serializable]
// The background UI tint image will be scaled by this float
public class ResultCardTintElement
{
    public Image Target;
    [Range(0f, 10f)]
    public float RGBScaler;
}

public class ResultCard : ResultObjective
{
	public Color m_defaultGlowColour;
	public Image m_nameBackground;

	private Color m_finalColour;
	private float m_fadeProgress = 0f;

	public GameObject m_cardUnlocked;

	public bool m_stackCard = false;
	public Vector3 m_targetPosition;

    private int m_cardId;

	private RectTransform m_rectTransform;

    private FanLevelParameters m_fanLevelParameters;

    public GameObject m_lockIcon;

    private void Start()
    {
		if (m_outerCardGlowImage != null) {
			m_outerCardGlowImage.color = m_defaultGlowColour;
		}

		AkSoundEngine.PostEvent("ui_ECL_cardGet", WwiseAudioEvent.DefaultSoundObject);

        // GameObject.Find looks the object up by name. If nothing named FanLevelParameters exists,
        // Find returns null and GetComponent then throws.
        m_fanLevelParameters = GameObject.Find("FanLevelParameters").GetComponent<FanLevelParameters>();
    }

	public void SetTintElementsColour(Color colour, float scaler = 1.0f)
	{
		// Unity's Color times float scales alpha as well, so a scaler below 1 also makes the
		// background more transparent.
		SetCardBackground (colour, scaler);
	}

	public void SetStackId(int id)
	{
		m_rectTransform = GetComponent<RectTransform> ();

		m_stackCard = true;
		m_cardId = id;
		m_targetPosition = m_sceneScript.m_stackPosition.GetComponent<RectTransform>().position;
		// Each id moves the card 20 units lower in world space. With the stack point at y 500, id
		// 0 stays at 500 and id 3 lands at 440.
		m_targetPosition = new Vector3 (m_targetPosition.x, m_targetPosition.y - (20 * id), m_targetPosition.z);
    }

    // Locked/unlocked card UI functions
    public void SetAsUnlocked()
    {
        m_lockIcon.SetActive(false);

        m_danceIcon.color = Color.white;
        m_nameBackground.color = m_defaultGlowColour;
    }

    public void SetAsLocked()
    {
        m_lockIcon.SetActive(true);

        m_danceIcon.color = Color.black;
        m_nameBackground.color = Color.grey;
    }
}
