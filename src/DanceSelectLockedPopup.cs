/*
 * Shows a locked-dance popup in one of two forms: locked for lack of fans or locked for lack of
 * moves. Each setup method first chooses which body texts are visible, then sets the dance image
 * and pushes the localization variables into the shared tag set. Only after that does it ask the
 * texts to retranslate, so they pick up the new values, and then it activates the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class DanceSelectLockedPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject m_popupObject = null;

    [SerializeField]
    private DynamicLocalize m_headingText = null;
    [SerializeField]
    private DynamicLocalize m_bodyFans1Text = null;
    [SerializeField]
    private DynamicLocalize m_bodyFans2Text = null;
    [SerializeField]
    private DynamicLocalize m_bodyMovesText = null;

    [SerializeField]
    private I2Tags m_i2Tags = null;
    [SerializeField]
    private Image m_danceImage = null;

    public void EnablePopup( bool enable )
    {
        m_popupObject.SetActive( enable );
    }

    /// <summary>
    /// Both fan counts are formatted before being stored as tag variables, so the fan body texts
    /// show formatted numbers rather than raw values.
    /// </summary>
    public void SetupForFans( DanceScript.DanceType danceType, long fansNeeded, long currentFans )
    {
        EnableTexts( true );

        SetDanceImage( danceType );

        var fansNeededString = TotalScoreToTextScript.FormatFans( fansNeeded );
        var currentFansString = TotalScoreToTextScript.FormatFans( currentFans );

        m_i2Tags.SetVariable( "DANCE_NAME", DanceScript.DanceToDanceName( danceType ), false );
        m_i2Tags.SetVariable( "DANCE_UNLOCK_FANS", fansNeededString, false );
        m_i2Tags.SetVariable( "TOTAL_FANS", currentFansString, false );

        m_headingText.DoTranslation();
        m_bodyFans1Text.DoTranslation();
        m_bodyFans2Text.DoTranslation();

        m_popupObject.SetActive( true );
    }

    /// <summary>
    /// Only the dance name variable is set here, because the moves body text is the only body text
    /// visible in this form.
    /// </summary>
    public void SetupForMoves( DanceScript.DanceType danceType )
    {
        EnableTexts( false );

        SetDanceImage( danceType );

        m_i2Tags.SetVariable( "DANCE_NAME", DanceScript.DanceToDanceName( danceType ), false );

        m_headingText.DoTranslation();
        m_bodyMovesText.DoTranslation();

        m_popupObject.SetActive( true );
    }

    /// <summary>
    /// Passing true shows the two fan body texts and hides the moves text, and false does the
    /// opposite, so only one form of body is visible at a time.
    /// </summary>
    private void EnableTexts( bool fans )
    {
        m_bodyFans1Text.gameObject.SetActive( fans );
        m_bodyFans2Text.gameObject.SetActive( fans );
        m_bodyMovesText.gameObject.SetActive( !fans );
    }

    private void SetDanceImage( DanceScript.DanceType danceType )
    {
        Sprite sprite;
        // Looks up the sprite under the "DanceType" category by the enum's name. If none is found,
        // the image keeps whatever sprite it already had, which may belong to an earlier dance.
        if( ImageResources.Instance.TryGetImage( "DanceType", danceType.ToString(), out sprite ) )
        {
            m_danceImage.sprite = sprite;
        }
    }
}
