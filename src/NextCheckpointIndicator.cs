/*
 * Slides an indicator sideways in its parent's space to point the player toward the next
 * checkpoint, and hides it when there is no checkpoint or the manager says not to show it.
 */
using UnityEngine;

public class NextCheckpointIndicator : MonoBehaviour
{
	public Transform m_player;
	public Transform m_indicator;

	private float m_ak;
	private bool m_hiddenLastFrame;

	void Start()
	{
		m_ak = (m_indicator.position - m_player.position).magnitude;
	}

	void Update()
	{
		Checkpoint nextCheckpoint = CheckpointManager.Instance.GetNextCheckpoint();

		bool hideIndicator = (null == nextCheckpoint || !CheckpointManager.Instance.ShouldShowCheckpointIndicator);

		if (!hideIndicator)
		{
			Vector3 flatForward = new Vector3(m_player.transform.forward.x, 0f, m_player.transform.forward.z).normalized;
			Vector3 dirToCheckpoint = nextCheckpoint.transform.position - m_player.transform.position;
			Vector3 flatDirToCheckpoint = new Vector3(dirToCheckpoint.x, 0f, dirToCheckpoint.z).normalized;
			float dot = Vector3.Dot(flatForward, flatDirToCheckpoint);
			float angle = Mathf.Acos(Mathf.Clamp(dot, -1f, 1f));
			angle = Mathf.Clamp(angle, 0f, 0.88f);
			angle *= Mathf.Sign(Vector3.Cross(flatForward, flatDirToCheckpoint).y);
			angle = Mathf.Clamp(angle, -1.5f, 1.5f);
			// The flat angle, capped at 0.88 rad and signed by the cross product, becomes a
			// sideways offset; for example, m_ak 2 at the cap gives 2 × tan 0.88 × 5 ≈ 12.1.
			float offsetToPlace = m_ak * Mathf.Tan(angle) * 5f;

			Vector3 indicatorLocalPosition = m_indicator.transform.localPosition;
			m_indicator.transform.localPosition = new Vector3(offsetToPlace, indicatorLocalPosition.y, indicatorLocalPosition.z);
		}

		// SetActive runs only when visibility changes; the flag starts false, so at first the
		// indicator is taken as visible.
		if (hideIndicator && !m_hiddenLastFrame)
		{
			m_indicator.gameObject.SetActive(false);
		}
		else if (!hideIndicator && m_hiddenLastFrame)
		{
			m_indicator.gameObject.SetActive(true);
		}

		m_hiddenLastFrame = hideIndicator;
	}
}
