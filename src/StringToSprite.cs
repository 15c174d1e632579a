using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;

// Given a lookup table mapping string -> Image reference, one can index sprites from images via
// a helper method.
public class StringToSprite : BaseBehavior
{
    [SerializeField]
    Dictionary<string, Image> m_lookup;

    // We'll copy the found sprite onto this image. It isn't required.
    [SerializeField]
    Image m_target;

    /// <summary>
    /// Looks up an Image in the internal lookup table by the specified `identifier`, and returns the
    /// sprite that this image has been set to. If no image was found with the given identifier,
    /// null will be returned.
    /// </summary>
    public Sprite FindSprite(string identifier)
    {
        Sprite result = null;
        Image foundImage = null;
        // TryGetValue leaves foundImage null when the key is missing, so an unknown identifier
        // yields a null sprite rather than throwing.
        m_lookup.TryGetValue(identifier, out foundImage);
        result = foundImage == null ? null : foundImage.sprite;
        return result;
    }

    /// <summary>
    /// Looks up an Image in the internal lookup table by the specified `identifier`. The sprite that
    /// this image has been set to will be copied to the configured `m_target` (if an Image reference
    /// has been configured as the target).
    ///
    /// If no Image was found with the given identifier, none of the rules above will apply.
    /// </summary>
    public void SetSprite(string identifier)
    {
        // With no target configured the lookup is skipped entirely.
        if (m_target != null)
        {
            // An unknown identifier still assigns null here, clearing whatever sprite the target
            // showed before.
            Sprite sprite = FindSprite(identifier);
            m_target.sprite = sprite;
        }
    }
}
