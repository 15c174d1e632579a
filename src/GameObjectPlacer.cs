using UnityEngine;

/// <summary>
/// Place object
/// </summary>
public class GameObjectPlacer : MonoBehaviour
{
    /// <summary>
    /// Target to assign
    /// </summary>
    [SerializeField]
    private GameObject m_placerTarget;

    /// <summary>
    /// Should this object manage the activity of the target?
    /// </summary>
    [SerializeField]
    private bool m_controlActivity;

    //instance of the target
    private GameObject m_placerTargetInstance;

    //keeps track of the original transformation
    private GameObject m_tempTargetPlaceholderObject;

    //keeps track of the original transformation
    private GameObject m_tempPlaceholderObject;

    /// <summary>
    /// Initialize
    /// </summary>
    private void Awake()
    {
        if (m_placerTarget != null)
        {
            var rect = m_placerTarget.GetComponent<RectTransform>();
            if (rect != null)
            {
                // The placeholder gets a RectTransform whenever the target has one, so
                // AssignTransform can later copy rect fields onto it.
                m_tempTargetPlaceholderObject = new GameObject("PlacerTargetTempObject", typeof(RectTransform));
            }
            else
            {
                m_tempTargetPlaceholderObject = new GameObject("PlacerTargetTempObject");
            }
        }
        var placerRect = GetComponent<RectTransform>();
        if (placerRect != null)
        {
            // This must match this object's transform type, since AssignTransform reads
            // GetComponent<RectTransform> on the target when the source has one.
            m_tempPlaceholderObject = new GameObject("PlacerTempObject", typeof(RectTransform));
        }
        else
        {
            m_tempPlaceholderObject = new GameObject("PlacerTempObject");
        }

        AssignTransform(m_tempPlaceholderObject, gameObject);
    }

    /// <summary>
    /// Assigns the transform of the attached object
    /// </summary>
    /// <param name="target"></param>
    /// <param name="source"></param>
    private void AssignSimpleTransform(Transform target, Transform source)
    {
        target.localPosition = source.localPosition;
        target.localRotation = source.localRotation;
        target.localScale = source.localScale;
        // worldPositionStays is false, so the local values set above are kept under the new
        // parent.
        target.SetParent(source.parent, false);
    }

    /// <summary>
    /// Assigns the rect transform of the attached object
    /// </summary>
    /// <param name="target"></param>
    /// <param name="source"></param>
    private void AssignRectTransform(RectTransform target, RectTransform source)
    {
        // The plain transform is copied first, including the reparent, so the anchor and offset
        // values below are read against the final parent.
        AssignSimpleTransform(target, source);
        target.anchoredPosition = source.anchoredPosition;
        target.anchorMax = source.anchorMax;
        target.anchorMin = source.anchorMin;
        target.offsetMax = source.offsetMax;
        target.offsetMin = source.offsetMin;
        target.pivot = source.pivot;
        target.sizeDelta = source.sizeDelta;
    }

    /// <summary>
    /// Assigns the transform, will try for rect transform first though.
    /// </summary>
    /// <param name="target"></param>
    /// <param name="source"></param>
    private void AssignTransform(GameObject target, GameObject source)
    {
        var sourceRect = source.GetComponent<RectTransform>();

        if (sourceRect != null)
        {
            AssignRectTransform(target.GetComponent<RectTransform>(), sourceRect);
        }
        else
        {
            AssignSimpleTransform(target.transform, source.transform);
        }
    }

    /// <summary>
    /// Set the layer of all the children
    /// </summary>
    /// <param name="target"></param>
    /// <param name="newLayer"></param>
    private void SetLayerRecursively(GameObject target, int newLayer)
    {
        target.layer = newLayer;
        foreach (Transform child in target.transform)
        {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// When enabled, can assign the transform. 
    /// If it is part of the scene, use it, otherwise spawn a duplicate.
    /// </summary>
    private void OnEnable()
    {
        m_tempPlaceholderObject.SetActive(true);
        if (m_placerTarget != null)
        {
            if (m_placerTargetInstance == null)
            {
                // A prefab asset has no valid scene, so it is cloned; a scene object is moved
                // itself and must be put back on disable.
                if (!m_placerTarget.scene.IsValid())
                {
                    m_placerTargetInstance = Instantiate(m_placerTarget);
                }
                else
                {
                    m_placerTargetInstance = m_placerTarget;
                }
            }

            // The target's original transform and layer are saved before it is reset and
            // reparented below.
            AssignTransform(m_tempTargetPlaceholderObject, m_placerTarget);
            m_tempTargetPlaceholderObject.layer = m_placerTarget.layer;

            // The instance is reset to identity and then parented with worldPositionStays false,
            // so it sits at the placeholder's origin.
            m_placerTargetInstance.transform.position = Vector3.zero;
            m_placerTargetInstance.transform.rotation = Quaternion.identity;
            m_placerTargetInstance.transform.localScale = Vector3.one;
            SetLayerRecursively(m_placerTargetInstance, gameObject.layer);
            m_placerTargetInstance.transform.SetParent(m_tempPlaceholderObject.transform, false);
            if (!m_placerTargetInstance.activeInHierarchy)
            {
                // A clone is always shown; the scene object itself is only activated when
                // m_controlActivity is set.
                if (m_placerTargetInstance.GetInstanceID() != m_placerTarget.GetInstanceID())
                {
                    m_placerTargetInstance.SetActive(true);
                }
                else if (m_controlActivity)
                {
                    m_placerTargetInstance.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Restore the transform in the hierarchy.
    /// </summary>
    private void OnDisable()
    {
        if (m_placerTargetInstance != null)
        {
            // Only the scene object is restored to its saved layer, transform and parent; a clone
            // is just hidden and reused on the next enable.
            if (m_placerTargetInstance.GetInstanceID() == m_placerTarget.GetInstanceID())
            {
                SetLayerRecursively(m_placerTargetInstance, m_tempTargetPlaceholderObject.layer);
                AssignTransform(m_placerTargetInstance, m_tempTargetPlaceholderObject);
                m_placerTargetInstance.transform.SetParent(m_tempTargetPlaceholderObject.transform.parent, false);

                if (m_controlActivity && m_placerTargetInstance.activeInHierarchy)
                {
                    m_placerTargetInstance.SetActive(false);
                }
            }
            else
            {
                m_placerTargetInstance.SetActive(false);
            }
        }
        m_tempPlaceholderObject.SetActive(false);
    }
}
