/*
 * Publishes itself as Instance in Start; until then Instance is null.
 */
using UnityEngine;

public class CashManager : MonoBehaviour
{
    static CashManager m_instance; 

    public static CashManager Instance { get { return m_instance; } }

    void Start()
    {
        m_instance = this;
    }
}
