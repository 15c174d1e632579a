/*
 * Rebuilds a debug text block every frame from saved preferences. It shows the quality level name
 * with the application's target frame rate, the cloth simulation level, whether testing is done,
 * the current text of a separate FPS label and the stable count. Each line is appended in that
 * order to a string cleared at the start of the frame.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays information related to quality and FPS for testing.
/// </summary>
public class QualityDisplay : MonoBehaviour
{
    public Text qualityText;
    public Text FPSText;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        qualityText.text = string.Empty;

        // Levels 1 to 5 map to Lowest through Highest; 0, which is what an absent key reads as,
        // and any other value show not found.
        switch (PlayerPrefs.GetInt("QualityLevel"))
        {
            case 5:
                qualityText.text += "Highest Target FPS:"+ Application.targetFrameRate.ToString();
                break;
            case 4:
                qualityText.text += "High Target FPS:" + Application.targetFrameRate.ToString();
                break;
            case 3:
                qualityText.text += "Medium Target FPS:" + Application.targetFrameRate.ToString();
                break;
            case 2:
                qualityText.text += "Low Target FPS:" + Application.targetFrameRate.ToString();
                break;
            case 1:
                qualityText.text += "Lowest Target FPS:" + Application.targetFrameRate.ToString();
                break;
            default:
                qualityText.text += "QualityLevel not found";
                break;
        }
        qualityText.text += "\n";

        // Here level 1 means cloth is off rather than Lowest.
        switch (PlayerPrefs.GetInt("WorkingClothSimQuality"))
        {
            case 5:
                qualityText.text += "Cloth: Highest";
                break;
            case 4:
                qualityText.text += "Cloth: High";
                break;
            case 3:
                qualityText.text += "Cloth: Medium";
                break;
            case 2:
                qualityText.text += "Cloth: Low";
                break;
            case 1:
                qualityText.text += "Cloth: off";
                break;
            default:
                qualityText.text += "Cloth: not found";
                break;
        }
        qualityText.text += "\n";

        // Only the value 2 counts as done; any other value, including an unset key read as 0,
        // shows Progress.
        if (PlayerPrefs.GetInt("TestingMode") == 2)
        {
            qualityText.text += "Testing: Done";
        }
        else
        {
            qualityText.text += "Testing: Progress";
        }
        qualityText.text += "\n";

        // Copies whatever FPSText shows this frame, so it relies on another component writing that
        // label.
        qualityText.text += FPSText.text;
        qualityText.text += "\n";

        // An unset key reads as 0.
        qualityText.text += "Stable: " + PlayerPrefs.GetInt("StableCount");



    }
}
