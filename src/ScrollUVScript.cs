using UnityEngine;

public class ScrollUVScript : MonoBehaviour {

    public float m_scollSpeed;
    public MeshRenderer m_renderer;

	// Use this for initialization
	void Start () {
        m_renderer = GetComponent<MeshRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
        // The offset grows without bound. Texture wrapping makes it repeat.
        float offset = Time.time * m_scollSpeed;
        // The materials property returns instanced copies, so this material change affects this
        // renderer only.
        m_renderer.materials[0].SetTextureOffset( "_MainTex", new Vector2( offset, 0));
	}
}
