using Utils.Math;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Utils.Math
{
    /// <summary>
    /// Note that this spline ALWAYS starts and ends in the first and last control points
    /// For this, the first and last control points need to be tripled,
    /// Meaning that there needs to be control points: 1 1 1 2 3.
    /// Same applies to the end.
    /// Result: n + 4, where n is the number of control points, and n + 1 sections
    /// </summary>
    [System.Serializable]
    public class CubicUniformBSpline : InterpCurve3D, ILineRendererBuilder
    {
        /// <summary>
        /// Approximating uniform cubic B-spline: in general the curve does not pass through
        /// interior points. The end points are reached by repeating the boundary indices in
        /// SetPoints.
        /// </summary>
        public CubicUniformBSpline(IList<Vector3> controlPoints)
            : base(controlPoints)
        {
        }

        /// <summary>
        /// This is a shared scratch buffer, so concurrent evaluation on one instance would corrupt
        /// it.
        /// </summary>
        private Vector3[] m_tmpPoints = new Vector3[4];

        /// <summary>
        /// The rows of the uniform cubic B-spline basis matrix, grouped by power of u: Mr0 for u³
        /// down to Mr3 for the constant term. The terms omitted below are the zero entries.
        /// </summary>
        private static readonly float[] Mr0 = new float[] { -1.0f / 6.0f, 1.0f / 2.0f, -1.0f / 2.0f, 1.0f / 6.0f };
        private static readonly float[] Mr1 = new float[] { 1.0f / 2.0f, -1.0f, 1.0f / 2.0f, 0.0f };
        private static readonly float[] Mr2 = new float[] { -1.0f / 2.0f, 0.0f, 1.0f / 2.0f, 0.0f };
        private static readonly float[] Mr3 = new float[] { 1.0f / 6.0f, 2.0f / 3.0f, 1.0f / 6.0f, 0.0f };

        /// <summary>
        /// Fills the four points i-2 through i+1 for section i, clamping indices to the ends. Index
        /// 0 also maps to the first point (&lt;= 0), so section 0 starts at the triple-repeated
        /// first point.
        /// </summary>
        private void SetPoints(int i)
        {
            int cp = 0;
            for (int p0i = i - 2; p0i <= i + 1; p0i++)
            {
                if (p0i <= 0)
                {
                    m_tmpPoints[cp++] = m_controlPoints[0];
                }
                else if (p0i >= m_controlPoints.Length)
                {
                    m_tmpPoints[cp++] = m_controlPoints[m_controlPoints.Length - 1];
                }
                else
                {
                    m_tmpPoints[cp++] = m_controlPoints[p0i];
                }
            }
        }

        private Vector3 GetValue(int i, float u)
        {
            SetPoints(i);

            Vector3 val =
                u * u * u * (Mr0[0] * m_tmpPoints[0] + Mr0[1] * m_tmpPoints[1] + Mr0[2] * m_tmpPoints[2] + Mr0[3] * m_tmpPoints[3])
                + u * u * (Mr1[0] * m_tmpPoints[0] + Mr1[1] * m_tmpPoints[1] + Mr1[2] * m_tmpPoints[2])
                + u * (Mr2[0] * m_tmpPoints[0] + Mr2[2] * m_tmpPoints[2])
                + (Mr3[0] * m_tmpPoints[0] + Mr3[1] * m_tmpPoints[1] + Mr3[2] * m_tmpPoints[2]);

            return val;
        }

        private Vector3 GetSlope(int i, float u)
        {
            SetPoints(i);

            Vector3 val =
                3.0f * u * u * (Mr0[0] * m_tmpPoints[0] + Mr0[1] * m_tmpPoints[1] + Mr0[2] * m_tmpPoints[2] + Mr0[3] * m_tmpPoints[3])
                + 2.0f * u * (Mr1[0] * m_tmpPoints[0] + Mr1[1] * m_tmpPoints[1] + Mr1[2] * m_tmpPoints[2])
                + (Mr2[0] * m_tmpPoints[0] + Mr2[2] * m_tmpPoints[2]);

            return val;
        }

        /// <summary>
        /// Maps t onto Length + 1 sections. At t = 1, i equals Length + 1 and u = 0, which evaluates
        /// with all four points clamped to the last point, giving exactly that point.
        /// </summary>
        public override Vector3 GetValueAt(float t)
        {
            float delta = t * (m_controlPoints.Length + 1);

            int i = ((int)delta);
            delta = delta - i;

            return GetValue(i, delta);
        }
        /// <summary>
        /// This is the slope with respect to u, not t; multiply by Length + 1 to get d/dt.
        /// </summary>
        public override Vector3 GetSlopeAt(float t)
        {
            float delta = t * (m_controlPoints.Length + 1);

            int i = ((int)delta);
            delta = delta - i;

            return GetSlope(i, delta);
        }

        public void SetLineRendererVertices(LineRenderer lr)
        {
            SetLineRendererVertices(lr, 10);
        }
        /// <summary>
        /// This uses the same sampling as the Bézier version: subdivisionFactor points per span
        /// plus one closing vertex.
        /// </summary>
        public void SetLineRendererVertices(LineRenderer lr, int subdivisionFactor)
        {
            int endIndex = m_controlPoints.Length - 1;
            int vertexCount = endIndex * subdivisionFactor + 1;
            float lastVertexIndex = vertexCount - 1.0f;
            lr.SetVertexCount(vertexCount);
            for (int i = 0; i < vertexCount; i++)
            {
                lr.SetPosition(i, GetValueAt(i / lastVertexIndex));
            }
        }
    }
}
