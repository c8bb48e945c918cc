/*
 * Each frame, if m_subject is inside this object's box, sets the global fog colour between
 * m_colorFrom and m_colorTo by the subject's local x; outside the box, fog keeps its last colour.
 */
using UnityEngine;

public class FogTransition : MonoBehaviour
{
	public Color m_colorFrom;
	public Color m_colorTo;
	public Transform m_subject;
	public Mesh m_gizmoBoundsMesh;
    public bool m_hideGizmos;

	/// <summary>
	/// The box is the unit cube centred on the transform, so it follows its scale and rotation;
	/// local x 0.25 gives interpX 0.75.
	/// </summary>
	private bool IsPointWithinTransform(Transform t, Vector3 point, out float interpX)
	{
		Vector3 localPos = t.InverseTransformPoint(point);
		interpX = Mathf.Clamp01(localPos.x + 0.5f);

		return localPos.x < 0.5f && localPos.x > -0.5f
				&& localPos.y < 0.5f && localPos.y > -0.5f
				&& localPos.z < 0.5f && localPos.z > -0.5f;
	}

	void Update()
	{
		float curInterpValue;
		if (IsPointWithinTransform(transform, m_subject.position, out curInterpValue))
		{
			RenderSettings.fogColor = Color.Lerp(m_colorFrom, m_colorTo, curInterpValue); 
				
		}
	}

    void OnDrawGizmos()
    {
        if (!m_hideGizmos)
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawWireMesh(m_gizmoBoundsMesh, transform.position, transform.rotation, transform.localScale);
        }
    }
}
