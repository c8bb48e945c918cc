/*
 * Base for curves evaluated over t in [0,1]. It owns a copy of the control positions in
 * m_controlPoints and leaves GetValueAt and GetSlopeAt to subclasses. The three constructors fill
 * that array in different ways: from one list, from a list framed by an extra first and last
 * point, or from several lists joined in order. All three go through
 * SetControlPointsStartingAtIndex. The arc-length helpers sum GetArcLengthToNextControlPoint over
 * index ranges; by default that is the straight distance between neighbouring points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Utils.Math
{
    [System.Serializable]
    public abstract class InterpCurve3D
    {
        /// <summary>
        /// Subclasses read this array directly; it is sized once per constructor and holds Vector3
        /// values copied from the caller's list, so later edits to that list do not affect the
        /// curve.
        /// </summary>
        protected Vector3[] m_controlPoints;

        public InterpCurve3D(IList<Vector3> controlPoints)
        {
            m_controlPoints = new Vector3[controlPoints.Count];
            SetControlPointsStartingAtIndex(controlPoints, 0);
        }
        /// <summary>
        /// Use this constructor when you want to insert a first and last
        /// control point
        /// </summary>
        public InterpCurve3D(Vector3 firstCP,
                             IList<Vector3> controlPoints,
                             Vector3 lastCP)
        {
            // Two extra slots: index 0 takes firstCP, index Length - 1 takes lastCP, and the list
            // fills indices 1 through Count.
            m_controlPoints = new Vector3[controlPoints.Count + 2];
            m_controlPoints[0] = firstCP;
            m_controlPoints[m_controlPoints.Length - 1] = lastCP;
            SetControlPointsStartingAtIndex(controlPoints, 1);
        }
        public InterpCurve3D(IList<IList<Vector3>> controlPoints)
        {
            // Two passes: the first sums the counts to size the array, and the second copies each
            // inner list right after the previous one. Lists of 2 and 3 points give 5 slots, with
            // the second list starting at index 2.
            int totalCPs = 0;
            foreach (var item in controlPoints)
            {
                totalCPs += item.Count;
            }
            m_controlPoints = new Vector3[totalCPs];
            int currCpIndex = 0;
            foreach (var innerList in controlPoints)
            {
                SetControlPointsStartingAtIndex(innerList, currCpIndex);
                currCpIndex += innerList.Count;
            }
        }
        private void SetControlPointsStartingAtIndex(IList<Vector3> controlPoints, int index)
        {
            // Both range checks run before any write, so a negative start or a list that would
            // overrun the array throws and leaves the array unchanged.
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException("index", "Index must be a positive value");
            }
            else if (controlPoints.Count + index > m_controlPoints.Length)
            {
                throw new System.ArgumentOutOfRangeException("index", "Not all control points fit into the array, starting from the specified index");
            }
            for (int i = 0; i < controlPoints.Count; i++)
            {
                m_controlPoints[i + index] = controlPoints[i];
            }
        }

        public abstract Vector3 GetValueAt(float t);
        public abstract Vector3 GetSlopeAt(float t);

        /// <summary>
        /// Could be the same as GetArcLengthToNextControlPoint
        /// depending on how the method is derived.
        /// </summary>
        public float GetDistanceToNextControlPoint(int cpIndex)
        {
            // Valid indices run from 0 to Length - 2, since each one needs a following point.
            if (cpIndex < 0 || cpIndex >= m_controlPoints.Length - 1)
                throw new System.ArgumentOutOfRangeException("cpIndex");

            return Vector3.Distance(m_controlPoints[cpIndex], m_controlPoints[cpIndex + 1]);
        }
        public float GetSquaredDistanceToNextControlPoint(int cpIndex)
        {
            if (cpIndex < 0 || cpIndex >= m_controlPoints.Length - 1)
                throw new System.ArgumentOutOfRangeException("cpIndex");

            Vector3 dir = m_controlPoints[cpIndex + 1] - m_controlPoints[cpIndex];
            // The dot product of the difference with itself is its squared length, with no square
            // root; a difference of (3,4,0) gives 25.
            return Vector3.Dot(dir, dir);
        }

        /// <summary>
        /// Virtual so a subclass can measure along the curve; the default is the chord length.
        /// </summary>
        public virtual float GetArcLengthToNextControlPoint(int cpIndex)
        {
            return GetDistanceToNextControlPoint(cpIndex);
        }
        public virtual float GetArcLengthBetweenControlPoints(int startIndex, int endIndex)
        {
            // Requires 0 <= startIndex < endIndex <= Length - 1; equal indices throw instead of
            // returning 0.
            if (startIndex < 0 || endIndex > m_controlPoints.Length - 1 || endIndex <= startIndex)
                throw new System.ArgumentOutOfRangeException("startIndex or endIndex");

            float sum = 0f;

            // Sums spans startIndex through endIndex - 1, so (0, 3) adds the spans 0–1, 1–2 and
            // 2–3.
            for (int i = startIndex; i < endIndex; i++)
            {
                sum += GetArcLengthToNextControlPoint(i);
            }

            return sum;
        }
        public virtual float GetArcLength()
        {
            // Covers every stored point; CatmullRomSpline overrides this to leave out its padding
            // points.
            return GetArcLengthBetweenControlPoints(0, m_controlPoints.Length - 1);
        }
    }
}
