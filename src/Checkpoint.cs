/*
 * Starts a wolf action when the player enters this trigger and CheckpointManager accepts the
 * checkpoint. The configured state chooses which data object goes to the wolf, and the
 * checkpoint's audio plays; a flag stops the action from firing again on later entries.
 */
using UnityEngine;
using WolfVR;

public class Checkpoint : MonoBehaviour
{
	public Checkpoint[] m_nextValidCheckpoints;
	public bool m_delayNextValidCheckpointsActivation = false;

	public GameObject[] m_gameObjectsToBeEnabledAndDisabled;

	public GameObject[] m_gameObjectsToBeEnabled;
	public GameObject[] m_gameObjectsToBeDisabled;

	public WolfBehavior m_wolfBehavior;
	public AudioSource m_triggeredAudioSource;
	public WolfBehaviorState m_wolfActionOnTrigger;
	public WolfAggressiveAttackData m_wolfAggressiveAttackData;
	public WolfPatrolData m_wolfPatrolData;
	public WolfSneakTowardsPlayerData m_wolfSneakData;
	public WolfSuddenAppearanceData m_wolfSuddenAppearanceData;
	public Texture2D m_text;

	public bool m_hasSaveData;
	public Texture2D m_screenShot;
	public Vector3 m_savedPosition;
	public Quaternion m_savedRotation;

	public bool m_isBackToBookCheckpoint = false;
	public BackToBookReason m_backToBookReason;

	public float m_showIndicatorAfterSeconds = 0;

	/// <summary>
	/// Set only after an action fires; with no wolf or an Idle action it stays false and nothing
	/// happens.
	/// </summary>
	bool m_hasTriggeredWolfAction = false;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			// The manager is asked on every player entry, even after the wolf action has fired.
			if (CheckpointManager.Instance.CheckCheckpoint(this))
			{
				if (!m_hasTriggeredWolfAction)
				{
					if (null != m_wolfBehavior)
					{
						if (WolfBehaviorState.Idle != m_wolfActionOnTrigger)
						{
							// Each behaviour state is paired with its own data field; any other
							// state is sent with null data.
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

								default:
									m_wolfBehavior.SetDataAndSwitchToState(null, m_wolfActionOnTrigger);
									break;
							}
							m_triggeredAudioSource.Play();
							m_hasTriggeredWolfAction = true;
						}
					}
				}
			}
		}
	}
}
