/*
 * Evaluates a uniform Catmull-Rom spline through the given points. The constructor pads the list
 * with one mirrored point at each end, so the curve runs from the first original point to the
 * last. Each section between neighbouring original points uses four consecutive stored points.
 * GetValueAt and GetSlopeAt divide t in [0,1] evenly among the sections, so each section gets an
 * equal share of t regardless of its length.
 */
using Utils.Math;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Utils.Math
{
    /// <summary>
    /// All the control points MUST lie on the line
    /// </summary>
    [System.Serializable]
    public class CatmullRomSpline : InterpCurve3D, ILineRendererBuilder
    {
        public CatmullRomSpline(IList<Vector3> controlPoints)
            : base(CreateExtraStartControlPoint(controlPoints),
                   controlPoints,
                   CreateExtraEndControlPoint(controlPoints))
        {
        }

        protected static Vector3 CreateExtraStartControlPoint(IList<Vector3> controlPoints)
        {
            // A single point is repeated as its own padding.
            if (controlPoints.Count < 2)
            {
                return controlPoints[0];
            }
            else
            {
                // Reflects the second point through the first: (0,0,0) and (1,0,0) give (-1,0,0),
                // so the start tangent follows the first segment.
                return controlPoints[0] + (controlPoints[0] - controlPoints[1]);
            }
        }

        protected static Vector3 CreateExtraEndControlPoint(IList<Vector3> controlPoints)
        {
            if (controlPoints.Count < 2)
            {
                return controlPoints[0];
            }
            else
            {
                return controlPoints[controlPoints.Count - 1] +
                    (controlPoints[controlPoints.Count - 1] -
                     controlPoints[controlPoints.Count - 2]);
            }
        }

        public override Vector3 GetValueAt(float t)
        {
            // n original points become n + 2 stored points and n - 1 sections. With 5 points there
            // are 4 sections, so t = 0.6 gives currentTime 2.4, section 2 and u = 0.4. The Min
            // clamp keeps t = 1 in the last section with u = 1 instead of reading past the array.
            int numSections = m_controlPoints.Length - 3;
            float currentTime = t * numSections;
            int currIndex = Mathf.Min((int)currentTime, numSections - 1);
            float u = currentTime - currIndex;

            Vector3 p0 = m_controlPoints[currIndex + 0];
            Vector3 p1 = m_controlPoints[currIndex + 1];
            Vector3 p2 = m_controlPoints[currIndex + 2];
            Vector3 p3 = m_controlPoints[currIndex + 3];

            // At u = 0 this gives p1 and at u = 1 it gives p2, so each section joins its two inner
            // points.
            Vector3 result = 0.5f *
                ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u) // Cubic
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) // Quadratic
                + (-p0 + p2) * u // Linear
                + 2.0f * p1); // Constant

            return result;
        }
        public override Vector3 GetSlopeAt(float t)
        {
            int numSections = m_controlPoints.Length - 3;
            float currentTime = t * numSections;
            int currIndex = Mathf.Min((int)currentTime, numSections - 1);
            float u = currentTime - currIndex;

            Vector3 p0 = m_controlPoints[currIndex + 0];
            Vector3 p1 = m_controlPoints[currIndex + 1];
            Vector3 p2 = m_controlPoints[currIndex + 2];
            Vector3 p3 = m_controlPoints[currIndex + 3];

            // Derivative of the value formula with respect to the section's u, not the global t;
            // multiply by numSections for d/dt.
            Vector3 slope = 1.5f *
                (-p0 + 3f * p1 - 3f * p2 + p3) * (u * u) // Quadratic
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u // Linear
                + 0.5f * p2 - 0.5f * p0; // Constant

            return slope;
        }

        public override float GetArcLength()
        {
            // Skips both padding points; with the base implementation it sums the straight
            // distances between original points, not the curve length.
            return GetArcLengthBetweenControlPoints(1, m_controlPoints.Length - 2);
        }


        public void SetLineRendererVertices(LineRenderer lr)
        {
            SetLineRendererVertices(lr, 10);
        }
        public void SetLineRendererVertices(LineRenderer lr, int subdivisionFactor)
        {
            // Ten vertices per section plus the last point: 5 original points at factor 10 give 41
            // vertices.
            int endIndex = m_controlPoints.Length - 3;
            int vertexCount = endIndex * subdivisionFactor + 1;
            lr.SetVertexCount(vertexCount);
            for (int i = 0; i < vertexCount; i++)
            {
                lr.SetPosition(i, GetValueAt((float)i / (vertexCount - 1)));
            }
        }


        /// <summary>
        /// Draws 20 white chords over the whole curve, then a blue line along the unnormalized
        /// slope at t, so that line's length shows the local speed.
        /// </summary>
        public void GizmoDraw(float t)
        {
            Gizmos.color = Color.white;
            Vector3 last = GetValueAt(0f);
            {
                const int ARC_LENGTH_SUBDIVISIONS = 20;
                for (int i = 1; i <= ARC_LENGTH_SUBDIVISIONS; i++)
                {
                    float normalizedTime = ((float)i) / ARC_LENGTH_SUBDIVISIONS;
                    Vector3 pos = GetValueAt(normalizedTime);
                    Gizmos.DrawLine(pos, last);
                    last = pos;
                }
            }
            Gizmos.color = Color.blue;
            Vector3 currentPosition = GetValueAt(t);
            Gizmos.DrawLine(currentPosition, currentPosition + GetSlopeAt(t));
        }
    }
}
