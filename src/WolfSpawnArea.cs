/*
 * Picks a wolf spawn position out of the player's sight. Child WolfSpawnPoint components are
 * gathered into an array, with a parallel flag array. A query marks each point that lies outside a
 * cone around the player's forward direction, then returns one marked point chosen at random.
 * Start resolves the player by tag before gathering the points, and the gizmo pass gathers them
 * again on every draw.
 */
using UnityEngine;

public class WolfSpawnArea : MonoBehaviour
{
	private const string PLAYER_TAG = "Player";
	
	public Transform m_playerTransform;
	public WolfBehavior m_wolfBehavior;

    public Mesh m_gizmoMesh;
    public Vector3 m_gizmoMeshOffset;
    public Color m_gizmosColor;
    
    public bool m_hideGizmos = false;
    
    private WolfSpawnPoint[] m_wolfSpawnPoints;
    /// <summary>
    /// Parallel to m_wolfSpawnPoints, and rewritten in full on every query.
    /// </summary>
    private bool[] m_spawnPointOutsideFlags;

    private void CollectChildSpawnPoints()
    {
    	// Unity includes a WolfSpawnPoint on this object itself, along with those on active
    	// children.
    	m_wolfSpawnPoints = transform.GetComponentsInChildren<WolfSpawnPoint>();
        m_spawnPointOutsideFlags = new bool[m_wolfSpawnPoints.Length];
    }

    /// <summary>
    /// A point is outside when the dot product of the player's forward direction and the unit
    /// direction to the point is below cosOfAngle. With cosOfAngle 0.5 (60°), a point at 90° gives
    /// 0 and is chosen. A point straight ahead gives 1 and is rejected.
    /// </summary>
    public bool GetRandomSpawnPointOutsideOfPlayersViewAngle(float cosOfAngle, out Vector3 spawnPointPos)
    {
        int numChosenSpawnPoints = 0;
        for (int i = 0; i < m_wolfSpawnPoints.Length; i++)
        {
            Vector3 directionToSpawnPoint = (m_wolfSpawnPoints[i].transform.position - m_playerTransform.position);
            float cosAngleWithPlayerView = Vector3.Dot(m_playerTransform.forward, directionToSpawnPoint.normalized);

            if (cosAngleWithPlayerView < cosOfAngle)
            {
                Debug.DrawRay(m_playerTransform.position, directionToSpawnPoint, Color.yellow, 1f);
                numChosenSpawnPoints++;

                m_spawnPointOutsideFlags[i] = true;
            }
            else
            {
                Debug.DrawRay(m_playerTransform.position, directionToSpawnPoint, Color.red, 1f);

                m_spawnPointOutsideFlags[i] = false;
            }
        }

        if (numChosenSpawnPoints > 0)
        {
            // This picks a rank k among the flagged points. The loop below walks the flags,
            // counting flagged entries until it reaches the k-th one, so each outside point is
            // equally likely.
            int randomSpawnPosIndex = Random.Range(0, numChosenSpawnPoints);
            int curIndex = -1;
            for (int i = 0; i < m_spawnPointOutsideFlags.Length; i++)
            {
                if (m_spawnPointOutsideFlags[i])
                {
                    ++curIndex;

                    if (curIndex == randomSpawnPosIndex)
                    {
                        spawnPointPos = m_wolfSpawnPoints[i].transform.position;
                        Debug.DrawLine(m_playerTransform.position, spawnPointPos, Color.green, 1f);
                        Debug.Log(spawnPointPos);
                        return true;
                    }
                }
            }
        }

        // When no point is outside the cone, the method returns false and a zero position.
        spawnPointPos = Vector3.zero;
        return false;
    }
    
    private void Start()
    {
    	if (null == m_playerTransform)
    	{
    		GameObject playerObject = GameObject.FindGameObjectWithTag(PLAYER_TAG);
    		if (null != playerObject)
    		{
    			m_playerTransform = playerObject.transform;
    		}
    	}

        CollectChildSpawnPoints();
    }
    
    private void OnDrawGizmos()
	{
        if (false == m_hideGizmos)
        {
            Gizmos.color = m_gizmosColor;

            // Gathering here fills the array even when Start has not run, as in edit mode, and
            // picks up newly added children.
            CollectChildSpawnPoints();
            foreach (WolfSpawnPoint curSpawnPoint in m_wolfSpawnPoints)
            {
                Gizmos.DrawMesh(m_gizmoMesh, curSpawnPoint.transform.position + m_gizmoMeshOffset, curSpawnPoint.transform.localRotation, curSpawnPoint.transform.localScale);
            }
        }
	}
}
