/*
 * Lets a UI action invoke the CostumeDesignerPopup's m_commonGoToRehearsal event, finding the
 * popup in the scene if none was assigned.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FindCostumeDesigner : MonoBehaviour
{
    public CostumeDesignerPopup m_CostumeDesignerPopup;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void GoToDressRehearsal()
    {
        if(m_CostumeDesignerPopup == null)
        {
            m_CostumeDesignerPopup = FindObjectOfType<CostumeDesignerPopup>();
        }
        m_CostumeDesignerPopup.m_commonGoToRehearsal.Invoke();
    }
}
