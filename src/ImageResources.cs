/*
 * Builds a two-level sprite lookup, keyed by set name and then image name, from the
 * inspector-assigned sets on Start. It exposes the lookup through a static instance, and
 * TryGetImage finds nothing until Start has filled the tables.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ImageResources : MonoBehaviour
{
    static ImageResources m_instance;
    public static ImageResources Instance
    {
        get
        {
            return m_instance;
        }
    }

    [SerializeField]
    List<ImageResourceSet> m_ResourceSets;

    private Dictionary<string, Dictionary<string, Sprite>> m_resourcesDic = new Dictionary<string, Dictionary<string, Sprite>>();

    private void Start()
    {
        // The instance is published before the tables are filled. A repeated set name, or a
        // repeated image name within a set, makes Dictionary.Add throw and stops the build
        // partway.
        m_instance = this;

        foreach ( ImageResourceSet set in m_ResourceSets ) {
            Dictionary<string, Sprite> imagesDic = new Dictionary<string, Sprite>();
            m_resourcesDic.Add( set.SetName, imagesDic );

            foreach ( ImageResource resource in set.Resources ) {
                imagesDic.Add( resource.Name, resource.Sprite );
            }
        }
    }

    /// <summary>
    /// This returns false with a null sprite when either level misses, for example a known set with
    /// an unknown image name.
    /// </summary>
    public bool TryGetImage ( string setName, string imageName, out Sprite result )
    {
        Dictionary<string, Sprite> set = null;
        if ( m_resourcesDic.TryGetValue ( setName, out set ) ) {
            Sprite image = null;
            if ( set.TryGetValue ( imageName, out image ) ) {
                result = image;
                return true;
            }
        }

        result = null;
        return false;
    }
}
