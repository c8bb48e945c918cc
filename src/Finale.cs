/*
 * Runs one of two endings once the player enters this trigger: the good one when
 * GaymeVariables.HasModifiedTime is set, the bad one otherwise. m_hasStarted blocks a second start
 * until OnEnable clears it. Both coroutines hide the granny objects and move the wolf to
 * m_spawnPos with its nav agent re-enabled. Each then loops a wolf sound and calls
 * SetNavDestination every frame to chase the player. The bad ending chases until KillMeChecker
 * raises PlayerDied, plays a final sound and parks the wolf; the good ending stops near the
 * player, freezes gamepad input, plays the wolf's transformation and scream, then returns to the
 * menu.
 */
using System.Collections;
using UnityEngine;

public class Finale : MonoBehaviour
{
    /// <summary>
    /// Speed set on the nav agent by EnableWolf, so it applies to the chase in both endings.
    /// </summary>
    private const float WOLF_MOVE_SPEED = 10.0f;
    /// <summary>
    /// Distance in world units at which the good ending stops chasing and starts the
    /// transformation.
    /// </summary>
    private const float OMI_TRANSE_DIST = 15.0f;

    /// <summary>
    /// Set when an ending starts so that later trigger entries by the player are ignored; only
    /// OnEnable resets it.
    /// </summary>
    private bool m_hasStarted = false;

    public Transform m_playerTransform;
    public OVRGamepadController m_ovrGamepadController;
    public KillMeChecker m_killMeChecker;

    public WolfBehavior m_wolfBehavior;
    private Transform m_wolfTransform;
    public AudioSource m_wolfAudioSource;
    public AudioSource m_finalHorrorAudioSource;
    public AudioClip m_badEndingWolfLoopingSound;
    public AudioClip m_badEndingWolfFinalSound;
    public AudioClip m_goodEndingWolfLoopingSound;
    public AudioClip m_goodEndingFinalSound;
    private NavMeshAgent m_navAgent;
    private Animator m_animator;
    public GameObject m_grannyCloths;
    public GameObject m_grannyHerself;
    public Transform m_spawnPos;
    /// <summary>
    /// Last destination sent to the agent, which SetNavDestination compares against to skip small
    /// moves.
    /// </summary>
    private Vector3 m_lastTarget;

    /// <summary>
    /// Set by HandlePlayerDied; the bad ending's chase loop runs until it becomes true.
    /// </summary>
    private bool m_playerKilled;

    /// <summary>
    /// Position the wolf is parked at whenever DisableWolf runs.
    /// </summary>
    private readonly Vector3 HIDDEN_POS = new Vector3(-187.7f, 46.0f, -166.1f);

    #region WolfAnimatorHashes
    /// <summary>
    /// Trigger and parameter hashes are computed once so Animator calls take ints; the ANI_ values
    /// are full-path state hashes compared with AnimatorStateInfo.fullPathHash on layer 0.
    /// </summary>
    private readonly int ANIPARAM_NAVSPEED = Animator.StringToHash("navSpeed");
    private readonly int ANITRIGGER_START_ATTACK = Animator.StringToHash("startAttack");
    private readonly int ANITRIGGER_END_ATTACK = Animator.StringToHash("endAttack");
    private readonly int ANITRIGGER_ROTATE_LEFT = Animator.StringToHash("rotateLeft");
    private readonly int ANITRIGGER_ROTATE_RIGHT = Animator.StringToHash("rotateRight");
    private readonly int ANITRIGGER_ROTATE_BACK = Animator.StringToHash("rotateBack");
    private readonly int ANITRIGGER_GLIMPSE_LEFT = Animator.StringToHash("glimpseLeft");
    private readonly int ANITRIGGER_GLIMPSE_RIGHT = Animator.StringToHash("glimpseRight");
    private readonly int ANITRIGGER_GLIMPSE_BACK = Animator.StringToHash("glimpseBack");
    private readonly int ANITRIGGER_JUMP = Animator.StringToHash("jump");
    private readonly int ANITRIGGER_RESET = Animator.StringToHash("reset");

    private readonly int ANITRIGGER_KITCHEN_IDLE = Animator.StringToHash("kitchenIdle");
    private readonly int ANITRIGGER_KITCHEN_ATTACK = Animator.StringToHash("kitchenAttack");
    private readonly int ANITRIGGER_KITCHEN_BACK = Animator.StringToHash("kitchenBack");

    private readonly int ANITRIGGER_OMI_TRANSE = Animator.StringToHash("omiTranse");

    private readonly int ANI_IDLE = Animator.StringToHash("Base Layer.IDLE");
    private readonly int ANI_PREPARE_ATTACK = Animator.StringToHash("Base Layer.PREPARE_ATTACK");
    private readonly int ANI_JUMP_UP = Animator.StringToHash("Base Layer.JUMP_UP");
    private readonly int ANI_JUMP_IDLE = Animator.StringToHash("Base Layer.JUMP_IDLE");
    private readonly int ANI_JUMP_DOWN = Animator.StringToHash("Base Layer.JUMP_DOWN");
    private readonly int ANI_WALK = Animator.StringToHash("Base Layer.WALK");
    private readonly int ANI_RUN = Animator.StringToHash("Base Layer.RUN");
    private readonly int ANI_JUMP_ATTACK = Animator.StringToHash("Base Layer.JUMP_ATTACK");
    private readonly int ANI_TREE_GLIMPSE_RIGHT = Animator.StringToHash("Base Layer.TREE_GLIMPSE_RIGHT");
    private readonly int ANI_TREE_GLIMPSE_RIGHT_IDLE = Animator.StringToHash("Base Layer.TREE_GLIMPSE_RIGHT_IDLE");
    private readonly int ANI_TREE_GLIMPSE_LEFT = Animator.StringToHash("Base Layer.TREE_GLIMPSE_LEFT");
    private readonly int ANI_TREE_GLIMPSE_LEFT_IDLE = Animator.StringToHash("Base Layer.TREE_GLIMPSE_LEFT_IDLE");
    private readonly int ANI_ROTATE_RIGHT = Animator.StringToHash("Base Layer.ROTATE_RIGHT");
    private readonly int ANI_ROTATE_RIGHT_IDLE = Animator.StringToHash("Base Layer.ROTATE_RIGHT_IDLE");
    private readonly int ANI_ROTATE_LEFT = Animator.StringToHash("Base Layer.ROTATE_LEFT");
    private readonly int ANI_ROTATE_LEFT_IDLE = Animator.StringToHash("Base Layer.ROTATE_LEFT_IDLE");
    private readonly int ANI_IDLE_KITCHEN = Animator.StringToHash("Base Layer.IDLE_KITCHEN");
    private readonly int ANI_KITCHEN_ATTACK = Animator.StringToHash("Base Layer.KITCHEN_ATTACK");
    private readonly int ANI_KITCHEN_ATTACK_ATTACK = Animator.StringToHash("Base Layer.KITCHEN_ATTACK_ATTACK");

    private readonly int ANI_OMI_TRANSE = Animator.StringToHash("Base Layer.OMI_TRANSE");
    private readonly int ANI_OMI_SCREAM = Animator.StringToHash("Base Layer.OMI_SCREAM");
    #endregion

    /// <summary>
    /// Caches the wolf's NavMeshAgent and Animator from m_wolfBehavior on every enable; a missing
    /// component is only logged.
    /// </summary>
    void OnEnable()
    {
        m_hasStarted = false;
        m_wolfTransform = m_wolfBehavior.transform;
        m_navAgent = m_wolfTransform.GetComponent<NavMeshAgent>();
        if (null == m_navAgent)
        {
            Debug.LogError("NavMeshAgent not found on Wolf GameObject");
        }

        m_animator = m_wolfTransform.GetComponent<Animator>();
        if (null == m_animator)
        {
            Debug.LogError("Animator not found on Wolf GameObject");
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && !m_hasStarted)
        {
            if (GaymeVariables.HasModifiedTime)
            {
                StartCoroutine(DoTheGoodEnding());
            }
            else
            {
                StartCoroutine(DoTheBadEnding());
            }
            m_hasStarted = true;
        }
    }

    /// <summary>
    /// Stop is called only while the agent is enabled, because it is only valid on an active agent;
    /// the wolf is then moved to HIDDEN_POS.
    /// </summary>
    void DisableWolf()
    {
        if (m_navAgent.enabled)
        {
            m_navAgent.Stop(); 
        }
        m_navAgent.enabled = false;
        m_wolfTransform.position = HIDDEN_POS;
    }

    /// <summary>
    /// Re-enables the agent wherever the wolf now stands, resumes movement and applies
    /// WOLF_MOVE_SPEED; callers move the transform first while the agent is off.
    /// </summary>
    void EnableWolf()
    {
        m_navAgent.enabled = true;
        m_navAgent.Resume();
        m_navAgent.speed = WOLF_MOVE_SPEED;
    }

    /// <summary>
    /// Sends a new destination only when no path is being computed and the target has moved more
    /// than 2 units from the last one (squared distance above 4). Example: a target 1.5 units away
    /// gives 2.25 and is skipped; one 3 units away gives 9 and is sent.
    /// </summary>
    void SetNavDestination(Vector3 target)
    {
        if (!m_navAgent.pathPending)
        {
            if ((m_lastTarget - target).sqrMagnitude > 4.0f)
            {
                m_navAgent.destination = target;
                m_lastTarget = target;
            }
        }
    }

    IEnumerator DoTheBadEnding()
    {
        m_playerKilled = false;
        // Subscribed before the chase so that a death during it ends the loop; the handler is
        // removed at the end of the coroutine.
        m_killMeChecker.PlayerDied += HandlePlayerDied;

        // The agent is off while the transform is moved to the spawn point, so the wolf is placed
        // there before the agent takes over again.
        DisableWolf();
        m_wolfTransform.position = m_spawnPos.position;
        m_grannyCloths.SetActive(false);
        m_grannyHerself.SetActive(false);
        EnableWolf();
        m_wolfAudioSource.clip = m_badEndingWolfLoopingSound;
        m_wolfAudioSource.volume = 1.0f;
        m_wolfAudioSource.loop = true;
        m_wolfAudioSource.Play();

        // Wolf gets really fast and chases red riding hood

        while (!m_playerKilled)
        {
            // Re-targeted every frame; SetNavDestination filters out most of these calls.
            SetNavDestination(m_playerTransform.position);
            yield return null;
        }

        // Swaps the looping chase sound for the one-shot final sound and waits for it to end
        // before parking the wolf.
        m_wolfAudioSource.Stop();
        m_finalHorrorAudioSource.clip = m_badEndingWolfFinalSound;
        m_finalHorrorAudioSource.volume = 1.0f;
        m_finalHorrorAudioSource.loop = false;
        m_finalHorrorAudioSource.Play();

        while (m_finalHorrorAudioSource.isPlaying)
        {
            yield return null;
        }

        DisableWolf();

        m_killMeChecker.PlayerDied -= HandlePlayerDied;
    }

    /// <summary>
    /// The tag argument is ignored, so any death reported by KillMeChecker ends the chase.
    /// </summary>
    private void HandlePlayerDied(string obj)
    {
        m_playerKilled = true;
    }

    IEnumerator DoTheGoodEnding()
    {
        // Same reset as the bad ending, plus an Animator reset trigger so the wolf starts from its
        // default state.
        DisableWolf();
        m_wolfTransform.position = m_spawnPos.position;
        EnableWolf();
        m_grannyCloths.SetActive(false);
        m_grannyHerself.SetActive(false);
        m_animator.SetTrigger(ANITRIGGER_RESET);
        m_wolfAudioSource.clip = m_goodEndingWolfLoopingSound;
        m_wolfAudioSource.volume = 1.0f;
        m_wolfAudioSource.loop = true;
        m_wolfAudioSource.Play();

        // Chases until the wolf is within OMI_TRANSE_DIST of the player.
        while (Vector3.Distance(m_wolfTransform.position, m_playerTransform.position) > OMI_TRANSE_DIST)
        {
            SetNavDestination(m_playerTransform.position);
            yield return null;
        }

        // Player input is frozen and the wolf stands still from here until just before returning
        // to the menu.
        m_ovrGamepadController.enabled = false;
        m_navAgent.Stop();
        AnimatorStateInfo stateInfo;
        // The loop yields before each read, so the state is checked only a frame after the stop;
        // it waits until layer 0 reaches IDLE.
        do
        {
            yield return null;
            stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        } while (ANI_IDLE != stateInfo.fullPathHash);

        m_wolfAudioSource.Stop();
        // The transformation trigger and the final sound start together once the wolf is idle.
        m_animator.SetTrigger(ANITRIGGER_OMI_TRANSE);
        m_finalHorrorAudioSource.clip = m_goodEndingFinalSound;
        m_finalHorrorAudioSource.volume = 1.0f;
        m_finalHorrorAudioSource.loop = false;
        m_finalHorrorAudioSource.Play();

        // The loop ends only when the final sound has stopped and the Animator is in OMI_SCREAM;
        // either one alone keeps it waiting.
        do
        {
            yield return null;
            stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
            // normalizedTime 0.4 is 40% through the OMI_TRANSE clip; from then on granny is
            // activated on each frame while that state lasts.
            if (ANI_OMI_TRANSE == stateInfo.fullPathHash && stateInfo.normalizedTime >= 0.4f)
            {
                m_grannyHerself.SetActive(true);
            }
        } while (m_finalHorrorAudioSource.isPlaying || ANI_OMI_SCREAM != stateInfo.fullPathHash);

        // Waits six more frames before giving back input and leaving for the menu.
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // Input is restored before the menu transition is requested, and the wolf is parked
        // afterwards.
        m_ovrGamepadController.enabled = true;
        TransitionManager.Instance.GoToMenu(BackToBookReason.GameOverGoodEnding, null);
        DisableWolf();
    }
}
