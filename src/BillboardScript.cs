/*
 * Each frame turns the object to the camera's heading around the vertical axis only, dropping
 * pitch and roll.
 */
using UnityEngine;
using BRIBERO;


public class BillboardScript : MonoBehaviour
{
	public Camera m_camera;


	void Update()
	{
		Vector3 angles = Quaternion.LookRotation(m_camera.transform.forward).eulerAngles;
		this.transform.rotation = Quaternion.Euler(0f, angles.y, 0f);
	}

}
