/*
 * Each frame sets _FallOff to 18 minus 20 times d squared, where d is the cosine between the up
 * axis and the camera direction: 18 side-on, -2 along the axis, 13 at d 0.5.
 */
using UnityEngine;

public class BeamLight_facingBrightness : MonoBehaviour
{

	private float m_fallOff;
	private Renderer m_rend;
	public Camera m_mainCamera;

	// Use this for initialization
	void Start ()
	{
		m_rend = this.GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update ()
	{	
		Vector3 cameraPosition = ((m_mainCamera.transform.position - this.transform.position).normalized);
		m_fallOff = Vector3.Dot( this.transform.up, cameraPosition );
		m_fallOff *= m_fallOff;
		m_fallOff = 18f + ( -20f * m_fallOff );
		m_rend.material.SetFloat("_FallOff",m_fallOff);
	}
}
