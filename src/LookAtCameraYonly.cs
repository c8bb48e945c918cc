/*
 * Each LateUpdate, turns this object toward the camera at its own height, so it rotates only about
 * the vertical axis.
 */
using UnityEngine;

public class LookAtCameraYonly : MonoBehaviour
{
	public Transform cameraToLookAt;

	void LateUpdate()
	{
		var v = cameraToLookAt.transform.position - transform.position;
		v.x = v.z = 0.0f;
		transform.LookAt(cameraToLookAt.transform.position - v);
	}
}
