/*
 * On Awake, creates a copy of the shared-data prefab as a sibling of this object and names it
 * SharedData.
 */
using UnityEngine;

using BRIBERO;
using BRIBERO.XML;

using Zenject;

public class SharedDataAdapter : MonoBehaviour
{
    [SerializeField]
    private GameObject m_sharedDataPrefab = null;

    void Awake()
    {
        GameObject instance = GameObject.Instantiate(m_sharedDataPrefab);
        instance.transform.parent = transform.parent;
        instance.name = "SharedData";
    }
}
