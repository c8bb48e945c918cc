/*
 * Each LateUpdate, offsets this object from its starting local position by the reference's
 * horizontal position in parent space, keeping its height.
 */
using UnityEngine;

public class ObtainDistanceTo : MonoBehaviour
{
	public Transform m_refPos;	
	private Vector3 m_startPos;

	void Start()
	{
		m_startPos = transform.localPosition;
	}

	void LateUpdate()
	{
		var localRefPos  = transform.parent.InverseTransformPoint(m_refPos.position);
		transform.localPosition = m_startPos + new Vector3(localRefPos.x, 0f, localRefPos.z);
	}
}
