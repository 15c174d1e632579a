/*
 * Shows a level number as text in the assigned Text.
 */
using UnityEngine;
using UnityEngine.UI;


public class FtueCardPreviewEvent : MonoBehaviour {

	[SerializeField]
	Text m_leveltext;

    public void UpdateLevelText(int level)
    {
		m_leveltext.text = level.ToString ();

    }
}
