using UnityEngine;

public class ButtonParticleEmitterSize : MonoBehaviour {

	private float m_buttonWidth;
	private float m_buttonHeight;
	// Use this for initialization
	void Start () {
		m_buttonWidth = GetComponentInParent<RectTransform> ().rect.width;
		m_buttonHeight = GetComponentInParent<RectTransform> ().rect.height;
		// Scales the particle emitter to 75% of the parent rect, so the particles stay inside the
		// button.
		gameObject.GetComponent<ParticleSystem>().transform.localScale = new Vector3 (m_buttonWidth * 0.75f, m_buttonHeight * 0.75f, 1.0f);
	}
	
	// Update is called once per frame
	void Update () {

	}
}
