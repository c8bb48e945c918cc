/*
 * Previews a curve through child control points as scene gizmos, and subclasses choose the curve
 * type through CreateInterpCurve. Start and OnDrawGizmos each copy every control point's cached
 * position into an array and build a new curve from it. OnDrawGizmos then draws the curve as gray
 * segments. After each DRAW_TANGENT_DISTANCE of travelled length it adds a short green tangent.
 * GatherAllChildren refills m_controlPoints from the child CurveDesignerControlPoint components.
 */
using Utils.Math;
using UnityEngine;
using System.Collections;

public abstract class CurveDesigner : MonoBehaviour {
    protected const float DRAW_TANGENT_DISTANCE = 20f;

    public CurveDesignerControlPoint[] m_controlPoints;
    protected InterpCurve3D m_interpCurve;

    void Start()
    {
        Vector3[] positions = new Vector3[m_controlPoints.Length];
        for (int i = 0; i < m_controlPoints.Length; i++)
        {
            // Relies on each control point's Awake having cached its position; Unity runs Awake
            // before Start.
            positions[i] = m_controlPoints[i].m_cachedPosition;
        }
        m_interpCurve = CreateInterpCurve(positions);
    }

    void OnDrawGizmos()
    {
        Vector3[] positions = new Vector3[m_controlPoints.Length];
        for (int i = 0; i < m_controlPoints.Length; i++)
        {
            // A missing entry rebuilds the array from the children and stops the loop, so the
            // remaining positions stay at Vector3.zero for this pass.
            if (m_controlPoints[i] == null)
            {
                GatherAllChildren();
                break;
            }
            positions[i] = m_controlPoints[i].m_cachedPosition;
        }

        m_interpCurve = CreateInterpCurve(positions);

        Gizmos.color = Color.gray;
        const int SUBDIVISIONS = 10;
        int endIndex = m_controlPoints.Length - 1;
        // Ten segments per control-point interval: 4 points give 3 * 10 + 1 = 31 vertices, sampled
        // at t = v / 30.
        int vertexCount = endIndex * SUBDIVISIONS + 1;
        float lastVertexIndex = vertexCount - 1.0f;
        Vector3 v0 = m_interpCurve.GetValueAt(0);
        Vector3 v1 = Vector3.zero;
        // Starting at float.MaxValue makes the first segment exceed the threshold, so a tangent
        // appears at the first sampled vertex.
        float accum = float.MaxValue;
        for (int v = 1; v < vertexCount; v++)
        {
            float delta = v / lastVertexIndex;
            v1 = m_interpCurve.GetValueAt(delta);
            Gizmos.DrawLine(v0, v1);
            accum += Vector3.Distance(v0, v1);
            v0 = v1;

            if (accum > DRAW_TANGENT_DISTANCE)
            {
                Gizmos.color = Color.green;

                // Normalizing makes every tangent marker 12 units long, whatever the curve's
                // parameter speed at delta.
                Vector3 slope = m_interpCurve.GetSlopeAt(delta).normalized;
                Gizmos.DrawLine(v0, v0 + slope * 12f);

                accum = 0f;
                Gizmos.color = Color.gray;
            }
        }
    }
    public void GatherAllChildren()
    {
        if (transform.GetComponentsInChildren<CurveDesignerControlPoint>() != null)
        {
            CurveDesignerControlPoint[] controlPoints = transform.GetComponentsInChildren<CurveDesignerControlPoint>();

            m_controlPoints = new CurveDesignerControlPoint[controlPoints.Length];
            for (int i = 0; i < controlPoints.Length; i++)
            {
                // Children are renamed CP_00, CP_01 and so on, in the order
                // GetComponentsInChildren returns them, which is also their order in
                // m_controlPoints.
                controlPoints[i].name = string.Format("CP_{0:00}", i);
                m_controlPoints[i] = controlPoints[i];
            }
        }
    }

    protected abstract InterpCurve3D CreateInterpCurve(System.Collections.Generic.IList<Vector3> positions);
}
