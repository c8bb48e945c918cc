/*
 * Each frame, if m_subject lies inside this transform's unit box, sets the material color by how
 * far along local z the subject is; outside the box, the color keeps its last value.
 */
using UnityEngine;

public class MaterialColorTransition : MonoBehaviour
{
	public Material m_material;
	public Color m_colorFrom, m_colorTo;
	public Transform m_subject;
	public Mesh m_gizmoBoundsMesh;
	public bool m_hideGizmos;

	bool IsPointWithinTransform(Transform t, Vector3 point, out float zValueNormalized)
	{
		Vector3 ptInNewSpace = t.InverseTransformPoint(point);
		// Local z from -0.5 to 0.5 maps to 0 to 1.
		zValueNormalized = Mathf.Clamp01(ptInNewSpace.z + 0.5f);
		// The bounds are strict, so a point exactly on a face counts as outside.
		return ptInNewSpace.x < 0.5f && ptInNewSpace.x > -0.5f
			&& ptInNewSpace.y < 0.5f && ptInNewSpace.y > -0.5f
			&& ptInNewSpace.z < 0.5f && ptInNewSpace.z > -0.5f;
	}

	void Update()
	{
		float t;
		if (IsPointWithinTransform(this.transform, m_subject.position, out t))
		{
			m_material.color = Color.Lerp(m_colorFrom, m_colorTo, t);
		}
	}

	void OnDrawGizmos()
	{
		if (!m_hideGizmos)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireMesh(m_gizmoBoundsMesh, transform.position, transform.rotation, transform.localScale);
		}
	}
}
