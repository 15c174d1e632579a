/*
 * Switches sets of GameObjects on and off to show the ones assigned to the current dance type,
 * then re-runs localization on listed DynamicLocalize components. SetDance also stores the dance
 * so I2DanceName can append its display name.
 */
using System.Collections.Generic;
using UnityEngine;
using FullSerializer;
using FullInspector;

public class EnableBasedOnDance : BaseBehavior
{
    /// <summary>
    /// One inspector entry linking a dance type to the objects that belong to it; several entries
    /// may share a dance type.
    /// </summary>
    [System.Serializable]
    private class DanceObjects
    {
        public DanceScript.DanceType danceType;
        public GameObject[] objects;
    }

    ///////////////////
    // Serialized data

    [SerializeField]
    private List<DanceObjects> m_danceObjects;

    [SerializeField]
    private List<DynamicLocalize> m_localizeObjects;

    private DanceScript.DanceType m_danceType;

    public void SetDance(DanceScript.DanceType danceType)
    {
        m_danceType = danceType;
        if (m_danceObjects != null)
        {
            // Everything for other dances is switched off before the selected dance's objects are
            // switched on, so an object listed under both ends up active.
            foreach (DanceObjects _combo in m_danceObjects)
            {
                if (_combo.danceType != danceType)
                {
                    for(int objIndex=0;objIndex < _combo.objects.Length;objIndex++)
                    {
                        if(_combo.objects[objIndex] != null)
                        {
                            _combo.objects[objIndex].SetActive(false);
                        }
                    }
                }
            }
            foreach (DanceObjects _combo in m_danceObjects)
            {
                if (_combo.danceType == danceType)
                {
                    for(int objIndex=0;objIndex < _combo.objects.Length;objIndex++)
                    {
                        if(_combo.objects[objIndex] != null)
                        {
                            _combo.objects[objIndex].SetActive(true);
                        }
                    }
                }
            }
        }

        // m_danceType is already updated here, so I2DanceName reports the new dance if it is
        // called while these objects translate.
        if (m_localizeObjects != null)
        {
            foreach (DynamicLocalize _localizeObject in m_localizeObjects)
            {
                _localizeObject.DoTranslation();
            }
        }
    }


    /// <summary>
    /// Ignores variable and appends the name of the dance last passed to SetDance, or the enum's
    /// default value before any call.
    /// </summary>
    public void I2DanceName(string variable, System.Text.StringBuilder builder)
    {
        string danceName = DanceScript.DanceToDanceName(m_danceType);
        builder.Append(danceName);
    }
}
