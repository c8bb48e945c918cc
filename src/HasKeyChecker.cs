/*
 * Shows or hides m_hasKeyElement only on frames where GaymeVariables.HasKey changes, comparing it
 * with last frame's value.
 */
using UnityEngine;

public class HasKeyChecker : MonoBehaviour
{
	public GameObject m_hasKeyElement;
	private bool m_hadKeyLastFrame;

	void Update()
	{
		bool hasKey = GaymeVariables.HasKey;

		if (hasKey && !m_hadKeyLastFrame)
		{
			m_hasKeyElement.SetActive(true);
		}
		else if (!hasKey && m_hadKeyLastFrame)
		{
			m_hasKeyElement.SetActive(false);
		}

		m_hadKeyLastFrame = hasKey;
	}
}
