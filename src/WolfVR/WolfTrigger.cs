/*
 * Serializable settings classes, each holding the inspector data for one wolf behaviour state.
 * When the player enters the collider, WolfTrigger passes the data block that matches its
 * configured state, together with that state, to WolfBehavior. It then plays a sound and
 * deactivates its own GameObject, so it fires only once unless something reactivates it.
 */
using UnityEngine;

namespace WolfVR
{
    [System.Serializable]
    public class WolfAggressiveAttackData
    {
        public float m_maxDist;
    }

    [System.Serializable]
    public class WolfPatrolData
    {
        public WolfPatrolArea m_patrolArea;

        public float m_attackDistance;
        public float m_lookTowardsPlayerDistance;
    }

    [System.Serializable]
    public class WolfSneakTowardsPlayerData
    {
        public int m_maxTreesToHideBehind;
        public float m_aggressiveAttackDistance;
    }

    [System.Serializable]
    public class WolfSuddenAppearanceData
    {
        public WolfSpawnArea m_spawnArea;

        public float m_minDistFromPlayer;
        public float m_minCosAngleFromPlayerForward;
        public float m_minDelay;
        public float m_maxDelay;

        public AudioClip m_sound;
    }
}

public class WolfTrigger : MonoBehaviour
{
    public WolfBehavior m_wolfBehavior;
    public AudioSource m_triggeredAudioSource;

    /// <summary>
    /// Selects both the state to enter and which data block below is sent.
    /// </summary>
    public WolfBehaviorState m_wolfActionOnTrigger;

    public WolfVR.WolfAggressiveAttackData m_wolfAggressiveAttackData;
    public WolfVR.WolfPatrolData m_wolfPatrolData;
    public WolfVR.WolfSneakTowardsPlayerData m_wolfSneakData;
    public WolfVR.WolfSuddenAppearanceData m_wolfSuddenAppearanceData;

    /// <summary>
    /// Only a collider tagged "Player" triggers the switch.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            switch (m_wolfActionOnTrigger)
            {
                case WolfBehaviorState.PerformingAggressiveAttack:
                    m_wolfBehavior.SetDataAndSwitchToState(m_wolfAggressiveAttackData, m_wolfActionOnTrigger);
                    break;
                case WolfBehaviorState.PatrollingInArea:
                    m_wolfBehavior.SetDataAndSwitchToState(m_wolfPatrolData, m_wolfActionOnTrigger);
                    break;
                case WolfBehaviorState.SneakingTowardsThePlayer:
                    m_wolfBehavior.SetDataAndSwitchToState(m_wolfSneakData, m_wolfActionOnTrigger);
                    break;
                case WolfBehaviorState.SearchingForSuddenAppearance:
                    m_wolfBehavior.SetDataAndSwitchToState(m_wolfSuddenAppearanceData, m_wolfActionOnTrigger);
                    break;
                // States without a data class here receive null as their data.
                default:
                    m_wolfBehavior.SetDataAndSwitchToState(null, m_wolfActionOnTrigger);
                    break;
            }
            m_triggeredAudioSource.Play();
            // Deactivating the object stops further OnTriggerEnter calls, which keeps the switch
            // from repeating.
            gameObject.SetActive(false);
        }
    }
}
