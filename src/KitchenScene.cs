/*
 * Runs the kitchen encounter as one coroutine, started from OnEnable unless the player has already
 * survived it. The wolf is reset into its kitchen pose with granny's clothes shown. The player
 * must then unlock and open Door01 with the key, open Door02, look at the wolf and hear the
 * greeting; the wolf attacks and the player can slam Door02. A slam marks the scene survived,
 * activates the next checkpoints and plays the glass smash; otherwise the player goes to the menu
 * and the wolf is reset. The coroutine ends by deactivating this GameObject, so the next enable
 * starts again.
 */
using UnityEngine;
using System.Collections;

public class KitchenScene : MonoBehaviour
{
    /// <summary>
    /// Cosine of the widest angle between the player's forward and the direction to the wolf that
    /// counts as looking at it; 0.88 is about 28 degrees.
    /// </summary>
    private const float LOOK_AT_WOLF_COS_THRESHOLD = 0.88f;
    /// <summary>
    /// Seconds from the attack trigger to the slam hint, also used as the delay before the glass
    /// smash after a slam.
    /// </summary>
    private const float TIMEOUT_BEFORE_SLAM_HINT = 0.7f;

    public RedRidingHoodOVRPlayerController m_playerController;
    public Transform m_playerTransform;

    public WolfBehavior m_wolfBehavior;
    private Transform m_wolfTransform;
    private NavMeshAgent m_navAgent;
    private Animator m_animator;

    public Vector3 m_kitchenPos;
    public Vector3 m_kitchenRot;
    public GameObject m_grannyCloths;
    public GameObject m_grannyHerself;
    /// <summary>
    /// Distance under which the attack loop stops and the death path is taken.
    /// </summary>
    public float m_killDistance = 2.0f;

    public DoorBehaviour m_Door01;
    public DoorBehaviour m_Door02;
    /// <summary>
    /// Range passed to HitDoor when checking whether the player is aiming at a door.
    /// </summary>
    public float m_interactionDistance = 100.0f;

    public AudioSource m_kitchenSceneAudioSource;
    public AudioClip[] m_cantOpenAudioClips;
    public AudioClip m_hiGrandmaAudioClip;
    public AudioClip m_wolfSaysHiAudioClip;
    public AudioClip m_wolfGlasSmashAudioClip;

    public AudioSource m_doorSoundsAudioSource;
    public AudioClip m_unlockDoorAudioClip;
    public AudioClip m_openDoorAudioClip;
    public AudioClip m_slamDoorAudioClip;

    public GameObject m_howToUnlockHint;
    public GameObject m_howToOpenHint;
    public GameObject m_slamDoorHint;

    public Collider m_inFrontOfHouseCollider;

    /// <summary>
    /// Index into OVRGamepadController.ButtonNames for the interact button, which is accepted
    /// alongside the left mouse button.
    /// </summary>
    public OVRGamepadController.Button m_gamePadButton = OVRGamepadController.Button.X;

    /// <summary>
    /// Set once the door is slammed; from then on OnEnable no longer starts the scene.
    /// </summary>
    private bool m_survived;

    /// <summary>
    /// Cleared when Door02 is opened; on later enables Door01 is opened instantly, Door02 is reset
    /// and the unlock hint is not shown up front.
    /// </summary>
    private bool m_firstTime = true;

    public WolfTrigger m_wolfTrigger01;
    public WolfTrigger m_wolfTrigger02;

    #region WolfAnimatorHashes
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
    #endregion

    /// <summary>
    /// Hints start hidden; OnEnable hides them again on every enable.
    /// </summary>
    void Awake()
    {
        m_howToUnlockHint.SetActive(false);
        m_howToOpenHint.SetActive(false);
        m_slamDoorHint.SetActive(false);
    }

    /// <summary>
    /// Caches the wolf components, hides hints, silences both audio sources and restores the doors
    /// for a replay before restarting the coroutine.
    /// </summary>
    void OnEnable()
    {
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

        m_howToUnlockHint.SetActive(false);
        m_howToOpenHint.SetActive(false);
        m_slamDoorHint.SetActive(false);
        m_doorSoundsAudioSource.Stop();
        m_kitchenSceneAudioSource.Stop();

        if (!m_firstTime)
        {
            m_Door01.InstantOpen();
            m_Door02.ResetDoor();
        }

        // Stops any earlier run so at most one copy of the scene coroutine is active.
        StopAllCoroutines();
        if (!m_survived)
        {
            StartCoroutine(DoTheKitchenScene());
        }
    }

    IEnumerator DoTheKitchenScene()
    {
        // Frames are yielded between the reset, the teleport and the kitchen idle trigger, so each
        // Animator trigger is set on its own frame.
        yield return null;
        m_animator.SetTrigger(ANITRIGGER_RESET);
        m_navAgent.Stop();
        yield return null;

        Debug.Log("1.");

        m_grannyHerself.SetActive(false);
        m_grannyCloths.SetActive(true);
        m_wolfTransform.position = m_kitchenPos;
        m_wolfTransform.rotation = Quaternion.Euler (m_kitchenRot);
        yield return null;
        m_animator.SetTrigger(ANITRIGGER_KITCHEN_IDLE);

        Debug.Log("2.");

        if (m_firstTime)
        {
            m_howToUnlockHint.SetActive(true);
        }

        yield return null;

        Debug.Log("3.");
        // Index of the next can't-open clip; it rises with each clip played and then stays on the
        // last one.
        int cantOpenSoundIdx = 0;
        while (!m_Door01.IsDoorOpen)
        {
            // Door input is ignored while the main menu object is active.
            if (!TransitionManager.Instance.m_mainMenu.activeSelf)
            {
                bool hit = m_Door01.HitDoor(m_interactionDistance);
                // At most one hint is shown, chosen by whether the player has the key; neither
                // shows when the door is not hit.
                m_howToOpenHint.SetActive(GaymeVariables.HasKey && hit);
                m_howToUnlockHint.SetActive(!GaymeVariables.HasKey && hit);
                if (hit)
                {
                    if (!GaymeVariables.HasKey)
                    {
                        if(Input.GetMouseButtonDown(0) || Input.GetButtonDown(OVRGamepadController.ButtonNames[(int)m_gamePadButton]))
                        {
                            if (!m_kitchenSceneAudioSource.isPlaying)
                            {
                                // A new clip starts only once the previous one has finished.
                                // Example with three clips: successive presses play clips 0, 1, 2,
                                // 2 and so on.
                                m_kitchenSceneAudioSource.clip = m_cantOpenAudioClips[cantOpenSoundIdx];
                                m_kitchenSceneAudioSource.loop = false;
                                m_kitchenSceneAudioSource.Play();
                                cantOpenSoundIdx = Mathf.Min(cantOpenSoundIdx + 1, m_cantOpenAudioClips.Length - 1);
                            }
                        }
                    }
                    else
                    {
                        if (Input.GetMouseButtonDown(0) || Input.GetButtonDown(OVRGamepadController.ButtonNames[(int)m_gamePadButton]))
                        {
                            if (!m_Door01.HasAnimationRunning)
                            {
                                m_kitchenSceneAudioSource.clip = m_unlockDoorAudioClip;
                                m_kitchenSceneAudioSource.loop = false;
                                m_kitchenSceneAudioSource.Play();
                                // The coroutine waits for the unlock sound before opening the
                                // door, so no presses are read meanwhile.
                                while (m_kitchenSceneAudioSource.isPlaying)
                                {
                                    yield return null;
                                }

                                m_Door01.OpenDoor();
                                m_doorSoundsAudioSource.clip = m_openDoorAudioClip;
                                m_doorSoundsAudioSource.loop = false;
                                m_doorSoundsAudioSource.Play();
                            }
                        }
                    }
                }
            }
            yield return null;
        }

        // The key is used up once Door01 is open.
        GaymeVariables.HasKey = false;

        Debug.Log("4.");
        // Door02 needs no key; opening it commits the player to the encounter.
        while (!m_Door02.IsDoorOpen)
        {
            if (m_Door02.HitDoor(m_interactionDistance))
            {
                if (Input.GetMouseButtonDown(0) || Input.GetButtonDown(OVRGamepadController.ButtonNames[(int)m_gamePadButton]))
                {
                    if (!m_Door02.HasAnimationRunning)
                    {
                        // The back button stays off, movement stays halted and the wolf triggers
                        // stay on until the encounter resolves.
                        TransitionManager.Instance.EnableBackButton(false);
                        m_playerController.SetHaltUpdateMovement(true);
                        m_wolfTrigger01.gameObject.SetActive(true);
                        m_wolfTrigger02.gameObject.SetActive(true);
                        m_firstTime = false;
                        m_Door02.OpenDoor();
                        m_doorSoundsAudioSource.clip = m_openDoorAudioClip;
                        m_doorSoundsAudioSource.loop = false;
                        m_doorSoundsAudioSource.Play();
                    }
                }
            }
            yield return null;
        }

        Debug.Log("5.");
        // The dot product of two unit vectors is the cosine of their angle, so this waits until
        // the wolf is within about 28 degrees of the player's forward.
        while (Vector3.Dot(m_playerTransform.forward, (m_wolfTransform.position - m_playerTransform.position).normalized) < LOOK_AT_WOLF_COS_THRESHOLD)
        {
            yield return null;
        }

        Debug.Log("6.");
        m_kitchenSceneAudioSource.clip = m_hiGrandmaAudioClip;
        m_kitchenSceneAudioSource.loop = false;
        m_kitchenSceneAudioSource.Play();

        // Yields at least one frame, then waits until the greeting clip ends.
        do
        {
            yield return null;
        } while (m_kitchenSceneAudioSource.isPlaying);

        Debug.Log("7.");
        // The attack starts with granny's clothes hidden and the wolf's greeting clip playing.
        m_animator.SetTrigger(ANITRIGGER_KITCHEN_ATTACK);

        m_grannyCloths.SetActive(false);

        m_kitchenSceneAudioSource.clip = m_wolfSaysHiAudioClip;
        m_kitchenSceneAudioSource.loop = false;
        m_kitchenSceneAudioSource.Play();
        yield return new WaitForSeconds(TIMEOUT_BEFORE_SLAM_HINT);

        Debug.Log("8.");
        m_slamDoorHint.SetActive(true);

        yield return null;

        Debug.Log("9.");

        // The state is read again each frame, so the attack ending back in IDLE without a slam
        // also ends the loop.
        AnimatorStateInfo curState = m_animator.GetCurrentAnimatorStateInfo(0);
        bool hasSlammedDoor = false;
        // Ends when the state returns to IDLE, on a slam, or at the kill distance.
        while (ANI_IDLE != curState.fullPathHash && !hasSlammedDoor)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetButtonDown(OVRGamepadController.ButtonNames[(int)m_gamePadButton]))
            {
                // A press while Door02 is still animating is ignored, and the loop keeps waiting.
                if (!m_Door02.HasAnimationRunning)
                {
                    m_Door02.CloseDoor();
                    m_doorSoundsAudioSource.clip = m_slamDoorAudioClip;
                    m_doorSoundsAudioSource.loop = false;
                    m_doorSoundsAudioSource.Play();

                    hasSlammedDoor = true;
                    // Survival also restores movement and the back button, undoing the setup done
                    // when Door02 was opened.
                    m_survived = true;
                    m_playerController.SetHaltUpdateMovement(false);
                    TransitionManager.Instance.EnableBackButton(true);
                    break;
                }
            }

            // Reaching the kill distance ends the loop; the death goes through the menu below.
            if ((m_playerTransform.position - m_wolfTransform.position).magnitude < m_killDistance)
            {
                break;
            }
            yield return null;
            curState = m_animator.GetCurrentAnimatorStateInfo(0);
        }

        if (hasSlammedDoor)
        {
            Debug.Log("9.1");
            // Survival is the only path that activates the next checkpoints.
            CheckpointManager.Instance.ActivateNextValidCheckpoints();
            yield return new WaitForSeconds(TIMEOUT_BEFORE_SLAM_HINT);

            m_kitchenSceneAudioSource.clip = m_wolfGlasSmashAudioClip;
            m_kitchenSceneAudioSource.loop = false;
            m_kitchenSceneAudioSource.Play();

            // Waits until both the glass smash and the slam sound have finished.
            do
            {
                yield return null;
            } while (m_kitchenSceneAudioSource.isPlaying || m_doorSoundsAudioSource.isPlaying);
        }
        else
        {
            Debug.Log("9.2");
            // The death disables the wolf triggers and gives back control before the menu.
            m_wolfTrigger01.gameObject.SetActive(false);
            m_wolfTrigger02.gameObject.SetActive(false);
            m_playerController.SetHaltUpdateMovement(false);
            TransitionManager.Instance.EnableBackButton(true);
            TransitionManager.Instance.GoToMenu(BackToBookReason.DeadWolf, null);

            // The wolf is reset only after the menu transition has finished.
            while (TransitionManager.Instance.IsInTransition)
            {
                yield return null;
            }

            m_animator.SetTrigger(ANITRIGGER_RESET);
            m_navAgent.Stop();

            Debug.Log("1.");
            m_grannyHerself.SetActive(false);
            m_grannyCloths.SetActive(true);
            m_wolfTransform.position = m_kitchenPos;
            m_wolfTransform.rotation = Quaternion.Euler(m_kitchenRot);
        }

        // Ends the run; on the next enable, m_survived decides whether the scene starts again.
        gameObject.SetActive(false);
    }
}
