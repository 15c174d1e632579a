/*
 * Builds one button per skin colour in SkinColourData; a click writes that colour's high and low
 * values into the character renderer's materials.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinColourPanelScript : MonoBehaviour
{
    public GameObject m_characterRendererObj;
    private Renderer m_characterRenderer;
    public GameObject m_skinColourDataObj;
    private SkinColourData m_skinColourData;

    public GameObject m_skinColourButtonPrefab;

    void Awake()
    {
        m_skinColourData = m_skinColourDataObj.GetComponent<SkinColourData>();
        m_characterRenderer = m_characterRendererObj.GetComponent<Renderer>();
    }

    // Use this for initialization
    void Start()
    {
        foreach (var kv in m_skinColourData.GetContainer().m_skinColours)
        {
            GameObject buttonObj = (GameObject)Instantiate(m_skinColourButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            // The button tint is the midpoint of the two colours: low (0.2, 0.4, 0.6) and high
            // (0.6, 0.8, 1.0) give (0.4, 0.6, 0.8), with alpha averaged the same way.
            Color col = (kv.Value.m_colourLow + kv.Value.m_colourHigh) * 0.5f;
            buttonObj.GetComponent<Image>().color = col;
            // Copied on each iteration so each listener keeps its own key.
            string colourName = kv.Key;
            buttonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchSkinColour(colourName);
            });
            buttonObj.transform.SetParent(transform, false);
            
        }
    }

    private void SwitchSkinColour(string colourName)
    {
        SkinColour skinColour;
        if (m_skinColourData.GetContainer().m_skinColours.TryGetValue(colourName, out skinColour))
        {
            // sharedMaterials are edited directly, so every renderer using these materials changes
            // too. Materials lacking either property are skipped, and an unknown name changes
            // nothing.
            foreach (Material mat in m_characterRenderer.sharedMaterials)
            {
                if (mat != null && mat.HasProperty("_ColourHigh") && mat.HasProperty("_ColourLow"))
                {
                    mat.SetColor("_ColourHigh", skinColour.m_colourHigh);
                    mat.SetColor("_ColourLow", skinColour.m_colourLow);
                }
            }
        }
    }
}
