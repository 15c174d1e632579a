/*
 * Lets other code fire a button's click listeners as if clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClick : MonoBehaviour
{
    public Button m_button;

    public void ClickButton()
    {
        m_button.onClick.Invoke();
    }
}
