/*
 * Plays a one-time spider scare when an object tagged Player enters this trigger. The spider drops
 * on its thread, crawls with a sound, then runs to m_targetToRunTo on a NavMeshAgent and is
 * hidden. OnEnable hides the spider and thread and re-arms the trigger. The DoTheSpider coroutine
 * runs the drop, pause, run and chase phases in order, calling SetNavDestination to repath.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SpiderTriggerAndBehavior : MonoBehaviour {
    const float ABSEILEN_DURATION = 0.6f;
    const float TARGET_DIST = 3f;
    const float MAX_FINISH_ANI_DURATION = 4f;

    public float m_dropDistance = 2f;
    public GameObject m_spider;
    public LineRenderer m_faden;
    public Transform m_targetToRunTo;

    AudioSource m_audioSource;
    Animator m_animator;

    NavMeshAgent m_navAgent;
    float m_spiderTargetPosYOffset = 0f;
    /// <summary>
    /// Trigger names are hashed once, so SetTrigger does no string lookup per call.
    /// </summary>
    readonly int ANITRIGGER_RUN = Animator.StringToHash("run");
    readonly int ANITRIGGER_CRAWL = Animator.StringToHash("crawl");

    private bool m_hasTriggered = false;
    /// <summary>
    /// Starts at zero and is not updated by the direct destination set in the run phase, so the
    /// first repath needs the target more than 2 units from the world origin.
    /// </summary>
    private Vector3 m_lastTarget;

    void Start() {
        m_audioSource = GetComponent<AudioSource>();
        m_animator = m_spider.GetComponent<Animator>();
        m_navAgent = m_spider.GetComponent<NavMeshAgent>();
        // The spider's authored local Y, read once before it has moved, is the drop target; the
        // drop animates from zero to this offset.
        m_spiderTargetPosYOffset = m_spider.transform.localPosition.y;
    }

    void OnEnable() {
        // Resetting here lets a disabled and re-enabled trigger fire again.
        m_hasTriggered = false;
        m_spider.SetActive(false);
        m_faden.gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other) {
        if (other.tag == "Player" && !m_hasTriggered) {
            StartCoroutine(DoTheSpider());

            m_hasTriggered = true;
        }
    }

    /// <summary>
    /// Only repaths when no path is pending and the target moved more than 2 units (sqrMagnitude 4),
    /// avoiding a new path request every frame.
    /// </summary>
    void SetNavDestination(Vector3 target)
    {
        if(!m_navAgent.pathPending)
        {
            // Example: a target moved 3 units gives sqrMagnitude 9, over 4, so it repaths; a 1.5
            // unit move gives 2.25 and keeps the old path.
            Vector3 direction = m_lastTarget - target;
            if(direction.sqrMagnitude > 4f)
            {
                m_navAgent.destination = target;
                m_lastTarget = target;
            }
        }
    }

    IEnumerator DoTheSpider() {
        m_spider.transform.position = Vector3.zero;
        m_spider.SetActive(true);
        m_faden.SetPosition(0, Vector3.zero);
        m_faden.SetPosition(1, Vector3.zero);
        m_faden.gameObject.SetActive(true);
        float start = Time.time;
        float end = start + ABSEILEN_DURATION;
        while (Time.time < end) {
            // The eased fraction makes the drop fast at first and slow near the end; the thread's
            // end point follows the spider's local position.
            float t = Utils.Math.Ease.QuadraticOut((Time.time - start) / ABSEILEN_DURATION);
            Vector3 pos = new Vector3(0, t * m_spiderTargetPosYOffset, 0);
            m_faden.SetPosition(1, pos);
            m_spider.transform.localPosition = pos;
            yield return null;
        }
        m_animator.SetTrigger(ANITRIGGER_CRAWL);
        if (null != m_audioSource) {
            m_audioSource.Play();
        }
        yield return new WaitForSeconds(2.5f);

        m_navAgent.enabled = true;
        m_navAgent.destination = m_targetToRunTo.position;
        m_animator.SetTrigger(ANITRIGGER_RUN);
        start = Time.time;
        end = start + ABSEILEN_DURATION;
        // The thread end retracts linearly from the offset to zero over the same 0.6 s while the
        // agent already moves the spider.
        while (Time.time < end) {
            float t = (Time.time - start) / ABSEILEN_DURATION;
            Vector3 pos = new Vector3(0, (1f - t) * m_spiderTargetPosYOffset, 0);
            m_faden.SetPosition(1, pos);
            SetNavDestination(m_targetToRunTo.position);
            yield return null;
        }
        // start was reset for the run phase, so the chase ends within 1 unit of the target or 4 s
        // after running began, 0.6 s of which is the retract.
        while (Vector3.Distance(m_spider.transform.position, m_targetToRunTo.position) > 1f && Time.time - start < MAX_FINISH_ANI_DURATION) {
            SetNavDestination(m_targetToRunTo.position);
            yield return null;
        }
        m_navAgent.enabled = false;
        m_spider.SetActive(false);
    }
}
