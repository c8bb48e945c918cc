/*
 * Drives a deer that stares at the player and then flees. LookAtPlayer waits for a clear line of
 * sight within m_lookAtDistance, then plays a hold animation and turns the head bone toward the
 * player by hand. Run starts once per enable, either when the player comes within m_fleeDistance
 * or enters the trigger. It sets m_endLookAtPlayer, waits for LookAtPlayer to clear
 * m_lookingAtPlayer, then follows the nav destinations in order. At the end the deer either dies
 * at the last point or is hidden, and this trigger object deactivates.
 */
using UnityEngine;
using System.Collections;

public class DeerTrigger : MonoBehaviour
{
    public float m_fleeDistance = 10;
    public float m_lookAtDistance = 20;

    /// <summary>
    /// A destination counts as reached within 3 units; for example, at 2.5 units away Run moves on
    /// to the next one.
    /// </summary>
    const float DEST_REACHED_DIST = 3.0f;

    const float MAX_ROT_ANGLE_PER_SEC = 360;

    const float BACK_ROT_DUR = 0.4f;

    public GameObject m_deer;
    public Transform[] m_navDestinations;
    public Transform m_deerLinecastTransform;    
    public Transform m_playerLinecastTransform;
    public Transform m_headBone;
    public bool m_dieAtTheEnd;
    public GameObject m_eyesTransform;

    public LayerMask m_layerMaskLinecast;

    public float m_navMeshOffsetRunning;

    NavMeshAgent m_navAgent;

    Animator m_animator;
    readonly int ANITRIGGER_IDLE3HOLDEND = Animator.StringToHash("idle3HoldEnd");
    readonly int ANITRIGGER_DIE = Animator.StringToHash("die");
    readonly int ANITRIGGER_RUN = Animator.StringToHash("run");
    /// <summary>
    /// Full path hash, compared against fullPathHash to detect when the hold animation is playing.
    /// </summary>
    readonly int ANI_IDLE03HOLDEND = Animator.StringToHash("Base Layer.idle03HoldEnd");

    AudioSource m_audioSourceDeer;
    AudioSource m_audioSourceHorror;

    /// <summary>
    /// Ensures Run starts only once per enable; OnEnable resets it.
    /// </summary>
    bool m_hasTriggered;
    bool m_lookingAtPlayer;
    /// <summary>
    /// Set by Run to end the staring; LookAtPlayer answers by clearing m_lookingAtPlayer.
    /// </summary>
    bool m_endLookAtPlayer;

    Vector3 m_headBoneInitialPos;
    Quaternion m_headBoneInitialRot;

    void OnEnable()
    {
        m_hasTriggered = false;
        m_lookingAtPlayer = false;
        m_endLookAtPlayer = false;
        // Head bone pose at enable time, restored after the manual head turning ends.
        m_headBoneInitialPos = m_headBone.localPosition;
        m_headBoneInitialRot = m_headBone.localRotation;

        if (null != m_eyesTransform)
        {
            m_eyesTransform.SetActive(false);
        }
    }

    void Start()
    {
        m_navAgent = m_deer.GetComponent<NavMeshAgent>();
        m_animator = m_deer.GetComponent<Animator>();
        m_audioSourceDeer = m_deer.GetComponent<AudioSource>();
        m_audioSourceHorror = GetComponent<AudioSource>();

        if (null != m_eyesTransform)
        {
            m_eyesTransform.SetActive(false);
        }

        StartCoroutine(LookAtPlayer());
    }

    /// <summary>
    /// Converts a direction into angles in radians: pitch = atan2(y, horizontal length) and yaw =
    /// -atan2(x, -z). For example, (1, 0, 0) gives pitch 0 and yaw -π/2.
    /// </summary>
    void get_angles_from_direction_yaw_pitch(Vector3 direction, out float leftrightAngle, out float updownAngle)
    {
        Vector3 dirHorizontal = new Vector3(direction.x, 0, direction.z);
        float horizontalLength = dirHorizontal.magnitude;

        updownAngle = Mathf.Atan2(direction.y, horizontalLength);
        leftrightAngle = -Mathf.Atan2(direction.x, -direction.z);
    }

    IEnumerator LookAtPlayer()
    {
        m_lookingAtPlayer = true;

        // Keeps waiting while the line between the two linecast points hits the masked layers or
        // the player is farther than m_lookAtDistance. It exits early once Run has begun.
        while (Physics.Linecast(m_deerLinecastTransform.position, m_playerLinecastTransform.position, m_layerMaskLinecast.value)
            || Vector3.Distance(m_playerLinecastTransform.position, m_deer.transform.position) > m_lookAtDistance)
        {
            if (m_endLookAtPlayer)
            {
                m_lookingAtPlayer = false;
                yield break;
            }
            yield return null;
        }

        m_animator.SetTrigger(ANITRIGGER_IDLE3HOLDEND);

        AnimatorStateInfo stateInfo;
        do
        {
            yield return null;
            stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        }
        while (stateInfo.fullPathHash != ANI_IDLE03HOLDEND || stateInfo.normalizedTime < 0.99999f);

        // The animator is turned off so it no longer overwrites the head bone rotation set below.
        m_animator.enabled = false;

        if (null != m_eyesTransform)
        {
            m_eyesTransform.SetActive(true);
            m_audioSourceHorror.Play();
        }

        // The head's up axis and local rotation at this moment serve as the rest pose for the
        // turning and return blends.
        Vector3 origFwdVec = m_headBone.up;
        Quaternion origRotation = m_headBone.localRotation;
        bool lookingAtPlayerLastFrame = false;

        while (!m_endLookAtPlayer)
        {
            Vector3 towardsPlayer = (m_playerLinecastTransform.position - m_deerLinecastTransform.position).normalized;            
            bool lookingAtPlayerCurFrame = false;

            // Turns toward the player unless the player is almost directly behind that rest
            // direction (dot of -0.9 or below, about 154 degrees). The turn is limited to 180
            // degrees per second, and the Euler offsets align the bone's axes with the look
            // rotation.
            if (Vector3.Dot(origFwdVec, towardsPlayer) > -0.9f)
            {
                Quaternion target =
                    Quaternion.LookRotation(towardsPlayer);
                target = target * Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, -90, 0);

                m_headBone.rotation = Quaternion.RotateTowards(m_headBone.rotation, target, 180.0f * Time.deltaTime);
                lookingAtPlayerCurFrame = true;
            }
            else if(lookingAtPlayerLastFrame)
            {
                float start = Time.time;
                float end = start + BACK_ROT_DUR;

                Quaternion srcRot = m_headBone.localRotation;

                while (Time.time < end)
                {                    
                    float t = (Time.time - start) / BACK_ROT_DUR;                    
                    m_headBone.localRotation = Quaternion.Lerp(srcRot, origRotation, t);
                    yield return null;
                }
            }

            lookingAtPlayerLastFrame = lookingAtPlayerCurFrame;
            yield return null;
        }

        // After Run ends the staring, the head returns to rest over 0.2 s, the animator is
        // re-enabled and the enable-time pose is restored.
        float sstart = Time.time;
        float sdur = 0.2f;
        float send = sstart + sdur;

        Quaternion ssrcRot = m_headBone.localRotation;

        while (Time.time < send)
        {
            float t = (Time.time - sstart) / sdur;
            m_headBone.localRotation = Quaternion.Lerp(ssrcRot, origRotation, t);
            yield return null;
        }
        
        m_animator.enabled = true;
        m_headBone.localRotation = m_headBoneInitialRot;
        m_headBone.localPosition = m_headBoneInitialPos;
        // Clearing this flag lets Run, which polls it, move on to fleeing.
        m_lookingAtPlayer = false;
    }

    void Update()
    {        
        // A distance check that starts Run even when the trigger collider is never entered.
        if (Vector3.Distance(m_deer.transform.position, m_playerLinecastTransform.position) < m_fleeDistance && !m_hasTriggered)
        {
            StartCoroutine(Run());
            m_hasTriggered = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && !m_hasTriggered)
        {
            StartCoroutine(Run());
            m_hasTriggered = true;
        }
    }

    IEnumerator Run()
    {
        if (null != m_eyesTransform)
        {
            m_eyesTransform.SetActive(true);
        }

        m_endLookAtPlayer = true;

        // Waits for LookAtPlayer to finish restoring the head and animator before the run
        // animation starts.
        while (m_lookingAtPlayer)
        {
            yield return null;
        }

        m_animator.SetTrigger(ANITRIGGER_RUN);
        m_navAgent.baseOffset = m_navMeshOffsetRunning;

        m_audioSourceDeer.Play();

        // Destinations are visited in array order, and each one must be reached before the next is
        // set.
        foreach (Transform destination in m_navDestinations)
        {
            m_navAgent.destination = destination.position;

            while (Vector3.Distance(m_deer.transform.position, destination.position) > DEST_REACHED_DIST)
            {
                yield return null;
            }
        }

        m_audioSourceDeer.Stop();

        m_navAgent.Stop();

        if (m_dieAtTheEnd)
        {
            m_navAgent.Stop();
            m_animator.SetTrigger(ANITRIGGER_DIE);
            // The deer is snapped to the last destination, so m_navDestinations needs at least one
            // entry on this path.
            m_deer.transform.position = m_navDestinations[m_navDestinations.Length - 1].position;

            if (null != m_eyesTransform)
            {
                m_eyesTransform.SetActive(false);
            }
        }
        else
        {
            m_deer.gameObject.SetActive(false);
        }

        // The trigger object deactivates itself when the sequence ends, whichever way the deer
        // ended.
        gameObject.SetActive(false);
    }
}
