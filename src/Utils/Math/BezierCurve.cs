/*
 * Evaluates one Bezier curve whose degree is one less than the number of control points, so every
 * point influences every t. It weights each point with MathUtils.BernsteinPolynomial and can fill
 * a LineRenderer with evenly spaced t samples.
 */
using Utils.Math;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Utils.Math
{
    [System.Serializable]
    public class BezierCurve : InterpCurve3D, ILineRendererBuilder
    {
        public BezierCurve(IList<Vector3> controlPoints)
            : base(controlPoints)
        {
        }

        public override Vector3 GetValueAt(float t)
        {
            int end = m_controlPoints.Length - 1;
            Vector3 val = Vector3.zero;
            for (int i = 0; i <= end; i++)
            {
                // With 4 points, end is 3, so each evaluation sums all 4 weighted points.
                val += MathUtils.BernsteinPolynomial(i, end, t) * m_controlPoints[i];
            }
            return val;
        }
        public override Vector3 GetSlopeAt(float t)
        {
            int end = m_controlPoints.Length - 1;
            int endSlope = end - 1;
            Vector3 val = Vector3.zero;
            for (int i = 0; i <= endSlope; i++)
            {
                val += MathUtils.BernsteinPolynomial(i, endSlope, t) * (m_controlPoints[i + 1] - m_controlPoints[i]);
            }
            // Uses differences of neighbouring points, weighted one degree lower and scaled by the
            // degree; with 4 points this is 3 times a sum over 3 differences.
            return end * val;
        }

        public void SetLineRendererVertices(LineRenderer lr)
        {
            SetLineRendererVertices(lr, 10);
        }
        public void SetLineRendererVertices(LineRenderer lr, int subdivisionFactor)
        {
            int endIndex = m_controlPoints.Length - 1;
            // Vertex count grows with the number of points, not with curve length: 4 points at
            // factor 10 give 31 vertices.
            int vertexCount = endIndex * subdivisionFactor + 1;
            // The divisor is vertexCount - 1, so the last vertex samples t = 1 exactly.
            float lastVertexIndex = vertexCount - 1.0f;
            lr.SetVertexCount(vertexCount);
            for (int i = 0; i < vertexCount; i++)
            {
                lr.SetPosition(i, GetValueAt(i / lastVertexIndex));
            }
        }
    }
}
