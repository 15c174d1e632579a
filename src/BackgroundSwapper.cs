/*
 * Rotates through a set of background images and shows exactly one of them. The chosen index is
 * kept in PlayerPrefs, so only a scene marked as the first scene advances it, and other scenes
 * show the stored choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundSwapper : MonoBehaviour
{
    [SerializeField] private bool m_isFirstScene;
    [SerializeField] private Image[] m_backgroundImages;
    [SerializeField] private int m_backgroundIndex;

    private void Start()
    {
        if(m_backgroundImages!=null)
        {
            // 9999 marks that no index has been saved. On that first run, 0 is stored and not
            // advanced.
            m_backgroundIndex = PlayerPrefs.GetInt("BACKGROUND_INDEX", 9999);
            if(m_backgroundIndex==9999)
            {
                m_backgroundIndex = 0;
                PlayerPrefs.SetInt("BACKGROUND_INDEX", m_backgroundIndex);
            }
            else
            {
                if(m_isFirstScene)
                {
                    // Wraps around at the end. For example, with 3 images a saved 2 becomes 3 and
                    // then 0.
                    m_backgroundIndex++;
                    if(m_backgroundIndex >= m_backgroundImages.Length)
                    {
                        m_backgroundIndex = 0;
                    }
                    PlayerPrefs.SetInt("BACKGROUND_INDEX", m_backgroundIndex);                    
                }
            }

            //show the selected background
            foreach (Image image in m_backgroundImages)                
            {                
                // Compares by reference, so only the Image at the chosen index stays active.
                if(image!= m_backgroundImages[m_backgroundIndex])
                {
                    image.gameObject.SetActive(false);
                }
                else
                {
                    image.gameObject.SetActive(true);
                }
            }
            
        }
        else
        {
            Debug.LogError("Some of the background swapper script elements are null, sort it");
        }
    }
   
    private void Update()
    {   
    }

}
