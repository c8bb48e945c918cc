/*
 * Each frame, turns this object so its forward opposes the main camera's view direction and its up
 * matches the camera's.
 */
using UnityEngine;

public class CameraFacing : MonoBehaviour 
{
	private Camera m_camera;

	void Start () 
	{
		if (null == m_camera)
		{
			m_camera = Camera.main;
		}
	}

	void Update () 
	{
		transform.LookAt(transform.position + m_camera.transform.rotation * Vector3.back, 
			m_camera.transform.rotation * Vector3.up);
	}
}
