/*
 * Drives a wolf enemy as a state machine built from Unity coroutines. SetDataAndSwitchToState
 * stores a data object and starts a switching coroutine, which waits for the running behavior
 * coroutine to exit, resets the animator and starts the coroutine for the new state. Each behavior
 * (patrol, sudden spawn, sneaking from tree to tree, aggressive chase, flee, hide) reads its data,
 * steers the NavMeshAgent through SetNavDestination and usually requests the next state itself.
 * Every frame, Update refreshes the cached player distance and direction, the order of nearby
 * trees and the measured speed. Trigger callbacks maintain the tree list, and LateUpdate turns the
 * head bone toward the player whenever LookAtPlayer requests it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WolfBehavior : MonoBehaviour {

	// --------- Attack jump params ------------
	private const float AGGRO_ATTACK_JUMP_DIST = 6f;
	private const float AGGRO_ATTACK_JUMP_DUR = 1f;

	private const float AGGRO_MOVE_SPEED = 8f;
	/// <summary>
	/// The wolf counts as behind a tree once it is within this distance of the hiding point, both
	/// while sneaking and while fleeing.
	/// </summary>
	private const float HIDE_BEHIND_TREE_DISTANCE = 1.8f;
	/// <summary>
	/// These are the longest walk to one tree while sneaking and the pause behind it once reached,
	/// both in seconds.
	/// </summary>
	private const float HIDE_BEHIND_TREE_MAX_DUR = 3.5f;
	private const float PEEK_OUT_DURATION = 2f;
	private const float PATROL_MOVEMENT_SPEED = 3f;
	/// <summary>
	/// FleeOrRunAway stops its straight run when it is within FLEE_DISTANCE of the flee point or
	/// after FLEE_TIMEOUT seconds.
	/// </summary>
	private const float FLEE_DISTANCE = 5f;
	private const float FLEE_TIMEOUT = 8f;
	private const float ATTACK_DISTANCE = 8f;
	/// <summary>
	/// Fleeing continues until the player is at least this far away, and a straight flee point is
	/// also set this far from the wolf.
	/// </summary>
	private const float OUT_OF_SIGHT_DISTANCE = 50f;

	public Transform m_myTransform;
	public Transform m_playerTransform;
	public Transform m_headBone;
	public LayerMask m_linecastLayerMask;

	public GameObject m_grannyCloths;
	public GameObject m_grannyHerself;

	public AudioSource m_myAudioSource;
	public AudioClip m_spawnAudioClip;
	public AudioClip m_walkingAudioClip;
	public AudioClip m_gotAttentionAudioClip;
	public AudioClip m_attackingAudioClip;

	/// <summary>
	/// Holds trigger colliders tagged Tree, reordered by SortColliders every Update; the tree
	/// queries below depend on that order.
	/// </summary>
	public List<Collider> m_collidersInRange = new List<Collider>();

	/// <summary>
	/// CalcDistToPlayer caches both values each Update. They start at MaxValue, so no range check
	/// passes before the first Update.
	/// </summary>
	private float m_sqrDistanceToPlayer = float.MaxValue;
	private float m_distanceToPlayer = float.MaxValue;

	private WolfBehaviorState m_state;
	/// <summary>
	/// Counts the behavior and switching coroutines inside their counted section. The switcher
	/// waits until it is the only one left.
	/// </summary>
	private int m_numCoroutinesRunning;
	/// <summary>
	/// A pending switch sets this to ask the running behavior to finish. Behaviors also check it
	/// before requesting their own follow-up state.
	/// </summary>
	private bool m_endCurrentBehavior;
	/// <summary>
	/// Holds the per-state data. Each behavior casts it to its expected type when it starts and
	/// keeps a local reference, so a later overwrite does not affect a running behavior.
	/// </summary>
	private object m_targetStateData;

	private NavMeshAgent m_navAgent;
	private Animator m_animator;

	private bool m_hitByProjectile;

	private Vector3 m_towardsPlayer = Vector3.forward;
	private Vector3 m_torwardsPlayer = Vector3.forward;

	/// <summary>
	/// Holds the last destination accepted by SetNavDestination; it starts at the origin.
	/// </summary>
	private Vector3 m_lastTarget;

	Vector3 m_previousPosition;
	float m_currentSpeed;

	/// <summary>
	/// LateUpdate reads this head-turn request; m_lookInterpFactor is the current blend weight,
	/// from 0 to 1.
	/// </summary>
	private bool m_lookAtPlayerInLateUpdate;
	private float m_lookInterpFactor;

	/// <summary>
	/// These are parameter and trigger hashes passed to the Animator setters.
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

	/// <summary>
	/// These full-path state hashes are compared with AnimatorStateInfo.fullPathHash on layer 0 to
	/// detect when an animation state has been reached.
	/// </summary>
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

	/// <summary>
	/// DisableWolf moves the wolf to this position when it enters the Hidden state.
	/// </summary>
	private readonly Vector3 HIDDEN_POS = new Vector3(-187.7f, 46f, -166.1f);

	/// <summary>
	/// Falls back to this object's transform and looks up the agent and Animator on it; a missing
	/// component is only logged.
	/// </summary>
	void Start() {
		if (null == m_myTransform) {
			m_myTransform = transform;
		}

		m_navAgent = m_myTransform.GetComponent<UnityEngine.NavMeshAgent>();
		if (null == m_navAgent) {
			Debug.LogError("NavMeshAgent not found on Wolf GameObject");
		}

		m_animator = m_myTransform.GetComponent<Animator>();
		if (null == m_animator) {
			Debug.LogError ("Animator not found on Wolf GameObject");
		}
	}

	/// <summary>
	/// Runs before coroutines resume in the frame, so behavior code reads this frame's distance,
	/// tree order and speed.
	/// </summary>
	void Update() {
		CalcDistToPlayer();
		SortColliders();

		CalcSpeed ();
		m_animator.SetFloat (ANIPARAM_NAVSPEED, m_currentSpeed);
	}

	void OnTriggerEnter(Collider other) {
		// Only Tree-tagged triggers are kept. A collider that enters twice is added twice.
		if ("Tree" == other.tag) {
			m_collidersInRange.Add(other);
		}

		if ("Projectile" == other.tag) {
		}
	}

	void OnTriggerExit(Collider other) {
		// Removes one occurrence of any exiting collider; List.Remove ignores colliders that were
		// never added.
		m_collidersInRange.Remove(other);
	}

	/// <summary>
	/// Draws the tree list in the editor: the entry at index 2 is red and the rest are yellow.
	/// </summary>
	void OnDrawGizmos() {
		Collider thirdNearestTowardsPlayer = GetNthNearestColliderTowardsPlayer(2);

		foreach (Collider c in m_collidersInRange) {
			if (c == thirdNearestTowardsPlayer) {
				Gizmos.color = Color.red;
			} else {
				Gizmos.color = Color.yellow;
			}

			Gizmos.DrawSphere(c.transform.position, 3.0f);
		}
	}

	/// <summary>
	/// Caches the squared distance, the plain distance and the unit direction to the player. The
	/// direction feeds the head-facing test, the turn-side choice and the attack code.
	/// </summary>
	private void CalcDistToPlayer() {
		Vector3 vToPlayer = m_playerTransform.position - transform.position;
		m_sqrDistanceToPlayer = vToPlayer.sqrMagnitude;

		m_distanceToPlayer = Mathf.Sqrt(m_sqrDistanceToPlayer);
		m_towardsPlayer = vToPlayer.normalized;
	}

	/// <summary>
	/// Speed is the distance moved since the last frame divided by the frame time, so teleports
	/// count too. Example: 0.1 units in a 0.02 s frame gives 5 units/s.
	/// </summary>
	private void CalcSpeed() {
		Vector3 displacement = m_myTransform.position - m_previousPosition;

		m_currentSpeed = displacement.magnitude / Time.deltaTime;

		m_previousPosition = m_myTransform.position;
	}

	private float GetSqrDistFromPlayerToCollider(Collider collider) {
		Vector3 vPlayerToCollider = m_playerTransform.position - collider.transform.position;

		return vPlayerToCollider.sqrMagnitude;
	}

	/// <summary>
	/// Gives the squared detour player→tree→wolf. A tree 3 units from the player and 4 from the
	/// wolf scores 9 + 16 = 25.
	/// </summary>
	private float GetSqrDistFromPlayerToColliderToWolf(Collider collider) {
		Vector3 vColliderToWolf = collider.transform.position - m_myTransform.position;

		return GetSqrDistFromPlayerToCollider(collider) + vColliderToWolf.sqrMagnitude;
	}

	private Vector3 GetDirectionFromColliderToPlayer(Collider collider) {
		Vector3 vColliderToPlayer = m_playerTransform.position - collider.transform.position;

		return vColliderToPlayer.normalized;
	}

	/// <summary>
	/// Sorts ascending by that score, so index 0 is the tree with the smallest combined squared
	/// distance. The difference is truncated to int, so scores less than 1 apart compare as equal
	/// and List.Sort gives them no fixed order.
	/// </summary>
	private void SortColliders() {
		m_collidersInRange.Sort((Collider left, Collider right) => {
			return (int)(GetSqrDistFromPlayerToColliderToWolf(left) - GetSqrDistFromPlayerToColliderToWolf(right));
		});
	}

	/// <summary>
	/// Index n follows the list order that SortColliders gives each Update. An index past the end
	/// returns null.
	/// </summary>
	private Collider GetNthNearestColliderTowardsPlayer(int n = 0) {
		if (n >= m_collidersInRange.Count) {
			return null;
		}

		return m_collidersInRange[n];
	}

	/// <summary>
	/// Walks the sorted list and returns the first tree that is farther from the player than the
	/// wolf is, or null if none is.
	/// </summary>
	private Collider GetNearestColliderFurtherAwayFromPlayer() {
		for (int i = 0; i < m_collidersInRange.Count; ++i) {
			Vector3 vPlayerToCollider = m_collidersInRange[i].transform.position - m_playerTransform.position;

			if (vPlayerToCollider.sqrMagnitude > m_sqrDistanceToPlayer) {
				return m_collidersInRange[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Counts only the leading run of the sorted list whose trees are nearer the player than the
	/// wolf, stopping at the first farther tree. Example: squared player distances 16, 36, 9 with
	/// the wolf at 25 give 1.
	/// </summary>
	private int GetNumberOfCollidersTowardsPlayer() {
		int i = 0;
		for (; i < m_collidersInRange.Count && GetSqrDistFromPlayerToCollider(m_collidersInRange[i]) < m_sqrDistanceToPlayer; ++i) ;

		return i;
	}

	/// <summary>
	/// Picks a random point in the x-z square from -0.5 to 0.5 in t's local space, so t's scale
	/// sets the size of the area in world space.
	/// </summary>
	private Vector3 GetRandomPositionWithinTransform(Transform t) {
		Vector3 vRandom = new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f));
		vRandom = t.TransformPoint(vRandom * .5f);

		return vRandom;
	}

	/// <summary>
	/// Offsets from the tree centre away from the player by the x half-extent of its bounds, so the
	/// tree stands between the wolf and the player. A tree 1 unit wide gives a point 0.5 units from
	/// its centre.
	/// </summary>
	private Vector3 GetPositionAtTheBackSideOfCollider(Collider collider) {
		Vector3 colliderToPlayer = GetDirectionFromColliderToPlayer(collider);

		return collider.transform.position - colliderToPlayer * collider.bounds.extents.x;
	}

	/// <summary>
	/// The switching coroutine runs synchronously up to its first yield, so m_endCurrentBehavior is
	/// already true when this returns.
	/// </summary>
	private void SwitchWolfStateTo(WolfBehaviorState targetState) {
		StartCoroutine(EndExistingBehaviorAndStartNewBehavior(targetState));
	}

	/// <summary>
	/// Parks the wolf at HIDDEN_POS and turns off its agent; EnableWolf turns the agent back on.
	/// </summary>
	private void DisableWolf() {
		m_myTransform.position = HIDDEN_POS;

		m_navAgent.Stop();
		m_navAgent.enabled = false;
	}

	private void EnableWolf() {
		m_navAgent.enabled = true;
		m_navAgent.Resume();
	}

	/// <summary>
	/// Ignores a target while a path is still being computed, or when it lies within 2 units of the
	/// last accepted target, so per-frame calls do not replan. Example: with last target (0,0,0),
	/// (1,0,1) has squared distance 2 and is skipped, while (3,0,0) gives 9 and is taken.
	/// </summary>
	private void SetNavDestination(Vector3 target) {
		if (!m_navAgent.pathPending) {
			float sqrDistance = (m_lastTarget - target).sqrMagnitude;

			if (sqrDistance > 2*2) {
				m_navAgent.destination = target;
				m_lastTarget = target;
			}
		}
	}

	/// <summary>
	/// Counts itself, raises m_endCurrentBehavior and waits until the count is back to 1, meaning
	/// every behavior that incremented has decremented. Only then does it clear the flag, hide both
	/// granny objects, reset the animator and start the new behavior. StartCoroutine runs that
	/// behavior up to its first yield, so the behavior increments before this coroutine decrements
	/// at its end.
	/// </summary>
	private IEnumerator EndExistingBehaviorAndStartNewBehavior(WolfBehaviorState targetState) {
		++m_numCoroutinesRunning;

		m_endCurrentBehavior = true;

		while (m_numCoroutinesRunning > 1) {
			yield return null;
		}

		m_endCurrentBehavior = false;

		m_grannyCloths.SetActive(false);
		m_grannyHerself.SetActive(false);

		m_animator.SetTrigger(ANITRIGGER_RESET);

		m_state = targetState;

		Debug.LogFormat("EndExistingBehaviorAndStartNewBehavior, state = {0}", m_state);

		switch (targetState) {
		case WolfBehaviorState.None:
			break;

		// Hidden starts no coroutine, so the wolf stays parked until another state is requested.
		case WolfBehaviorState.Hidden:
			this.DisableWolf();
			this.FadeOutAudioSource();

			break;

		case WolfBehaviorState.PatrollingInArea:
			StartCoroutine(PatrolInArea());
			break;

		case WolfBehaviorState.PerformingAggressiveAttack:
			StartCoroutine(PerformAggressiveAttack());
			break;

		case WolfBehaviorState.SearchingForSuddenAppearance:
			StartCoroutine(SearchForSuddenAppearance());
			break;

		case WolfBehaviorState.SneakingTowardsThePlayer:
			StartCoroutine(SneakTowardsThePlayer());
			break;

		case WolfBehaviorState.GetHit:
			// Trace: this switcher counts 1, and GetHitBySomething raises the count to 2. Its flee
			// request raises it to 3 and waits. GetHitBySomething and this switcher then bring it
			// back to 1, so the flee switch proceeds on the next frame.
			StartCoroutine(GetHitBySomething());
			break;

		case WolfBehaviorState.FleeOrRunAway:
			StartCoroutine(FleeOrRunAway());
			break;

		default:
			break;
		}

		Debug.Log("EndExistingBehaviorAndStartNewBehavior END");

		--m_numCoroutinesRunning;
	}

	private void FadeOutAudioSource() {
		StartCoroutine(FadeOutAudioSourceCR());
	}

	/// <summary>
	/// Fades the volume linearly over 1 s, then stops the source. PlayAudioClip sets the volume back
	/// to 1.
	/// </summary>
	private IEnumerator FadeOutAudioSourceCR() {
		float start = Time.time;
		float duration = 1.0f;
		float end = start + duration;

		while (Time.time < end) {
			float t = (Time.time - start) / duration;

			m_myAudioSource.volume = 1f - t;

			yield return null;
		}

		m_myAudioSource.Stop();
	}

	private void PlayAudioClip(AudioClip clip, bool loop) {
		m_myAudioSource.clip = clip;
		m_myAudioSource.volume = 1.0f;
		m_myAudioSource.loop = loop;

		m_myAudioSource.Play();
	}

	private void PlayFirstAudioClipThenLoopSecond(AudioClip firstClip, AudioClip secondClip) {
		StartCoroutine(PlayFirstAudioClipThenLoopSecondCR(firstClip, secondClip));
	}

	/// <summary>
	/// Waits for the first clip to stop, then loops the second. A fade or stop in between does not
	/// cancel this: once the source is silent, the second clip still starts at full volume.
	/// </summary>
	private IEnumerator PlayFirstAudioClipThenLoopSecondCR(AudioClip firstClip, AudioClip secondClip) {
		PlayAudioClip(firstClip, false);

		while (m_myAudioSource.isPlaying) {
			yield return null;
		}

		PlayAudioClip(secondClip, true);
	}

	private bool HasBeenHitByProjectile {
		get {
			return m_hitByProjectile;
		}

		set {
			m_hitByProjectile = value;
		}
	}

	private void ResetHitByProjectile() {
		this.HasBeenHitByProjectile = false;
	}

	private bool CanAttackPlayer() {
		return m_distanceToPlayer < AGGRO_ATTACK_JUMP_DIST;
	}

	/// <summary>
	/// Performs a jump attack in place. The agent halts, the wolf faces the player during the
	/// prepare animation, an evade point is chosen, and once the animator is back in IDLE the agent
	/// walks to that point.
	/// </summary>
	private IEnumerator AttackPlayer() {
		m_navAgent.Stop();

		m_animator.SetTrigger(ANITRIGGER_START_ATTACK);


		AnimatorStateInfo curState;
		AnimatorStateInfo nextState;
		// Loops while PREPARE_ATTACK is the current or next state and leaves once the transition
		// into JUMP_ATTACK begins, so the last facing is set just before the jump.
		do {
			yield return null;

			curState = m_animator.GetCurrentAnimatorStateInfo(0);
			nextState = m_animator.GetNextAnimatorStateInfo(0);

			m_myTransform.LookAt(m_playerTransform.position);
		} while ((ANI_PREPARE_ATTACK == curState.fullPathHash || ANI_PREPARE_ATTACK == nextState.fullPathHash) &&
		         ANI_JUMP_ATTACK != nextState.fullPathHash);

		Debug.Log("c");


		bool doEvade = true;

		// evade.; decide where to evade
		Vector3 evadePos = m_playerTransform.position + m_myTransform.right * 7.5f;
		// The evade point lies 7.5 units from the player along the wolf's right, otherwise along
		// its left. A linecast from the head that hits anything in m_linecastLayerMask rejects
		// that side, and with both sides blocked the wolf does not evade.
		if (Physics.Linecast(m_headBone.position, evadePos, m_linecastLayerMask.value)) {
			Debug.Log("Can't evade to the right");

			evadePos = m_playerTransform.position - m_myTransform.right * 7.5f;
			if (Physics.Linecast(m_headBone.position, evadePos, m_linecastLayerMask.value)) {
				Debug.Log("Can't evade to the left");

				doEvade = false;
			}
		}

		Debug.Log("d");

		Vector3 startPos = m_myTransform.position;

		Vector3 endPos = startPos + m_towardsPlayer * 5.0f;

		Debug.Log("d");


		// Waits for the whole jump sequence to return the animator to IDLE before the agent moves
		// again.
		do {
			yield return null;

			curState = m_animator.GetCurrentAnimatorStateInfo(0);
		} while (ANI_IDLE != curState.fullPathHash);


		m_navAgent.Resume();


		Debug.Log("e");


		if (doEvade) {
			Debug.DrawLine(evadePos, evadePos + Vector3.up * 100.0f, Color.cyan, 5.0f);

			SetNavDestination (evadePos);

			float startTime = Time.time;
			float evadeTimeout = 3.0f;
			// Evading ends after 3 s or within 1.5 units of the point, whichever comes first.
			while ((Time.time - startTime < evadeTimeout) && (Vector3.Distance(m_myTransform.position, evadePos) > 1.5f)) {
				yield return null;
			}
		}

		Debug.Log("f");
	}

	/// <summary>
	/// Runs after the Animator has posed the bones, so the head rotation set here overrides this
	/// frame's animation. The blend weight changes by 2.5 per second, reaching 1 in 0.4 s while
	/// looking and falling to 0 in the same time when released. While it falls, the head still
	/// leans toward the player with the shrinking weight.
	/// </summary>
	void LateUpdate() {
		if (m_lookAtPlayerInLateUpdate) {
			m_lookInterpFactor += Time.deltaTime * 2.5f;
			m_lookInterpFactor = Mathf.Clamp01(m_lookInterpFactor);

			Vector3 directionToPlayer = (m_playerTransform.position - m_headBone.position).normalized;

			// The 180-degree yaw matches the rig, whose head faces along -forward, as
			// CanLookAtPlayer also assumes.
			Quaternion lookAtPlayerRot = Quaternion.LookRotation(directionToPlayer) * Quaternion.Euler(0, 180, 0);

			m_headBone.rotation = Quaternion.Lerp(m_headBone.rotation, lookAtPlayerRot, m_lookInterpFactor);
		}
		else if (m_lookInterpFactor > 0.0f) {
			m_lookInterpFactor -= Time.deltaTime * 2.5f;
			m_lookInterpFactor = Mathf.Clamp01(m_lookInterpFactor);

			Vector3 directionToPlayer = (m_playerTransform.position - m_headBone.position).normalized;

			Quaternion lookAtPlayerRot = Quaternion.LookRotation(directionToPlayer) * Quaternion.Euler(0, 180, 0);

			m_headBone.rotation = Quaternion.Lerp(m_headBone.rotation, lookAtPlayerRot, m_lookInterpFactor);
		}
	}


	/// <summary>
	/// True when the player is closer than the given distance, lies within 60 degrees of the head's
	/// facing (dot above 0.5) and no collider in m_linecastLayerMask lies between head and player.
	/// Example: a player 45 degrees off gives 0.71 and passes, while 70 degrees gives 0.34 and
	/// fails.
	/// </summary>
	private bool CanLookAtPlayer(float lookTowardsPlayerDistance) {
		float fwdDotWolfForward = Vector3.Dot (m_towardsPlayer, -m_headBone.forward);

		bool playerIsBlocked = Physics.Linecast(m_headBone.position, m_playerTransform.position, m_linecastLayerMask.value);

		Debug.DrawRay (m_headBone.position, -m_headBone.forward * 100.0f, Color.red);
		Debug.DrawLine (m_headBone.position, m_playerTransform.position, Color.blue);

		return (m_distanceToPlayer < lookTowardsPlayerDistance) && (fwdDotWolfForward > 0.5f) && !playerIsBlocked;
	}

	/// <summary>
	/// Turns the wolf toward a spotted player with a rotate animation and a head turn. Once more
	/// than 3 s have passed since the recorded first sighting, it chases and, within jump range,
	/// attacks and returns. It gives up after the player has been unseen for 3 s. Its only caller
	/// starts it while CanLookAtPlayer holds, so both timestamps begin at the current time.
	/// </summary>
	private IEnumerator LookAtPlayer(float lookTowardsPlayerDistance, float initialAttackDistance) {
		float timeOutDuration = 3.0f;

		float playerFirstSeenTime = CanLookAtPlayer(lookTowardsPlayerDistance) ? Time.time : 0.0f;
		float playerLastSeenTime = playerFirstSeenTime;
		Vector3 playerLastSeenPos = Vector3.zero;

		// Starts false, so the first pass counts as a fresh sighting and triggers the turn.
		bool playerSeenLastFrame = false;

		bool lastSeenAttackState = false;


		while((Time.time - playerLastSeenTime) < timeOutDuration) {
			bool playerSeenThisFrame = CanLookAtPlayer(lookTowardsPlayerDistance);

			bool curAttackState = false;

			if (playerSeenThisFrame) {
				Debug.Log("cu");

				playerLastSeenTime = Time.time;
				playerLastSeenPos = m_playerTransform.position;

				// Once chasing has begun, it continues on every consecutive frame the player stays
				// visible; a frame without sight stops the agent and clears it.
				if (lastSeenAttackState || (Time.time - playerFirstSeenTime) > 3.0f) {
					Debug.Log("attack move! Destination = " + playerLastSeenPos + "| destination = " + m_navAgent.destination);
					curAttackState = true;

					SetNavDestination(m_playerTransform.position);

					m_navAgent.Resume();

					if (CanAttackPlayer()) {
						// Undoes a rotated pose first and waits for IDLE, so the jump starts from
						// the straight stance.
						if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_LEFT_IDLE ||
						    m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_RIGHT_IDLE) {
							if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_IDLE) {
								Debug.LogFormat("rotate back before AttackPlayer()! time[{0}]", Time.time - playerLastSeenTime);

								m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);
								m_lookAtPlayerInLateUpdate = false;
			
								yield return null;
								while (ANI_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
									yield return null;
								}
							}
						}

						Debug.Log ("CAN ATTACK");

						yield return StartCoroutine(AttackPlayer());

						m_navAgent.Resume();

						yield break;
					}
				}
			} else {
				m_navAgent.Stop();
			}


			if (!playerSeenLastFrame && playerSeenThisFrame) {
				Debug.Log("playerFirstSeen!");

				playerFirstSeenTime = Time.time;

				if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_LEFT_IDLE ||
				    m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_RIGHT_IDLE) {
					if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_IDLE) {
						Debug.LogFormat("rotate back before AttackPlayer()! time[{0}]", Time.time - playerLastSeenTime);

						m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);
						m_lookAtPlayerInLateUpdate = false;

						yield return null;
						while (ANI_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
							yield return null;
						}
					}
				}

				// Skips the turn when a rotate-idle state is already next; otherwise the sign of
				// the cross product's y picks the side. Example: facing +z with the player toward
				// -x gives y = 1, so the wolf rotates left.
				if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_ROTATE_LEFT_IDLE) {
					if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_ROTATE_RIGHT_IDLE) {
						if (Vector3.Cross(m_towardsPlayer, m_myTransform.forward).y > 0.0f) {
							Debug.Log(" -> rotating left; timestamp=" + Time.time);

							m_animator.SetTrigger(ANITRIGGER_ROTATE_LEFT);

							yield return null;

							while (ANI_ROTATE_LEFT_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
								yield return null;
							}

							Debug.Log("...fertig rotiert; timestamp=" + Time.time);

						}
						else {
							Debug.Log(" -> rotating right");

							m_animator.SetTrigger(ANITRIGGER_ROTATE_RIGHT);

							yield return null;
							while (ANI_ROTATE_RIGHT_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
								yield return null;
							}
						}

						// LateUpdate starts turning the head only after the rotate animation has
						// settled.
						m_lookAtPlayerInLateUpdate = true;
					}
				}
			}

			// When chasing starts, the rotated pose is undone so the body faces forward again.
			if ((Time.time - playerLastSeenTime) > timeOutDuration || curAttackState) {
				if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_LEFT_IDLE ||
				    m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_RIGHT_IDLE) {
					if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_IDLE) {
						Debug.LogFormat("rotate back! time[{0}]", Time.time - playerLastSeenTime);

						m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);
						m_lookAtPlayerInLateUpdate = false;

						yield return null;
						while (ANI_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
							yield return null;
						}
					}
				}
			}

			// The flags keep this frame's sight and chase results for the checks on the next pass.
			yield return null;

			playerSeenLastFrame = playerSeenThisFrame;
			lastSeenAttackState = curAttackState;
		}

		// On timeout the same undo runs once more, so the wolf leaves in IDLE.
		if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_LEFT_IDLE ||
		    m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == ANI_ROTATE_RIGHT_IDLE) {
			if (m_animator.GetNextAnimatorStateInfo(0).fullPathHash != ANI_IDLE) {
				Debug.LogFormat("rotate back before AttackPlayer()! time[{0}]", Time.time - playerLastSeenTime);

				m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);
				m_lookAtPlayerInLateUpdate = false;

				yield return null;
				while (ANI_IDLE != m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Waits m_minDelay, then spends up to m_maxDelay - m_minDelay seconds trying to spawn outside
	/// the player's view, with one more try after that window. On success the wolf is teleported
	/// there and switches to an aggressive attack with a sight range of 30.
	/// </summary>
	private IEnumerator SearchForSuddenAppearance() {
		WolfVR.WolfSuddenAppearanceData data = m_targetStateData as WolfVR.WolfSuddenAppearanceData;
		if (null == data) {
			Debug.LogError("no data in SearchForSuddenAppearance");
			yield break;
		}

		if (null == data.m_spawnArea) {
			Debug.LogError("Invalid data in DoSearchForSuddenAppearance");
			yield break;
		}

		// The count is taken only after the data checks, so the early exits leave it untouched.
		++m_numCoroutinesRunning;

		bool hasSpawnPos = false;
		Vector3 spawnPos = Vector3.zero;

		yield return new WaitForSeconds(data.m_minDelay);

		float start = Time.time;
		float duration = data.m_maxDelay - data.m_minDelay;
		float end = start + duration;

		int attempts = 2;

		while (Time.time < end) {
			Debug.LogFormat("{0}. attempt to spawn the wolf...", attempts - 2);

			// Random.Range with int bounds excludes the upper bound. The gate passes 5 of 8 values
			// on the first try, 5 of 7 on the second and every value from the fourth try on, after
			// which only the spawn area's query decides.
			if (Random.Range(0, 10 - attempts) < 5 &&
				data.m_spawnArea.GetRandomSpawnPointOutsideOfPlayersViewAngle(
				data.m_minCosAngleFromPlayerForward, out spawnPos)) {
				Debug.Log("SUCCESS");

				hasSpawnPos = true;
				break;
			}
				

			++attempts;

			// Each wait is a tenth of the window, so about ten tries fit inside it.
			yield return new WaitForSeconds(duration / 10.0f);
		}


		if (!hasSpawnPos) {
			hasSpawnPos = data.m_spawnArea.GetRandomSpawnPointOutsideOfPlayersViewAngle(
				data.m_minCosAngleFromPlayerForward, out spawnPos);
		}

		if (hasSpawnPos) {
			Debug.LogFormat("setting wolf to position: {0}", spawnPos);

			// The agent is switched off around the teleport and then re-enabled at the new
			// position.
			m_navAgent.enabled = false;
			m_myTransform.position = spawnPos;
			m_navAgent.enabled = true;

			PlayFirstAudioClipThenLoopSecond(m_spawnAudioClip, m_walkingAudioClip);

			// Skipped when another switch is already pending, so that switch is not overridden.
			if (!m_endCurrentBehavior)
				SetDataAndSwitchToState(new WolfVR.WolfAggressiveAttackData {m_maxDist = 30.0f }, WolfBehaviorState.PerformingAggressiveAttack);
		} else {
			Debug.LogError("Failed to spawn wolf. Couldn't find a suitable position.");
		}

		Debug.Log("SearchForSuddenAppearance END");

		--m_numCoroutinesRunning;
	}

	/// <summary>
	/// Moves from tree to tree toward the player, up to m_maxTreesToHideBehind times, allowing up
	/// to 3.5 s to reach each back side and pausing 2 s there. Being closer than
	/// m_aggressiveAttackDistance before or after a walk switches to an aggressive attack. Running
	/// out of hides or trees switches to fleeing.
	/// </summary>
	private IEnumerator SneakTowardsThePlayer() {
		++m_numCoroutinesRunning;

		WolfVR.WolfSneakTowardsPlayerData data = m_targetStateData as WolfVR.WolfSneakTowardsPlayerData;
		if (null == data) {
			Debug.LogError("no data in SneakTowardsThePlayer");
			--m_numCoroutinesRunning;
			yield break;
		}

		int nHides = data.m_maxTreesToHideBehind;

		while (nHides > 0) {
			int nTrees = GetNumberOfCollidersTowardsPlayer();
			// With no tree between them there is nowhere left to hide.
			if (0 == nTrees)
				break;
			
			// Picks index min(nHides-1, nTrees-1) in the sorted list. With 3 hides left and the
			// tree count staying at 5, it picks index 2, then 1, then 0, so later hides use trees
			// with smaller detour scores.
			Collider collider = GetNthNearestColliderTowardsPlayer(Mathf.Min(nHides - 1, nTrees - 1));

			Vector3 wolfTargetPos = GetPositionAtTheBackSideOfCollider(collider);

			SetNavDestination(wolfTargetPos);

			if (m_distanceToPlayer < data.m_aggressiveAttackDistance) {
				// This request sets m_endCurrentBehavior at once, so the flee request after the
				// loop is skipped.
				SetDataAndSwitchToState(new WolfVR.WolfAggressiveAttackData {m_maxDist = 30.0f}, WolfBehaviorState.PerformingAggressiveAttack);
				break;
			}

			float start = Time.time;
			while (Vector3.Distance(wolfTargetPos, m_myTransform.position) > HIDE_BEHIND_TREE_DISTANCE && 
				(Time.time - start) < HIDE_BEHIND_TREE_MAX_DUR) {
				yield return null;
			}

			if (m_distanceToPlayer < data.m_aggressiveAttackDistance) {
				SetDataAndSwitchToState(new WolfVR.WolfAggressiveAttackData{m_maxDist = 30.0f}, WolfBehaviorState.PerformingAggressiveAttack);
				break;
			}


			// The wolf peeks only when it reached the tree; after a timeout the next tree is
			// chosen at once.
			bool hasReachedTree = Vector3.Distance(wolfTargetPos, m_myTransform.position) < HIDE_BEHIND_TREE_DISTANCE;
			if (hasReachedTree) {
				start = Time.time;
				while ((Time.time - start) < PEEK_OUT_DURATION) {
					yield return null;
				}	
			}

			--nHides;

		}

		if (!m_endCurrentBehavior)
			SetDataAndSwitchToState(null, WolfBehaviorState.FleeOrRunAway);

		--m_numCoroutinesRunning;
	}

	/// <summary>
	/// Chases at AGGRO_MOVE_SPEED toward where the player was last seen within data.m_maxDist.
	/// Within 3 units of that point the wolf looks left and back, then right and back if still
	/// unseen, checking sight on every frame of those turns; no sighting ends the chase. Within
	/// jump range it plays the attack sound, jumps once and ends. Unless another switch is pending,
	/// ending leads to fleeing.
	/// </summary>
	private IEnumerator PerformAggressiveAttack() {
		++m_numCoroutinesRunning;

		Debug.Log("PerformAggressiveAttack START");

		WolfVR.WolfAggressiveAttackData data = m_targetStateData as WolfVR.WolfAggressiveAttackData;
		if (null == data) {
			Debug.LogError("no data in PerformAggressiveAttack");
			--m_numCoroutinesRunning;
			yield break;
		}


		bool fuckIt = false;

		Vector3 playerLastSeenPos = m_playerTransform.position;
		bool hasSeenPlayer = false;

		m_navAgent.Resume();
		m_navAgent.speed = AGGRO_MOVE_SPEED;
		SetNavDestination(playerLastSeenPos);

		while (!m_endCurrentBehavior && !fuckIt) {
			if(CanLookAtPlayer(data.m_maxDist)) {
				Debug.Log("CanLookAtPlayer");
				playerLastSeenPos = m_playerTransform.position;
				SetNavDestination(playerLastSeenPos);
			}

			if (Vector3.Distance(m_myTransform.position, playerLastSeenPos) < 3.0f) {
				Debug.Log("Reached target");

				m_navAgent.Stop();
				
				hasSeenPlayer = false;

				m_animator.SetTrigger(ANITRIGGER_ROTATE_LEFT);

				AnimatorStateInfo curState;

				do {
					yield return null;

					if (CanLookAtPlayer(data.m_maxDist)) {
						playerLastSeenPos = m_playerTransform.position;

						hasSeenPlayer = true;
					}

					curState = m_animator.GetCurrentAnimatorStateInfo(0);
				} while (ANI_ROTATE_LEFT_IDLE != curState.fullPathHash);


				m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);


				do {
					yield return null;

					if (CanLookAtPlayer(data.m_maxDist)) {
						playerLastSeenPos = m_playerTransform.position;

						hasSeenPlayer = true;
					}
					
					curState = m_animator.GetCurrentAnimatorStateInfo(0);
				} while (ANI_IDLE != curState.fullPathHash);


				if (!hasSeenPlayer) {
					m_animator.SetTrigger(ANITRIGGER_ROTATE_RIGHT);


					do {
						yield return null;

						if (CanLookAtPlayer(data.m_maxDist)) {
							playerLastSeenPos = m_playerTransform.position;

							hasSeenPlayer = true;
						}
						
						curState = m_animator.GetCurrentAnimatorStateInfo(0);
					} while (ANI_ROTATE_RIGHT_IDLE != curState.fullPathHash);


					m_animator.SetTrigger(ANITRIGGER_ROTATE_BACK);


					do {
						yield return null;

						if (CanLookAtPlayer(data.m_maxDist)) {
							playerLastSeenPos = m_playerTransform.position;

							hasSeenPlayer = true;
						}

						curState = m_animator.GetCurrentAnimatorStateInfo(0);
					} while (ANI_IDLE != curState.fullPathHash);
				}

				m_navAgent.Resume();
				if (!hasSeenPlayer) {
					fuckIt = true;
				} else {
					SetNavDestination (playerLastSeenPos);
				}
			}

			// The jump is gated by distance alone, not by sight.
			if (CanAttackPlayer()) {
				PlayFirstAudioClipThenLoopSecond(m_attackingAudioClip, m_walkingAudioClip);

				yield return StartCoroutine(AttackPlayer());

				fuckIt = true;
			}

			yield return null;
		}


		if (!m_endCurrentBehavior)
			SetDataAndSwitchToState(null, WolfBehaviorState.FleeOrRunAway);

		Debug.Log("PerformAggressiveAttack END");

		--m_numCoroutinesRunning;
	}

	/// <summary>
	/// Teleports the wolf to the patrol point the area reports as farthest from the player, enables
	/// the agent and walks from point to point until a switch is requested. While the player is
	/// inside the area or within m_attackDistance, the wolf chases and jumps when close. Otherwise
	/// a sighting within m_lookTowardsPlayerDistance halts it for LookAtPlayer.
	/// </summary>
	private IEnumerator PatrolInArea() {
		++m_numCoroutinesRunning;

		WolfVR.WolfPatrolData data = m_targetStateData as WolfVR.WolfPatrolData;

		if (null == data) {
			Debug.LogError("no data in PatrolInArea");
			--m_numCoroutinesRunning;
			yield break;
		}


		Vector3 ppPos = data.m_patrolArea.GetNextPatrolPositionWithGreatestDistanceToPlayer();
		m_myTransform.position = ppPos;

		EnableWolf();

		PlayAudioClip(m_walkingAudioClip, true);

		while (!m_endCurrentBehavior) {
			// Patrol speed is restored only when a new target is chosen, so after a chase the wolf
			// keeps AGGRO_MOVE_SPEED until it reaches the current target.
			m_navAgent.speed = PATROL_MOVEMENT_SPEED;

			Vector3 targetPos = data.m_patrolArea.GetNextPatrolPosition();
			SetNavDestination(targetPos);

			bool playerInRangeLastFrame = false;

			while (!m_endCurrentBehavior && Vector3.Distance(targetPos, m_myTransform.position) > 3.0f) {
				bool playerInRangeThisFrame = false;

				bool inPatrolArea = data.m_patrolArea.IsPlayerWithinPatrolArea();
				if (inPatrolArea || m_distanceToPlayer < data.m_attackDistance) {
					playerInRangeThisFrame = true;

					if (CanAttackPlayer()) {
						PlayFirstAudioClipThenLoopSecond(m_spawnAudioClip, m_walkingAudioClip);

						yield return StartCoroutine(AttackPlayer());

						// After a jump, the wolf heads for the patrol point the area reports as
						// nearest the player.
						targetPos = data.m_patrolArea.GetNextPatrolPositionWithSmallestDistanceToPlayer();
						SetNavDestination(targetPos);
					} else {
						m_navAgent.speed = AGGRO_MOVE_SPEED;
						SetNavDestination(m_playerTransform.position);
					}
				} else {
					// if player left patrol area, go back
					if (playerInRangeLastFrame) {
						SetNavDestination(targetPos);
					}

					if (CanLookAtPlayer(data.m_lookTowardsPlayerDistance)) {
						Debug.Log("WolfBehavior::PatrolInArea -> CanLookAtPlayer");

						m_navAgent.Stop();

						PlayFirstAudioClipThenLoopSecond(m_gotAttentionAudioClip, m_walkingAudioClip);

						// The patrol loop pauses here until LookAtPlayer finishes, including any
						// jump it makes.
						yield return StartCoroutine(LookAtPlayer(data.m_lookTowardsPlayerDistance, data.m_attackDistance));

						m_navAgent.Resume();

						SetNavDestination(targetPos);
					}
				}

				playerInRangeLastFrame = playerInRangeThisFrame;

				yield return null;
			}
		}

		--m_numCoroutinesRunning;
	}

	private IEnumerator GetHitBySomething() {	
		++m_numCoroutinesRunning;

		SetDataAndSwitchToState(null, WolfBehaviorState.FleeOrRunAway);

		--m_numCoroutinesRunning;
		yield break;
	}

	/// <summary>
	/// Fades out the sound and, while the player is closer than OUT_OF_SIGHT_DISTANCE, hides behind
	/// the nearest tree farther from the player than the wolf, or runs straight away if there is
	/// none. Once out of range it stops and, unless another switch is pending, hides.
	/// </summary>
	private IEnumerator FleeOrRunAway() {	
		++m_numCoroutinesRunning;

		Debug.Log("FleeOrRunAway START");

		// After this one-frame wait, the switcher that started this coroutine has already finished
		// and decremented.
		yield return null;

		m_navAgent.Resume();
		m_navAgent.speed = AGGRO_MOVE_SPEED;

		FadeOutAudioSource();

		while (m_distanceToPlayer < OUT_OF_SIGHT_DISTANCE) {
			Collider collider = GetNearestColliderFurtherAwayFromPlayer();

			if (null != collider) {
				Vector3 behindTree = GetPositionAtTheBackSideOfCollider(collider);
				// The back side moves with the player, so the destination is re-sent each frame,
				// and SetNavDestination drops shifts under 2 units. This wait has no timeout.
				while (Vector3.Distance(m_myTransform.position, behindTree) > HIDE_BEHIND_TREE_DISTANCE) {
					SetNavDestination(behindTree);
					yield return null;
				}
			} else {
				// The direction is normalised before y is zeroed, so a height difference shortens
				// the flat direction and the flee point lies less than 50 units away.
				Vector3 playerToWolf = (m_myTransform.position - m_playerTransform.position).normalized;
				playerToWolf.y = 0.0f;

				Vector3 fleeDestination = m_myTransform.position + playerToWolf * OUT_OF_SIGHT_DISTANCE;
				SetNavDestination(fleeDestination);


				float start = Time.time;
				while (Vector3.Distance(m_myTransform.position, fleeDestination) > FLEE_DISTANCE && (Time.time - start) < FLEE_TIMEOUT) {
					yield return null;
				} 
			}

			yield return null;
		}

		m_navAgent.Stop();


		if (!m_endCurrentBehavior)
			SetDataAndSwitchToState(null, WolfBehaviorState.Hidden);


		Debug.Log("FleeOrRunAway END");

		--m_numCoroutinesRunning;
		yield break;
	}

	/// <summary>
	/// Public entry for changing state. It stores the data first because the new behavior reads it
	/// when it starts.
	/// </summary>
	public void SetDataAndSwitchToState(object data, WolfBehaviorState targetState) {
		m_targetStateData = data;
		SwitchWolfStateTo(targetState);
	}
}
