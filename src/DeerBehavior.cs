/*
 * On start, sends the NavMeshAgent toward m_destination's position and fires the "run" animator
 * trigger; nothing happens after that.
 */
using UnityEngine;

public class DeerBehavior : MonoBehaviour
{
    public Transform m_destination;

    NavMeshAgent m_navAgent;

    Animator m_animator;
    readonly int ANITRIGGER_RUN = Animator.StringToHash("run");

    void Start()
    {
        m_navAgent = GetComponent<NavMeshAgent>();
        m_navAgent.destination = m_destination.position;

        m_animator = GetComponent<Animator>();
        m_animator.SetTrigger(ANITRIGGER_RUN);
    }
}
