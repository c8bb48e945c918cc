/*
 * Marks a control point for CurveDesigner: it caches its transform position on Awake and on every
 * gizmo pass, and draws a sphere in m_color there.
 */
using UnityEngine;

public class CurveDesignerControlPoint : MonoBehaviour {
    [HideInInspector]
    public Vector3 m_cachedPosition;
    public Color m_color = Color.red;

    void Awake()
    {
        m_cachedPosition = transform.position;
    }

    void OnDrawGizmos()
    {
        m_cachedPosition = transform.position;
        Gizmos.color = m_color;
        Gizmos.DrawSphere(m_cachedPosition, 2.5f);
    }

    public void DuplicateSelf()
    {
    }

    public void RemoveSelf()
    {
    }
}
