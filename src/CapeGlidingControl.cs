/*
 * Switches the player between walking, driven by a character controller, and gliding, driven by a
 * physics rigidbody with lift, forward thrust, random gusts and head-roll steering.
 * EnableCapeGliding swaps the components and launches the body, and FixedUpdate then pushes it
 * each physics step and starts a death sequence if it tips too far. A collision either lands the
 * player through BackToUprightPositonAndCiao or, for trees or while dying, feeds
 * DieAndGoBackToBook, which waits for a hit and the dying clip before going to the menu. Both
 * endings restore the walking components and disable this behaviour.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CapeGlidingControl : MonoBehaviour
{
	const float COLLISION_IGNORE_TIMEOUT = 2f;
	const float WIND_TIMEOUT = 1f;
	const float WIND_IMPULSE_FORCE = 0.2f;
	const float TILT_FORCE = 0.055555f;
	const float MAX_TILT = 0.07071068f;

	public Transform m_windAnchor;
	public Transform m_counterWindAnchor;

	public RedRidingHoodOVRPlayerController m_rrhOVRPlayerController;
	public OVRGamepadController m_ovrGamepadController;
	public Rigidbody m_rigidbody;
	public CapsuleCollider m_capsuleCollider;
	public CharacterController m_characterController;

	public OVRCameraRig m_ovrCameraRig;

	/// <summary>
	/// OnCollisionEnter ignores every contact until this time, which each launch sets two seconds
	/// ahead.
	/// </summary>
	float m_ignoreCollisionsUntil;
	float m_lastTimeWind;
	bool m_isDying;

	public AudioSource m_audioSource;
	public AudioClip m_windAudioClip;
	public AudioClip m_dyingAudioClip;

	public Transform m_cape;
	Vector3 m_capeInitialScale = new Vector3(5, 5, 5);
	Vector3 m_capeFlyingScale = new Vector3(15, 15, 15);

	float m_counterForce;

	void Awake()
	{
		// Starts in the walking setup, the same state both ending coroutines restore.
		m_rigidbody.detectCollisions = false;
		m_rigidbody.isKinematic = true;
		m_capsuleCollider.enabled = false;
		m_characterController.enabled = true;
		m_rrhOVRPlayerController.enabled = true;
	}

	public void EnableCapeGliding()
	{
		m_gotCollision = false;
		m_isDying = false;
		m_rrhOVRPlayerController.WalkingRunningAudioSource.Stop();
		m_rrhOVRPlayerController.enabled = false;
		// Hands movement from the character controller to the rigidbody; IsCapeGlidingEnabled
		// checks exactly these five settings.
		m_characterController.enabled = false;
		m_capsuleCollider.enabled = true;
		m_rigidbody.isKinematic = false;
		m_rigidbody.detectCollisions = true;
		m_ignoreCollisionsUntil = Time.time + COLLISION_IGNORE_TIMEOUT;

		// Impulse of 0.5 along up plus forward, so the body rises and moves ahead at once.
		m_rigidbody.AddForce(0.5f * (transform.up + transform.forward), ForceMode.Impulse);

		GaymeVariables.LastTimeCapeGliding = Time.time;
		GaymeVariables.IsCapeGliding = true;

		StartCoroutine(ScaleCapeUp());
	}

	public IEnumerator ScaleCapeUp()
	{
		float start = Time.time;
		float duration = 0.4f;
		float end = start + duration;
		// Cape grows from scale 5 to 15 over 0.4 s; the last frame stops with t below 1, so the
		// line after the loop snaps to the exact flying scale.
		while (Time.time < end)
		{
			float t = (Time.time - start) / duration;
			m_cape.localScale = Vector3.Lerp(m_capeInitialScale, m_capeFlyingScale, t);
			yield return null;
		}
		m_cape.localScale = m_capeFlyingScale;
	}

	public bool IsCapeGlidingEnabled()
	{
		return
			!m_rrhOVRPlayerController.enabled
				&& !m_characterController.enabled
				&& m_capsuleCollider.enabled
				&& !m_rigidbody.isKinematic
				&& m_rigidbody.detectCollisions;
	}

	public void DisableCapeGliding()
	{
		GaymeVariables.IsCapeGliding = false;
		StartCoroutine(BackToUprightPositonAndCiao());
	}

	void Update()
	{
		Quaternion transformRotation = transform.rotation;
		Vector3 transformEulerAngles = transformRotation.eulerAngles;
		transformEulerAngles.z = transformEulerAngles.x = 0;
		transformRotation = Quaternion.Euler(transformEulerAngles);

		Vector3 eulerAngles = transform.rotation.eulerAngles;

		// Only yaw changes: Q and E step it by the controller's ratchet, mouse X and the right
		// stick turn it smoothly, and the current pitch and roll are kept.
		if (Input.GetKeyDown(KeyCode.Q))
		{
			eulerAngles.y -= m_rrhOVRPlayerController.RotationRatchet;
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			eulerAngles.y += m_rrhOVRPlayerController.RotationRatchet;
		}

		float rotateInfluence = m_rrhOVRPlayerController.SimulationRate * Time.deltaTime * m_rrhOVRPlayerController.RotationAmount * m_rrhOVRPlayerController.RotationScaleMultiplier;
		if (!m_rrhOVRPlayerController.SkipMouseRotation)
			eulerAngles.y += Input.GetAxis("Mouse X") * rotateInfluence * 3.25f;

		float moveInfluence = OVRGamepadController.GPC_GetAxis(OVRGamepadController.Axis.RightXAxis);
		eulerAngles.y += moveInfluence * rotateInfluence;

		transform.rotation = Quaternion.Euler(eulerAngles);
	}

	void FixedUpdate()
	{
		// Acceleration mode ignores mass; at a 0.02 s fixed step these add 8 units/s² up and 1.6
		// forward.
		m_rigidbody.AddForce(Vector3.up * Time.fixedDeltaTime * 400, ForceMode.Acceleration);
		m_rigidbody.AddForce(transform.forward * Time.fixedDeltaTime * 80, ForceMode.Acceleration);

		if (!m_isDying && !m_gotCollision)
		{
			float timeSinceLastWind = Time.time - m_lastTimeWind;
			// At most one gust per second: Random.Range with int bounds 1 and 3 returns 1 or 2, a
			// sideways velocity change of 0.2 at the wind anchor that also twists the body.
			if (timeSinceLastWind > WIND_TIMEOUT)
			{
				int rand = Random.Range(1, 3);
				switch (rand)
				{
					case 0:
						break;

					case 1:
						{
							Debug.Log("Wind LEFT");
							m_audioSource.clip = m_windAudioClip;
							m_audioSource.Play();
							m_rigidbody.AddForceAtPosition(-transform.right * WIND_IMPULSE_FORCE, m_windAnchor.position, ForceMode.VelocityChange);
						}
						break;

					case 2:
						{
							Debug.Log("Wind RIGHT");
							m_audioSource.clip = m_windAudioClip;
							m_audioSource.Play();
							m_rigidbody.AddForceAtPosition(transform.right * WIND_IMPULSE_FORCE, m_windAnchor.position, ForceMode.VelocityChange);
						}
						break;
				}
				m_lastTimeWind = Time.time;
			}

			// Head roll steers against the wind: euler z in 0..360 becomes signed, so 350 turns
			// into -10 and pushes along +right by 10 times the step at the counter-wind anchor.
			float zRotWind = m_ovrCameraRig.centerEyeAnchor.localRotation.eulerAngles.z;
			if (zRotWind > 180)
				zRotWind -= 360;
			m_rigidbody.AddForceAtPosition(-transform.right * Time.fixedDeltaTime * zRotWind, m_counterWindAnchor.position, ForceMode.Acceleration);
		}

		// The dot is 1 upright and 0 on the side; below MAX_TILT the glider counts as fallen, with
		// m_gotCollision cleared so the death waits for an impact.
		float t = Vector3.Dot(transform.up, Vector3.up);
		if(!m_isDying && t < MAX_TILT)
		{
			m_isDying = true;
			m_gotCollision = false;
			StartCoroutine(DieAndGoBackToBook());
		}
	}

	IEnumerator DieAndGoBackToBook()
	{
		GaymeVariables.IsCapeGliding = false;
		// A tree hit arrives with the flag already set; after a tilt it stays false until any
		// contact.
		while (!m_gotCollision)
		{
			Debug.Log("!m_gotCollision");
			yield return null;
		}
		m_audioSource.clip = m_dyingAudioClip;
		m_audioSource.Play();
		while (m_audioSource.isPlaying)
		{
			yield return null;
		}

		// Keeps only yaw and resets the tracking space so the player stands level before walking
		// resumes.
		Quaternion targetQ = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
		Quaternion tsTargetQ = Quaternion.identity;

		transform.rotation = targetQ;

		m_ovrCameraRig.trackingSpace.rotation = tsTargetQ;

		m_cape.localScale = m_capeInitialScale;

		m_rigidbody.detectCollisions = false;
		m_rigidbody.isKinematic = true;
		m_capsuleCollider.enabled = false;
		m_characterController.enabled = true;
		m_rrhOVRPlayerController.enabled = true;

		this.enabled = false;

		TransitionManager.Instance.GoToMenu(BackToBookReason.DeadCapeGliding);

		m_gotCollision = false;
		m_isDying = false;
	}

	bool m_gotCollision;
	void OnCollisionEnter(Collision collision)
	{
		// Only tree contacts start a death; any contact while dying releases the waiting
		// coroutine, and any other contact otherwise lands the player.
		if (Time.time > m_ignoreCollisionsUntil)
		{
			if (collision.collider.tag == "Tree")
			{
				if (!m_isDying)
				{
					m_isDying = true;
					m_gotCollision = true;
					StartCoroutine(DieAndGoBackToBook());
				}
				else
				{
					m_gotCollision = true;
				}
			}
			else if (m_isDying)
			{
				m_gotCollision = true;
			}
			else
			{
				DisableCapeGliding();
			}
		}
	}

	IEnumerator BackToUprightPositonAndCiao()
	{
		GaymeVariables.IsCapeGliding = false;

		// Eases rotation, tracking space and cape scale over 0.2 s, then snaps to the targets
		// because the last frame stops short of t = 1.
		float start = Time.time;
		float duration = WIND_IMPULSE_FORCE;
		float end = start + duration;

		Quaternion sourceQ = transform.rotation;
		Quaternion targetQ = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

		Quaternion tsSourceQ = m_ovrCameraRig.trackingSpace.rotation;
		Quaternion tsTargetQ = Quaternion.identity;

		while (Time.time < end)
		{
			float t = (Time.time - start) / duration;
			transform.rotation = Quaternion.Lerp(sourceQ, targetQ, t);

			m_ovrCameraRig.trackingSpace.rotation = Quaternion.Lerp(tsSourceQ, tsTargetQ, t);

			m_cape.localScale = Vector3.Lerp(m_capeFlyingScale, m_capeInitialScale, t);

			yield return null;
		}

		transform.rotation = targetQ;

		m_ovrCameraRig.trackingSpace.rotation = tsTargetQ;

		m_cape.localScale = m_capeInitialScale;
		yield return null;

		m_rigidbody.detectCollisions = false;
		m_rigidbody.isKinematic = true;
		m_capsuleCollider.enabled = false;
		m_characterController.enabled = true;
		m_rrhOVRPlayerController.enabled = true;

		this.enabled = false;
	}
}
