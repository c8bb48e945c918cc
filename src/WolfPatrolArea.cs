/*
 * Holds two sets of patrol points and hands out the next patrol destination. Each query first
 * flips to the other set, so consecutive calls alternate between them. The destination is then a
 * random point, the point farthest from the player or the point nearest to the player. The area's
 * own transform defines a box used to test whether the player is inside it. Start fills in the
 * player by tag if it was not assigned, and the code expects exactly two sets.
 */
using UnityEngine;

[System.Serializable]
public class WolfPatrolPointsSet
{
    public WolfPatrolPoint[] m_wolfPatrolPoints;
}

public class WolfPatrolArea : MonoBehaviour
{
    private const string PLAYER_TAG = "Player";

    public Transform m_playerTransform;

    public Mesh m_gizmoBoundsMesh;
    public Mesh m_gizmoPositionMesh;
    public Vector3 m_gizmoPositionMeshOffset;

    public bool m_hideGizmos = false;

    public WolfPatrolPointsSet[] m_wolfPatrolPoints;

    /// <summary>
    /// Index of the current set, always 0 or 1 while there are exactly two sets.
    /// </summary>
    private int m_curPatrolSet = 0;

    private void TogglePatrolPointsSet()
    {
        // Maps 0 to 1 and 1 to 0. With a set count other than two, indexing by this value can go
        // out of range.
        m_curPatrolSet = 1 - m_curPatrolSet;
    }

    private WolfPatrolPoint GetRandomPatrolPointOfCurrentSet()
    {
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Length - 1.
        // An empty set fails here.
        return m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints[Random.Range(0, m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints.Length)];
    }

    private bool IsPointWithinTransform(Transform t, Vector3 point)
    {
        // Inside means within ±0.5 on every local axis, which is a unit cube scaled, rotated and
        // moved by the transform. With scale (10, 1, 10), a point 4 units along local x maps to
        // 0.4 and counts as inside.
        Vector3 localPos = t.InverseTransformPoint(point);
        bool isInside = (localPos.x < 0.5f && localPos.x > -0.5f &&
                         localPos.y < 0.5f && localPos.y > -0.5f &&
                         localPos.z < 0.5f && localPos.z > -0.5f);

        return isInside;
    }

    public Vector3 GetNextPatrolPosition()
    {
        TogglePatrolPointsSet();
        return GetRandomPatrolPointOfCurrentSet().transform.position;
    }

    public Vector3 GetNextPatrolPositionWithGreatestDistanceToPlayer()
    {
        TogglePatrolPointsSet();

        // The search starts from the first point with distance 0. If every point sits at distance
        // 0, or ties with an earlier one, the first or earliest point is kept because the
        // comparison is strict.
        Vector3 largestDistPos = m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints[0].transform.position;
        float largestDist = 0f;

        foreach (WolfPatrolPoint curPatrolPoint in m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints)
        {
            float distFromPlayer = Vector3.Distance(curPatrolPoint.transform.position, m_playerTransform.position);
            if (distFromPlayer > largestDist)
            {
                largestDist = distFromPlayer;
                largestDistPos = curPatrolPoint.transform.position;
            }
        }

        return largestDistPos;
    }

    public Vector3 GetNextPatrolPositionWithSmallestDistanceToPlayer()
    {
        TogglePatrolPointsSet();

        Vector3 smallestDistPos = m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints[0].transform.position;
        // Starting at float.MaxValue lets the first point always win the first comparison.
        float smallestDist = float.MaxValue;

        foreach (WolfPatrolPoint curPatrolPoint in m_wolfPatrolPoints[m_curPatrolSet].m_wolfPatrolPoints)
        {
            float distFromPlayer = Vector3.Distance(curPatrolPoint.transform.position, m_playerTransform.position);
            if (distFromPlayer < smallestDist)
            {
                smallestDist = distFromPlayer;
                smallestDistPos = curPatrolPoint.transform.position;
            }
        }

        return smallestDistPos;
    }

    public bool IsPlayerWithinPatrolArea()
    {
        return IsPointWithinTransform(transform, m_playerTransform.position);
    }

    private void Start()
    {
        // If no object has the tag, the transform stays null and the distance and area queries
        // cannot work.
        if (null == m_playerTransform)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag(PLAYER_TAG);
            if (null != playerObject)
            {
                m_playerTransform = playerObject.transform;
            }
        }

        // The count is only logged, and execution continues.
        if (m_wolfPatrolPoints.Length != 2)
        {
            Debug.LogError("m_wolfPatrolPoints must be of length 2");
        }
    }

    private void OnDrawGizmos()
    {
        if (false == m_hideGizmos)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireMesh(m_gizmoBoundsMesh, transform.position, transform.rotation, transform.localScale);

            Gizmos.color = Color.cyan;
            // Set 0 is drawn in cyan and set 1 in yellow. Both sets are indexed directly, so this
            // also needs at least two entries.
            foreach (WolfPatrolPoint curPatrolPoint in m_wolfPatrolPoints[0].m_wolfPatrolPoints)
            {
                Gizmos.DrawMesh(m_gizmoPositionMesh, curPatrolPoint.transform.position + m_gizmoPositionMeshOffset, curPatrolPoint.transform.rotation, Vector3.one);
            }

            Gizmos.color = Color.yellow;
            foreach (WolfPatrolPoint curPatrolPoint in m_wolfPatrolPoints[1].m_wolfPatrolPoints)
            {
                Gizmos.DrawMesh(m_gizmoPositionMesh, curPatrolPoint.transform.position + m_gizmoPositionMeshOffset, curPatrolPoint.transform.rotation, Vector3.one);
            }
        }
    }
}
