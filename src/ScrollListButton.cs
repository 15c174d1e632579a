/*
 * Defines ScrollListItem, a serializable row description, and the component that turns one into a
 * live dev-menu row. Action rows only run an after-click event, Boolean rows toggle and show a
 * DevOptions bool, and Float and Int rows bind a slider to an entry in the DevOptions float or int
 * option table. Those entries are looked up by the hash of the item's string identifier, the same
 * key the string overloads of DevTypeOptions compute. Update keeps each row in step with
 * DevOptions every frame, so a value changed from code or from another row shows without a
 * rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used
#pragma warning disable 0414 // private field assigned but not used.

[System.Serializable]
public class ScrollListItem
{
    public string m_text;
    
    public ScrollListButton.ButtonType m_type;

    public DevOptions.DevBoolOption m_boolID;
    /// <summary>
    /// Name of a float or int option; the button keeps only its GetHashCode, so it must equal the
    /// string given to DevTypeOptions when the option was added.
    /// </summary>
    public string m_identifier;
    private int m_identifierHash;

    /// <summary>
    /// Invoked after every click whatever the row type, after a Boolean row has already toggled its
    /// option.
    /// </summary>
    public Button.ButtonClickedEvent m_thingToDo;
}

public class ScrollListButton : MonoBehaviour
{
    public enum ButtonType
    {
        Action,
        Boolean,
        Float,
        Int
    };
    
    // Is it a Menu to another option, a boolean value, a value change...??
    public ButtonType m_type;
    
    public DevOptions.DevBoolOption m_boolID;
    
    public int m_identifierHash;
    
    public Button m_button;   // inherited set
    public Text m_text;       // inherited set
    public Image m_imageBoolOn; // inherited set
    public Image m_imageBoolOff; // inherited set
    public Text m_valueText; // inherited set
    public Slider m_valueSlider; // inherited set

    public Button.ButtonClickedEvent m_afterClickEvent;
    
    public void InitFromItem( ScrollListItem item )
    {
        m_text.text = item.m_text;
        m_type = item.m_type;
        m_boolID = item.m_boolID;
        m_afterClickEvent = item.m_thingToDo;
        
        // A null identifier gives hash 0, which reaches an option only if one was registered under
        // the int key 0.
        m_identifierHash = ( item.m_identifier == null ) ? 0 : item.m_identifier.GetHashCode();

        FixupType();
    }

    public void FixupType()
    {
        switch( m_type )
        {
            case ButtonType.Action:
            {               
                m_imageBoolOn.gameObject.SetActive( false );
                m_imageBoolOff.gameObject.SetActive( false );
                break;
            }
                
            case ButtonType.Boolean:
            {
                UpdateBoolIcons();
                break;
            }
                
            case ButtonType.Float:
            {
                UpdateFloatValue();
                break;
            }
                
            case ButtonType.Int:
            {
                UpdateIntValue();
                break;
            }
        };
    }
    
    /// <summary>
    /// Set to the clicked row just before its after-click event fires, so code run by that event
    /// can read which row triggered it.
    /// </summary>
    public static ScrollListButton m_listButtonClicked;
    
    /// <summary>
    /// The last slider value this row saw or wrote; Update compares against it to tell a slider
    /// drag from an outside change to the option.
    /// </summary>
    float m_lastFloatSliderValue;
    int m_lastIntSliderValue;
    
    public void Update()
    {
        switch( m_type )
        {
            case ButtonType.Action:
                break;
                
            case ButtonType.Boolean:
                UpdateBoolIcons();
                break;
                
            case ButtonType.Float:
            {
                // If someone changed the slider, set the variable.
                // Otherwise, sync the handling variable w/ the slider value.
                if( m_lastFloatSliderValue != m_valueSlider.value )
                {
                    // The slider moved since last frame, so the value is written through
                    // SetOptionValue, which does nothing for an unregistered hash or an option
                    // with no handlers.
                    float val = m_valueSlider.value;
                    m_lastFloatSliderValue = val;
                    m_valueText.text = val.ToString();
                    
                    BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.SetOptionValue(m_identifierHash, val );
                }
                else
                {
                    // in case a different slider that handles the same thing changed the value.
                    float val = BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.GetOptionValue(m_identifierHash);

                    // Example: another row sets the option to 0.3 while this one last saw 0.7; the
                    // slider jumps to 0.3 here but m_lastFloatSliderValue stays 0.7, so next frame
                    // the first branch writes 0.3 back once and then both agree.
                    if( val != m_lastFloatSliderValue )
                    {
                        m_valueSlider.value = val;
                        m_valueText.text = val.ToString();
                    }
                }


                // As in UpdateFloatValue, a slider for an unregistered identifier has no option
                // data, so its range is left as it is.
                DevOptions.DevTypeOption<float> typeOption = BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.GetOptionData( m_identifierHash );
                
                // Ranges are rechecked every frame, so a min or max changed in the option table
                // after this row was built is picked up.
                if( typeOption != null && ( m_valueSlider.minValue != typeOption.m_min || m_valueSlider.maxValue != typeOption.m_max ) )
                {
                    m_valueSlider.minValue = typeOption.m_min;
                    m_valueSlider.maxValue = typeOption.m_max;
                }
                
                break;
            }
            
            case ButtonType.Int:
            {
                // If someone changed the slider, set the variable.
                // Otherwise, sync the handling variable w/ the slider value.
                if( m_lastIntSliderValue != m_valueSlider.value )
                {
                    int val = (int) m_valueSlider.value;
                    m_lastIntSliderValue = val;
                    m_valueText.text = val.ToString();
                    
                    BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.SetOptionValue(m_identifierHash, val );
                }
                else
                {
                    // For an option with no handlers this returns its stored minimum, and for an
                    // unregistered hash it returns 0.
                    int currentValue = BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.GetOptionValue(m_identifierHash);

                    if( currentValue != m_lastIntSliderValue )
                    {
                        m_valueSlider.value = (float) currentValue;
                        m_valueText.text = currentValue.ToString();
                    }
                }
                
                DevOptions.DevTypeOption<int> typeOption = BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.GetOptionData( m_identifierHash );
                
                if( typeOption != null && ( m_valueSlider.minValue != (float)typeOption.m_min || m_valueSlider.maxValue != (float)typeOption.m_max ) )
                {
                    m_valueSlider.minValue = (float) typeOption.m_min;
                    m_valueSlider.maxValue = (float) typeOption.m_max;
                }
                
                break;
            }
        }
    }

    public void OnClickWrapper()
    {
        m_listButtonClicked = this;

        switch( m_type )
        {
            case ButtonType.Action:
                break;
                
            case ButtonType.Boolean:
            {
                // The toggle goes through the DevOptions singleton, and the icons are refreshed at
                // once rather than on the next Update.
                BRIBERO.Singleton<DevOptions>.Instance.ToggleBoolOption(m_boolID);
                UpdateBoolIcons();
                break;
            }
        }
        
        if( m_afterClickEvent != null )
            m_afterClickEvent.Invoke();
    }
    
    public void UpdateBoolIcons()
    {
        bool isOn = BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(m_boolID);
        m_imageBoolOn.gameObject.SetActive( isOn );
        m_imageBoolOff.gameObject.SetActive( !isOn );
    }
    
    public void UpdateFloatValue()
    {
        float result = BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.GetOptionValue( m_identifierHash );

        DevOptions.DevTypeOption<float> typeOption = BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.GetOptionData( m_identifierHash );

        if( typeOption != null )
        {
            // Range is set before value because a Unity Slider clamps its value to the current min
            // and max.
            m_valueSlider.minValue = typeOption.m_min;
            m_valueSlider.maxValue = typeOption.m_max;
            m_valueSlider.value = result;
            m_valueText.text = result.ToString();
        }
        else
        {
            // No option is registered under this hash, so a 0 to 1 placeholder at 0.5 and "[Not
            // Found]" mark the row.
            m_valueSlider.minValue = 0;
            m_valueSlider.maxValue = 1;
            m_valueSlider.value = 0.5f;
            m_valueText.text = "[Not Found]";
        }
        
        m_valueSlider.wholeNumbers = false;
        // Recording the slider's value here keeps the next Update from taking the initial load for
        // a drag and writing it straight back.
        m_lastFloatSliderValue = m_valueSlider.value;
    }
    
    public void UpdateIntValue()
    {
        int result = BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.GetOptionValue( m_identifierHash );
        
        DevOptions.DevTypeOption<int> typeOption = BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.GetOptionData( m_identifierHash );

        if( typeOption != null )
        {
            m_valueSlider.minValue = typeOption.m_min;
            m_valueSlider.maxValue = typeOption.m_max;
            m_valueSlider.value = result;
            m_valueText.text = result.ToString();
        }
        else
        {
            m_valueSlider.minValue = 0;
            m_valueSlider.maxValue = 1;
            m_valueSlider.value = 0.5f;
            m_valueText.text = "[Not Found]";
        }

        m_valueSlider.wholeNumbers = true;
        // Read after wholeNumbers is on, so the first Update compares against what the slider
        // actually holds.
        m_lastIntSliderValue = (int) m_valueSlider.value;
    }
}
