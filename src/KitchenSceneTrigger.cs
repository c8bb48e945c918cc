/*
 * Holds hashed animator parameter, trigger and state names for a scene that begins when the player
 * walks into this trigger. OnTriggerEnter starts the DoTheKitchenScene coroutine and sets a flag
 * so that later entries do nothing. The coroutine waits one frame and then finishes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Trigger zone that runs its DoTheKitchenScene coroutine once, the first time an object tagged
/// "Player" enters it.
/// </summary>
public class KitchenSceneTrigger : MonoBehaviour
{
	// Animator Parameters
	readonly int ANIPARAM_NAVSPEED = Animator.StringToHash("navSpeed");

	// Animator Triggers
	readonly int ANITRIGGER_START_ATTACK = Animator.StringToHash("startAttack");
	/// <summary>
	/// Each hash is computed once per component instance by Animator.StringToHash, and passing the
	/// int to Animator calls avoids hashing the string each time.
	/// </summary>
	readonly int ANITRIGGER_END_ATTACK = Animator.StringToHash("endAttack");
	readonly int ANITRIGGER_ROTATE_LEFT = Animator.StringToHash("rotateLeft");
	readonly int ANITRIGGER_ROTATE_RIGHT = Animator.StringToHash("rotateRight");
	readonly int ANITRIGGER_ROTATE_BACK = Animator.StringToHash("rotateBack");
	readonly int ANITRIGGER_GLIMPSE_LEFT = Animator.StringToHash("glimpseLeft");
	readonly int ANITRIGGER_GLIMPSE_RIGHT = Animator.StringToHash("glimpseRight");
	readonly int ANITRIGGER_GLIMPSE_BACK = Animator.StringToHash("glimpseBack");
	readonly int ANITRIGGER_JUMP = Animator.StringToHash("jump");
	readonly int ANITRIGGER_RESET = Animator.StringToHash("reset");

	// Animation Entering of State
	readonly int ANI_IDLE = Animator.StringToHash("Base Layer.IDLE");
	/// <summary>
	/// State hashes use full-path names with the "Base Layer." prefix, the form that matches an
	/// AnimatorStateInfo's fullPathHash rather than its shortNameHash.
	/// </summary>
	readonly int ANI_PREPARE_ATTACK = Animator.StringToHash("Base Layer.PREPARE_ATTACK");
	readonly int ANI_JUMP_UP = Animator.StringToHash("Base Layer.JUMP_UP");
	readonly int ANI_JUMP_IDLE = Animator.StringToHash("Base Layer.JUMP_IDLE");
	readonly int ANI_JUMP_DOWN = Animator.StringToHash("Base Layer.JUMP_DOWN");
	readonly int ANI_WALK = Animator.StringToHash("Base Layer.WALK");
	readonly int ANI_RUN = Animator.StringToHash("Base Layer.RUN");
	readonly int ANI_JUMP_ATTACK = Animator.StringToHash("Base Layer.JUMP_ATTACK");
	readonly int ANI_TREE_GLIMPSE_RIGHT = Animator.StringToHash("Base Layer.TREE_GLIMPSE_RIGHT");
	readonly int ANI_TREE_GLIMPSE_RIGHT_IDLE = Animator.StringToHash("Base Layer.TREE_GLIMPSE_RIGHT_IDLE");
	readonly int ANI_TREE_GLIMPSE_LEFT = Animator.StringToHash("Base Layer.TREE_GLIMPSE_LEFT");
	readonly int ANI_TREE_GLIMPSE_LEFT_IDLE = Animator.StringToHash("Base Layer.TREE_GLIMPSE_LEFT_IDLE");
	readonly int ANI_ROTATE_RIGHT = Animator.StringToHash("Base Layer.ROTATE_RIGHT");
	readonly int ANI_ROTATE_RIGHT_IDLE = Animator.StringToHash("Base Layer.ROTATE_RIGHT_IDLE");
	readonly int ANI_ROTATE_LEFT = Animator.StringToHash("Base Layer.ROTATE_LEFT");
	readonly int ANI_ROTATE_LEFT_IDLE = Animator.StringToHash("Base Layer.ROTATE_LEFT_IDLE");

	/// <summary>
	/// Only ever set to true and not reset in OnEnable, so the scene starts at most once in this
	/// component's lifetime.
	/// </summary>
	private bool m_hasTriggered;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player" && !m_hasTriggered)
		{
			// StartCoroutine runs the coroutine up to its first yield before returning, and the
			// flag set next then blocks every later entry, the player's included.
			StartCoroutine(DoTheKitchenScene());

			m_hasTriggered = true;
		}
	}

	/// <summary>
	/// Its single yield return null waits one frame and uses none of the hashes above.
	/// </summary>
	IEnumerator DoTheKitchenScene()
	{
		yield return null;
	}

}
