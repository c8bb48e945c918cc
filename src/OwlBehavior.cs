/*
 * Runs an owl encounter from two coroutines started in OnEnable: one repeats the owl call with
 * gaps of 3 to 6 s, and the other stages the approach. If m_additionalAudioSource is set, the
 * second coroutine waits for the player to come within m_menaceDistance of the head, stops further
 * calls and plays the 3D menace clip. It then waits until the player is within m_activateDistance
 * and facing the owl, plays the 2D horror clip once the menace clip ends, shows the eyes and turns
 * the head toward the player indefinitely.
 */
using UnityEngine;
using System.Collections;

public class OwlBehavior : MonoBehaviour
{
	public float m_activateDistance = 10f;
	public float m_activateAngle = 0.8f;
	public float m_menaceDistance = 13.0f;

	public Transform m_playerTransform;
	public Transform m_headBone;	
	public GameObject m_eyes;

	public AudioSource m_additionalAudioSource;
	public AudioClip m_menaceSound;
	public AudioClip m_horrorSound;

	private AudioSource m_owlSound;
	private Vector3 m_origFwd;
	private Quaternion m_origRot;
	private bool m_active = false;
	private bool m_endStdOwlSound = false;
	/// <summary>
	/// Squared thresholds let the loops compare sqrMagnitude without taking a square root.
	/// </summary>
	private float m_sqrActivateDistance;
	private float m_sqrMenaceDistance;

	void OnEnable()
	{
		m_active = false;
		m_endStdOwlSound = false;
		if (null != m_eyes)
		{
			m_eyes.SetActive(false);
		}
		m_owlSound = GetComponent<AudioSource>();

		m_sqrActivateDistance = m_activateDistance * m_activateDistance;
		m_sqrMenaceDistance = m_menaceDistance * m_menaceDistance;

		StartCoroutine(LookAndStuff());
		StartCoroutine(HandleOwlSound());
	}

	void Start()
	{
		m_origFwd = m_headBone.forward;
		m_origRot = m_headBone.localRotation;
	}

	IEnumerator HandleOwlSound()
	{
		// Setting the flag does not cut off a call in progress; the loop exits at its next check,
		// after the current wait.
		while (!m_endStdOwlSound)
		{
			m_owlSound.Play();
			while (m_owlSound.isPlaying)
			{
				yield return null;
			}
			
			yield return new WaitForSeconds(Random.Range(3f, 6f));
		}
	}

	IEnumerator LookAndStuff()
	{
		if (null != m_additionalAudioSource)
		{
			while ((m_headBone.position - m_playerTransform.position).sqrMagnitude > m_sqrMenaceDistance)
			{
				yield return null;
			}

			m_endStdOwlSound = true;

			m_additionalAudioSource.clip = m_menaceSound;
			m_additionalAudioSource.loop = false;
			m_additionalAudioSource.spatialBlend = 1f;
			m_additionalAudioSource.Play();
		}

		Vector3 towardsOwl = (this.transform.position - m_playerTransform.position).normalized;

		while ((m_headBone.position - m_playerTransform.position).sqrMagnitude > m_sqrActivateDistance ||
			Vector3.Dot(towardsOwl, m_playerTransform.forward) < m_activateAngle)
		{
			yield return null;
			towardsOwl = (this.transform.position - m_playerTransform.position).normalized;
		}

		if (null != m_additionalAudioSource)
		{
			while (m_additionalAudioSource.isPlaying)
			{
				yield return null;
			}

			m_additionalAudioSource.clip = m_horrorSound;
			m_additionalAudioSource.loop = false;
			m_additionalAudioSource.spatialBlend = 0f;
			m_additionalAudioSource.Play();
		}

		if (null != m_eyes)
		{
			m_eyes.SetActive(true);
		}

		while (true)
		{	
			Vector3 towardsPlayer = (m_playerTransform.position - m_headBone.position).normalized;
			Quaternion target = Quaternion.LookRotation(towardsPlayer) * Quaternion.Euler(90f, 0f, 0f) * Quaternion.Euler(0f, -90f, 0f);

			m_headBone.rotation = Quaternion.RotateTowards(m_headBone.rotation, target, 120.0f * Time.deltaTime);
			yield return null;
		}
	}
}
