/*
 * Shows a glyph texture on the second material slot of this object's renderer. Start adds a copy
 * of the first material when the renderer has fewer than two. Update and LateUpdate then write
 * m_glyphTexture into slot one each frame, so a new texture shows on that frame.
 */
using UnityEngine;

public class TextGlyph : MonoBehaviour 
{
    public Texture  m_glyphTexture = null;

    private void Start()
    {
        Renderer renderer = this.GetComponent<Renderer>();

        if(renderer != null)
        {
            // With one material, keeps it and appends a copy of it as the second slot.
            if(renderer.materials.Length < 2)
            {
                renderer.materials = new Material[]
                {
                    renderer.materials[0],
                    new Material(renderer.materials[0])
                };
            }

            renderer.materials[1].mainTexture = m_glyphTexture;
        }
    }

    private void Update()
    {
        Renderer renderer = this.GetComponent<Renderer>();

        if(renderer != null)
        {
            renderer.materials[1].mainTexture = m_glyphTexture;
        }
    }

    private void LateUpdate()
    {
        Renderer renderer = this.GetComponent<Renderer>();

        if(renderer != null)
        {
            renderer.materials[1].mainTexture = m_glyphTexture;
        }
    }
}
