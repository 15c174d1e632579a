// Stand-in for the PlanarRealtimeReflection effect: a plain holder of its settings; nothing is rendered.
using UnityEngine;

/// <summary>Renders a mirrored view of the scene into a texture for a reflective floor.</summary>
public class PlanarRealtimeReflection : MonoBehaviour
{
	public int m_TextureResolution = 512;
	public float m_blurSize = 1;
}
