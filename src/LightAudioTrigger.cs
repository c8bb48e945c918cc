/*
 * Plays this object's AudioSource once when the player enters the trigger and deactivates the
 * object after the clip ends; OnEnable clears the played flag so a re-enabled zone can fire again.
 */
using UnityEngine;
using System.Collections;

public class LightAudioTrigger : MonoBehaviour
{
	private AudioSource m_audioSource;
	private bool m_hasPlayed;

	void OnEnable()
	{
		m_hasPlayed = false;
	}

	void Start()
	{
		m_audioSource = GetComponent<AudioSource>();
	}

	void OnTriggerEnter(Collider other)
	{
		// Once the player has light, any collider entering deactivates the zone without the sound.
		if (!GaymeVariables.HasLight)
		{
			if (other.tag == "Player" && !m_hasPlayed)
			{
				StartCoroutine(PlayAudioOnce());
				m_hasPlayed = true;
			}
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}

	IEnumerator PlayAudioOnce()
	{
		m_audioSource.Play();
		do
		{
			yield return null;
		}
		while (m_audioSource.isPlaying);
		this.gameObject.SetActive(false);
	}
}
