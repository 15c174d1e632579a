/*
 * Scales one rendering feature to Unity's current quality level: a planar reflection, or a camera
 * drawing into a square render texture shown on its parent's mesh, plus optional antialiasing that
 * is on at every level but 0. Awake picks the mode from the components present, with reflection
 * taking precedence, and then applies the current level once; UpdateQuality must be called again
 * to follow later changes.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class DynamicQuality : MonoBehaviour
{
		Antialiasing m_antiAliasing;
		Camera m_camera;
		PlanarRealtimeReflection m_reflections;

		[SerializeField]
		int m_defaultTexRes;

		[SerializeField]
		bool m_isRenderTexture;
		Material m_targetMaterial;
		MeshRenderer m_renderer;

		[SerializeField]
		Material m_defaultMaterial;
		[SerializeField]
		Material m_fallbackMaterial;

		void Awake ()
		{
				if (GetComponent<Antialiasing> () != null) {
						m_antiAliasing = GetComponent<Antialiasing> ();
				}

				if (GetComponent<PlanarRealtimeReflection> () != null) {
						m_renderer = GetComponent<MeshRenderer> ();
						m_reflections = GetComponent<PlanarRealtimeReflection> ();

				} else if (GetComponent<Camera> () != null && m_isRenderTexture) {
						m_camera = GetComponent<Camera> ();
						m_renderer = m_camera.transform.parent.GetComponent<MeshRenderer> ();
						// Renderer.material returns this renderer's own material instance, so
						// setting its mainTexture later affects only this mesh.
						m_targetMaterial = m_renderer.material;
				}

				UpdateQuality ();
		}

		public void SetRenderTexture (bool rt)
		{
				// Switches to camera mode without applying it; the next UpdateQuality call
				// rebuilds the texture, and only when no reflection component was found.
				m_isRenderTexture = rt;

				m_camera = GetComponent<Camera> ();
				m_renderer = m_camera.transform.parent.GetComponent<MeshRenderer> ();
				m_targetMaterial = m_renderer.material;
		}

		public void UpdateQuality ()
		{
				int level = QualitySettings.GetQualityLevel ();

				if (m_antiAliasing != null) {
						switch (level) {
						case 0:
								m_antiAliasing.enabled = false;
								break;
						default:
								m_antiAliasing.enabled = true;
								break;
						}
				}

				if (m_reflections != null) {
						switch (level) {
						// Levels 4, 3 and 2 give 384, 256 and 128 pixel reflections; levels 1 and
						// 0 turn reflections off and swap in the fallback material, and higher
						// levels change nothing.
						case 4:
								m_reflections.enabled = true;
								m_reflections.m_TextureResolution = 384;
								m_reflections.m_blurSize = 2;
								m_renderer.material = m_defaultMaterial;
								break;
						case 3:
								m_reflections.enabled = true;
								m_reflections.m_TextureResolution = 256;
								m_reflections.m_blurSize = 1;
								m_renderer.material = m_defaultMaterial;
								break;
						case 2:
								m_reflections.enabled = true;
								m_reflections.m_TextureResolution = 128;
								m_reflections.m_blurSize = 1;
								m_renderer.material = m_defaultMaterial;
								break;
						case 1:
								m_reflections.enabled = false;
								m_renderer.material = m_fallbackMaterial;
								break;
						case 0:
								m_reflections.enabled = false;
								m_renderer.material = m_fallbackMaterial;
								break;
						}

				} else if (m_camera != null) {				
						RenderTexture targetTexture = null;
						// The old texture is detached from the camera and released before a
						// replacement is made at the new size.
						if (m_camera.targetTexture != null) {
								targetTexture = m_camera.targetTexture;
								m_camera.targetTexture = null;
								targetTexture.Release ();
						}
						
						int texRes = m_defaultTexRes;

						// Sizes scale m_defaultTexRes, e.g. 512 gives 512, 384, 256 and 128 at
						// levels 4 to 1; level 0 turns off camera and renderer but still allocates
						// a full-size texture.
						switch (level) {
						case 4:
								m_camera.enabled = true;
								m_renderer.enabled = true;
								break;
						case 3:
								m_camera.enabled = true;
								m_renderer.enabled = true;
								texRes = (int)((float)texRes * 0.75f);
								break;
						case 2:
								m_camera.enabled = true;
								m_renderer.enabled = true;
								texRes = (int)((float)texRes * 0.5f);
								break;
						case 1:
								m_camera.enabled = true;
								m_renderer.enabled = true;
								texRes = (int)((float)texRes * 0.25f);
								break;
						case 0:
								m_camera.enabled = false;
								m_renderer.enabled = false;
								break;
						}
						targetTexture = new RenderTexture (texRes, texRes, 24);
						m_camera.targetTexture = targetTexture;
						m_targetMaterial.mainTexture = targetTexture;
				}
		}
}
